/*
 * Makes sure a vault request reaches the rest of the pipeline with an access token, or stops it.
 * InvokeAsync first takes a bearer token from the custom or standard authorization header, and a
 * request that has one, or uses OPTIONS, CONNECT or TRACE, passes straight through. A tokenless
 * GET or HEAD may obtain a token from a file download token or by impersonating the configured
 * vault login, then injects it into the request headers. For file tokens it also wraps the rest of
 * the pipeline in a vault transaction. Any other tokenless request gets an unauthorized status,
 * and the VaultServer feature stored by VaultServerInitializationMiddleware must already be
 * present.
 */
using System;
using System.Threading.Tasks;
using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions;
using Aras.IOM.ServerExtensions.Authentication.Extensions;
using Aras.OAuth.Configuration;
using Aras.OAuth.Model;
using Aras.OAuth.TokenValidation;
using Aras.Vault.Server.Exceptions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Aras.Vault.Server.Plugins.Abstractions;
using Aras.Vault.Server.Transaction;
using ProtocolType = Aras.OAuth.Model.ProtocolType;
using ProtocolInfo = Aras.OAuth.Model.ProtocolInfo;

namespace Aras.Vault.Server;

/// <summary>
/// Built-in middleware that processes OAuth authentication.
/// </summary>
internal sealed class PreAuthenticationMiddleware : IMiddleware
{
    private readonly IAuthenticationBrokerFactory _authenticationBrokerFactory;
    private readonly IVaultTransactionsStorage _transactionsStorage;
    private readonly ClientConfiguration _oauthClientConfiguration;
    private readonly IMemoryCache _cache;
    private readonly IInnovatorServerUrlProvider _innovatorServerUrlProvider;

    /// <summary>
    /// Assigned after construction: the factories lazily on first use, and the URL and options on
    /// each request, which the private helpers then read later in the same call.
    /// </summary>
    private IDiscoveryDocumentProvider _discoveryDocumentProvider;
    private IAuthenticatorFactory _oauthAuthenticatorFactory;
    private Uri _innovatorServerUrl;
    private ITokenProviderFactory _tokenProviderFactory;
    private VaultServerOptions _applicationState;

    public PreAuthenticationMiddleware(IVaultTransactionsStorage transactionsStorage, ClientConfiguration oauthClientConfiguration, IDiscoveryDocumentProvider discoveryDocumentProvider, IMemoryCache cache, IInnovatorServerUrlProvider innovatorServerUrlProvider)
    {
        _transactionsStorage = transactionsStorage;
        _oauthClientConfiguration = oauthClientConfiguration;
        _discoveryDocumentProvider = discoveryDocumentProvider;
        _innovatorServerUrlProvider = innovatorServerUrlProvider;
        _cache = cache;
        _authenticationBrokerFactory = new AuthenticationBrokerFactory();
    }

    /// <summary>
    /// Takes every collaborator, including the factories the public constructor builds itself or
    /// leaves to the lazy properties.
    /// </summary>
    internal PreAuthenticationMiddleware(IVaultTransactionsStorage transactionsStorage, ClientConfiguration oauthClientConfiguration, IAuthenticationBrokerFactory authenticationBrokerFactory, ITokenProviderFactory tokenProviderFactory, IDiscoveryDocumentProvider discoveryDocumentProvider, IAuthenticatorFactory oauthAuthenticatorFactory, IMemoryCache cache, IInnovatorServerUrlProvider innovatorServerUrlProvider)
    {
        _transactionsStorage = transactionsStorage;
        _oauthClientConfiguration = oauthClientConfiguration;
        _innovatorServerUrlProvider = innovatorServerUrlProvider;
        _authenticationBrokerFactory = authenticationBrokerFactory;
        _tokenProviderFactory = tokenProviderFactory;
        _discoveryDocumentProvider = discoveryDocumentProvider;
        _oauthAuthenticatorFactory = oauthAuthenticatorFactory;
        _cache = cache;
    }

    /// <summary>
    /// Created on first use, so the client configuration is only read when a token actually has to
    /// be obtained.
    /// </summary>
    private ITokenProviderFactory TokenProviderFactory => _tokenProviderFactory ??= new TokenProviderFactory(_oauthClientConfiguration);
    
    private IAuthenticatorFactory OAuthAuthenticatorFactory => _oauthAuthenticatorFactory ??= new AuthenticatorFactory(_discoveryDocumentProvider, TokenProviderFactory, _cache);  


    public async Task InvokeAsync(HttpContext context, RequestDelegate next)
    {
        var vaultServer = context.Features.Get<VaultServer>();
        // Options come from the per-request VaultServer; the helpers read VaultLoginName and
        // EnforceUserCredentials from here.
        _applicationState = vaultServer.VaultServerOptions;

        (string accessToken, ProtocolInfo protocolInfo) = GetAuthenticationInfo(context.Request.Headers);
        
        // Stored for HttpFileSender, which passes true to full-file downloads when this value is
        // false.
        context.Items[HttpFileSender.IsClientRequestStandardAuthorizedKey] = HasStandardAuthorization(context.Request.Headers);

        if (string.IsNullOrEmpty(accessToken) && !IsServiceRequest(context.Request.Method))
        {
            
            // HEAD is handled the same way as GET here.
            bool isGet = HttpMethods.IsGet(context.Request.Method) || HttpMethods.IsHead(context.Request.Method);
            if (isGet)
            {
                // Resolved before the helpers run because GetAccessTokenUsingFileToken passes it
                // to the broker.
                _innovatorServerUrl = _innovatorServerUrlProvider.GetInnovatorServerUrl();
                
                string fileToken = context.Request.Query["token"];
                string fileId = context.Request.Query["fileId"];
                string databaseName = context.Request.Query["dbName"];
                // Token acquisition is skipped for SOAP requests and when dbName is missing; such
                // requests still continue down the pipeline without a token.
                var isSoap = context.Request.Headers.Get("SOAPAction") != null;
                string newTransactionId = string.Empty;
                try
                {
                    if (!isSoap && !string.IsNullOrEmpty(databaseName))
                    {
                        var document = await _discoveryDocumentProvider.GetDiscoveryDocumentAsync(default);
                        // The discovery document decides which header pair, standard or custom, is
                        // used for injection and for the later WWW-Authenticate check.
                        protocolInfo = ProtocolInfo.Get(MapProtocolType(document.ProtocolType));

                        // A file token takes precedence; anonymous impersonation is used only when
                        // no file token was given and user credentials are not enforced.
                        if (fileToken != null)
                        {
                            accessToken = GetAccessTokenUsingFileToken(fileToken, fileId, databaseName);
                        }
                        else if (!_applicationState.EnforceUserCredentials)
                        {
                            accessToken = GetAccessTokenForAnonymousAccess(databaseName, document);
                        }
                    }

                    if (!string.IsNullOrEmpty(accessToken))
                    {
                        // Injects token into request headers
                        context.Request.Headers[protocolInfo.AuthorizationHeader] = BearerToken.Build(accessToken);

                        if (fileToken != null)
                        {
                            // A transaction is opened only for file-token downloads, covering the
                            // single requested file id.
                            newTransactionId = vaultServer.BeginTransaction(new []{ fileId }, false);
                        }
                    }

                    await next(context);

                    if (!string.IsNullOrEmpty(newTransactionId))
                    {
                        var contextException = context.Features.Get<ContextResponseException>();
                        // A WWW-Authenticate header means the token was rejected, so the
                        // transaction is deleted from storage rather than rolled back. A recorded
                        // response exception causes a rollback, and otherwise the transaction is
                        // committed.
                        if (context.Response.Headers.Get(protocolInfo.WwwAuthenticateHeader) != null)
                        {
                            _transactionsStorage.DeleteTransaction(newTransactionId);
                        }
                        else if (contextException != null)
                        {
                            vaultServer.RollbackTransaction(newTransactionId);
                        }
                        else
                        {
                            vaultServer.CommitTransaction(newTransactionId);
                        }
                    }
                }
                catch (SoapFaultException e)
                {
                    // Failures in token acquisition, the downstream pipeline or transaction
                    // handling are reported through VaultServer, with the fault's own status or
                    // 500 for any other exception.
                    vaultServer.SendErrorAndStop(e.Message, e.Status, e.StackTrace);
                }
                catch (Exception e)
                {
                    vaultServer.SendErrorAndStop(e.Message, System.Net.HttpStatusCode.InternalServerError, e.StackTrace);
                }
            }
            else
            {
                // Non-GET requests without a token stop here with the protocol's unauthorized
                // status and a Bearer invalid_request challenge; next is not called.
                context.Response.StatusCode = protocolInfo.UnauthorizedStatusCode;
                context.Response.Headers.Add(protocolInfo.WwwAuthenticateHeader, "Bearer error=\"invalid_request\", error_description=\"Access token is missing\"");
                return;
            }
        }
        else
        {
            await next(context);
        }
    }

    private static bool IsServiceRequest(string httpMethod) => HttpMethods.IsOptions(httpMethod) || HttpMethods.IsConnect(httpMethod) || HttpMethods.IsTrace(httpMethod);
    
    private static bool HasStandardAuthorization(IHeaderDictionary requestHeaders)
    {
        string authHeader = requestHeaders.Get(ProtocolInfo.Standard.AuthorizationHeader);
        return !string.IsNullOrEmpty(authHeader);
    }

    /// <summary>
    /// The custom header is checked first, and a bearer token there selects Custom. Otherwise a
    /// bearer token in the standard Authorization header keeps Standard, while a non-bearer value
    /// there switches to Custom. With neither header the protocol stays Standard.
    /// </summary>
    private static (string accessToken, ProtocolInfo protocol) GetAuthenticationInfo(IHeaderDictionary requestHeaders)
    {
        ProtocolType protocolType = ProtocolType.Standard;

        // Analyzing of the 'Authorization' headers
        if (!BearerToken.TryParse(requestHeaders.Get(ProtocolInfo.Custom.AuthorizationHeader), out string accessToken))
        {
            string authHeader = requestHeaders.Get(ProtocolInfo.Standard.AuthorizationHeader);
            if (!string.IsNullOrEmpty(authHeader) && !BearerToken.TryParse(authHeader, out accessToken))
                protocolType = ProtocolType.Custom;
        }
        else
            protocolType = ProtocolType.Custom;

        var protocolInfo = ProtocolInfo.Get(protocolType);
        return (accessToken, protocolInfo);
    }

    /// <summary>
    /// Requests a token for the configured vault login in the given database from the discovery
    /// document's token endpoint, so anonymous GETs act as that login.
    /// </summary>
    private string GetAccessTokenForAnonymousAccess(string databaseName, DiscoveryDocument document)
    {
        var loginName = _applicationState.VaultLoginName;
        var tokenProvider = TokenProviderFactory.CreateImpersonateTokenProvider(
            document.TokenEndpoint, loginName, databaseName);
        string accessToken = tokenProvider.GetAccessToken();
        return accessToken;
    }

    private string GetAccessTokenUsingFileToken(string fileToken, string fileId, string databaseName)
    {
        // Without a file id there is nothing to check the file token against, so no token is
        // returned and the request continues without one.
        if(string.IsNullOrEmpty(fileId)) return null;
        
        var fileParams = new FileDownloadParameters { 
            fileId = fileId , 
            dbName = databaseName
        };
        var loginName = _applicationState.VaultLoginName;
        // The broker targets the Innovator server URL resolved earlier in InvokeAsync and is
        // disposed after the single validation call.
        using var authenticationBroker = _authenticationBrokerFactory.CreateBroker(_innovatorServerUrl, null,
            OAuthAuthenticatorFactory.CreateImpersonateAuthenticator(loginName, databaseName, null));
        // Exchanges the file token, checked against the file id and database, for an access token.
        string token = authenticationBroker.ValidateFileDownloadTokenAndPromoteAccessToken(fileToken, fileParams);
        return token;
    }

    /// <summary>
    /// Converts between the two ProtocolType enums by member name; Enum.Parse throws if the name
    /// has no counterpart.
    /// </summary>
    private static ProtocolType MapProtocolType(IOM.OAuth.ProtocolType protocolType) => 
        Enum.Parse<ProtocolType>(protocolType.ToString());
}
