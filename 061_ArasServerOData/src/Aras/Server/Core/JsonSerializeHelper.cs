/*
 * Turns an XmlNode or a JObject into a JSON string with Newtonsoft.Json, writing through a
 * JsonTextWriter into a StringWriter set to CRLF line breaks.
 */
using System.IO;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Aras.Server.Core
{
  internal static class JsonSerializeHelper
  {

    public static string SerializeXmlNode(XmlNode node, Newtonsoft.Json.Formatting formatting, bool omitRootObject)
    {
      using (var sw = new StringWriter()
      {
        NewLine = "\r\n"
      })
      using (var jw = new JsonTextWriter(sw)
      {
        Formatting = formatting
      })
      {
        // With OmitRootObject true, the outer root element's name is left out and only its content
        // is written.
        var xmlConverter = new XmlNodeConverter() { OmitRootObject = omitRootObject };
        xmlConverter.WriteJson(jw, node, new JsonSerializer() { Formatting = formatting });

        return sw.ToString();
      }
    }

    public static string SerializeJObject(JObject jObject, Newtonsoft.Json.Formatting formatting = Newtonsoft.Json.Formatting.Indented)
    {
      using (var sw = new StringWriter() { NewLine = "\r\n" })
      using (var jw = new JsonTextWriter(sw) { Formatting = formatting })
      {
        // Formatting defaults to Indented when the caller passes none.
        jObject.WriteTo(jw);

        return sw.ToString();
      }
    }
  }
}
