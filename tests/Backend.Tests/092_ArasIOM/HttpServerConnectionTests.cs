/*
 * Checks what HttpServerConnection sends and parses for one applied item. A one-shot loopback
 * listener captures the path, the SOAPACTION, DATABASE and AUTHUSER headers and the body, then
 * replies with the given content wrapped in a SOAP envelope and the given status. The captured
 * values and the Item returned by apply go back to each test. One test checks a successful result,
 * and the other checks a SOAP fault turned into an error item.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Aras.IOM;
using Xunit;

namespace Backend.Tests.ArasIOM
{
    public class HttpServerConnectionTests
    {
        private const string Envelope = "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body>{0}</SOAP-ENV:Body></SOAP-ENV:Envelope>";

        /// <summary>
        /// Answers one request on 127.0.0.1 with the reply and hands back what it received.
        /// </summary>
        private static async Task<(string Action, string Database, string User, string Body, Item Result)> ApplyAgainstListener(string reply, HttpStatusCode status)
        {
            int port;
            // Port 0 lets the OS choose a free port. The probe releases it before HttpListener
            // registers it.
            using (var probe = new TcpListener(IPAddress.Loopback, 0)) { probe.Start(); port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop(); }
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // The server task accepts exactly one request, so apply must complete in a single
            // round trip.
            var serve = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                var request = context.Request;
                string body = new StreamReader(request.InputStream).ReadToEnd();
                // The status is set before the first write, because the status line goes out with
                // the first bytes of the body.
                context.Response.StatusCode = (int)status;
                var bytes = Encoding.UTF8.GetBytes(string.Format(Envelope, reply));
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                // Header lookups return null when a header is absent, so a missing header fails
                // the later asserts rather than this line.
                return (request.Url.AbsolutePath, request.Headers["SOAPACTION"], request.Headers["DATABASE"], request.Headers["AUTHUSER"], body);
            });
            // The database name contains a space, which lets the test check how the DATABASE
            // header is encoded.
            var connection = new HttpServerConnection($"http://127.0.0.1:{port}/", "Main DB", "admin", "secret", null, null);
            var item = new Innovator(connection).newItem("Part", "add");
            item.setProperty("item_number", "P-1");
            // apply runs on a pool thread, so the blocking HTTP call does not hold up the test
            // while the listener task answers.
            var result = await Task.Run(() => item.apply());
            // Awaited after apply, so the captured values are complete by the time they are
            // returned.
            var received = await serve;
            Assert.Equal("/Server/InnovatorServer.aspx", received.Item1);
            // The path is asserted here once, so callers check only the action, headers, body and
            // result.
            return (received.Item2, received.Item3, received.Item4, received.body, result);
        }

        [Fact]
        public async Task Apply_SendsSoapRequestWithHeaders_AndReadsResult()
        {
            var sent = await ApplyAgainstListener("<Result><Item type=\"Part\" id=\"A1\"><item_number>P-1</item_number></Item></Result>", HttpStatusCode.OK);

            Assert.Equal("ApplyAML", sent.Action);
            // The header is URL-decoded before comparison, so "Main DB" may arrive with its space
            // encoded.
            Assert.Equal("Main DB", WebUtility.UrlDecode(sent.Database));
            Assert.Equal("admin", sent.User);
            var request = new XmlDocument();
            request.LoadXml(sent.Body);
            // local-name() matches Envelope and Body whatever prefix they use. ApplyAML, AML and
            // Item must carry no namespace.
            var sentItem = (XmlElement)request.SelectSingleNode("/*[local-name()='Envelope']/*[local-name()='Body']/ApplyAML/AML/Item");
            Assert.Equal("add", sentItem.GetAttribute("action"));
            Assert.Equal("P-1", sentItem["item_number"].InnerText);
            Assert.False(sent.Result.isError());
            Assert.Equal("A1", sent.Result.getID());
            Assert.Equal("P-1", sent.Result.getProperty("item_number"));
        }

        [Fact]
        public async Task Apply_ReadsSoapFaultAsError()
        {
            // A status of 500 together with a fault that has both a faultstring and a detail
            // element.
            var sent = await ApplyAgainstListener("<SOAP-ENV:Fault><faultcode>SOAP-ENV:Server</faultcode><faultstring>Part is locked</faultstring><detail>by admin</detail></SOAP-ENV:Fault>", HttpStatusCode.InternalServerError);

            Assert.True(sent.Result.isError());
            // A fault other than "no items found" counts as an error but not as empty, unlike the
            // case in ItemTests.
            Assert.False(sent.Result.isEmpty());
            Assert.Equal("Part is locked", sent.Result.getErrorString());
            Assert.Equal("by admin", sent.Result.getErrorDetail());
        }
    }
}
