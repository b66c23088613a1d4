/*
 * Registers the SOAP client factory and the report proxy with Autofac, each exposed only through
 * its interface.
 */
using Autofac;

namespace Aras.Server.SsrsReport.DependencyInjection;

internal class ArasServerSsrsReportModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<ReportExecutionServiceSoapFactory>().As<IReportExecutionServiceSoapFactory>();
        builder.RegisterType<SsrsReportProxy>().As<ISsrsReportProxy>();
    }
}
