/*
 * Starts a server without any licence pass and checks what it answers before it is licensed: the
 * database list, the bearer-token gate on InnovatorServer.aspx, and the licence refusal on
 * License.aspx. Each test builds and disposes its own host.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.ArasServer;

[Collection(nameof(InnovatorServerHost))]
public class ServerStartTests
{
    /// <summary>
    /// Builds an ApplyAML SOAP request that gets all Users; with a null token it carries no
    /// Authorization header.
    /// </summary>
    private static HttpRequestMessage SoapRequest(string token)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "/InnovatorServer.aspx")
        {
            Content = new StringContent("<AML><Item type=\"User\" action=\"get\"/></AML>", Encoding.UTF8, "text/xml"),
        };
        request.Headers.Add("SOAPACTION", "ApplyAML");
        if (token != null)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        return request;
    }

    /// <summary>
    /// The same Fault lookup as LoginTests.FaultString, starting from the raw response text.
    /// </summary>
    private static string FaultString(string response)
    {
        var document = new XmlDocument();
        document.LoadXml(response);
        return document.SelectSingleNode("//*[local-name()='Fault']/faultstring")?.InnerText;
    }

    [Fact]
    public async Task DBList_ListsTheConfiguredDatabase()
    {
        using var server = new InnovatorServerHost();
        var document = new XmlDocument();
        document.LoadXml(await server.Client.GetStringAsync("/DBList.aspx"));
        // The DB element of the database list names the configured database in its id attribute.
        Assert.Equal("Backend", document.SelectSingleNode("/DBList/DB/@id")?.Value);
    }

    [Fact]
    public async Task InnovatorServer_WithoutToken_IsUnauthorized_AndWithAToken_EndsAtTheLicenceRefusal()
    {
        using var server = new InnovatorServerHost();
        // Without a token the request is stopped with 401 before any SOAP handling.
        var anonymous = await server.Client.SendAsync(SoapRequest(null));
        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);

        // With a token the request gets past authentication and reaches the database step, which
        // then fails.
        var signedIn = await server.Client.SendAsync(SoapRequest(server.CreateToken("Backend")));
        // The token (audience Innovator, as 013 issues it) is accepted; the database step refuses.
        Assert.Equal("The Database is not available:The feature 'Aras.Framework' is not licensed.", FaultString(await signedIn.Content.ReadAsStringAsync()));
    }

    [Fact]
    public async Task License_AnswersTheLicenceRefusal()
    {
        using var server = new InnovatorServerHost();
        Assert.Equal("The feature 'Aras.Framework' is not licensed.", FaultString(await server.Client.GetStringAsync("/License.aspx")));
    }
}
