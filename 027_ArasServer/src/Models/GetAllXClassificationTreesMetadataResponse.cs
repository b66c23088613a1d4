/*
 * Describes the metadata request for all classification trees, so that
 * GetItemMetadataResponseConverter can turn the stored XML response into OData JSON. It fixes the
 * service method name and supplies a fixed entity path and query options string.
 */
namespace Aras.Server.Models
{
    using System;
    using System.Xml;
    using Aras.Server.OData;

    internal class GetAllXClassificationTreesMetadataResponse : GetItemMetadataResponse
    {
        /// <summary>
        /// Selects the tree fields and expands the linked item types and each class with its
        /// property definitions. Each definition's related_id is expanded again to reach the full
        /// property fields.
        /// </summary>
        private const string RequestQueryOptionsString = "$select=id" +
            ",item_number" +
            ",name" +
            ",label" +
            ",classification_hierarchy" +
            ",select_only_leaf_class" +
            ",select_only_single_class" +
            "&$expand=xClassificationTree_ItemType($select=source_id,related_id)" +
            ",xClass($select=id,ref_id,name,label,xproperties_sort_order,source_id" +
            ";$expand=xClass_xPropertyDefinition($select=id,source_id,inactive,label,default_value,readonly,is_required;$expand=related_id($select=id,column_alignment,column_width,data_source,data_type,default_value,is_required,label,name,pattern,prec,readonly,scale,stored_length,private_permission_behavior)))";

        public GetAllXClassificationTreesMetadataResponse(
            XmlDocument response,
            IODataMetadata oDataMetadata,
            Uri requestUri)
            : base(
                  response,
                  oDataMetadata,
                  requestUri)
        {
            ServiceMethod = "GetAllXClassificationTrees";
        }

        public override string GetRequestQueryOptions()
        {
            return RequestQueryOptionsString;
        }

        public override Uri GetRequestSpecificUrl(Uri serviceRootUrl)
        {
            // Relative resolution appends the entity name only because the service root ends in a
            // slash, e.g. .../odata/ gives .../odata/XClassificationTree.
            return new Uri(serviceRootUrl, "XClassificationTree");
        }
    }
}
