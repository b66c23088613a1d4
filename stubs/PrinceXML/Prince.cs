// Stand-in for the wrapper of the Prince HTML-to-PDF engine, an outside renderer that no package
// registry serves. It holds only the members the PDF publishing converter
// (Aras.Publishing.PdfPublishingConverter) calls, so that code builds and runs up to the engine:
// it typesets nothing, and every conversion refuses with NotSupportedException.
using System;
using System.Collections.Generic;
using System.IO;
using PrinceXML.Wrapper.Enums;

namespace PrinceXML.Wrapper
{
    public class Prince
    {
        private readonly string _exePath;

        public Prince(string exePath)
        {
            _exePath = exePath;
        }

        public string LicenseKey { get; set; }

        public InputType InputType { get; set; }

        public IList<string> StyleSheets { get; } = new List<string>();

        public bool Convert(string inputPath, string outputPath)
        {
            throw new NotSupportedException("The Prince engine is not available: " + _exePath);
        }

        public bool Convert(Stream input, Stream output)
        {
            throw new NotSupportedException("The Prince engine is not available: " + _exePath);
        }
    }
}

namespace PrinceXML.Wrapper.Enums
{
    public enum InputType
    {
        Auto,
        Html,
        Xml
    }
}
