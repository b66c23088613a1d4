/*
 * Looks up a Variable item by name and returns its value. If the value is empty it falls back to
 * default_value, and if that is also empty it falls back to the caller-supplied SuperDefaultValue.
 * Empty text counts as absent at each step. A missing item or a faulted response also ends in the
 * final fallback, because neither XPath then finds a node.
 */
using Aras.Mediator;
using Aras.Server.Client.Abstractions.Internal;
using Aras.Server.Core.Abstractions.Internal;
using System.Globalization;

namespace Aras.Server.Client.SoapActions
{
    internal sealed class GetVariableHandler : IActionHandler<GetVariable, string>
    {
        private readonly IGetItem _getItem;
        private readonly IActionProcessor _actionProcessor;

        public GetVariableHandler(IGetItem getItem, IActionProcessor actionProcessor)
        {
            _getItem = getItem;
            _actionProcessor = actionProcessor;
        }

        public string Invoke(GetVariable action)
        {
            // The variable name is formatted directly into the AML name filter.
            var queryString = string.Format(CultureInfo.InvariantCulture, "<Item type='Variable' action='get' select='value, default_value'>" +
                "<name>{0}</name>" +
            "</Item>",
            action.Name);

            var queryItem = _actionProcessor.Process(new CreateAndLoadXmlDocument(queryString));
            var varDom = _getItem.GetItem(queryItem);

            System.Xml.XmlNode valueNode = varDom.SelectSingleNode("/*/*/Result/Item/value");
            if (valueNode != null && !string.IsNullOrEmpty(valueNode.InnerText))
            {
                return valueNode.InnerText;
            }
            else
            {
                // Reached when value is missing or empty. For example, value '' with default_value
                // '30' returns '30'.
                valueNode = varDom.SelectSingleNode("/*/*/Result/Item/default_value");
                if (valueNode != null && !string.IsNullOrEmpty(valueNode.InnerText))
                {
                    return valueNode.InnerText;
                }
                else
                {
                    // Both properties are missing or empty, so the caller's fallback is returned.
                    return action.SuperDefaultValue;
                }
            }
        }
    }
}
