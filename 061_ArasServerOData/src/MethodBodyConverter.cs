using System.Xml;
using Aras.Server.Core;
using Newtonsoft.Json;

namespace Aras.Server.OData
{
    /// <summary>
    /// Turns a method call's JSON body into the parameters of its AML Item, and the method's AML
    /// result back into JSON (or the result's text when it holds no elements).
    /// </summary>
    internal static class MethodBodyConverter
    {
        internal static XmlElement ToXML(string requestBody)
        {
            try
            {
                return JsonConvert.DeserializeXmlNode(requestBody, "Item").DocumentElement;
            }
            catch (JsonException ex)
            {
                throw new System.ArgumentException("Invalid JSON in the method's body: " + ex.Message);
            }
        }

        internal static string ToJSON(XmlDocument responseDocument)
        {
            var resultNode = responseDocument.GetResultNodeFromResponse();
            if (resultNode == null)
            {
                return string.Empty;
            }
            if (resultNode.SelectSingleNode("*") == null)
            {
                return resultNode.InnerText;
            }
            return JsonSerializeHelper.SerializeXmlNode(resultNode, Newtonsoft.Json.Formatting.None, true);
        }
    }
}
