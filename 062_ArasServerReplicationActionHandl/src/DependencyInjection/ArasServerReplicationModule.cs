using Aras.Mediator.Autofac;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Autofac;

namespace Aras.Server.Replication.DependencyInjection
{
  /// <summary>
  /// Registers the replication SOAP and item actions with their handlers, and the link to the
  /// vault servers the jobs are sent to.
  /// </summary>
  internal sealed class ArasServerReplicationModule : Module
  {
    protected override void Load(ContainerBuilder builder)
    {
      var assembly = GetType().Assembly;

      builder.RegisterSoapActions(assembly);
      builder.RegisterItemActions(assembly);
      builder.RegisterActionHandlers(assembly);
      builder.RegisterType<VaultServer>().As<IVaultServer>();
    }
  }
}
