/*
 * Creates an element named NodeName in the target's owning document, sets its text to NodeValue,
 * appends it as the target's last child and returns the new element.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Security;

namespace Aras.Server.Lorrelin.LorrelinManager.MessagesForItems;

internal sealed class AddChildElementHandler : IActionHandler<AddChildElement, System.Xml.XmlElement>
{
    public System.Xml.XmlElement Invoke(AddChildElement action)
    {
        var target = action.Target;
        var nodeName = action.NodeName;
        var nodeValue = action.NodeValue;

        var childElement = target.OwnerDocument.CreateElement(nodeName);
        childElement.InnerText = nodeValue;
        target.AppendChild(childElement);

        return childElement;
    }
}
