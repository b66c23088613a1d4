/*
 * Registers the server's own services with the Autofac container. Configuration, application
 * state, licence storage and a few caches are single shared instances. Most other services keep
 * the default lifetime of a new instance per resolution, while the session and request context
 * live once per lifetime scope. Several notification and certificate types share one interface, so
 * resolving a collection of it yields all of them. The context factory builds a session-free
 * context for the authentication controller.
 */
using Aras.Mediator.Autofac;
using Aras.Server.Core;
using Aras.Server.CustomizationsFramework.Autofac;
using Aras.Server.CustomizationsFramework.Autofac.DependencyInjection;
using Aras.Server.InternalMethods;
using Aras.Server.OData;
using Aras.Server.Services;
using Aras.Server.Services.Metadata;
using Aras.Server.WebServices;
using Autofac;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;

namespace Aras.Server.DependencyInjection;

internal class ArasServerModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // The server's settings and host, the application state, and the licence checks over the
        // licence service (its stand-in, under stubs/, holds no licence).
        builder.RegisterType<Configuration.InnovatorServerConfig>().As<IInnovatorServerConfig>().SingleInstance();
        builder.RegisterType<Configuration.ServerEnvironment>().As<Core.Abstractions.Internal.IServerEnvironment>().SingleInstance();
        builder.RegisterType<InnovatorApplicationState>().As<IInnovatorApplicationState>().SingleInstance();
        builder.RegisterType<Licensing.LicenseManager>().As<Licensing.ILicenseManager>().SingleInstance();
        builder.RegisterType<Licensing.LicenseStorage>().As<Licensing.ILicenseStorage>().SingleInstance();
        // Without SingleInstance, each resolution of either interface creates its own
        // FrameworkLicense, so the two interfaces never share an instance.
        builder.RegisterType<FrameworkLicense>().As<IFrameworkLicense>().As<IFrameworkLicenseInfo>();
        builder.RegisterType<InnovatorServicesBootstrapper>().AsSelf();

        builder.RegisterType<SoapActionProcessor>().As<ISoapActionProcessor>();

        builder.RegisterType<ConflictDetectionWebService>().As<IConflictDetectionWebService>();

        builder.RegisterType<LicensingWebService>().As<ILicensingWebService>();

        builder.RegisterType<AuthenticationBrokerWebService>().As<IAuthenticationBrokerWebService>();
        // The download token broker promotes a token to an access token of its user at the OAuth
        // server this server names (OAuthServerDiscovery.aspx at its loopback URL), impersonating
        // the user as the server's own OAuth client.
        builder.RegisterType<IOM.ServerExtensions.TokenProviderFactory>().As<IOM.ServerExtensions.ITokenProviderFactory>();
        builder.RegisterType<IOM.ServerExtensions.AuthenticatorFactory>().As<IOM.ServerExtensions.IAuthenticatorFactory>();
        // Each resolution creates a new provider from the server environment's loopback URL,
        // converted to a string.
        builder.Register<IOM.OAuth.IDiscoveryDocumentProvider>(context =>
            new IOM.ServerExtensions.Authentication.CacheableDiscoveryDocumentProvider(context.Resolve<Core.Abstractions.Internal.IServerEnvironment>().LoopbackUrl.ToString()));

        builder.RegisterType<ExceptionTransformService>().As<IExceptionTransformService>();

        builder.RegisterType<ItemTypeRequestServiceBuilder>().As<IItemTypeRequestServiceBuilder>();

        builder.RegisterType<ItemsMetadataService>().As<IItemsMetadataService>();

        builder.RegisterType<CuiCommandsRequestService>().As<ICuiCommandsRequestService>();

        builder.RegisterType<ClientMethodsService>().As<IClientMethodsService>();

        builder.RegisterType<XTreeSerializer>().As<IXTreeSerializer>();

        builder.RegisterType<ODataService>().As<IODataService>();

        builder.RegisterType<InnovatorRequestsExecutor>().As<IInnovatorRequestsExecutor>();

        // Single instance, so one cache is shared by every request for the container's lifetime.
        builder.RegisterType<ExternalAuthenticationLicenseCache>().As<IExternalAuthenticationLicenseCache>().SingleInstance();

        builder.RegisterType<NotificationsManager>().As<INotificationsManager>();

        // Registered under INotificationService and as itself, so it can be injected directly or
        // received among all INotificationService implementations; the next registration works the
        // same way.
        builder
            .RegisterType<CertificateLifetimeNotifications>()
            .As<INotificationService>()
            .AsSelf();

        builder
            .RegisterType<ExternalUserNotificationService>()
            .As<INotificationService>()
            .AsSelf();

        // Both status-changed notification types share one interface, so a collection of it holds
        // the pre-expired and expired variants together.
        builder
            .RegisterType<CertificatePreExpiredNotifications>()
            .As<ICertificateLifetimeStatusChangedNotifications>()
            .AsSelf();

        builder
            .RegisterType<CertificateExpiredNotifications>()
            .As<ICertificateLifetimeStatusChangedNotifications>()
            .AsSelf();

        // These two caches are single instances, unlike the per-resolution certificate types
        // around them, so their contents outlive individual requests.
        builder.RegisterType<CertificateExpirationNotificationsCache>()
            .As<ICertificateExpirationNotificationsCache>()
            .SingleInstance();

        builder.RegisterType<CertificateLifetimeValidationCache>()
            .As<ICertificateLifetimeValidationCache>()
            .SingleInstance();

        builder.RegisterType<CertificateLifetime>().As<ICertificateLifetime>();

        builder.RegisterType<CertificateLifetimeStatusChanged>().As<ICertificateLifetimeStatusChanged>();

        // The three strategies share one interface, so resolving IEnumerable of it returns all
        // three, and AsSelf lets each also be requested by its concrete type.
        builder.RegisterType<CertificateValid>().As<ICertificateLifetimeStatusChangedStrategy>().AsSelf();
        builder.RegisterType<CertificatePreExpired>().As<ICertificateLifetimeStatusChangedStrategy>().AsSelf();
        builder.RegisterType<CertificateExpired>().As<ICertificateLifetimeStatusChangedStrategy>().AsSelf();

        // The method map is shared, while the internal methods themselves are created per
        // resolution by concrete type.
        builder.RegisterType<InternalMethodMap>().As<IInternalMethodMap>().SingleInstance();
        // The tree grid views' server method (rb_GetTreeGridData, 076), which has no module of its own.
        builder.RegisterAssemblyTypes(typeof(TreeGridView.Utilities).Assembly).AssignableTo<IInternalMethod>().AsSelf();

        builder.RegisterType<Awaiter>().As<IAwaiter>();

        // Built once per lifetime scope, so every service in one scope sees the same session
        // object.
        builder.Register<IInnovatorSession>((provider) =>
            {
                var httpContextAccessor = provider.Resolve<Microsoft.AspNetCore.Http.IHttpContextAccessor>();

                // When sessions are allowed, the ASP.NET Core session is wrapped with the
                // configured idle timeout, which SessionOptionsExtensions sets to 480 minutes
                // unless configuration overrides it.
                if (CustomSessionMiddlewareExtensions.AllowUseSession(httpContextAccessor.HttpContext))
                {
                    var sessionOptions = provider.Resolve<Microsoft.Extensions.Options.IOptions<Microsoft.AspNetCore.Builder.SessionOptions>>();
                    return new InnovatorSession(httpContextAccessor.HttpContext.Session, sessionOptions.Value.IdleTimeout);
                }
                else
                {
                    // Otherwise each lifetime scope gets a fresh PerInstanceSessionState, so
                    // nothing carries over between scopes through it.
                    return new PerInstanceSessionState();
                }
            })
                .As<IInnovatorSession>()
                .InstancePerLifetimeScope();

        builder.Register<InnovatorContext>(provider =>
            {
                var httpContext = provider.Resolve<Microsoft.AspNetCore.Http.IHttpContextAccessor>().HttpContext;
                var session = provider.Resolve<IInnovatorSession>();
                var applicationState = provider.Resolve<IInnovatorApplicationState>();
                var hostEnvironment = provider.Resolve<IHostEnvironment>();

                // Null-conditional access means that with no endpoint, or one that is not a
                // controller action, the comparison below is false and a normal InnovatorContext
                // is built.
                var endpoint = httpContext.GetEndpoint();
                var controllerActionDescriptor = endpoint?.Metadata.GetMetadata<Microsoft.AspNetCore.Mvc.Controllers.ControllerActionDescriptor>();

                // Authentication requests get a context without the session; because
                // IInnovatorSession is resolved above, the session factory still runs for them.
                return controllerActionDescriptor?.ControllerTypeInfo == typeof(Aras.Server.Controllers.AuthenticateController)
                    ? new AuthenticateInnovatorContext(httpContext, hostEnvironment, applicationState)
                    : new InnovatorContext(httpContext, hostEnvironment, session, applicationState);
            })
                .As<IInnovatorContext>()
                .InstancePerLifetimeScope();

        builder.RegisterActionProcessor()
            .WithHandlerCustomizations();

        // Action handlers are collected from this module's own assembly.
        builder.RegisterActionHandlers(GetType().Assembly);
    }
}
