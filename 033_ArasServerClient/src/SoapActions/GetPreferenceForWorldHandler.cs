/*
 * Reads the Preference item that belongs to the identity named World, requesting only its
 * relationships of one type. The relationship type and the selected property are formatted
 * directly into the AML; the main window handler, for example, passes
 * Core_SearchCountModeException and related_id. The raw GetItem response is returned, and any
 * fault it carries is left for the caller to detect.
 */
using Aras.Mediator;
using Aras.Server.Client.Abstractions.Internal;
using Aras.Server.Core.Abstractions.Internal;
using System.Globalization;
using System.Xml;

namespace Aras.Server.Client.SoapActions
{
    internal sealed class GetPreferenceForWorldHandler : IActionHandler<GetPreferenceForWorld, XmlDocument>
    {
        private readonly IGetItem _getItem;
        private readonly IActionProcessor _actionProcessor;

        public GetPreferenceForWorldHandler(IGetItem getItem, IActionProcessor actionProcessor)
        {
            _getItem = getItem;
            _actionProcessor = actionProcessor;
        }

        public XmlDocument Invoke(GetPreferenceForWorld action)
        {
            string queryString = string.Format(CultureInfo.InvariantCulture, "<Item type='Preference' action='get' select='identity_id'>" +
                "<identity_id>" +
                    "<Item type='Identity'>" +
                        "<name>World</name>" +
                    "</Item>" +
                "</identity_id>" +
            "<Relationships>" +
                "<Item type='{0}' select='{1}' related_expand='0'>" +
                "</Item>" +
            "</Relationships></Item>",
                action.PrefItName,
                action.ItemSelectProperty);

            XmlDocument queryItem = _actionProcessor.Process(new CreateAndLoadXmlDocument(queryString));
            // No fault check is made here; callers run XPath directly over whatever comes back.
            XmlDocument prefDoc = _getItem.GetItem(queryItem);

            return prefDoc;
        }
    }
}
