using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Aras.Mediator;
using Aras.Server.ConfigurableWebServices.Authentication;
using Aras.Server.Core;
using Backend.Tests.Support;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Backend.Tests.ConfigurableWebServices
{
    /// <summary>
    /// Configurable web service requests that carry an API key, sent to the server as its own
    /// Program composes it, on a database made from the shipped schema: the web services parts and
    /// orders, and one key of parts whose user is parts_client.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class ApiKeyTests
    {
        private const string PartsKeySecret = "0123456789abcdefghijABCDEFGHIJkl";

        private static string Key(string secret) => "APIKEY_" + Base64UrlEncoder.Encode("Backend." + secret);

        /// <summary>The server, on a database with the web services parts and orders and a key of parts.</summary>
        private static InnovatorServerHost WebServicesWithAKey()
        {
            var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            server.Database.ExecuteSQL(
                @"INSERT INTO [innovator].[CWS_WEBSERVICE] ([ID], [ENDPOINT_NAME]) VALUES ('B1C2D3E4F5A6B7C8D9E0F1A2B3C4D5E6', @parts), ('C1C2D3E4F5A6B7C8D9E0F1A2B3C4D5E6', @orders);
INSERT INTO [innovator].[USER] ([ID], [LOGIN_NAME], [PASSWORD], [LOGON_ENABLED]) VALUES ('D1C2D3E4F5A6B7C8D9E0F1A2B3C4D5E6', @user, @password, '1');
INSERT INTO [innovator].[CWS_APIKEY] ([ID], [SOURCE_ID], [NAME], [APIKEY], [KEY_USER], [SCOPE]) VALUES ('E1C2D3E4F5A6B7C8D9E0F1A2B3C4D5E6', 'B1C2D3E4F5A6B7C8D9E0F1A2B3C4D5E6', @name, @apiKey, 'D1C2D3E4F5A6B7C8D9E0F1A2B3C4D5E6', @scope);",
                new InnovatorDBCommandParameterCollection
                {
                    { "@parts", InnovatorDataType.String, "parts" },
                    { "@orders", InnovatorDataType.String, "orders" },
                    { "@user", InnovatorDataType.String, "parts_client" },
                    { "@password", InnovatorDataType.String, "0f1e2d3c4b5a69788796a5b4c3d2e1f0" },
                    { "@name", InnovatorDataType.String, "client" },
                    { "@apiKey", InnovatorDataType.String, Key(PartsKeySecret) },
                    { "@scope", InnovatorDataType.String, "sysOverrides" },
                });
            return server;
        }

        private static HttpRequestMessage ServiceRequest(string webService, string authorization)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, $"/ws/{webService}/v1/");
            if (authorization != null)
            {
                request.Headers.TryAddWithoutValidation("Authorization", authorization);
            }

            return request;
        }

        [Fact]
        public async Task ARequestWithoutAKey_OrWithAMalformedOne_IsRefused()
        {
            using var server = WebServicesWithAKey();

            Assert.Equal(HttpStatusCode.Unauthorized, (await server.Client.SendAsync(ServiceRequest("parts", null))).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await server.Client.SendAsync(ServiceRequest("parts", "apikey not-a-key"))).StatusCode);
        }

        /// <summary>
        /// What a key's request is signed in with, asked of the server's own handlers in a request's
        /// scope; the test makes what the database initialisation makes for them (which needs the
        /// get engine's caches): the protection token and the token protected function of cws_ApiKey.
        /// </summary>
        [Fact]
        public void AKeyOfTheWebService_GivesItsUser_TheUsersPassword_AndTheKeysScope_AndNoUserElsewhere()
        {
            using var server = WebServicesWithAKey();
            server.Database.ExecuteSQL("CREATE FUNCTION [protected].[getProtectionToken]() RETURNS CHAR(32) AS BEGIN RETURN 'C7E1B1A0F2D34C0B9E8A6D5F4B3A2910' END");
            server.Database.ExecuteSQL("CREATE " + new TokenProtectedFunction("CWS_APIKEY").ToSqlNotation());
            using var scope = server.Services.GetRequiredService<IServiceScopeFactory>().CreateScope();
            scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
            scope.ServiceProvider.GetRequiredService<IDatabase>().InitDataBase(scope.ServiceProvider.GetRequiredService<IInnovatorContext>(), "Backend");
            var actionProcessor = scope.ServiceProvider.GetRequiredService<IActionProcessor>();

            Assert.Equal("parts_client", actionProcessor.Process(new GetUsernameByApiKey(Key(PartsKeySecret), "parts")));
            Assert.Equal("0f1e2d3c4b5a69788796a5b4c3d2e1f0", actionProcessor.Process(new GetUserPassword("parts_client")));
            Assert.Equal("sysOverrides", actionProcessor.Process(new GetScopeByApiKey(Key(PartsKeySecret))));
            Assert.Null(actionProcessor.Process(new GetUsernameByApiKey(Key(PartsKeySecret), "orders")));
            Assert.Null(actionProcessor.Process(new GetUsernameByApiKey(Key("ZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZ"), "parts")));
        }
    }
}
