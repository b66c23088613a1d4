/*
 * Base contract for metadata responses: a settable XML document holding the response.
 */
using System.Xml;

namespace Aras.Server.Models
{
    internal interface IMetadataResponse
    {
        XmlDocument Response { get; set; }
    }
}
