/*
 * Holds helpers that other server tests call. FaultString reads a SOAP fault's text, and
 * Authenticate posts to Authenticate.aspx with a service token and with the user and password hash
 * as headers. One test checks that an unknown user is refused both by Authenticate.aspx and by
 * ValidateUser.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.ArasServer;

/// <summary>
/// Tests in the InnovatorServerHost collection run one at a time, not in parallel.
/// </summary>
[Collection(nameof(InnovatorServerHost))]
public class LoginTests
{
    /// <summary>
    /// Matches Fault in any namespace by its local name and returns null when the reply holds no
    /// fault, which callers treat as success.
    /// </summary>
    internal static string FaultString(XmlDocument reply) => reply.SelectSingleNode("//*[local-name()='Fault']/faultstring")?.InnerText;

    /// <summary>Authenticate.aspx as the OAuth server (013) calls it: its service token, the user and the password hash in headers.</summary>
    internal static async Task<XmlDocument> Authenticate(InnovatorServerHost server, string user, string passwordHash)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, "/Authenticate.aspx");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", server.CreateToken("Backend", "admin", "InnovatorServer:Authenticate"));
        request.Headers.Add("AUTHUSER", user);
        request.Headers.Add("AUTHPASSWORD", passwordHash);
        request.Headers.Add("DATABASE", "Backend");
        using var response = await server.Client.SendAsync(request);
        var reply = new XmlDocument();
        // LoadXml throws if the reply is not XML, so a non-XML answer fails the caller here.
        reply.LoadXml(await response.Content.ReadAsStringAsync());
        return reply;
    }

    [Fact]
    public async Task AnUnknownUser_IsRefusedByAuthenticate_AndAtTheServer()
    {
        using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);

        var authenticate = await Authenticate(server, "nobody", "21232f297a57a5a743894a0e4a801fc3");
        var validateUser = await server.SendSoapAsync("ValidateUser", "<Item/>", "nobody");

        Assert.Equal("Authentication failed for nobody.", FaultString(authenticate));
        Assert.Equal("Authentication failed for nobody.", FaultString(validateUser));
    }
}
