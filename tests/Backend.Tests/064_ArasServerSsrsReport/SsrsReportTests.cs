/*
 * Sends report requests through GET /RSGateway.aspx to a hosted server and checks the status,
 * media type and body that come back; a last test checks the client factory alone. The first two
 * tests build their server through Start, so the field holds at most one host at a time. Dispose
 * releases that host, and xUnit also calls it after every test. The second test disposes and
 * restarts within itself to change the settings between its two halves.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.Support;
using Aras.Server.SsrsReport;
using Xunit;

namespace Backend.Tests.SsrsReport
{
    /// <summary>
    /// Reports as a client asks for them: GET /RSGateway.aspx on the server, in the session of a
    /// signed-in user, on the report server of the shipped settings, whose execution service client
    /// is the stand-in under stubs/ (it renders the report path, format and parameters as text).
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public sealed class SsrsReportTests : IDisposable
    {
        /// <summary>
        /// Set only by Start; null in the factory test, which is why Dispose uses ?.
        /// </summary>
        private InnovatorServerHost _server;

        public void Dispose() => _server?.Dispose();

        private void Start(Dictionary<string, string> settings = null) => _server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence, settings);

        /// <summary>
        /// Answers the status, the media type without its parameters and the whole body as one
        /// tuple, so an assertion can compare all three at once.
        /// </summary>
        private async Task<(HttpStatusCode Status, string Type, string Body)> Get(string query)
        {
            using var response = await _server.Client.GetAsync("/RSGateway.aspx?" + query);
            return (response.StatusCode, response.Content.Headers.ContentType?.MediaType, await response.Content.ReadAsStringAsync());
        }

        private Task<XmlDocument> Apply(string aml) => _server.SendSoapAsync("ApplyAML", "<AML>" + aml + "</AML>");

        [Fact]
        public async Task Reports_AreRenderedFromTheConfiguredFolder_EachWithItsOwnParameters_OnlyInASession()
        {
            Start();

            // Sent before any SOAP call of this test, so no session exists yet and the gateway
            // refuses.
            var outside = await Get("irs:Report=Parts");
            // The test relies on this ApplyAML call to open the session in which the report
            // requests below succeed.
            await Apply("<Item type='User' action='get' select='login_name'/>");
            var parts = await Get("irs:Report=Parts&rs:Format=HTML4.0&np:Part=P-1");
            // No rs:Format is given, and the expected body shows PDF; the empty np:Empty parameter
            // does not appear in the rendered list.
            var documents = await Get("irs:Report=Documents&np:Document=D-2&np:Empty=");
            // Without irs:Report the answer is OK with an empty body.
            var none = await Get("rs:Format=HTML4.0");

            Assert.Contains("Invalid Session parameter. Access Denied!", outside.Body);
            Assert.Equal((HttpStatusCode.OK, "text/plain", "/Innovator Reports/Parts (HTML4.0)\nPart=P-1\n"), parts);
            Assert.Equal((HttpStatusCode.OK, "text/plain", "/Innovator Reports/Documents (PDF)\nDocument=D-2\n"), documents);
            Assert.Equal((HttpStatusCode.OK, ""), (none.Status, none.Body));
        }

        [Fact]
        public async Task ABlankFolderVariable_FallsBackToTheDatabase_AndWithoutAReportServerTheUserIsTold()
        {
            Start();
            // A value of a single space counts as blank, so the folder falls back to the database
            // name, Backend in the expected path; this call also opens the session.
            await Apply("<Item type='Variable' action='add'><name>Report Server Folder</name><value> </value></Item>");
            var report = await Get("irs:Report=Sales&rs:Format=MHTML");
            // Disposes the first host before Start replaces the field, so two hosts never live at
            // once.
            Dispose();
            // With an empty ReportServer setting the gateway answers a message for the user
            // instead of a report.
            Start(new Dictionary<string, string> { ["ReportingServices:ReportServer"] = "" });
            await Apply("<Item type='User' action='get' select='login_name'/>");

            var refused = await Get("irs:Report=Sales");

            // An MHTML report is served as message/rfc822.
            Assert.Equal(("message/rfc822", "/Backend/Sales (MHTML)\n"), (report.Type, report.Body));
            Assert.Contains("The report server is not set in the server's settings (ReportingServices).", refused.Body);
        }

        [Fact]
        public void Factory_HandsTheCredentialToTheClient_AndRejectsAnEmptyAddress()
        {
            var factory = new ReportExecutionServiceSoapFactory();
            var credential = new NetworkCredential("u", "p", "d");

            var client = (ReportExecutionServiceSoapClient)factory.CreateReportExecutionServiceSoap("https://127.0.0.1/ReportServer/ReportExecution2005.asmx", credential);

            Assert.Same(credential, client.ClientCredentials.Windows.ClientCredential);
            // An empty address is rejected with ArgumentNullException instead of yielding a
            // client.
            Assert.Throws<ArgumentNullException>(() => factory.CreateReportExecutionServiceSoap("", credential));
        }
    }
}
