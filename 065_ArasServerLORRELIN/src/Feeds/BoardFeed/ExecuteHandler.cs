/*
 * Builds the board feed result for a feed by resolving the items that the feed's reference points
 * to and copying the qualifying ones into the Result element of a SOAP document. A reference that
 * contains "<Item" is treated as inline AML: its "${...}" placeholders are filled through
 * EditReference from the first item, and the AML is applied. Any other reference is resolved
 * through HandleReference. When a polysource type name is set, its ItemType id is looked up first
 * and used to filter the items. A fault from the type lookup or from applying the AML is returned
 * as is.
 */
namespace Aras.Server.Lorrelin.Feeds.BoardFeed
{
    using System.Linq;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Xml;
    using Aras.Mediator;
    using Aras.Server.Lorrelin.LorrelinManager;
    using static Aras.Server.Core.Soap;
    using static Aras.Server.Core.BaseXml;
    using static Aras.Server.Core.XmlItem;

    internal sealed class ExecuteHandler : IActionHandler<Execute, XmlDocument>
    {
        /// <summary>
        /// Finds Result under Envelope/Body, whether the envelope elements carry the SOAP namespace
        /// or no namespace at all.
        /// </summary>
        private const string ResultXpath = "/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result";

        private readonly IActionProcessor _actionProcessor;

        public ExecuteHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public XmlDocument Invoke(Execute action)
        {
            var getItem = action.GetItem;
            var applyItem = action.ApplyItem;
            var feed = action.Feed;
            var itemList = action.ItemList;
            var isDiscussionFeed = action.IsDiscussionFeed;
            var feedTemplateCache = action.FeedTemplateCache;
            var resultBoardFeedDoc = CreateNewXMLDocument();
            IEnumerable<XmlNode> referenceResult;
            var feedReference = GetItemProperty(feed, "reference");
            var isReferenceThis = string.Compare(feedReference, "this", System.StringComparison.OrdinalIgnoreCase) == 0;
            var feedPolyTypeName = GetItemProperty(feed, "polysource_type_name");
            var polysourceTypeId = string.Empty;
            if (!string.IsNullOrEmpty(feedPolyTypeName))
            {
                // The type name is escaped so that characters such as '<' or '&' cannot break the
                // AML request.
                var typeNameByIdAml = "<Item type='ItemType' action='get' select='id'><name>" + System.Security.SecurityElement.Escape(feedPolyTypeName) + "</name></Item>";
                var typeIdResult = CreateNewXMLDocument();
                var typeNameByIdRequest = CreateNewXMLDocument();
                typeNameByIdRequest.LoadXml(typeNameByIdAml);
                getItem.GetItem(typeNameByIdRequest, typeIdResult);
                if (Aras.Server.Core.Soap.HasAnyFault(typeIdResult))
                {
                    // return fault
                    return typeIdResult;
                }
                // Only the first returned item is used; if there is none, polysourceTypeId stays
                // empty and no type filtering happens below.
                var resultList = typeIdResult.SelectSingleNode(ResultXpath + "/Item");
                if (resultList != null)
                {
                    polysourceTypeId = GetItemProperty(resultList, "id");
                }
            }

            if (Regex.IsMatch(feedReference, @"(?:<Item)"))
            {
                var customXMLAnswer = CreateNewXMLDocument();
                var matchValues = new List<string>();
                // The match starts at a '$' and ends lazily at the nearest '}', so
                // "<id>${id}</id>" yields "${id}"; since '.' does not cross newlines, a
                // placeholder must sit on one line.
                for (var m = Regex.Match(feedReference, @"(?=\$).*?(?<=\})"); m.Success; m = m.NextMatch())
                {
                    matchValues.Add(m.Value);
                }

                // Only the first item's values are used to fill the placeholders.
                var firstItem = itemList.FirstOrDefault();
                
                foreach (var matchValue in matchValues)
                {
                    // For placeholders containing '@' the key is the text between '@' and '}',
                    // otherwise between '{' and '}'; each pass works on the reference as rewritten
                    // by the previous pass.
                    feedReference = _actionProcessor.Process(new EditReference(firstItem.Value, feedReference, matchValue, matchValue.Contains("@") ? @"(?<=\@).*(?=\})" : @"(?<=\{).*(?=\})"));
                }

                customXMLAnswer.LoadXml(feedReference);
                applyItem.ApplyItem(customXMLAnswer, resultBoardFeedDoc);
                if (Aras.Server.Core.Soap.HasAnyFault(resultBoardFeedDoc))
                {
                    return resultBoardFeedDoc;
                }

                // Only top-level Items are kept, not those nested under Relationships; the
                // document is then replaced so the output does not carry the raw apply response.
                referenceResult = resultBoardFeedDoc.GetElementsByTagName("Item").Cast<XmlNode>().Where(node => string.CompareOrdinal(node.ParentNode.Name, "Relationships") != 0).ToList();
                resultBoardFeedDoc = CreateNewXMLDocument();
            }
            else
            {
                var handleReferenceAction = new HandleReference(itemList, feedReference, isReferenceThis);
                var referencedItemsNodeList = _actionProcessor.Process(handleReferenceAction);
                referenceResult = referencedItemsNodeList;
            }

            if (referenceResult != null)
            {
                // This has to run before the loop, because the append below looks up the Result
                // element inside this document.
                Aras.Server.Core.Soap.MakeBordersImplementation(resultBoardFeedDoc);
                if (!string.IsNullOrEmpty(polysourceTypeId))
                {
                    // Keeps items whose itemtype property equals the looked-up ItemType id.
                    referenceResult = referenceResult.Where(node => string.CompareOrdinal(GetItemProperty(node, "itemtype"), polysourceTypeId) == 0).Select(node => node).ToList();
                }

                // Discussion feeds start enabled and are never re-checked per item; for 'this'
                // references the flag is bypassed in the append condition.
                var isLORRELINEnabled = isDiscussionFeed;
                foreach (XmlElement item in referenceResult)
                {
                    var referencedDoc = item;
                    // Only for feeds that are neither discussion nor 'this' is a license consumed
                    // and enablement checked per item, using the item's own type attribute when no
                    // polysource name is set.
                    if (!isDiscussionFeed && !isReferenceThis)
                    {
                        _actionProcessor.Process(new EnsureConsumeLicense());
                        var alternativePolyType = string.IsNullOrEmpty(feedPolyTypeName) ? referencedDoc.GetAttribute("type") : feedPolyTypeName;
                        isLORRELINEnabled = _actionProcessor.Process(new IsLORRELINEnabled(alternativePolyType, referencedDoc.GetAttribute("typeId"), GetItemProperty(referencedDoc, "config_id"), feedTemplateCache));
                    }

                    // Items flagged discover_only="1" are always left out.
                    if ((isLORRELINEnabled || isReferenceThis) && string.CompareOrdinal(referencedDoc.GetAttribute("discover_only"), "1") != 0)
                    {
                        // A deep import is needed because the item belongs to another document.
                        var referencedElement = resultBoardFeedDoc.ImportNode(referencedDoc, true);
                        resultBoardFeedDoc.DocumentElement.SelectSingleNode(ResultXpath).AppendChild(referencedElement);
                    }
                }
            }

            return resultBoardFeedDoc;
        }
    }
}
