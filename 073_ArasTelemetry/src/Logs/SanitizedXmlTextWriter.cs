/*
 * XML writer that passes every string written through WriteString, including attribute values,
 * through VeracodeHelper.SanitizeString. Other write methods reach the base writer unchanged.
 */
using System.IO;
using System.Text;
using System.Xml;
using Aras.Veracode;

namespace Aras.Telemetry.Logs;

internal class SanitizedXmlTextWriter : XmlTextWriter
{
    public SanitizedXmlTextWriter(Stream w, Encoding encoding) : base(w, encoding)
    {
    }

    public SanitizedXmlTextWriter(TextWriter w) : base(w)
    {
    }

    public SanitizedXmlTextWriter(string filename, Encoding encoding) : base(filename, encoding)
    {
    }


    public override void WriteString(string text)
    {
        base.WriteString(VeracodeHelper.SanitizeString(text));
    }
}
