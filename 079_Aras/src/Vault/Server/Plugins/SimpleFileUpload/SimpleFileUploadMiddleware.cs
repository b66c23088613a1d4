/*
 * Handles POST requests whose last path segment equals the configured endpoint name and turns the
 * raw body into a Vault ApplyAML file upload. For such a request, the caller's API key or JWT is
 * first exchanged at CWS for a vault access token, which replaces the caller's authorization
 * header. The request is then rewritten into a form carrying File-creation AML and aimed at
 * VaultServer.aspx beside the endpoint. The downstream reply is captured in a MemoryStream. On a
 * 200 reply, its XML is replaced with JSON holding the new file id or an error, and the original
 * body stream is restored. Any other request goes straight to the next middleware.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Aras.ConfigurableWebServices.Authentication;
using Aras.ConfigurableWebServices.Models;
using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions;
using Aras.OAuth.Model;
using ProtocolInfo = Aras.OAuth.Model.ProtocolInfo;
using ProtocolType = Aras.OAuth.Model.ProtocolType;
using Aras.Vault.Server.Plugins.Abstractions;
using Aras.Vault.Server.Plugins.SimpleFileUpload.Extensions;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml;
using System.Security;
using System.Globalization;

namespace Aras.Vault.Server.Plugins.SimpleFileUpload
{
  internal class SimpleFileUploadMiddleware : IMiddleware
  {
    /// <summary>
    /// Query-string keys read when the request is rewritten; without file_id a fresh id is
    /// generated.
    /// </summary>
    private const string fileIdParameterName = "file_id";
    private const string fileNameParameterName = "file_name";
    private readonly PluginOptions _pluginOptions;

    private readonly IInnovatorServerUrlProvider _innovatorServerUrlProvider;
    private readonly IDiscoveryDocumentProvider _discoveryDocumentProvider;
    private readonly ITokenProviderFactory _tokenProviderFactory;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IApiKeySourceHeadersScanner _apiKeySourceHeadersScanner;
    private readonly ILogger _logger;
    private readonly JwtSecurityTokenHandler _jwtSecurityTokenHandler;
    /// <summary>
    /// Last path segment that marks an upload request, compared ignoring case; with default options
    /// it is File.
    /// </summary>
    private readonly string _endpointSegment;

    public SimpleFileUploadMiddleware(
      IOptions<PluginOptions> pluginOptionsConfig,
      IInnovatorServerUrlProvider innovatorServerUrlProvider,
      IDiscoveryDocumentProvider discoveryDocumentProvider,
      ITokenProviderFactory tokenProviderFactory,
      IHttpClientFactory httpClientFactory,
      IApiKeySourceHeadersScanner apiKeySourceHeadersScanner,
      ILogger<SimpleFileUploadMiddleware> logger)
    {
      _pluginOptions = pluginOptionsConfig.Value;
      _innovatorServerUrlProvider = innovatorServerUrlProvider;
      _discoveryDocumentProvider = discoveryDocumentProvider;
      _tokenProviderFactory = tokenProviderFactory;
      _httpClientFactory = httpClientFactory;
      _logger = logger;

      _jwtSecurityTokenHandler = new JwtSecurityTokenHandler();
      _endpointSegment = _pluginOptions.SfurEndpointName;
      _logger.NotifyConfiguredEndpoint(_endpointSegment);

      _apiKeySourceHeadersScanner = apiKeySourceHeadersScanner;
    }

    /// <summary>
    /// An HttpRequestException carries a status, either 400 for a malformed caller token or the 4xx
    /// returned by CWS, and that status becomes the response (500 if it has none). Any other
    /// exception is logged and rethrown to outer handlers.
    /// </summary>
    public async Task InvokeAsync(HttpContext context, RequestDelegate next)
    {
      HttpRequest request = context.Request;
      (string pathBeforeLastSegment, string lastSegment) = SplitPathForLastSegment(request.Path);

      if (IsSimpleFileUpload(request.Method, lastSegment, _endpointSegment))
      {
        _logger.SFURequestReceived(request.QueryString);
        try
        {
          await HandleSimpleFileUploadAsync(context, next, pathBeforeLastSegment);
        }
        catch (HttpRequestException httpRequestException)
        {
          _logger.NotifyResponseError(httpRequestException.Message);

          await PrepareExceptionResponseAsync(
             context.Response,
             httpRequestException.Message,
             (int)(httpRequestException.StatusCode ?? HttpStatusCode.InternalServerError));
        }
        catch (Exception ex)
        {
          _logger.NotifyResponseError(ex.Message);
          throw;
        }
      }
      else
      {
        await next(context);
      }
    }

    /// <summary>
    /// Order matters here. The vault token goes into the header before the request is rewritten and
    /// passed on. The body is also swapped for a MemoryStream before next runs, so the Vault's
    /// reply is captured and can be replaced instead of going straight to the client.
    /// </summary>
    private async Task HandleSimpleFileUploadAsync(HttpContext context, RequestDelegate next, string pathBeforeLastSegment)
    {
      await SetVaultAccessTokenAsync(context);

      HttpResponse response = context.Response;
      Stream originalResponseBody = response.Body;
      context.Response.Body = new MemoryStream();

      ModifyRequestForSimpleFileUpload(context.Request, pathBeforeLastSegment);

      await next(context);

      await HandleResponseAsync(context, originalResponseBody);
    }

    /// <summary>
    /// Writes the vault token as a Bearer value into the same header the caller authenticated with,
    /// standard or custom. A token that is not a readable JWT raises ArgumentException, which
    /// InvokeAsync logs and rethrows.
    /// </summary>
    private async Task SetVaultAccessTokenAsync(HttpContext context)
    {
      CwsFileUploadTokenRequestData cwsRequestData = GetCwsRequestDataFromHeaders(
        context.Request.Headers,
        out string requestAuthorizationHeader);

      string vaultAccessToken = await GetAccessTokenFromCWSAsync(cwsRequestData);

      if (!_jwtSecurityTokenHandler.CanReadToken(vaultAccessToken))
        throw new ArgumentException("The access token received from CWS is not well-formed");

      context.Request.Headers[requestAuthorizationHeader] = BearerToken.Build(vaultAccessToken);
    }

    private async Task HandleResponseAsync(HttpContext context, Stream originalBodyStream)
    {
      HttpResponse response = context.Response;
      if (response.StatusCode == 200)
      {
        string responseBody = await GetBodyAsStringAsync(response.Body);

        // On a SOAP fault or an unparsable reply, fileId holds the fault or exception text and the
        // status becomes 500. FillResponseData then puts that text in error_string.
        if (!TryGetFileId(responseBody, out string fileId))
        {
          response.StatusCode = 500;
          _logger.NotifyResponseError(fileId);
        }

        // The callback reads Response.Body.Length while Body is still the buffer. The response
        // starts during the copy below, before the original stream is restored, so the length is
        // that of the JSON.
        context.Response.OnStarting(state =>
        {
          var httpContext = (HttpContext)state;
          httpContext.Response.ContentType = "application/json";
          httpContext.Response.ContentLength = httpContext.Response.Body.Length;
          return Task.CompletedTask;
        }, context);

        await PutResponseDataToOriginalResponseStream(FillResponseData(fileId, response.StatusCode), response.Body, originalBodyStream);
      }
      else
      {
        // The downstream write left the buffer positioned at its end, so it is rewound before
        // copying.
        response.Body.Seek(0, SeekOrigin.Begin);
        await response.Body.CopyToAsync(originalBodyStream);
      }

      // Restores the client stream, so nothing written after this lands in the discarded buffer.
      response.Body = originalBodyStream;
    }

    /// <summary>
    /// An API key found by the scanner supplies both the database and the credential and keeps the
    /// standard protocol. Otherwise the caller's bearer JWT is used, with the database read from
    /// its claims. The out value names the header that SetVaultAccessTokenAsync overwrites.
    /// </summary>
    private CwsFileUploadTokenRequestData GetCwsRequestDataFromHeaders(IHeaderDictionary requestHeaders, out string requestAuthorizationHeader)
    {
      CwsFileUploadTokenRequestData cwsRequestData;
      var protocolInfo = ProtocolInfo.Standard;
      ApiKey? apiKey = ApiKey.TryParse(_apiKeySourceHeadersScanner.GetApiKeySource(requestHeaders));
      if (apiKey is not null)
      {
        cwsRequestData = new CwsFileUploadTokenRequestData
        {
          DbName = apiKey.Database,
          AccessToken = apiKey.ToString()
        };
        _logger.CwsRequestDataSource("API Key");
      }
      else
      {
        (string accessToken, protocolInfo) = GetAuthenticationInfoFromRequest(requestHeaders);

        // A token that is not a JWT is treated as a client error and reaches the caller as 400
        // through InvokeAsync.
        if (!_jwtSecurityTokenHandler.CanReadToken(accessToken))
          throw new HttpRequestException("The access token is not well-formed", null, HttpStatusCode.BadRequest);

        cwsRequestData = new CwsFileUploadTokenRequestData
        {
          DbName = GetDbNameFromJwt(accessToken),
          AccessToken = accessToken
        };
        _logger.CwsRequestDataSource("Access Token");
      }

      requestAuthorizationHeader = protocolInfo.AuthorizationHeader;
      return cwsRequestData;
    }

    /// <summary>
    /// The custom protocol's header is checked first; a parsable bearer token there selects the
    /// custom protocol. Otherwise the standard authorization header is consulted.
    /// </summary>
    private static (string accessToken, ProtocolInfo protocolInfo) GetAuthenticationInfoFromRequest(IHeaderDictionary requestHeaders)
    {
      var protocolType = ProtocolType.Standard;

      if (!BearerToken.TryParse(requestHeaders[ProtocolInfo.Custom.AuthorizationHeader], out string accessToken))
      {
        var responseAuthorizationHeader = requestHeaders[ProtocolInfo.Standard.AuthorizationHeader];
        if (!string.IsNullOrEmpty(responseAuthorizationHeader) && !BearerToken.TryParse(responseAuthorizationHeader, out accessToken))
        {
          protocolType = ProtocolType.Custom;
        }
      }
      else
      {
        protocolType = ProtocolType.Custom;
      }

      var protocolInfo = ProtocolInfo.Get(protocolType);

      return (accessToken, protocolInfo);
    }

    /// <summary>
    /// Builds the CWS endpoint by cutting the last path segment off the server URL, so a path
    /// /app/Server/x.aspx loses its 6-character x.aspx and becomes /app/Server/ws/$token. The
    /// caller's data is posted as JSON under an impersonation token for the configured user in the
    /// caller's database.
    /// </summary>
    private async Task<string> GetAccessTokenFromCWSAsync(CwsFileUploadTokenRequestData cwsRequestData)
    {
      Uri innovatorServerUrl = _innovatorServerUrlProvider.GetInnovatorServerUrl();
      string[] innovatorServerUriSegments = innovatorServerUrl.Segments;
      int lastRtrimIndex = innovatorServerUriSegments[^1].Length;
      // GetLeftPart drops any query or fragment, so the slice removes only the final segment.
      string cutUrlPath = innovatorServerUrl.GetLeftPart(UriPartial.Path)[..^lastRtrimIndex];

      var cwsRequestUrl = new Uri(cutUrlPath + "ws/$token");
      var adminAccessToken = await GetAccessTokenForUserAsync(_pluginOptions.UserAllowedToRequestAccessToken, cwsRequestData.DbName!);

      using var requestMessage = new HttpRequestMessage(HttpMethod.Post, cwsRequestUrl);

      requestMessage.Headers.Add("Authorization", BearerToken.Build(adminAccessToken));
      requestMessage.Content = JsonContent.Create(cwsRequestData);

      using HttpClient httpClient = _httpClientFactory.CreateClient("Aras.CWS.HttpClient");
      HttpResponseMessage response = await httpClient.SendAsync(requestMessage);

      await CheckIfResponseStatusCodeIsNotOkAsync(response);

      var responseData = JsonSerializer.Deserialize<CwsFileUploadTokenResponseData>(await response.Content.ReadAsStringAsync());

      return responseData?.VaultAccessToken;
    }

    /// <summary>
    /// A 4xx from CWS is rethrown with its body text and status, so a 403 reaches the caller as
    /// 403. Any other status that is not 200, such as 502, becomes InvalidOperationException and
    /// propagates.
    /// </summary>
    private static async Task CheckIfResponseStatusCodeIsNotOkAsync(HttpResponseMessage response)
    {
      HttpStatusCode statusCode = response.StatusCode;

      if ((int)statusCode >= 400 && (int)statusCode < 500)
        throw new HttpRequestException(await response.Content.ReadAsStringAsync().ConfigureAwait(false), null, response.StatusCode);

      if (response.StatusCode != HttpStatusCode.OK)
        throw new InvalidOperationException("Create access_token request to CWS returned an error");
    }

    /// <summary>
    /// Impersonates the given user, by default vadmin, at the token endpoint taken from the
    /// discovery document.
    /// </summary>
    private async Task<string> GetAccessTokenForUserAsync(string userName, string databaseName)
    {
      DiscoveryDocument discoveryDocument = await _discoveryDocumentProvider.GetDiscoveryDocumentAsync();
      ITokenProvider tokenProvider = _tokenProviderFactory.CreateImpersonateTokenProvider(discoveryDocument.TokenEndpoint, userName, databaseName);

      return await tokenProvider.GetAccessTokenAsync();
    }

    /// <summary>
    /// Both comparisons ignore case, so a post to /v/file/ matches the default File endpoint,
    /// because trailing slashes are trimmed earlier.
    /// </summary>
    private static bool IsSimpleFileUpload(string requestMethod, string lastSegment, string endpointSegment)
    {
      return string.Equals(requestMethod, "POST", StringComparison.OrdinalIgnoreCase)
        && string.Equals(lastSegment, endpointSegment, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Nodes are matched by local-name, so any SOAP namespace prefix works. A Fault gives false
    /// with its faultstring in fileId. A File item under Result gives true with its id. A parse
    /// error gives false with the exception message, and any other XML gives false with an empty
    /// fileId.
    /// </summary>
    private static bool TryGetFileId(string body, out string fileId)
    {
      fileId = string.Empty;
      try
      {
        var xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(body);
        XmlNode faultNode = xmlDoc.SelectSingleNode("*[local-name()='Envelope']/*[local-name()='Body']/*[local-name()='Fault']");
        if (faultNode != null)
        {
          fileId = faultNode.SelectSingleNode("faultstring")!.InnerText;
          return false;
        }

        XmlNode leanCommitNode = xmlDoc.SelectSingleNode("*[local-name()='Envelope']/*[local-name()='Body']/Result/Item[@type=\"File\"]");
        if (leanCommitNode != null)
        {
          fileId = ((XmlElement)leanCommitNode).GetAttribute("id");
          return true;
        }
      }
      catch(Exception ex)
      {
        fileId = ex.Message;
      }
      return false;
    }

    /// <summary>
    /// The form's XMLdata holds an add-File AML item whose id equals the uploaded part's form name,
    /// and its SoapAction is ApplyAML. With no file_id, a new GUID written as 32 uppercase hex
    /// digits is used. Both the id and the name are XML-escaped before they are embedded. The
    /// FormFile spans bodyLength bytes from the start of the raw body.
    /// </summary>
    private static IFormCollection GetFormWithFileItemCreationAml(Stream body, long bodyLength, string fileName, string fileId)
    {
      fileId = string.IsNullOrEmpty(fileId)
        ? Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture).ToUpper(CultureInfo.InvariantCulture)
        : SecurityElement.Escape(fileId);
      fileName = SecurityElement.Escape(fileName);

      var xmlBodySb = new StringBuilder();
      xmlBodySb.AppendFormat(CultureInfo.InvariantCulture, @"<Item type=""File"" action=""add"" id=""{0}"">
						<filename>{1}</filename>
					</Item>", fileId, fileName);

      Dictionary<string, Microsoft.Extensions.Primitives.StringValues> formParameters = new Dictionary<string, Microsoft.Extensions.Primitives.StringValues> {
        { "XMLdata", $"<AML>{xmlBodySb}</AML>" },
        { "SoapAction", "ApplyAML" }
      };

      FormFileCollection formFiles = new FormFileCollection {
        new FormFile(body, 0, bodyLength, fileId, fileName)
      };

      return new FormCollection(formParameters, formFiles);
    }

    /// <summary>
    /// The message is written as the body only when it is non-empty; otherwise just the status is
    /// set.
    /// </summary>
    internal virtual async Task PrepareExceptionResponseAsync(HttpResponse response, string message, int statusCode)
    {
      response.StatusCode = statusCode;
      if(!string.IsNullOrEmpty(message))
       await response.WriteAsync(message).ConfigureAwait(false);
    }

    /// <summary>
    /// Rewinds the buffer and decodes all of its bytes as UTF-8; the buffer's Length sets the read
    /// size.
    /// </summary>
    private static async Task<string> GetBodyAsStringAsync(Stream body)
    {
      var bodyAsBytes = new byte[body.Length];
      body.Seek(0, SeekOrigin.Begin);
      await body.ReadAsync(bodyAsBytes, 0, (int)body.Length);
      return Encoding.UTF8.GetString(bodyAsBytes);
    }

    /// <summary>
    /// Truncating first discards the Vault's XML, so the buffer holds only the JSON, which is then
    /// rewound and copied to the client stream.
    /// </summary>
    private static async Task PutResponseDataToOriginalResponseStream(ResponseData responseData, Stream newBodyStream, Stream originalBodyStream)
    {
      string json = JsonSerializer.Serialize(responseData);

      newBodyStream.SetLength(0);
      await newBodyStream.WriteAsync(Encoding.UTF8.GetBytes(json), 0, json.Length);
      newBodyStream.Seek(0, SeekOrigin.Begin);
      await newBodyStream.CopyToAsync(originalBodyStream);
    }

    /// <summary>
    /// Example: /v/upload/File/ is trimmed to /v/upload/File, split at index 9, and gives
    /// /v/upload/ and File. A path of just / trims to empty; LastIndexOf returns -1, and both parts
    /// come back empty.
    /// </summary>
    private static (string, string) SplitPathForLastSegment(PathString path)
    {
      if (!path.HasValue)
      {
        return (string.Empty, string.Empty);
      }

      var trimmed = path.Value!.TrimEnd('/');

      int lastSegmentStartIndex = trimmed.LastIndexOf('/');

      string afterThePreviousLastSegment = trimmed.Substring(0, lastSegmentStartIndex + 1);
      string lastSegment = trimmed.Substring(lastSegmentStartIndex + 1);

      return (afterThePreviousLastSegment, lastSegment);
    }

    /// <summary>
    /// Takes the first claim typed database, ignoring case, or null when there is none, which
    /// leaves DbName null.
    /// </summary>
    private string GetDbNameFromJwt(string token) => _jwtSecurityTokenHandler.ReadJwtToken(token).Claims
      .FirstOrDefault(c => c.Type.Equals("database", StringComparison.OrdinalIgnoreCase))?.Value;

    /// <summary>
    /// EnableBuffering makes the body seekable, so the FormFile built over it can be read later.
    /// Assigning Form lets downstream code read these fields instead of parsing the raw body. The
    /// path keeps its parent and targets VaultServer.aspx, so /v/File becomes /v/VaultServer.aspx.
    /// A request without Content-Length throws at .Value.
    /// </summary>
    private static void ModifyRequestForSimpleFileUpload(HttpRequest request, string pathBeforeLastSegment)
    {
      string fileId = (string)request.Query[fileIdParameterName];
      string fileName = (string)request.Query[fileNameParameterName];
      long bodyLength = request.ContentLength!.Value;

      request.EnableBuffering();

      request.Form = GetFormWithFileItemCreationAml(request.Body, bodyLength, fileName, fileId);

      request.Path = pathBeforeLastSegment + "VaultServer.aspx";
    }

    /// <summary>
    /// When a failed parse has forced the status to 500, the same string lands in error_string
    /// instead of file_id.
    /// </summary>
    private static ResponseData FillResponseData(string responseString, int statusCode)
    {
      ResponseData responseData = new();
      if (statusCode == 200)
      {
        responseData.FileId = responseString;
      }
      else
      {
        responseData.ErrorString = responseString;
      }
      return responseData;
    }
  }
}
