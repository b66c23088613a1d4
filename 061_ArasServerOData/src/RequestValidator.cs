/*
 * Rejects OData requests that this service cannot or will not handle, with one group of rules per
 * method. Each method throws ArgumentException for a bad request or NotImplementedException for an
 * unsupported one, and returns nothing when the request passes. The methods share no state and do
 * not call each other; they read the parsed request through IODataRules and, for $select, the
 * item-type metadata. Several of them index into ResourceSegments and assume the needed segments
 * exist.
 */
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Web;

namespace Aras.Server.OData
{
    internal static class RequestValidator
    {
        /// <summary>
        /// Checked only when the header is present. The value is parsed with the invariant culture,
        /// so "4.0" or "4.01" pass, "3.0" is rejected, and text that is not a number is rejected
        /// too.
        /// </summary>
        internal static void ValidateODataMaxVersion(IODataRules oDataRules)
        {
            // OData-MaxVersion header built-in validation is too restrictive
            if (oDataRules.RequestHeaders["OData-MaxVersion"] != null)
            {
                double oDataMaxVersion;
                if (!double.TryParse(oDataRules.RequestHeaders["OData-MaxVersion"], NumberStyles.Number, CultureInfo.InvariantCulture, out oDataMaxVersion))
                {
                    throw new System.ArgumentException("Invalid value in the OData-MaxVersion header");
                }

                if (oDataMaxVersion < 4.0)
                {
                    throw new System.ArgumentException("Service implements OData protocol version 4.0 only");
                }
            }
        }

        internal static void ValidatePreferReturnValue(IODataRules oDataRules)
        {
            // return=minimal is refused for GET and DELETE; the message shows the method
            // upper-cased, for example 'GET'.
            if (oDataRules.RequestHttpMethod == HttpRequestMethod.Get || oDataRules.RequestHttpMethod == HttpRequestMethod.Delete)
            {
                if (oDataRules.Preferences.Return == ReturnPreference.Minimal)
                {
                    throw new System.ArgumentException(string.Format(CultureInfo.InvariantCulture, "return=minimal prefer value is not allowed for '{0}' request method", oDataRules.RequestHttpMethod.ToString().ToUpperInvariant()));
                }
            }
        }

        /// <summary>
        /// Checks each $select name against the properties and relationships of the item type the
        /// URL ends on. It does nothing when $select lists no properties, and it relies on Select
        /// being non-null.
        /// </summary>
        internal static void ValidateSelectStatement(IODataRules oDataRules, IODataMetadata metadata)
        {
            if (oDataRules.QueryOptions.Select.SelectProperties.Count > 0)
            {
                string typeOfCurentSegment;
                // The target type is the last segment itself when that segment is an item type.
                // Otherwise the last segment is looked up as a related item of the segment before
                // it, and a plain property with no related type cannot take $select.
                var lastSegment = oDataRules.ResourceSegments.Last();
                if (lastSegment.SegmentType == SegmentType.ItemType)
                {
                    typeOfCurentSegment = lastSegment.SegmentName;
                }
                else
                {
                    var relatedItemName = oDataRules.ResourceSegments.ElementAt(oDataRules.ResourceSegments.Count - 2).SegmentName;

                    var recievedType = metadata.GetTypeOfRelatedItem(relatedItemName, lastSegment.SegmentName);
                    if (string.IsNullOrEmpty(recievedType))
                    {
                        throw new System.ArgumentException("Select statement cannot be applied to regular property");
                    }
                    else {
                        typeOfCurentSegment = recievedType;
                    }
                }

                var currentSegmentProperties = metadata.GetAllPropertiesAndRelationshipsNamesForItemType(typeOfCurentSegment);

                // Names equal to "xp-*" are left out and "*" is always allowed. Every other name
                // must match a metadata name exactly, case included. Example: $select=name,xp-*
                // checks only "name".
                var requestedProperties = oDataRules.QueryOptions.Select.SelectProperties.Where(x => x.Name != "xp-*").Select(x => x.Name);
                foreach (var property in requestedProperties)
                {
                    if (!property.Equals("*", System.StringComparison.Ordinal) && !currentSegmentProperties.Contains(property, System.StringComparer.Ordinal))
                    {
                        throw new System.ArgumentException(string.Format(CultureInfo.InvariantCulture, "Could not find a property named \"{0}\" on type \"{1}\"", property, typeOfCurentSegment));
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the query from the parsed collection as ?key=value&amp;..., in the collection's
        /// key order, and requires it to equal the URL-decoded query of the URL. Anything the
        /// collection lost or merged therefore fails. Example: "?$top=1&amp;$top=2" is rebuilt as
        /// "?$top=1,2" and is rejected. With no query, both sides are empty and pass.
        /// </summary>
        internal static void PreValidateQueryString(NameValueCollection queryString, System.Uri url)
        {
            var queryFromCollection = string.Empty;
            foreach (string optionName in queryString.Keys)
            {
                queryFromCollection += (string.IsNullOrEmpty(queryFromCollection) ? string.Empty : "&") + optionName + "=" + queryString[optionName];
            }
            queryFromCollection = string.IsNullOrEmpty(queryFromCollection) ? string.Empty : "?" + queryFromCollection;
            var queryFromUrl = HttpUtility.UrlDecode(url.Query);
            if (queryFromCollection != queryFromUrl)
            {
                throw new System.ArgumentException("Invalid query option string");
            }
            // Any $orderby text containing "$count" (case-sensitive) is refused.
            if (!string.IsNullOrWhiteSpace(queryString["$orderby"]) && queryString["$orderby"].IndexOf("$count", System.StringComparison.Ordinal) != -1)
            {
                throw new System.NotImplementedException("Ordering by count is not implemented");
            }
        }

        /// <summary>
        /// Enforces two URL shapes. An item-type segment without a key may be followed only by a
        /// system segment or a method, and $filter may target only a keyless item type.
        /// </summary>
        internal static void ValidateCanonicalUrl(IODataRules oDataRules)
        {
            // Skip first segment as it's Item or system segment
            if (oDataRules.ResourceSegments.Count > 1)
            {
                var prevSegment = oDataRules.ResourceSegments.ElementAt(0);
                // Each pair of neighbouring segments is checked; for example, "Part/Owner" with no
                // key on Part fails with 'Invalid resource path near Part/Owner'.
                for (var i = 1; i < oDataRules.ResourceSegments.Count; i++)
                {
                    var currentSegment = oDataRules.ResourceSegments.ElementAt(i);

                    if (prevSegment.SegmentType == SegmentType.ItemType && !prevSegment.HasKey && currentSegment.SegmentType != SegmentType.SystemSegment && currentSegment.SegmentType != SegmentType.Method)
                    {
                        throw new System.ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid resource path near {0}/{1}", prevSegment.SegmentName, currentSegment.SegmentName));
                    }

                    prevSegment = currentSegment;
                }
            }

            if (oDataRules.QueryOptions.Filter != null)
            {
                Segment filterResourceSegment = null;
                // A trailing "$count" is skipped, so the filter is checked against the collection
                // it counts; for example, Part/$count checks Part.
                if (oDataRules.ResourceSegments.Count > 1 && oDataRules.ResourceSegments.Last().SegmentName.Equals("$count", System.StringComparison.Ordinal))
                {
                    filterResourceSegment = oDataRules.ResourceSegments.ElementAt(oDataRules.ResourceSegments.Count - 2);
                }
                else if (oDataRules.ResourceSegments.Count > 0)
                {
                    filterResourceSegment = oDataRules.ResourceSegments.Last();
                }
                // An empty path, a property, a method, a system segment or a keyed item all fail
                // here.
                if (filterResourceSegment == null || oDataRules.ResourceSegments.Count <= 0 || filterResourceSegment.SegmentType != SegmentType.ItemType || filterResourceSegment.HasKey)
                {
                    throw new System.ArgumentException("$filter is applicable for collections only");
                }
            }
        }

        /// <summary>
        /// Matches the HTTP method against the last segment. Order matters: the $ref branch returns
        /// early for PUT on a reference that does not follow an item type, before the later rule
        /// that refuses PUT to entities.
        /// </summary>
        internal static void ValidateCompatibilityOfUrlAndRequestMethod(IODataRules oDataRules)
        {
            if (oDataRules.ResourceSegments.Count > 0)
            {
                var prevSegment = oDataRules.ResourceSegments.Last();
                if (oDataRules.RequestHttpMethod == HttpRequestMethod.Patch && prevSegment.SegmentType == SegmentType.Property && string.IsNullOrEmpty(prevSegment.RelatedItemType))
                {
                    throw new System.ArgumentException("PATCH request cannot be applied to regular property");
                }
                if (prevSegment.SegmentType == SegmentType.Method && oDataRules.RequestHttpMethod != HttpRequestMethod.Post)
                {
                    throw new System.ArgumentException("Methods can be executed with POST http method only");
                }
                if (oDataRules.ResourceSegments.Last().SegmentType == SegmentType.Property && oDataRules.RequestHttpMethod == HttpRequestMethod.Post)
                {
                    throw new System.ArgumentException("POST request cannot be applied to the property");
                }

                // PATCH, PUT, DELETE can't be applied to collection
                if (prevSegment.SegmentType == SegmentType.ItemType && !prevSegment.HasKey)
                {
                    if (oDataRules.RequestHttpMethod == HttpRequestMethod.Patch || oDataRules.RequestHttpMethod == HttpRequestMethod.Put || oDataRules.RequestHttpMethod == HttpRequestMethod.Delete)
                    {
                        throw new System.ArgumentException(string.Format(CultureInfo.InvariantCulture, "{0} request can't be applied to collection", oDataRules.RequestHttpMethod));
                    }
                }
                // For $ref, GET and DELETE pass through. POST to a reference after an item type is
                // not implemented, PUT is accepted only when the segment before $ref is not an
                // item type, and every other case is refused. This branch assumes at least two
                // segments.
                if (prevSegment.SegmentName.Equals("$ref", System.StringComparison.Ordinal) && oDataRules.RequestHttpMethod != HttpRequestMethod.Get && oDataRules.RequestHttpMethod != HttpRequestMethod.Delete)
                {
                    var prevTmpSegment = oDataRules.ResourceSegments.ElementAt(oDataRules.ResourceSegments.Count - 2);
                    var applicatedToItem = prevTmpSegment.SegmentType == SegmentType.ItemType;

                    if (applicatedToItem && oDataRules.RequestHttpMethod == HttpRequestMethod.Post)
                    {
                        throw new System.NotImplementedException("Post requests to collection references are not implemented");
                    }
                    if (!applicatedToItem && oDataRules.RequestHttpMethod == HttpRequestMethod.Put)
                    {
                        return;
                    }
                    throw new System.ArgumentException("Incorrect request to reference resource");
                }
                // PUT is applicable to entities (collection elements)
                if (oDataRules.RequestHttpMethod == HttpRequestMethod.Put)
                    if (prevSegment.SegmentType == SegmentType.ItemType || prevSegment.SegmentType == SegmentType.Property && !string.IsNullOrEmpty(prevSegment.RelatedItemType))
                    {
                        // Reached only by keyed item types, since keyless ones already failed
                        // above, or by properties that point to a related item. In the condition,
                        // && binds tighter than ||.
                        throw new System.NotImplementedException("PUT request to the entity is not implemented");
                    }
            }
            else if (oDataRules.ResourceSegments.Count == 0 && oDataRules.RequestHttpMethod != HttpRequestMethod.Get)
            {
                // With no segments the request targets the service document, which only GET may
                // use.
                throw new System.ArgumentException("Incorrect request to service document");
            }
        }

        /// <summary>
        /// Applies only to parts that carry change sets; nested change sets and GET requests inside
        /// them are refused. Uniqueness is tested before presence, so two parts that both lack a
        /// Content-ID fail as 'not unique', because two nulls count as one distinct value.
        /// </summary>
        internal static void ValidateBatchWithChangeset(IBatchRequestPart batchPart)
        {
            if (batchPart.ContainsChangesets)
            {
                var contentIds = batchPart.Changesets.Select(chsPart => chsPart.ContentId);
                if (contentIds.Distinct().Count() != contentIds.Count())
                {
                    throw new System.ArgumentException("Content IDs are not unique");
                }
                if (batchPart.Changesets.Count(chsPart => chsPart.ContainsChangesets) != 0)
                {
                    throw new System.ArgumentException("Change set should not contain nested changesets");
                }
                if (batchPart.Changesets.Any(x => string.IsNullOrWhiteSpace(x.ContentId)))
                {
                    throw new System.ArgumentException("All parts inside change set should have Content-ID");
                }
                if (batchPart.Changesets.Any(x => string.Equals("GET", x.RequestData.Method, System.StringComparison.OrdinalIgnoreCase)))
                {
                    throw new System.ArgumentException("GET requests are not allowed inside the change sets");
                }
            }
        }
    }
}
