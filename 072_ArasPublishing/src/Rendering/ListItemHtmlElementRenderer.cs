/*
 * Renders a list item as an HTML li element. For schema nodes, the class string combines the class
 * string of the origin XmlNode with a type class built from the parent list's type.
 */
using Aras.TDF.Base;
using System.Xml;

namespace Aras.Publishing.Rendering
{
    public class ListItemHtmlElementRenderer : HtmlElementRenderer
    {
        #region Constants

        private readonly string baseCssClass = "ArasListItemElement";

        #endregion

        #region Constructors

        public ListItemHtmlElementRenderer(DocumentRenderer ownerDocumentRenderer)
            : base(ownerDocumentRenderer)
        {
        }

        #endregion

        #region Methods

        protected override string GetClassString(XmlNode targetNode)
        {
            return string.Concat(base.GetClassString(targetNode), " ", baseCssClass);
        }

        protected override void RenderOpenTag(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null)
            {
                writer.WriteStartElement("li");
                RenderAttributes(targetNode, writer);
            }
        }

        protected override void RenderCloseTag(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null && targetNode.NodeType == XmlNodeType.Element)
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Returns an empty class for a null node. Otherwise it combines the origin's classes with
        /// the list item type class.
        /// </summary>
        protected override string GetClassString(DocumentSchemaNode schemaNode)
        {
            if (schemaNode == null)
            {
                return string.Empty;
            }

            // The origin's class string already carries the fixed list item class, so only the
            // type class is added here.
            return string.Concat(GetClassString(schemaNode.Origin), " ", GetListItemType(schemaNode));
        }

        protected static string GetListItemType(DocumentSchemaNode schemaNode)
        {
            ListItemDocumentElement listItemDocumentElement = schemaNode as ListItemDocumentElement;
            // A list type of "bullet" gives "bulletListItem". When the node is not a list item, or
            // has no list, the result is "defaultListItem".
            return (listItemDocumentElement != null && listItemDocumentElement.List != null ? listItemDocumentElement.List.ListType : "default") + "ListItem";
        }


        protected override void RenderOpenTag(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                writer.WriteStartElement("li");
                RenderAttributes(schemaNode, writer);
            }
        }

        #endregion
    }
}
