using Aras.Mediator.Autofac;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.BrokerService;
using Aras.Server.Vault.BrokerService;
using Autofac;

namespace Aras.Server.Vault.DependencyInjection
{
    /// <summary>
    /// Registers the vault actions with their handlers, the vault cache, the file manager and the
    /// download token broker that the AuthenticationBroker web service runs.
    /// </summary>
    internal sealed class VaultModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            var assembly = GetType().Assembly;

            builder.RegisterSoapActions(assembly);
            builder.RegisterItemActions(assembly);
            builder.RegisterActionHandlers(assembly);
            builder.RegisterCacheDependencies(assembly);

            builder.RegisterType<VaultActionProcessor>().As<IVaultActionProcessor>();
            builder.RegisterType<VaultFileManager>().As<IVaultFileManager>();
            builder.RegisterType<CacheVaultServer>().As<ICacheVaultServer>();
            builder.RegisterType<VaultServerUrlProvider>().As<IVaultServerUrlProvider>();
            // One per request, so the vault token it keeps stays with that request.
            builder.RegisterType<VaultServerHelper>().As<IVaultServerHelper>().InstancePerLifetimeScope();
            builder.RegisterType<TempContextAuthenticationBrokerImplementation>().As<ITempContextAuthenticationBrokerImplementation>();
            // The file representations that the representations' events and 065's file selectors use.
            builder.RegisterType<FileRepresentations.FileRepresentation>().As<FileRepresentations.IFileRepresentation>();
            builder.RegisterType<FileRepresentations.CacheFileRepresentations>().As<FileRepresentations.ICacheFileRepresentations>();
            builder.RegisterType<FileRepresentations.FileRepresentationXProperties>().As<FileRepresentations.IFileRepresentationXProperties>();
            builder.RegisterType<FileRepresentations.FileRepresentationPermissions>().As<FileRepresentations.IFileRepresentationPermissions>();
        }
    }
}
