/*
 * Runs the PDF watermark converter against a local SOAP server and checks that it gives up quietly
 * when the licence data it asks for is refused. The server grants the licence consumption but
 * answers every other action with a fault. The converter then returns no results after exactly two
 * requests.
 */
using System.Linq;
using Aras.ConversionFramework.Converter;
using Aras.IOM;
using Aras.PDF.Watermarking;
using Backend.Tests.Support;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.Watermarking
{
    public class PdfWatermarkConverterTests
    {
        private sealed class Task : IConversionTask
        {
            public string FileID { get; set; }
            public string UserData { get; set; }
        }

        /// <summary>
        /// A server fault envelope; {0} takes the fault text.
        /// </summary>
        private const string Fault = "<SOAP-ENV:Fault xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><faultcode>SOAP-ENV:Server</faultcode><faultstring>{0}</faultstring></SOAP-ENV:Fault>";

        private static System.Collections.Generic.IList<FileConversionResult> Convert(SoapServer server)
        {
            var connection = new HttpServerConnection(server.Url, "Main", "admin", "secret", null, null);
            using var converter = new PdfWatermarkConverter();
            // The user data names a source content id and a watermark container id; the request
            // list asserted below shows neither is ever looked up.
            var task = new Task { UserData = "{\"source_content_id\":\"F1\",\"wm_container_id\":\"C1\"}" };
            return converter.Convert(new ConversionContext(connection, task, NullLogger.Instance, System.IO.Path.GetTempPath()));
        }

        [Fact]
        public void Convert_ReturnsNothingWhenThePdfLicenceDataCannotBeHad()
        {
            using var server = new SoapServer((action, body) => action == "ConsumeLicense" ? "<Result>1</Result>" : string.Format(Fault, "No method"));

            Assert.Empty(Convert(server));
            // Exactly two requests are made: the fault on the method call ends the conversion, so
            // nothing more is asked of the server.
            Assert.Equal(new[] { "ConsumeLicense", "ApplyMethod" }, server.Requests.Select(r => r.Action));
            // The applied method is the licence-data action, read from the Item element of the
            // last request's body.
            Assert.Equal("GetPDFTronLicenseData", server.Requests.Last().Body.SelectSingleNode("//Item").Attributes["action"].Value);
        }
    }
}
