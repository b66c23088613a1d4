/*
 * Runs a full server host and checks that a multilingual Part name comes back in the language of
 * the client's LOCALE header, or in the default language when that column is null. The test sets
 * up the data with direct SQL: two LANGUAGE rows, per-language name columns on PART and an
 * ml_string data type for the name property. It then adds a Part through ApplyAML and fills only
 * the English column. The local function Name sends a get request with the given locale and
 * returns the name text, and the test compares it before and after the German value is set.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Aras.Server.Core;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.Localization
{
    /// <summary>The session's locale, as the client's LOCALE header sets it, in the running server's answers.</summary>
    [Collection(nameof(InnovatorServerHost))]
    public class SessionLanguageServerTests
    {
        [Fact]
        public async Task AMultilingualProperty_IsAnsweredInTheSessionsLanguage_ElseInTheDefaultOne()
        {
            // Disposing the host at the end of the test shuts the server down.
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            server.Database.ExecuteSQL("INSERT INTO [innovator].[LANGUAGE] ([ID], [NAME], [CODE]) VALUES ('E0000000000000000000000000000001', N'English', N'en'), ('E0000000000000000000000000000002', N'Deutsch', N'de')");
            // These columns carry the language-code suffixes for the codes inserted above, and the
            // server is expected to read them for the multilingual property.
            server.Database.ExecuteSQL("ALTER TABLE [innovator].[PART] ADD [NAME_EN] NVARCHAR(128), [NAME_DE] NVARCHAR(128)");
            // This turns the name property of the PROPERTY row with this SOURCE_ID into a
            // multilingual string.
            server.Database.ExecuteSQL("UPDATE [innovator].[PROPERTY] SET [DATA_TYPE] = @type WHERE [NAME] = @name AND [SOURCE_ID] = @part",
                new InnovatorDBCommandParameterCollection { { "@type", InnovatorDataType.String, "ml_string" }, { "@name", InnovatorDataType.String, "name" }, { "@part", InnovatorDataType.Id, "0F6DEEDFCD199E4935060C92FE7AE12C" } });
            var added = await server.SendSoapAsync("ApplyAML", "<AML><Item type='Part' action='add'><item_number>W-1</item_number></Item></AML>");
            // The new item's id is taken from the reply so that the direct SQL and the get
            // requests can target that row.
            var id = ((XmlElement)added.SelectSingleNode("//Result/Item")).GetAttribute("id");
            // NAME_DE is set to null on purpose, so the first German request has to fall back.
            server.Database.ExecuteSQL("UPDATE [innovator].[PART] SET [NAME_EN] = @en, [NAME_DE] = @de WHERE [ID] = @id",
                new InnovatorDBCommandParameterCollection { { "@en", InnovatorDataType.String, "Wheel" }, { "@de", InnovatorDataType.String, null }, { "@id", InnovatorDataType.Id, id } });

            async Task<string> Name(string locale)
            {
                // The item is read with a raw request rather than SendSoapAsync, because the test
                // needs to add a LOCALE header of its own.
                using var request = new HttpRequestMessage(HttpMethod.Post, "/InnovatorServer.aspx") { Content = new StringContent("<AML><Item type='Part' action='get' id='" + id + "' select='name'/></AML>", Encoding.UTF8, "text/xml") };
                request.Headers.Add("SOAPACTION", "ApplyAML");
                // The token and database headers authenticate the request against the same host.
                request.Headers.Add("AUTHUSERTOKEN", server.CreateToken("Backend"));
                request.Headers.Add("DATABASE", "Backend");
                request.Headers.Add("LOCALE", locale);
                using var response = await server.Client.SendAsync(request);
                var reply = new XmlDocument();
                reply.LoadXml(await response.Content.ReadAsStringAsync());
                // The result is null when the reply has no name element, so the assertion fails
                // with a value mismatch instead of an exception.
                return reply.SelectSingleNode("//Result/Item/name")?.InnerText;
            }

            // No German name yet: the default language's.
            Assert.Equal("Wheel", await Name("de-DE"));
            // This statement has no WHERE clause, so it writes the German name into every PART
            // row.
            server.Database.ExecuteSQL("UPDATE [innovator].[PART] SET [NAME_DE] = N'Rad'");
            Assert.Equal("Rad", await Name("de-DE"));
            // An English locale still reads the English column, even though a German value now
            // exists.
            Assert.Equal("Wheel", await Name("en-US"));
        }
    }
}
