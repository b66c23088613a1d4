/*
 * Reads one OData request into the values the service acts on. The constructor does all the work
 * in a fixed order. It stores headers and method, parses query options, then takes the resource
 * path relative to the service root. It then reads Prefer and the JSON format parameters, and last
 * the upsert kind, which needs the parsed segments. Every property is fixed once constructed;
 * ValidateContentType only reads the stored method and headers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Aras.Server.Core;

namespace Aras.Server.OData
{
    /// <summary>
    /// What one OData request asks for, read from its URL, method and headers: the resource
    /// segments, the parsed query options, the Prefer header and the requested JSON format.
    /// </summary>
    public class ODataRules : IODataRules
    {
        public ODataRules(Uri requestUrl, Uri serviceRootUrl, string requestMethod, NameValueCollection requestHeaders, NameValueCollection queryOptions, IODataMetadata metadata)
        {
            RequestUrl = requestUrl;
            ServiceRootUrl = serviceRootUrl;
            // A null collection is replaced by an empty one, so the later header lookups return
            // null instead of throwing.
            RequestHeaders = requestHeaders ?? new NameValueCollection();
            // Parsing ignores case, so "PATCH" gives Patch; names with no matching member, such as
            // HEAD, give Unknown.
            RequestHttpMethod = Enum.TryParse(requestMethod, true, out HttpRequestMethod method) ? method : HttpRequestMethod.Unknown;
            QueryOptions = OData.QueryOptions.Parse(queryOptions ?? new NameValueCollection());

            var rootPath = serviceRootUrl.AbsolutePath;
            var path = requestUrl.AbsolutePath;
            // Example: root /server/odata/ and request path /server/odata/Part('1')/name give
            // Part('1')/name. The prefix match ignores case, and a path outside the root is used
            // whole, with its outer slashes trimmed.
            ResourcePathString = (path.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase) ? path.Substring(rootPath.Length) : path).Trim('/');
            // Segments are parsed from the unescaped path, while ResourcePathString keeps the
            // escaped form.
            ResourceSegments = ResourcePath.ParseResourcePath(Uri.UnescapeDataString(ResourcePathString), metadata).ToList();
            ResultXPath = ResourcePath.GetResultXpath(ResourceSegments);

            Preferences = new ODataPreferences(RequestHeaders["Prefer"]);
            // Example: Accept "application/json;odata.metadata=full" and $format "json" join into
            // "application/json;odata.metadata=full;json"; empty or missing sources are left out.
            var format = string.Join(";", new[] { RequestHeaders["Accept"], QueryOptions.RawQueryOptionsCollection["$format"] }.Where(x => !string.IsNullOrEmpty(x)));
            // Only name=value pieces are kept, looked up by name ignoring case; Accept parameters
            // come before $format ones, so FirstOrDefault prefers the Accept value.
            var parameters = format.Split(';', ',').Select(x => x.Split(new[] { '=' }, 2)).Where(x => x.Length == 2)
                .ToLookup(x => x[0].Trim(), x => x[1].Trim(), StringComparer.OrdinalIgnoreCase);
            // An odata.metadata value of full gives Full and none gives None; a missing or unknown
            // value gives Minimal.
            MetadataLevel = Enum.TryParse(parameters["odata.metadata"].FirstOrDefault(), true, out MetadataLevel level) ? level : MetadataLevel.Minimal;
            IEEE754Compatible = string.Equals(parameters["IEEE754Compatible"].FirstOrDefault(), "true", StringComparison.OrdinalIgnoreCase);
            // A charset format parameter wins; otherwise the first entry of Accept-Charset is
            // used, so "utf-8, iso-8859-1" gives utf-8. When neither is present, Charset is null.
            Charset = parameters["charset"].FirstOrDefault() ?? RequestHeaders["Accept-Charset"]?.Split(',')[0].Trim();

            // PATCH to one keyed entity is an upsert: "If-None-Match: *" only inserts, "If-Match: *"
            // only updates, neither inserts or updates.
            var last = ResourceSegments.LastOrDefault();
            // If-None-Match is tested first, so a request with both headers set to * counts as
            // InsertOnly. Only the exact value * counts. Any other request keeps UpsertType.None,
            // so IsUpsertRequest is false.
            if (RequestHttpMethod == HttpRequestMethod.Patch && last != null && last.SegmentType == SegmentType.ItemType && last.HasKey)
            {
                UpsertRequestType = RequestHeaders["If-None-Match"] == "*" ? UpsertType.InsertOnly
                    : RequestHeaders["If-Match"] == "*" ? UpsertType.UpdateOnly
                    : UpsertType.InsertOrUpdate;
            }
        }

        public Uri RequestUrl { get; }

        public Uri ServiceRootUrl { get; }

        public HttpRequestMethod RequestHttpMethod { get; }

        public NameValueCollection RequestHeaders { get; }

        public IQueryOptions QueryOptions { get; }

        public IList<Segment> ResourceSegments { get; }

        public string ResourcePathString { get; }

        public string ResultXPath { get; }

        public MetadataLevel MetadataLevel { get; }

        public IODataPreferences Preferences { get; }

        public bool IEEE754Compatible { get; }

        public string Charset { get; }

        public bool IsUpsertRequest => UpsertRequestType != UpsertType.None;

        public UpsertType UpsertRequestType { get; }

        /// <summary>
        /// A request that carries a body must send it as the expected type; anything else is an
        /// unsupported media type (FormatException, answered 415).
        /// </summary>
        public void ValidateContentType(ContentType expectedContentType)
        {
            // Only POST, PATCH and PUT carry bodies that get checked; every other method returns
            // at once.
            if (RequestHttpMethod != HttpRequestMethod.Post && RequestHttpMethod != HttpRequestMethod.Patch && RequestHttpMethod != HttpRequestMethod.Put)
            {
                return;
            }
            var contentType = RequestHeaders["Content-Type"];
            // Parameters are cut off, so "application/json; charset=utf-8" compares as
            // application/json. A missing or empty Content-Type passes; "text/plain" throws.
            var mediaType = contentType?.Split(';')[0].Trim();
            if (!string.IsNullOrEmpty(mediaType) && !string.Equals(mediaType, "application/" + expectedContentType.ToString().ToLowerInvariant(), StringComparison.OrdinalIgnoreCase))
            {
                throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Content type \"{0}\" is not supported", contentType));
            }
        }

        /// <summary>The Prefer header: odata.maxpagesize (-1 when absent), return (representation when absent) and continue-on-error.</summary>
        private class ODataPreferences : IODataPreferences
        {
            public ODataPreferences(string prefer)
            {
                Maxpagesize = -1;
                // Without a return preference, a write answers its item (JSONBuilder gives the minimal answer only when it is asked).
                Return = ReturnPreference.Representation;
                // Pieces are split on both commas and semicolons, so "return=minimal,
                // odata.maxpagesize=50" gives two preferences. Surrounding quotes are stripped
                // from values, and a later repeat of a name overwrites an earlier one.
                foreach (var preference in (prefer ?? string.Empty).Split(',', ';').Select(x => x.Trim()).Where(x => x.Length > 0))
                {
                    var pair = preference.Split(new[] { '=' }, 2);
                    var name = pair[0].Trim();
                    var value = pair.Length > 1 ? pair[1].Trim().Trim('"') : null;
                    if (name.Equals("odata.maxpagesize", StringComparison.OrdinalIgnoreCase) || name.Equals("maxpagesize", StringComparison.OrdinalIgnoreCase))
                    {
                        // NumberStyles.None allows digits only: "50" gives 50 and "0" gives 0,
                        // while "-1", " 5" or a missing value throws.
                        if (!int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out var size))
                        {
                            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid value \"{0}\" of odata.maxpagesize preference", value));
                        }
                        Maxpagesize = size;
                    }
                    else if (name.Equals("return", StringComparison.OrdinalIgnoreCase))
                    {
                        // "minimal" or "Representation" parse in any case; "none", an unknown word
                        // or a missing value throws.
                        Return = Enum.TryParse(value, true, out ReturnPreference result) && result != ReturnPreference.None ? result
                            : throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid value \"{0}\" of return preference", value));
                    }
                    else if (name.Equals("odata.continue-on-error", StringComparison.OrdinalIgnoreCase) || name.Equals("continue-on-error", StringComparison.OrdinalIgnoreCase))
                    {
                        // A bare odata.continue-on-error means true, =true in any case means true,
                        // and any other value means false.
                        ContinueOnError = value == null || value.Equals("true", StringComparison.OrdinalIgnoreCase);
                    }
                }
            }

            public bool ContinueOnError { get; }

            public int Maxpagesize { get; }

            public ReturnPreference Return { get; }
        }
    }
}
