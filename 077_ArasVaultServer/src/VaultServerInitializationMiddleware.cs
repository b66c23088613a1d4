/*
 * Creates one VaultServer per request from the injected services, wrapping the request and
 * response, and stores it in the request's feature collection before calling the next middleware.
 * PreAuthenticationMiddleware and VaultServerMiddleware later fetch it with
 * Features.Get<VaultServer>(), so this middleware has to run before them. The options value and
 * all services are captured once in the constructor and shared by every VaultServer it builds.
 */
using System.Threading.Tasks;
using Aras.OAuth.Configuration;
using Aras.Vault.Server.HttpMethodController;
using Aras.Vault.Server.Transaction;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Aras.Vault.Server.Utils;

namespace Aras.Vault.Server;

internal sealed class VaultServerInitializationMiddleware : IMiddleware
{
    private readonly IHttpMethodControllerInitVariablesBehaviorFactory _httpMethodControllerInitVariableBehaviorFactory;
    private readonly VaultServerOptions _application;
    private readonly IVaultTransactionsStorage _transactionsStorage;
    private readonly ClientConfiguration _oauthClientConfiguration;
    private readonly IMemoryCache _cache;
    private readonly IHttpRequestService _httpRequestService;
    private readonly IVaultFactory _vaultFactory;
    private readonly ILoggerFactory _loggerFactory;
    private readonly HttpMethodControllerFactory _methodControllerFactory;
    private readonly IVaultServerEventManager _vaultServerEventManager;
    private readonly IRetryHelper _retryHelper;

    public VaultServerInitializationMiddleware(IOptions<VaultServerOptions> applicationOptions, IHttpMethodControllerInitVariablesBehaviorFactory httpMethodControllerInitVariableBehaviorFactory, IVaultTransactionsStorage transactionsStorage, ClientConfiguration oauthClientConfiguration, IMemoryCache cache, IHttpRequestService httpRequestService, IVaultFactory vaultFactory, ILoggerFactory loggerFactory, HttpMethodControllerFactory methodControllerFactory, IVaultServerEventManager vaultServerEventManager, IRetryHelper retryHelper)
    {
        _httpMethodControllerInitVariableBehaviorFactory = httpMethodControllerInitVariableBehaviorFactory;
        // Options are read once here, so every request sees the values that were current at
        // construction.
        _application = applicationOptions.Value;
        _transactionsStorage = transactionsStorage;
        _oauthClientConfiguration = oauthClientConfiguration;
        _cache = cache;
        _httpRequestService = httpRequestService;
        _vaultFactory = vaultFactory;
        _loggerFactory = loggerFactory;
        _methodControllerFactory = methodControllerFactory;
        _vaultServerEventManager = vaultServerEventManager;
        _retryHelper = retryHelper;
    }

    public Task InvokeAsync(HttpContext context, RequestDelegate next)
    {
        // Wraps the ASP.NET Core request for VaultServer; a new logger is created for each
        // request.
        var request = new WrappedHttpRequest(context.Request);
        var vaultServer = new VaultServer(request, context.Response, _application, _httpMethodControllerInitVariableBehaviorFactory, _transactionsStorage, _oauthClientConfiguration, _loggerFactory.CreateLogger<VaultServer>(), _cache, _vaultFactory, _httpRequestService, _methodControllerFactory, _vaultServerEventManager, _retryHelper);
        
        // Keyed by the VaultServer type; a later Set for the same type in this request would
        // replace it.
        context.Features.Set(vaultServer);

        return next(context);
    }
}
