/*
 * Autofac module that wires up mailing: the email senders, a per-scope transaction, and the
 * mediator item actions and handlers found by scanning assemblies. Item actions come from the
 * assembly that defines SendEmail, and handlers come from this module's own assembly. Each email
 * sender is registered under a delivery-method key. A plain IEmailSender resolves to whichever
 * keyed sender the SMTP server configuration names.
 */
using Autofac;
using System.Net.Http;
using Microsoft.Graph;
using System.Reflection;
using Aras.Mediator.Autofac;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using ConfigSections = Aras.Server.Core.ConfigSections;
using Aras.Server.Mailing.ApplyItem;
using Aras.Server.Mailing.Abstractions;
using Aras.Server.Mailing.Abstractions.ApplyItem;

namespace Aras.Server.Mailing.DependencyInjection
{
    internal class MailingModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            Assembly executingAssembly = GetType().Assembly;
            Assembly abstractionsAssembly = typeof(SendEmail).Assembly;
            RegisterEmailClasses(builder);
            builder.RegisterType<TransactionInternal>().As<ITransaction>().InstancePerLifetimeScope();

            builder.RegisterItemActions(abstractionsAssembly);
            builder.RegisterActionHandlers(executingAssembly);
        }

        private static void RegisterEmailClasses(ContainerBuilder builder)
        {
            // One HTTP client is shared by the whole container, while the Graph client and
            // senders are per lifetime scope.
            builder.Register(_ => GraphClientFactory.Create()).As<HttpClient>().SingleInstance();
            builder.RegisterType<MicrosoftGraphServiceClientProvider>().As<IMicrosoftGraphServiceClientProvider>().InstancePerLifetimeScope();
            // Graph API delivery has its own sender, while the three other delivery methods below
            // share the SmtpEmailSender type, each as a separate keyed registration.
            builder.RegisterType<MicrosoftGraphApiEmailSender>().Keyed<IEmailSender>(ConfigSections.MailDeliveryMethod.MicrosoftGraphApi).InstancePerLifetimeScope();
            builder.RegisterType<SmtpEmailSender>().Keyed<IEmailSender>(ConfigSections.MailDeliveryMethod.Network).InstancePerLifetimeScope();
            builder.RegisterType<SmtpEmailSender>().Keyed<IEmailSender>(ConfigSections.MailDeliveryMethod.PickupDirectoryFromIIS).InstancePerLifetimeScope();
            builder.RegisterType<SmtpEmailSender>().Keyed<IEmailSender>(ConfigSections.MailDeliveryMethod.SpecifiedPickupDirectory).InstancePerLifetimeScope();
            // Callers asking for IEmailSender get this unkeyed registration. It reads
            // DeliveryMethod once per lifetime scope, and a method with no keyed sender makes
            // ResolveKeyed throw.
            builder.Register<IEmailSender>(c =>
            {
                var config = c.Resolve<ConfigSections.SmtpServerConfig>();
                return c.ResolveKeyed<IEmailSender>(config.DeliveryMethod);
            }).InstancePerLifetimeScope();
        }
    }
}
