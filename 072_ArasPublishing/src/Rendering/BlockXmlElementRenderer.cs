/*
 * Renders an element as only its children's content, with no tag of its own, both when building a
 * string and when writing to an XmlWriter.
 */
using System.Xml;

namespace Aras.Publishing.Rendering
{
    public class BlockXmlElementRenderer: XmlElementRenderer
    {
        #region Constructors

        public BlockXmlElementRenderer(DocumentRenderer ownerDocumentRenderer)
            : base(ownerDocumentRenderer)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns only the children's output, so the element's own open and close tags never
        /// appear.
        /// </summary>
        public override string RenderElement(XmlNode targetNode)
        {
            return RenderChildsContent(targetNode);
        }

        public override void RenderElement(XmlNode targetNode, XmlWriter writer)
        {
            RenderChildsContent(targetNode, writer);
        }

        #endregion
    }
}
