/*
 * Serilog destructuring policy that renders any XmlNode as XML indented by two spaces. It declines
 * all other values, so other policies or the defaults handle them.
 */
using System.IO;
using System.Xml;
using Serilog.Core;
using Serilog.Events;

namespace Aras.Telemetry.Logs;

internal class XmlDestructor : IDestructuringPolicy
{
    public bool TryDestructure(object value, ILogEventPropertyValueFactory propertyValueFactory,
                               out LogEventPropertyValue? result)
    {
        result = null;

        if (value is XmlNode xmlNode)
        {
            using var sw = new StringWriter();
            using var xmlWriter = new SanitizedXmlTextWriter(sw);

            // The surrounding newlines make the XML start and end on its own lines within the
            // rendered log message.
            sw.WriteLine();
            xmlWriter.Formatting = Formatting.Indented;
            xmlWriter.Indentation = 2;

            xmlNode.WriteTo(xmlWriter);
            sw.WriteLine();

            result = propertyValueFactory.CreatePropertyValue(sw.ToString(), true);

            return true;
        }

        return false;
    }
}
