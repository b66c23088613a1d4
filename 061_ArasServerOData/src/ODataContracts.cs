/*
 * Declares the types the OData code exchanges: enums for request method, segment kind, metadata
 * level, upsert kind and return preference, and interfaces for metadata lookup, AML execution,
 * parsed request rules, query options, $select, responses and $batch parts. ODataRules implements
 * IODataRules and fills these enums from headers, and HttpRequestData implements IHttpRequestData.
 * ContentType sits in Aras.Server.Core; ValidateContentType lower-cases a member's name and
 * appends it to "application/", so JSON means application/json.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using Aras.Server.Core;

namespace Aras.Server.Core
{
    // The body types an OData request may carry.
    public enum ContentType { JSON }
}

namespace Aras.Server.OData
{
    // Contracts of the OData service, written from their callers in this part, 027 and 035.
    public enum HttpRequestMethod { Unknown, Get, Post, Put, Patch, Delete, Merge }

    public enum SegmentType { ItemType, Property, SystemSegment, Method }

    /// <summary>
    /// ODataRules chooses the level from an odata.metadata parameter in Accept or $format, ignoring
    /// case, and uses Minimal when none is given or it does not parse.
    /// </summary>
    public enum MetadataLevel { None, Minimal, Full }

    /// <summary>
    /// Stays None unless the request is a PATCH whose last segment is a keyed item type; ODataRules
    /// then picks one of the other three from If-None-Match and If-Match.
    /// </summary>
    public enum UpsertType { None, InsertOnly, UpdateOnly, InsertOrUpdate }

    /// <summary>
    /// ODataRules never stores None: a Prefer of return=none is rejected, and a missing return
    /// preference yields Representation.
    /// </summary>
    public enum ReturnPreference { None, Minimal, Representation }

    public interface IODataMetadata
    {
        bool IsItemTypeVersionable(string itemTypeName);
        string GetTypeOfRelatedItem(string itemTypeName, string propertyName);
        string GetItemTypeNameById(string itemtypeId);
        bool IsPolymorphic(string itemTypeName);
        HashSet<string> GetRelationshipsNamesForItemType(string itemTypeName);
        HashSet<string> GetItemPropertiesNamesForItemType(string itemTypeName);
        HashSet<string> GetPropertiesNamesForItemType(string itemTypeName);
        HashSet<string> GetXPropertiesNamesForItemType(string itemTypeName);
        HashSet<string> GetPropertiesAndXPropertiesNamesForItemType(string itemTypeName);
        HashSet<string> GetAllPropertiesAndRelationshipsNamesForItemType(string itemTypeName);
        IDictionary<string, InnovatorPropertyInfo> GetPropertiesForItemType(string itemTypeName);
        HashSet<string> GetItemPropertiesAndRelationshipsNamesForItemType(string itemTypeName);
        string GetDisplayNameForRelationship(string relationshipName, XmlNode itemNode);
        bool IsParameterlessMethod(string methodName);
    }

    public interface IInnovatorRequestsExecutor
    {
        XmlDocument ApplyAML(XmlDocument amlRequest, HttpRequestMethod method);
        bool IsItemExists(string itemTypeName, string id);
    }

    public interface IODataPreferences
    {
        bool ContinueOnError { get; }
        /// <summary>
        /// -1 when the Prefer header gives no page size.
        /// </summary>
        int Maxpagesize { get; }
        ReturnPreference Return { get; }
    }

    public interface IODataRules
    {
        Uri RequestUrl { get; }
        Uri ServiceRootUrl { get; }
        HttpRequestMethod RequestHttpMethod { get; }
        NameValueCollection RequestHeaders { get; }
        IQueryOptions QueryOptions { get; }
        IList<Segment> ResourceSegments { get; }
        string ResourcePathString { get; }
        string ResultXPath { get; }
        MetadataLevel MetadataLevel { get; }
        IODataPreferences Preferences { get; }
        bool IEEE754Compatible { get; }
        string Charset { get; }
        bool IsUpsertRequest { get; }
        UpsertType UpsertRequestType { get; }
        void ValidateContentType(ContentType expectedContentType);
    }

    public interface IQueryOptions
    {
        bool Count { get; }
        IDictionary<string, IQueryOptions> Expand { get; }
        bool ExpandAll { get; }
        IFilterTreeNode Filter { get; }
        ISelectStatement Select { get; set; }
        Segment ID { get; }
        string Language { get; }
        string OrderBy { get; }
        int Skip { get; }
        /// <summary>
        /// Declared nullable because SkipToken is a struct and cannot be null by itself.
        /// </summary>
        SkipToken? SkipToken { get; }
        int Top { get; }
        NameValueCollection RawQueryOptionsCollection { get; }
    }

    public interface ISelectPropertyInfo
    {
        string Name { get; }
        bool IsXProperty { get; }
        bool NeedGetValue { get; }
        bool NeedGetDefinedAs { get; }
        bool NeedGetPermissionId { get; }
    }

    public interface ISelectStatement
    {
        IList<ISelectPropertyInfo> SelectProperties { get; }
        string RawContent { get; }
        bool SelectAllProps { get; }
        bool SelectAllXProps { get; }
        string GetStringRepresentation(ICollection<string> availableProperties);
    }

    public interface IODataResponse
    {
        NameValueCollection GetResponseHeaders();
        string Charset { get; set; }
        string ContentType { get; }
        NameValueCollection Headers { get; }
        string ResponseContent { get; set; }
        int StatusCode { get; set; }
    }

    public interface IHttpRequestData
    {
        Uri RequestUri { get; }
        string Method { get; }
        NameValueCollection Headers { get; }
        string RequestBody { get; }
    }

    public interface IBatchResponseData
    {
        int StatusCode { get; set; }
        string ResponseContent { get; set; }
        NameValueCollection Headers { get; set; }
        bool ContainsError { get; set; }
    }

    public interface IBatchRequestPart
    {
        bool ContainsChangesets { get; }
        string ChangesetBoundary { get; }
        IHttpRequestData RequestData { get; }
        IBatchResponseData ResponseData { get; }
        ICollection<IBatchRequestPart> Changesets { get; }
        string ContentId { get; }
        string GetResponseAsMultipartContent();
    }

    public interface IBatchRequest
    {
        IODataResponse GetODataResponse(bool continueOnError);
        ICollection<IBatchRequestPart> RequestParts { get; }
        string Boundary { get; }
    }

    public interface IODataRequestController
    {
    }

    public class InnovatorPropertyInfo
    {
        /// <summary>
        /// dataSourceItemTypeName is optional and stays null when not given.
        /// </summary>
        public InnovatorPropertyInfo(string name, Aras.Server.Core.InnovatorDataType type, string dataSourceItemTypeName = null)
        {
            Name = name;
            Type = type;
            DataSourceItemTypeName = dataSourceItemTypeName;
        }

        public string Name { get; }
        public Aras.Server.Core.InnovatorDataType Type { get; }
        public string DataSourceItemTypeName { get; }
        /// <summary>
        /// True for names beginning with xp- in any case, for example xp-color or XP-Color; a null
        /// Name throws here.
        /// </summary>
        public bool IsXProperty => Name.StartsWith("xp-", StringComparison.OrdinalIgnoreCase);
    }
}
