using System.Xml;

namespace Aras.Server.Core
{
    internal static class Soap
    {
        /// <summary>
        /// Sets &lt;event name="name" value="value"/&gt; in the &lt;Message&gt; of the response body,
        /// replacing an event of that name; a document without a SOAP body is left as is.
        /// </summary>
        internal static void SetMessage(XmlDocument responseDom, string name, string value)
        {
            var body = responseDom?.DocumentElement?.SelectSingleNode("*[local-name()='Body']") as XmlElement;
            if (body == null)
            {
                return;
            }

            var message = body.SelectSingleNode("Message") as XmlElement ?? (XmlElement)body.AppendChild(responseDom.CreateElement("Message"));
            foreach (XmlElement old in message.SelectNodes("event[@name=$n]".Replace("$n", XPathLiteral(name))))
            {
                message.RemoveChild(old);
            }

            var evt = responseDom.CreateElement("event");
            evt.SetAttribute("name", name);
            evt.SetAttribute("value", value);
            message.AppendChild(evt);
        }

        private static string XPathLiteral(string text) => text.Contains('\'') ? "\"" + text + "\"" : "'" + text + "'";
    }
}
