/*
 * Turns a URL resource path into typed segments, and turns those segments back into an XPath into
 * an Item result document. ParseResourcePath walks the path left to right and keeps the current
 * item type as context, so each name is looked up in the metadata of the type reached so far.
 * GetResultXpath only reads the segment types and names that ParseResourcePath produced.
 */
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Linq;

namespace Aras.Server.OData
{
    internal static class ResourcePath
    {
        /// <summary>
        /// A null or empty path gives an empty list. The first piece becomes a system segment, a
        /// method or an item type, and only an item type sets the context.
        /// </summary>
        internal static ICollection<Segment> ParseResourcePath(string resourcePath, IODataMetadata metadata)
        {
            var segments = new List<Segment>();
            var hasErrors = false;
            if (!string.IsNullOrEmpty(resourcePath))
            {
                var itemType = string.Empty;
                var resourcePathSegments = resourcePath.Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);

                if (Segment.CheckOnSystemSegment(resourcePathSegments[0]))
                {
                    segments.Add(new Segment(resourcePathSegments[0], SegmentType.SystemSegment));
                }
                else if (Segment.CheckOnMethod(resourcePathSegments[0]))
                {
                    segments.Add(new Segment(resourcePathSegments[0], SegmentType.Method));
                }
                else
                {
                    segments.Add(new Segment(resourcePathSegments[0], SegmentType.ItemType));
                    itemType = segments[0].SegmentName;
                }

                for (var segmentIndex = 1; segmentIndex < resourcePathSegments.Length; segmentIndex++)
                {

                    //check if it's a Property element
                    string propRelatedItemType = string.Empty;
                    // Fetched for the current context on each pass, because relationship segments
                    // and related-item properties move the context.
                    IEnumerable<string> relationshipElements = metadata.GetRelationshipsNamesForItemType(itemType);

                    SegmentType currSegmentType;
                    string currSegmentName = resourcePathSegments[segmentIndex];
                    // Built only to read its SegmentName for lookups; the stored segment is made
                    // again from the raw text with its final type.
                    var currSegment = new Segment(currSegmentName, SegmentType.ItemType);
                    if (Segment.CheckOnSystemSegment(currSegmentName))
                    {
                        currSegmentType = SegmentType.SystemSegment;
                    }
                    else if (Segment.CheckOnMethod(currSegmentName))
                    {
                        currSegmentType = SegmentType.Method;
                    }
                    else
                    {
                        // A property with no related item type may be followed only by system
                        // segments or methods; any later name of another kind throws here.
                        if (hasErrors)
                            throw new System.ArgumentException(string.Format(CultureInfo.InvariantCulture, "Property  '{0}' of item type '{1}' is not Item property",
                                       currSegment.SegmentName, itemType));
                        // A relationship name becomes an item-type segment and the new context.
                        // Otherwise the name is a property. If the metadata gives it a related
                        // item type, the context moves to that type; if not, it is a plain
                        // property and hasErrors is set.
                        if (relationshipElements.Contains(currSegment.SegmentName, System.StringComparer.Ordinal))
                        {
                            currSegmentType = SegmentType.ItemType;
                            itemType = currSegment.SegmentName;
                            propRelatedItemType = itemType;
                        }
                        else
                        {
                            currSegmentType = SegmentType.Property;
                            var currentSegmentItemType = metadata.GetTypeOfRelatedItem(itemType, currSegment.SegmentName);
                            //not an Item with relationships or a property
                            if (!string.IsNullOrEmpty(currentSegmentItemType))
                                propRelatedItemType = itemType = currentSegmentItemType;
                            else
                                hasErrors = true;
                        }
                    }
                    segments.Add(new Segment(currSegmentName, currSegmentType, propRelatedItemType));
                }
            }

            return segments;
        }

        /// <summary>
        /// Builds the XPath to the requested node. It starts with "//Result/Item" and adds "/name"
        /// for each property, "/Relationships/Item" for each item type, and "/Item[1]" before any
        /// segment that follows a property. Methods add nothing and system segments are skipped.
        /// Example: Part, owned_by_id, name gives "//Result/Item/owned_by_id/Item[1]/name".
        /// </summary>
        internal static string GetResultXpath(ICollection<Segment> segments)
        {
            if (segments == null)
            {
                throw new System.ArgumentNullException("segments");
            }

            // Returns null for an empty list, or for a list that starts with a system segment.
            if (segments.Count == 0 || segments.ElementAt(0).SegmentType == SegmentType.SystemSegment)
            {
                return null;
            }

            Segment prevSegment = segments.ElementAt(0);
            var stBuilder = new StringBuilder();
            stBuilder.Append("//Result/Item");

            for (var i = 1; i < segments.Count; i++)
            {
                var newSegment = segments.ElementAt(i);
                if (newSegment.SegmentType != SegmentType.SystemSegment)
                {
                    if (prevSegment.SegmentType == SegmentType.Property)
                    {
                        stBuilder.Append("/Item[1]");
                    }
                    if (newSegment.SegmentType == SegmentType.Property)
                    {
                        stBuilder.AppendFormat(CultureInfo.InvariantCulture, "/{0}", newSegment.SegmentName);
                    }
                    else if (newSegment.SegmentType == SegmentType.ItemType)
                    {
                        stBuilder.Append("/Relationships/Item");
                    }
                }

                // Also updated for skipped system segments, so a system segment after a property
                // prevents the "/Item[1]" step.
                prevSegment = newSegment;
            }

            return stBuilder.ToString();
        }
    }
}
