/*
 * Turns every relationship Item in the incoming document into a "get" request for that item's type
 * and id. It batches all of them into one AML request, applies it through the injected AML service
 * and returns the resulting document.
 */
using System.Globalization;
using System.Security;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.LORRELIN
{
    internal sealed class GetAllItemsByIdsHandler : IActionHandler<GetAllItemsByIds, XmlDocument>
    {
        private readonly IApplyAml _applyAml;

        public GetAllItemsByIdsHandler(IApplyAml applyAml)
        {
            _applyAml = applyAml;
        }

        public XmlDocument Invoke(GetAllItemsByIds action)
        {
            var ignoreDocumentDom = action.InDom;
            var requestDom = BaseXml.CreateNewXMLDocument();
            var resultDom = BaseXml.CreateNewXMLDocument();

            var itemNodes = string.Empty;

            // Only relationships of top-level Items are read first; the search falls back to
            // relationship Items at any depth only when that finds none.
            var nodes = ignoreDocumentDom.SelectNodes("Item/Relationships/Item");
            if (nodes.Count == 0)
            {
                nodes = ignoreDocumentDom.SelectNodes("//Item/Relationships/Item");
            }

            foreach (XmlElement node in nodes)
            {
                var id = node.GetAttribute("id");
                // When the node carries no id attribute, the id is taken from its id property
                // instead.
                if (string.IsNullOrEmpty(id))
                {
                    id = node.GetItemProperty("id");
                }

                // Type and id are XML-escaped so that they cannot break the quoted attributes or
                // the element text.
                itemNodes = itemNodes
                            + string.Format(CultureInfo.InvariantCulture, "<Item action='get' type='{0}' select='config_id,generation,id,itemtype,classification,keyed_name'><id condition='in'>{1}</id></Item>", 
                                SecurityElement.Escape(node.GetAttribute("type")), SecurityElement.Escape(id));
            }

            // With no matching nodes the request is an empty AML element.
            requestDom.LoadXml("<AML>" + itemNodes + "</AML>");

            _applyAml.Apply(requestDom, resultDom);

            return resultDom;
        }
    }
}
