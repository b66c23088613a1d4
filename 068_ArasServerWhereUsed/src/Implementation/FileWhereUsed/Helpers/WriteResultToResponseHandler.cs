/*
 * Writes a file's where-used result into a SOAP response document. It finds the Result element
 * under the envelope body and adds one File Item with an icon and a keyed name. When at least one
 * container is given, it also adds a relatedItems element holding one Item per container. Each
 * container's item type is looked up by the id stored in its tuple to get its name and icon.
 */
using System.Globalization;
using System.Xml;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.WhereUsed.Abstractions.Internal.Implementation.FileWhereUsed.Helpers;

namespace Aras.Server.WhereUsed.Implementation.FileWhereUsed.Helpers
{
    internal sealed class WriteResultToResponseHandler : IActionHandler<WriteResultToResponse>
    {
        private readonly ICacheItemType _cacheItemType;

        public WriteResultToResponseHandler(
            ICacheItemType cacheItemType)
        {
            _cacheItemType = cacheItemType;
        }

        public void Invoke(WriteResultToResponse action)
        {
            XmlDocument responseDom = action.ResponseDom;
            string fileId = action.FileId;
            string fileKeyedName = action.FileKeyedName;
            var containerItems = action.ContainerItems;

            var fileItemType = _cacheItemType.GetItemType(CriteriaType.Name, "File");

            Aras.Server.Core.Soap.MakeBordersImplementation(responseDom);
            // The path matches Envelope and Body by local name, in either the SOAP envelope
            // namespace or none, and Result with no namespace. MakeBordersImplementation is called
            // on the same document first.
            var resultNode = responseDom.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result");
            var fileItemNode = responseDom.CreateElement("Item");
            fileItemNode.SetAttribute("type", "File");
            fileItemNode.SetAttribute("id", fileId);
            fileItemNode.SetAttribute("icon", fileItemType.OpenIcon);
            fileItemNode.SetAttribute("loaded", "1");
            // Built from the File type name, the keyed name and a fixed A.1 revision, e.g. type
            // name File and keyed name doc1 give File - doc1 - A.1.
            fileItemNode.SetAttribute("keyed_name",
                string.Format(CultureInfo.InvariantCulture, "{0} - {1} - {2}.{3}",
                    fileItemType.Name,
                    fileKeyedName,
                    "A",
                    "1"));
            resultNode.AppendChild(fileItemNode);

            // Created only on the first container, so a file with no containers gets no
            // relatedItems element.
            XmlElement? relationshipsNode = null;
            foreach ((string containerItemType, string containerItemId, string containerItemKeyedName, string containerItemMajorRev, string containerItemGeneration) in containerItems)
            {
                if (relationshipsNode == null)
                {
                    relationshipsNode = responseDom.CreateElement("relatedItems");
                    fileItemNode.AppendChild(relationshipsNode);
                }
                // containerItemType holds an item type id, hence the lookup by CriteriaType.Id.
                var containerParentType = _cacheItemType.GetItemType(CriteriaType.Id, containerItemType);
                var containerParentItem = responseDom.CreateElement("Item");
                containerParentItem.SetAttribute("type", containerParentType.Name);
                containerParentItem.SetAttribute("id", containerItemId);
                containerParentItem.SetAttribute("icon", containerParentType.OpenIcon);
                // Same pattern with the container's own revision values; string.Format renders a
                // null major_rev or generation as empty, e.g. Part - P1 - .3.
                containerParentItem.SetAttribute("keyed_name",
                    string.Format(CultureInfo.InvariantCulture, "{0} - {1} - {2}.{3}",
                        containerParentType.Name,
                        containerItemKeyedName,
                        containerItemMajorRev,
                        containerItemGeneration));
                relationshipsNode.AppendChild(containerParentItem);
            }
        }
    }
}
