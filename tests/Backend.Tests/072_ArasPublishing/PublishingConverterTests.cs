using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using Aras.ConversionFramework.Converter;
using Aras.IOM;
using Aras.Publishing;
using Backend.Tests.Support;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.Publishing
{
    public class PublishingConverterTests
    {
        private sealed class Task : IConversionTask
        {
            public string FileID { get; set; }
            public string UserData { get; set; }
        }

        /// <summary>Plays the vault on 127.0.0.1: an upload is kept and answered with the new File's id.</summary>
        private sealed class Vault : IDisposable
        {
            private readonly HttpListener _listener = new();

            public Vault()
            {
                using (var probe = new TcpListener(IPAddress.Loopback, 0))
                {
                    probe.Start();
                    Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/vault/";
                    probe.Stop();
                }
                _listener.Prefixes.Add(Url);
                _listener.Start();
                _ = System.Threading.Tasks.Task.Run(async () =>
                {
                    while (_listener.IsListening)
                    {
                        HttpListenerContext context;
                        try { context = await _listener.GetContextAsync(); }
                        catch (Exception) { return; }
                        Uploads.Enqueue(new StreamReader(context.Request.InputStream).ReadToEnd());
                        var bytes = Encoding.UTF8.GetBytes("<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body><Result><Item type=\"File\" id=\"NEW1\"/></Result></SOAP-ENV:Body></SOAP-ENV:Envelope>");
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                });
            }

            public string Url { get; }
            public ConcurrentQueue<string> Uploads { get; } = new();
            public void Dispose() => _listener.Close();
        }

        private const string Fault = "<SOAP-ENV:Fault xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><faultcode>SOAP-ENV:Server</faultcode><faultstring>{0}</faultstring></SOAP-ENV:Fault>";

        private const string Schema =
            "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' xmlns:aras='urn:aras' targetNamespace='urn:doc' elementFormDefault='qualified'>" +
            "<xs:import namespace='urn:aras'/>" +
            "<xs:element name='Doc' type='aras:text'/><xs:element name='Title' type='aras:string'/>" +
            "<xs:element name='Part' type='aras:itemType'/><xs:element name='Owner' type='aras:itemProperty'/>" +
            "<xs:element name='Grid' type='aras:table'/><xs:element name='Row' type='aras:tr'/><xs:element name='Cell' type='aras:td'/>" +
            "</xs:schema>";

        private const string Document =
            "<aras:document xmlns:aras='urn:aras' xmlns='urn:doc'><aras:content><Doc aras:id='r1'>" +
            "<Title aras:id='t1'>Bolts &amp; nuts</Title>" +
            "<Title aras:id='t2' link='1' linktype='internalelement' url='t1'>see above</Title>" +
            "<Part aras:id='i1' type='Part' itemId='P1'><Owner aras:id='o1' name='owned_by_id'/></Part>" +
            "<Grid aras:id='g1' MergeMatrix='[[{\"Width\":1,\"Height\":0},null],[null,null]]'>" +
            "<Row aras:id='w1'><Cell aras:id='c1'>a</Cell><Cell aras:id='c2'>b</Cell></Row>" +
            "<Row aras:id='w2'><Cell aras:id='c3'>c</Cell><Cell aras:id='c4'>d</Cell></Row></Grid>" +
            "<Title aras:id='t3' aras:condition='{\"market\":[\"EU\"]}'>EU only</Title>" +
            "<Title aras:id='t4' aras:condition='{\"market\":[\"US\"]}'>US only</Title>" +
            "</Doc></aras:content><aras:references/></aras:document>";

        /// <summary>The server's replies to what the converters ask, as the IOM sends it.</summary>
        private static string Answer(string action, XmlDocument body, string vaultUrl, string schema, string document)
        {
            var item = (XmlElement)body.SelectSingleNode("//Item");
            string type = item?.GetAttribute("type");
            return action == "ConsumeLicense" ? "<Result>L1</Result>"
                : action == "ValidateUser" ? "<Result><id>U1</id></Result>"
                : item.GetAttribute("action") == "tp_GetDocumentWithSchemaSettings" ?
                    "<Result><Item type='tp_Block' id='D1'><xml_schema><Item type='tp_XmlSchema' id='S1'><Relationships>" +
                    "<Item type='tp_XmlSchemaOutputSetting' id='OS1'><id>OS1</id><classification>Editor</classification><omit_xml_declaration>1</omit_xml_declaration>" +
                    "<stylesheet_id><Item type='tp_Stylesheet' id='CSS1'><name>Main</name><style_content>.Title { color: red; }</style_content></Item></stylesheet_id>" +
                    "</Item></Relationships></Item></xml_schema></Item></Result>"
                : item.GetAttribute("action") == "tp_DocumentGet" ? "<Result>" + SecurityElement.Escape(document) + "</Result>"
                : type == "tp_XmlSchema" ? "<Result><Item type='tp_XmlSchema' id='S1'><content>" + SecurityElement.Escape(schema) + "</content></Item></Result>"
                : type == "Part" ? "<Result><Item type='Part' id='P1'><owned_by_id keyed_name='Ann'>U9</owned_by_id></Item></Result>"
                : type == "Property" ? "<Result><Item type='Property' id='PR1'><data_type>item</data_type></Item></Result>"
                : type == "User" ? "<Result><Item type='User' id='U1'><default_vault>V1</default_vault></Item></Result>"
                : type == "Vault" ? $"<Result><Item type='Vault' id='V1'><vault_url>{vaultUrl}</vault_url></Item></Result>"
                : string.Format(Fault, "Unexpected request");
        }

        /// <summary>Converts document D1 with the given converter and settings; returns the results and the uploaded body.</summary>
        private static (IList<FileConversionResult> Results, string Upload, SoapServer Server) Convert(IConverter converter, string userData, string schema = Schema, Func<string, XmlDocument, string> answer = null, string document = Document)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using var vault = new Vault();
            var server = new SoapServer(answer ?? ((action, body) => Answer(action, body, vault.Url, schema, document)));
            try
            {
                var connection = new HttpServerConnection(server.Url, "Main", "admin", "secret", null, null);
                connection.Login();
                using (converter)
                {
                    var results = converter.Convert(new ConversionContext(connection, new Task { UserData = userData }, NullLogger.Instance, folder));
                    return (results, vault.Uploads.SingleOrDefault(), server);
                }
            }
            finally
            {
                server.Dispose();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void HtmlConverter_RendersTheDocumentWithItsStylesLinksItemPropertiesAndMergedCellsAndUploadsIt()
        {
            var (results, upload, _) = Convert(new HtmlPublishingConverter(), "{\"documentId\":\"D1\",\"fileExtension\":\"html\"}");

            var result = Assert.Single(results);
            Assert.Equal("NEW1", result.FileID);
            Assert.Contains("filename=D1_en.html", upload);
            Assert.Contains("<style>\r\n/* Base Css Styles */\r\n/* Base styles", upload);
            Assert.Contains("/* Main */\r\n.Title { color: red; }</style>", upload);
            Assert.Contains("<div class=\"Doc ArasElement ArasTextElement\">", upload);
            Assert.Contains("<span class=\"Title ArasElement ArasStringElement\" id=\"link_", upload);
            Assert.Matches("<a href=\"#link_[0-9A-F]{16}\" class=\"Title ArasElement ArasStringElement ArasLinkStringElement\" link=\"1\">see above</a>", upload);
            Assert.Contains(">Ann</div>", upload);
            Assert.Contains("<td colspan=\"2\" class=\"Cell ArasElement ArasTableCellElement\"><span class=\"#text ArasElement ArasTextNode\">a</span><span class=\"#text ArasElement ArasTextNode\">b</span></td>", upload);
            Assert.Equal(3, upload.Split("<td ").Length - 1);
            Assert.DoesNotContain("aras:", upload);
            Assert.DoesNotContain("MergeMatrix", upload);
        }

        [Fact]
        public void HtmlConverter_AddsTheClassOfASourceElementToItsOwnClass()
        {
            string withClass = Document.Replace("<Title aras:id='t1'>", "<Title aras:id='t1' class='note'>");
            var (results, upload, _) = Convert(new HtmlPublishingConverter(), "{\"documentId\":\"D1\",\"fileExtension\":\"html\"}", document: withClass);

            Assert.Single(results);
            Assert.Contains("<span class=\"Title ArasElement ArasStringElement note\" id=\"link_", upload);
        }

        [Fact]
        public void XmlConverter_WritesTheDocumentByTheOutputSettingAndKeepsOnlyBlocksTheFilterAllows()
        {
            // Without links in it, the document is published as the root of the group all the same.
            // Both conditional blocks also carry a second key the filter allows; only the first key rules US out.
            string withoutLinks = Document.Replace("<Title aras:id='t2' link='1' linktype='internalelement' url='t1'>see above</Title>", string.Empty)
                .Replace("]}'>", "],\"lang\":[\"en\"]}'>");
            var (results, upload, _) = Convert(new XmlPublishingConverter(), "{\"documentId\":\"D1\",\"fileExtension\":\".xml\",\"outputSettingId\":\"OS1\",\"filterCondition\":\"{\\\"market\\\":[\\\"EU\\\"],\\\"lang\\\":[\\\"en\\\"]}\"}", document: withoutLinks);

            Assert.Single(results);
            Assert.Contains("filename=D1_en.xml", upload);
            Assert.Contains("<ConversionResult><Document documentId=\"D1\"><Doc><Title>Bolts &amp; nuts</Title><Part", upload);
            Assert.Contains("<Part type=\"Part\" itemId=\"P1\"><Owner name=\"owned_by_id\">U9</Owner></Part>", upload);
            Assert.Contains("<Title>EU only</Title>", upload);
            Assert.DoesNotContain("US only", upload);
            Assert.DoesNotContain("<?xml", upload);
        }

        [Fact]
        public void Convert_ThrowsWhenTheDocumentSchemaDoesNotCompileWithTheArasSchema()
        {
            string badSchema = Schema.Replace("type='aras:text'", "type='aras:paragraph'");

            Assert.Throws<XmlSchemaException>(() => Convert(new HtmlPublishingConverter(), "{\"documentId\":\"D1\"}", badSchema));
        }

        [Fact]
        public void PdfConverter_StopsBeforeTheEngineWhenItsLicenceDataCannotBeRead()
        {
            var requests = new ConcurrentQueue<string>();
            var error = Assert.Throws<PrinceLicenseException>(() => Convert(new PdfPublishingConverter(), "{\"documentId\":\"D1\"}",
                answer: (action, body) =>
                {
                    var item = (XmlElement)body.SelectSingleNode("//Item");
                    requests.Enqueue(action + " " + item?.GetAttribute("action"));
                    return action == "ValidateUser" ? "<Result><id>U1</id></Result>" : action == "ConsumeLicense" ? "<Result>L1</Result>" : string.Format(Fault, "No license data");
                }));

            Assert.Equal("Error getting additionalLicenseData: No license data", error.Message);
            Assert.Equal(new[] { "ValidateUser ", "ConsumeLicense ", "ApplyAML tp_GetPDFConverterLicenseData" }, requests);
        }
    }
}
