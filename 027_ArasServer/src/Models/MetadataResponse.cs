/*
 * Plain IMetadataResponse that carries the XmlDocument MetadataResponseXmlFormatter writes out.
 */
using System.Xml;

namespace Aras.Server.Models
{
    class MetadataResponse : IMetadataResponse
    {
        public XmlDocument Response { get; set; }
    }
}
