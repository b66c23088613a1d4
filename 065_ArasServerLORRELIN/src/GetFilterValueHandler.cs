/*
 * Returns the Item under /Item/filter, or null if there is none. The XPath is absolute, so it
 * starts at the document root, not at the given element.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.LORRELIN
{
    internal sealed class GetFilterValueHandler : IActionHandler<GetFilterValue, XmlElement>
    {
        public XmlElement Invoke(GetFilterValue action)
        {
            XmlElement itemNode = action.Item;
            XmlElement filterNode = (XmlElement)itemNode.SelectSingleNode("/Item/filter/Item");
            return filterNode;
        }
    }
}
