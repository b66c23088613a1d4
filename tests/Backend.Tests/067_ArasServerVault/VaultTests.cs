/*
 * Drives the server's vault endpoints over raw HTTP, the way a vault server and the authentication
 * broker's clients send them. Each test instance gets its own server, created in the field
 * initializer and disposed in Dispose, with one File row inserted by the constructor. VaultApply
 * posts AML with the user token, database and an optional VAULTTOKEN header; VaultToken builds
 * that token, and FileName reads a file's name back to show whether an apply took effect. Broker
 * and IssueToken call the AuthenticationBroker endpoint, Broker as a SOAP 1.1 envelope and
 * IssueToken as JSON, so one download token can be issued and then checked.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.ArasServerCore;
using Backend.Tests.Support;
using Microsoft.AspNetCore.WebUtilities;
using Xunit;

namespace Backend.Tests.ServerVault
{
    /// <summary>The server's vault jobs as the vault server and its clients send them to the server.</summary>
    [Collection(nameof(InnovatorServerHost))]
    public sealed class VaultTests : IDisposable
    {
        private const string SystemPermission = "5DCBFD23621BF68173B5FCFD4D04727C";
        private const string FileId = "F0000000000000000000000000000001";
        private const string NewFileId = "F0000000000000000000000000000003";

        /// <summary>
        /// xUnit builds one instance per test, so every test starts from a fresh server and
        /// database.
        /// </summary>
        private readonly InnovatorServerHost _server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);

        public VaultTests()
        {
            GetItemTests.Insert(_server, "FILE", ("ID", FileId), ("CONFIG_ID", FileId), ("FILENAME", "drawing.pdf"), ("PERMISSION_ID", SystemPermission));
        }

        public void Dispose() => _server.Dispose();

        /// <summary>A VAULTTOKEN as a vault server makes it: XOR(guid, time), guid, time, in base64url.</summary>
        private static string VaultToken(bool forged = false)
        {
            // The time is 8 bytes from DateTime.ToBinary and the guid is 16 bytes.
            byte[] time = BitConverter.GetBytes(DateTime.UtcNow.ToBinary());
            byte[] guid = Guid.NewGuid().ToByteArray();
            // Each guid byte is XORed with the time byte at i % 8, so guid byte 9 pairs with
            // time[1]. A forged token also flips the lowest bit of byte 0 only. Its seed then no
            // longer equals XOR(guid, time), while its guid and time parts stay valid.
            byte[] seed = guid.Select((b, i) => (byte)(b ^ time[i % time.Length] ^ (forged && i == 0 ? 1 : 0))).ToArray();
            // The token is 16 seed bytes, 16 guid bytes and 8 time bytes, 40 bytes in all.
            // Base64url without padding turns that into 54 characters.
            return WebEncoders.Base64UrlEncode(seed.Concat(guid).Concat(time).ToArray());
        }

        /// <summary>The vault server's request after it stored files: the user's token, and its own VAULTTOKEN when given.</summary>
        private async Task<XmlDocument> VaultApply(string action, string aml, string vaultToken)
        {
            // The request is built by hand because SendSoapAsync cannot add the VAULTTOKEN header.
            using var request = new HttpRequestMessage(HttpMethod.Post, "/InnovatorServer.aspx") { Content = new StringContent(aml, Encoding.UTF8, "text/xml") };
            request.Headers.Add("SOAPACTION", action);
            request.Headers.Add("AUTHUSERTOKEN", _server.CreateToken("Backend"));
            request.Headers.Add("DATABASE", "Backend");
            // A null token leaves the header out entirely, which the missing-token case needs.
            if (vaultToken != null)
            {
                request.Headers.Add("VAULTTOKEN", vaultToken);
            }
            using var response = await _server.Client.SendAsync(request);
            var reply = new XmlDocument();
            // LoadXml throws if the server's reply body is not XML.
            reply.LoadXml(await response.Content.ReadAsStringAsync());
            return reply;
        }

        /// <summary>
        /// Returns null when the get faults, because a fault answer has no Result/Item.
        /// </summary>
        private async Task<string> FileName(string id) =>
            (await _server.SendSoapAsync("ApplyAML", $"<AML><Item type='File' action='get' id='{id}' select='filename'/></AML>")).SelectSingleNode("//Result/Item/filename")?.InnerText;

        /// <summary>
        /// The wrapper's {0} takes the items: VaultApplyAml wraps them in an AML root, while
        /// VaultApplyItem sends the bare item.
        /// </summary>
        [Theory]
        [InlineData("VaultApplyAml", "<AML>{0}</AML>")]
        [InlineData("VaultApplyItem", "{0}")]
        public async Task VaultApply_AppliesTheFilesAndAnswersTheAddedOnesWithTheirNames(string action, string wrapper)
        {
            string items = $"<Item type='File' action='add' id='{NewFileId}'><filename>new.txt</filename></Item>";
            // Only VaultApplyAml also renames the existing file, so VaultApplyItem is sent the add
            // alone.
            if (action == "VaultApplyAml")
            {
                items += $"<Item type='File' action='edit' id='{FileId}'><filename>renamed.pdf</filename></Item>";
            }

            var answer = await VaultApply(action, string.Format(wrapper, items), VaultToken());

            // The answer's Message lists only the added file, so the edited file must not appear
            // and Assert.Single holds.
            var files = answer.SelectNodes("//Message/Item[@type='File']").Cast<XmlElement>().ToList();
            Assert.Equal((NewFileId, "new.txt"), (Assert.Single(files).GetAttribute("id"), files[0].SelectSingleNode("filename")?.InnerText));
            Assert.Equal("new.txt", await FileName(NewFileId));
            // The existing file's name changes only in the VaultApplyAml case and stays
            // drawing.pdf otherwise.
            Assert.Equal(action == "VaultApplyAml" ? "renamed.pdf" : "drawing.pdf", await FileName(FileId));
        }

        [Fact]
        public async Task VaultApply_WithAForgedOrMissingVaultToken_IsRefusedBeforeApplying_AndAFaultOfTheApplyIsAnsweredAlone()
        {
            string add = $"<AML><Item type='File' action='add' id='{NewFileId}'><filename>new.txt</filename></Item></AML>";

            var forged = await VaultApply("VaultApplyAml", add, VaultToken(forged: true));
            var missing = await VaultApply("VaultApplyAml", add, null);
            // A valid token with an edit of an unknown file id, to produce a fault from the apply
            // itself.
            var fault = await VaultApply("VaultApplyAml", "<AML><Item type='File' action='edit' id='F0000000000000000000000000000009'><filename>a</filename></Item></AML>", VaultToken());

            Assert.Equal("The vault token is not valid.", forged.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Equal("The vault token is not valid.", missing.SelectSingleNode("//faultstring")?.InnerText);
            // Neither refused request added the file, because the token is checked before anything
            // is applied.
            Assert.Null(await FileName(NewFileId));
            Assert.Equal("No items of type File found.", fault.SelectSingleNode("//faultstring")?.InnerText);
            // A failed apply is answered with its fault and no Message element.
            Assert.Null(fault.SelectSingleNode("//Message"));
        }

        [Fact]
        public async Task TransformVaultServerURL_AnswersTheVaultsUrlPatternForThisServer()
        {
            GetItemTests.Insert(_server, "VAULT", ("ID", "B0000000000000000000000000000001"), ("NAME", "Default"), ("VAULT_URL_PATTERN", "$[HTTP_PREFIX_SERVER]$[HTTP_HOST_SERVER]$[HTTP_PORT_SERVER]/vault/VaultServer.aspx"), ("PERMISSION_ID", SystemPermission));

            var answer = await _server.SendSoapAsync("TransformVaultServerURL", "<Item type='Vault' id='B0000000000000000000000000000001'/>");

            Assert.Equal("http://localhost/vault/VaultServer.aspx", answer.SelectSingleNode("//Result")?.InnerText);
        }

        /// <summary>The vault's broker client (SOAP 1.1 with the object model's data contract).</summary>
        private async Task<string> Broker(string operation, string token, string fileId = FileId)
        {
            // The operation element is in the tempuri namespace, and the param children are in the
            // data contract namespace, where the broker reads fileId and dbName.
            var envelope = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><" + operation + " xmlns=\"http://tempuri.org/\"><token>" + token
                + "</token><param xmlns:a=\"http://schemas.datacontract.org/2004/07/Aras.AuthenticationBroker\"><a:fileId>" + fileId + "</a:fileId><a:dbName>Backend</a:dbName></param></"
                + operation + "></s:Body></s:Envelope>";
            using var request = new HttpRequestMessage(HttpMethod.Post, "/AuthenticationBroker.asmx") { Content = new StringContent(envelope, Encoding.UTF8, "text/xml") };
            // The SOAPAction value is quoted, as SOAP 1.1 clients send it.
            request.Headers.Add("SOAPAction", "\"http://tempuri.org/" + operation + "\"");
            using var response = await _server.Client.SendAsync(request);
            // The body is returned whatever the status, so callers can look for the fault text in
            // it.
            return await response.Content.ReadAsStringAsync();
        }

        private async Task<(int Status, string Token)> IssueToken(string fileId)
        {
            // On success the JSON answer wraps the token in a "d" property, which the token test
            // reads.
            using var issued = await _server.Client.PostAsync("/AuthenticationBroker.asmx/GetFileDownloadToken",
                new StringContent("{\"param\":{\"fileId\":\"" + fileId + "\",\"dbName\":\"Backend\"}}", Encoding.UTF8, "application/json"));
            return ((int)issued.StatusCode, await issued.Content.ReadAsStringAsync());
        }

        [Theory]
        [InlineData("forged")]
        [InlineData("other file")]
        [InlineData("expired")]
        public async Task ADownloadToken_ForgedForAnotherFileOrExpired_IsRefused(string kind)
        {
            // ValidateUser is sent on the same client before any download token is requested.
            await _server.SendSoapAsync("ValidateUser", "<Item/>");
            string token = Newtonsoft.Json.Linq.JObject.Parse((await IssueToken(FileId)).Token)["d"].ToString();
            // In the other-file case, a genuine token for FileId is checked against a different
            // file id.
            string fileId = kind == "other file" ? "F0000000000000000000000000000002" : FileId;
            if (kind == "forged")
            {
                // Replaces the issued token with a fixed 32-character value the server never
                // issued.
                token = "0123456789ABCDEF0123456789ABCDEF";
            }
            else if (kind == "expired")
            {
                // Moves the expiry of every stored download token one second into the past, which
                // makes the issued token expired.
                _server.Database.ExecuteSQL("UPDATE innovator.FILE_DOWNLOAD_TOKEN SET EXPIRES_ON = @past",
                    new Aras.Server.Core.InnovatorDBCommandParameterCollection { { "@past", Aras.Server.Core.InnovatorDataType.Date, DateTime.UtcNow.AddSeconds(-1) } });
            }

            // Both validation operations must refuse the token in each of the three cases.
            Assert.Contains("The download token is not valid for this file.", await Broker("ValidateFileDownloadToken", token, fileId));
            Assert.Contains("The download token is not valid for this file.", await Broker("ValidateFileDownloadTokenAndPromoteAccessToken", token, fileId));
        }

        [Fact]
        public async Task ADownloadToken_IsNotIssuedForAnUnknownFile()
        {
            await _server.SendSoapAsync("ValidateUser", "<Item/>");

            // Asks for a token for a file id the constructor never inserted.
            var (status, body) = await IssueToken("F0000000000000000000000000000009");

            Assert.NotEqual(200, status);
            // No "d" property means no token was handed out for the unknown file.
            Assert.DoesNotContain("\"d\"", body);
        }
    }
}
