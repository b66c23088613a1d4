using Autofac;

namespace Aras.Server.OData.DependencyInjection
{
    /// <summary>
    /// Registers the OData request controller for the server's container. The server's OData
    /// service builds the metadata and rules of each request itself; the metadata registered here
    /// is the change set method's (ODataBatchChangesetExecute).
    /// </summary>
    internal class ODataModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ODataRequestController>().As<IODataRequestController>();
            builder.RegisterType<ODataInnovatorMetadata>().As<IODataMetadata>();
        }
    }
}
