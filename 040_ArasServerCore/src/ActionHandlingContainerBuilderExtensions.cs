namespace Aras.Server.Core
{
    using System.Linq;
    using System.Reflection;

    using Abstractions.Internal;

    using Autofac;

    using Mediator;

    public static class ActionHandlingContainerBuilderExtensions
    {
        /// <summary>
        /// Registers each class of the assembly that carries a SoapAction attribute as an IAction keyed by
        /// its action name, so a SOAP action of that name resolves to it with InDom and OutDom as parameters.
        /// </summary>
        public static void RegisterSoapActions(this ContainerBuilder builder, Assembly assembly)
        {
            foreach (var type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract))
            {
                foreach (var attribute in type.GetCustomAttributes<SoapActionAttribute>())
                {
                    builder.RegisterType(type).Keyed<IAction>(attribute.ActionName);
                }
            }
        }

        /// <summary>
        /// Registers each class of the assembly that carries an ItemAction or ItemRelationshipAction
        /// attribute as an IAction keyed by its action name, as RegisterSoapActions does for SOAP actions.
        /// </summary>
        public static void RegisterItemActions(this ContainerBuilder builder, Assembly assembly)
        {
            foreach (var type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract))
            {
                foreach (INamedActionAttribute attribute in type.GetCustomAttributes<ItemActionAttribute>()
                    .Concat<INamedActionAttribute>(type.GetCustomAttributes<ItemRelationshipActionAttribute>()))
                {
                    builder.RegisterType(type).Keyed<IAction>(attribute.ActionName);
                }
            }
        }
    }
}
