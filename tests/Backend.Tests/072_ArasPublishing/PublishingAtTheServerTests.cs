using System.ServiceModel;
using Aras.ConversionFramework.Converter;
using Aras.Publishing;
using Backend.Tests.Support;
using Backend.Tests.Watermarking;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.Publishing
{
    /// <summary>
    /// The publishing converters as a conversion server runs them, against the server: each asks
    /// for its feature licence first, which the server refuses, and reads no document.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class PublishingAtTheServerTests
    {
        [Fact]
        public void APublishingConversion_AtTheServer_IsRefusedByThePublishingFeatureLicence()
        {
            using var server = new ConverterServer();
            var connection = server.Connect();
            var task = new ConverterServer.Task { UserData = "{\"documentId\":\"D1\",\"fileExtension\":\"html\"}" };

            var html = Assert.Throws<FaultException>(() => new HtmlPublishingConverter().Convert(new ConversionContext(connection, task, NullLogger.Instance, System.IO.Path.GetTempPath())));
            var pdf = Assert.Throws<FaultException>(() => new PdfPublishingConverter().Convert(new ConversionContext(connection, task, NullLogger.Instance, System.IO.Path.GetTempPath())));

            Assert.Contains("The feature 'Aras.PublishingService' is not licensed.", html.Message);
            Assert.Contains("The feature 'Aras.HTMLtoPDFConverter' is not licensed.", pdf.Message);
        }
    }
}
