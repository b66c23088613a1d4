/*
 * Checks the administrator's session on a server given the framework licence pass. ValidateUser
 * opens the session and writes an ACTIVEUSER row, Logoff removes it, GetIdentityList and
 * Authenticate.aspx answer for the administrator, and the authentication broker issues a download
 * token that the vault side redeems once. Each test starts its own host, so rows and tokens never
 * carry over, and VaultBroker speaks the SOAP form used by the vault's broker client.
 */
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.ArasServer;

[Collection(nameof(InnovatorServerHost))]
public class SessionTests
{
    /// <summary>
    /// The id the server answers for the administrator.
    /// </summary>
    private const string AdminId = "D68C7DF86C60B72BC4B739644881A3B6";
    /// <summary>
    /// The file id inserted into FILE so the broker can issue a token for it.
    /// </summary>
    private const string FileId = "A1B2C3D4E5F60718293A4B5C6D7E8F90";

    /// <summary>
    /// With no path, the text of the whole Result element is read; otherwise the text of the named
    /// child.
    /// </summary>
    private static string Result(XmlDocument reply, string path = null) => reply.SelectSingleNode("//Result" + (path == null ? string.Empty : "/" + path))?.InnerText;

    private static int ActiveUsers(InnovatorServerHost server)
    {
        // Counts the administrator's ACTIVEUSER rows: one while the session is open, none after
        // Logoff.
        using var rows = server.Database.ExecuteSelectCommand("SELECT COUNT(*) FROM [innovator].[ACTIVEUSER] WHERE [USER_ID] = '" + AdminId + "'");
        return System.Convert.ToInt32(rows[0]);
    }

    [Fact]
    public async Task ValidateUser_OpensASessionOfTheShippedAdministrator_AndLogoffEndsIt()
    {
        using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);

        // ValidateUser is sent before the row count, which must see the open session.
        var reply = await server.SendSoapAsync("ValidateUser", "<Item/>");
        var activeWhileLoggedOn = ActiveUsers(server);
        var logoff = await server.SendSoapAsync("Logoff", "<logoff skip_unlock=\"1\"/>");

        Assert.True(LoginTests.FaultString(reply) == null, LoginTests.FaultString(reply));
        Assert.Equal(AdminId, Result(reply, "id"));
        Assert.Equal("admin", Result(reply, "login_name"));
        Assert.Equal("admin", Result(reply, "user_type"));
        Assert.Equal("Backend", Result(reply, "database"));
        // The answer names MD5 as the password hash algorithm, matching the hashes that clients
        // send.
        Assert.Equal("MD5", Result(reply, "password_hash_algorithm"));
        Assert.Equal(1, activeWhileLoggedOn);
        Assert.Equal("OK", Result(logoff));
        Assert.Equal(0, ActiveUsers(server));
    }

    [Fact]
    public async Task GetIdentityList_AnswersTheAdministratorsIdentities()
    {
        using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);

        // The action is given in lower case and is still accepted; the answer is a comma-separated
        // list of ids, sorted below because their order is not checked.
        var identities = Result(await server.SendSoapAsync("getidentitylist", "<Item/>")).Split(',');

        // Its alias, and World, Administrators and Super User, which hold the alias as a member.
        Assert.Equal(new[] { "6B14D33C4A7D41C188CCF2BC15BD01A3", "735ABAD9FCA8F0EACF031C4FA2B3E9C5", "A73B655731924CD0B027E4F4D5FCC0A9", "DEF00162B4EE45A3121CC1711EC3C692" },
            System.Linq.Enumerable.OrderBy(identities, id => id));
    }

    [Fact]
    public async Task Authenticate_AcceptsTheShippedAdministratorsHashOrPassword_AndRefusesAWrongPassword()
    {
        using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);

        // The hash and the plain password both succeed with an Empty root element; the different
        // hash is refused.
        var hash = await LoginTests.Authenticate(server, "admin", "21232f297a57a5a743894a0e4a801fc3");
        var password = await LoginTests.Authenticate(server, "admin", "admin");
        var wrongPassword = await LoginTests.Authenticate(server, "admin", "0c9669ec677a29edba9daea8a68227df");

        Assert.Equal("Empty", hash.DocumentElement.Name);
        Assert.Equal("Empty", password.DocumentElement.Name);
        Assert.Equal("Authentication failed for admin.", LoginTests.FaultString(wrongPassword));
    }

    /// <summary>The vault's broker client (SOAP 1.1 with the object model's data contract).</summary>
    private static async Task<(int Status, string Body)> VaultBroker(InnovatorServerHost server, string operation, string token)
    {
        // A SOAP 1.1 envelope: the operation element in the service's namespace holds the token
        // and a param, in the data contract namespace, carrying fileId and dbName.
        var envelope = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><" + operation + " xmlns=\"http://tempuri.org/\"><token>" + token
            + "</token><param xmlns:a=\"http://schemas.datacontract.org/2004/07/Aras.AuthenticationBroker\"><a:fileId>" + FileId + "</a:fileId><a:dbName>Backend</a:dbName></param></"
            + operation + "></s:Body></s:Envelope>";
        using var request = new HttpRequestMessage(HttpMethod.Post, "/AuthenticationBroker.asmx") { Content = new StringContent(envelope, System.Text.Encoding.UTF8, "text/xml") };
        // SOAP 1.1 routes by the quoted SOAPAction header, built from the namespace and the
        // operation.
        request.Headers.Add("SOAPAction", "\"http://tempuri.org/" + operation + "\"");
        using var response = await server.Client.SendAsync(request);
        return ((int)response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Broker_GivesTheLoggedOnUserADownloadToken_WhichTheVaultRedeemsOnce()
    {
        using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
        // Only the FILE id is inserted, which is enough for the broker here.
        server.Database.ExecuteSQL("INSERT INTO [innovator].[FILE] ([ID]) VALUES ('" + FileId + "')");
        // Opens the session in which the token request then runs.
        await server.SendSoapAsync("ValidateUser", "<Item/>");

        // As the object model's getFileUrl asks for it, in the logged-on session.
        using var issued = await server.Client.PostAsync("/AuthenticationBroker.asmx/GetFileDownloadToken",
            new StringContent("{\"param\":{\"fileId\":\"" + FileId + "\",\"dbName\":\"Backend\"}}", System.Text.Encoding.UTF8, "application/json"));
        // The broker's JSON answer wraps the token under d.
        var token = Newtonsoft.Json.Linq.JObject.Parse(await issued.Content.ReadAsStringAsync())["d"].ToString();
        var valid = await VaultBroker(server, "ValidateFileDownloadToken", token);
        // The promotion uses the token up before it asks the OAuth server, which this host does not run.
        await VaultBroker(server, "ValidateFileDownloadTokenAndPromoteAccessToken", token);
        // Asked again after the promotion, the same token is refused.
        var redeemed = await VaultBroker(server, "ValidateFileDownloadToken", token);

        // The status is asserted only for the first validation.
        Assert.Equal(200, valid.Status);
        Assert.Contains("The download token is not valid for this file.", redeemed.Body);
    }
}
