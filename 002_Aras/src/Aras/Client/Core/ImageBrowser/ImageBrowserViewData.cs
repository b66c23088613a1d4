/*
 * Holds a grid XML node and a body HTML string as one value, with equality and hashing that
 * combine both parts.
 */
using System;
using System.Xml;
using System.Xml.XPath;

namespace Aras.Client.Core.ImageBrowser
{
    public struct ImageBrowserViewData : IEquatable<object>, IEquatable<ImageBrowserViewData>
    {
        private IXPathNavigable _pGridXml;

        public ImageBrowserViewData(IXPathNavigable gridXml, string bodyHtml)
        {
            // Clearing the struct first assigns every field, including the auto-property's hidden
            // one, so the BodyHtml setter can be called before the constructor ends.
            this = default;
            this._pGridXml = gridXml;
            BodyHtml = bodyHtml;
        }

        public XmlNode GridXml
        {
            // The field accepts any IXPathNavigable, but the getter casts it back to XmlNode.
            get => (XmlNode)(object)this._pGridXml;
            set => this._pGridXml = value;
        }

        public string BodyHtml { get; set; }

        public override bool Equals(object obj)
        {
            ImageBrowserViewData imageBrowserViewData;
            // Matches only another ImageBrowserViewData whose grid is equal by the grid's own
            // Equals and whose body text is equal by ordinal string comparison.
            return obj is ImageBrowserViewData ? this._pGridXml.Equals((object)(imageBrowserViewData = (ImageBrowserViewData)obj)._pGridXml) && imageBrowserViewData.BodyHtml == this.BodyHtml : false;
        }

        public override int GetHashCode()
        {
            // The two part hashes are combined with XOR.
            return this._pGridXml.GetHashCode() ^ this.BodyHtml.GetHashCode(StringComparison.OrdinalIgnoreCase);
        }

        public static bool operator ==(ImageBrowserViewData left, ImageBrowserViewData right) => left.Equals(right);

        public static bool operator !=(ImageBrowserViewData left, ImageBrowserViewData right) => !left.Equals(right);

        public bool Equals(ImageBrowserViewData other)
        {
            return this._pGridXml.Equals((object)other._pGridXml) && this.BodyHtml == other.BodyHtml;
        }
    }
}
