/*
 * Collects the id and type of each file selector relationship under a feed, but only when the
 * depth is zero or more or the depth is ignored; otherwise the collection is returned empty.
 */
namespace Aras.Server.Lorrelin.Feeds.BoardFeed
{
    using System.Collections.ObjectModel;
    using System.Xml;
    using Aras.Mediator;
    using Aras.Server.LORRELIN;
    using static Aras.Server.Core.XmlItem;

    internal sealed class GetFileSelectorsHandler : IActionHandler<GetFileSelectors, Collection<FileselectorItem>>
    {
        public Collection<FileselectorItem> Invoke(GetFileSelectors action)
        {
            var depth = action.Depth;
            var ignoreDepth = action.IgnoreDepth;
            var feed = action.Feed;

            var board = new Collection<FileselectorItem>();
            // A null depth without ignoreDepth yields an empty collection.
            if ((depth != null && depth >= 0) || ignoreDepth)
            {
                // A feed whose type attribute is "Feed" reads FileSelector relationships; any
                // other type reads FileSelectorTemplate relationships.
                var fileSelectorsNodeList = feed.SelectNodes(
                    $"Relationships/Item[@type='FileSelector{(((XmlElement)feed).GetAttribute("type") == "Feed" ? string.Empty : "Template")}']");

                foreach (XmlNode fileSelectorNode in fileSelectorsNodeList)
                {
                    board.Add(new FileselectorItem
                    {
                        FileSelectorId = GetItemProperty(fileSelectorNode, "id"),
                        FileSelectorType = ((XmlElement)fileSelectorNode).GetAttribute("type")
                    });
                }
            }

            return board;
        }
    }
}
