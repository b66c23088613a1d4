/*
 * Writes a classification tree's information into a given XML node.
 */
using Aras.Server.Core;
using System.Xml;

namespace Aras.Server.Services.Metadata
{
    internal interface IXTreeSerializer
    {
        void Serialize(XClassificationTreeInfo xTree, XmlNode targetNode);
    }
}
