/*
 * Runs a server method item on a context item. The context node is copied into a fresh AML
 * document, the method's name is set as its action, and the document is sent with applyAML,
 * returning the server's reply.
 */
using System.Xml;
using Aras.ConversionFramework.Models.DAL;
using Aras.IOM;

namespace Aras.ConversionFramework.Models
{
    public class Method : ItemContext
    {
        internal string Name { get => Item.getProperty("name", string.Empty); }

        /// <summary>
        /// serverside implementation of aras's invokeMethod
        /// </summary>
        /// <param name="item">context item to process</param>
        internal Item InvokeMethod(Item item)
        {
            var newItem = Innovator.newItem();
            var aml = newItem.dom.CreateElement("AML");
            var imported = (XmlElement)newItem.dom.ImportNode(item.node, true);
            aml.AppendChild(imported);

            // Clearing the document makes the AML element its root, and pointing node at the copy
            // makes setAction act on that copy.
            newItem.dom.RemoveAll();
            newItem.dom.AppendChild(aml);
            newItem.node = imported;

            newItem.setAction(Name);
            return Innovator.applyAML(newItem.dom.OuterXml);
        }
    }
}
