/*
 * Holds the base type that pairs a raw XML metadata response with the OData metadata and the
 * incoming request URL, plus one subclass for item type metadata. Each subclass sets ServiceMethod
 * in its constructor and supplies an entity path and a query options string.
 * GetItemMetadataResponseConverter reads all of these to rebuild an OData request against the
 * service root and convert the XML into JSON. The item type subclass also needs ItemTypeId and
 * RequestMethod set before the converter runs, since its path depends on them.
 */
namespace Aras.Server.Models
{
    using System;
    using System.Xml;
    using Aras.Server.OData;

    /// <summary>
    /// The constructor only stores its arguments. ServiceMethod stays null until a subclass
    /// constructor sets it, and the converter needs it to find the method name inside RequestUrl.
    /// </summary>
    internal abstract class GetItemMetadataResponse : IGetItemMetadataResponse, IMetadataResponse
    {
        public GetItemMetadataResponse(
            XmlDocument response,
            IODataMetadata oDataMetadata,
            Uri requestUri)
        {
            Response = response;
            ODataMetadata = oDataMetadata;
            RequestUrl = requestUri;
        }

        /// <summary>
        /// The method name as it appears after MetaData.asmx/ in RequestUrl; the converter replaces
        /// that path segment with odata/ to get the service root.
        /// </summary>
        public string ServiceMethod { get; set; }

        public Uri RequestUrl { get; set; }

        public IODataMetadata ODataMetadata { get; set; }

        public XmlDocument Response { get; set; }

        /// <summary>
        /// Takes the service root, which ends in a slash, and returns the entity URL that the OData
        /// rules are built for.
        /// </summary>
        public abstract Uri GetRequestSpecificUrl(Uri serviceRootUrl);

        /// <summary>
        /// Returns an OData query string with options such as $select and $expand, which the
        /// converter parses into the request query.
        /// </summary>
        public abstract string GetRequestQueryOptions();
    }

    /// <summary>
    /// This class is used for handling response in JSON format for GetItemType AML method.
    /// </summary>
    internal class GetItemTypeMetadataResponse : GetItemMetadataResponse
    {
        /// <summary>
        /// Selects the item type fields and expands properties with grid events, views, actions,
        /// reports, presentation, client events, morphae, discussion template, can add, allowed and
        /// definition properties, and relationship types with their views and grid events.
        /// </summary>
        private const string RequestQueryOptionsString = "$select=id" +
            ",name" +
            ",label" +
            ",label_plural" +
            ",is_versionable" +
            ",use_src_access" +
            ",manual_versioning" +
            ",is_dependent" +
            ",is_relationship" +
            ",allow_private_permission" +
            ",large_icon" +
            ",auto_search" +
            ",default_page_size" +
            ",implementation_type" +
            ",structure_view" +
            ",maxrecords" +
            ",class_structure" +
            ",show_parameters_tab" +
            ",open_icon" +
            ",history_template" +
            ",instance_data" +
            "&$expand=history_template($select=id;$expand=History Template Action($select=related_id;$expand=related_id($select=name)))" +
            ",Property($select=id,name,label,data_type,data_source,class_path" +
            ",category_by,column_alignment,column_width,default_search" +
            ",default_value" +
            ",foreign_property,help_text,help_tooltip,is_hidden,is_hidden2" +
            ",is_indexed,is_keyed,is_multi_valued,is_required,item_behavior" +
            ",keyed_name_order,max_range,min_range,order_by" +
            ",pattern,prec,range_inclusive" +
            ",readonly,scale,sort_order,stored_length" +
            ",source_id,is_federated" +
            ";$expand=Grid Event($select=grid_event,related_id,source_id" +
            ";$expand=related_id($select=name,method_type,method_code),source_id($select=name,source_id)))" +
            ",View($select=role,form_classification,type,sort_order,display_priority,show_lorrelin,related_id;$expand=related_id($select=name))" +
            ",Item Action($select=sort_order,related_id;$expand=related_id($select=name,label,location,body,target,type,method,on_complete;$expand=method($select=name,method_type,method_code,comments)))" +
            ",Item Report($select=sort_order,related_id;$expand=related_id($select=name,label,description,location,report_query,target,type,xsl_stylesheet,method;$expand=method($select=name,method_type,method_code,comments)))" +
            ",ITPresentationConfiguration($select=sort_order,related_id,client;$expand=related_id($select=color))" +
            ",Client Event($select=client_event,related_id;$expand=related_id($select=name))" +
            ",Morphae($expand=related_id($select=name,label))" +
            ",DiscussionTemplate($select=id),Can Add($select=related_id,can_add)" +
            ",xItemTypeAllowedProperty($expand=related_id($select=id,name,label,data_type,data_source,class_path" +
            ",category_by,column_alignment,column_width,default_search" +
            ",default_value" +
            ",foreign_property,help_text,help_tooltip,is_hidden,is_hidden2" +
            ",is_indexed,is_keyed,is_multi_valued,is_required,item_behavior" +
            ",keyed_name_order,max_range,min_range,order_by" +
            ",pattern,prec,range_inclusive" +
            ",readonly,scale,sort_order,stored_length" +
            ",source_id))" +
            ",ItemType_xPropertyDefinition($expand=related_id($select=id,name,label,data_type,data_source,class_path" +
            ",category_by,column_alignment,column_width,default_search,default_value" +
            ",foreign_property,help_text,help_tooltip,is_hidden,is_hidden2" +
            ",is_indexed,is_keyed,is_multi_valued,is_required,item_behavior" +
            ",keyed_name_order,max_range,min_range,order_by" +
            ",pattern,prec,range_inclusive" +
            ",readonly,scale,sort_order,stored_length" +
            ",source_id))" +
            ",RelationshipType($select=name,label,auto_search,copy_permissions" +
            ",core,default_page_size,description,grid_view,hide_in_all,inc_rel_key_name,inc_related_key_name,is_list_type" +
            ",max_occurs,min_occurs,new_show_related,related_notnull,related_option,create_related,use_src_access" +
            ",source_id,relationship_id,related_id" +
            ";$expand=Relationship View($select=form,grid,start_page,parameters,related_id)" +
            ",Relationship Grid Event($select=grid_event,related_id;$expand=related_id($select=name,method_type,method_code)))";

        public GetItemTypeMetadataResponse(
            XmlDocument response,
            IODataMetadata oDataMetadata,
            Uri requestUri)
            : base(
                response,
                oDataMetadata,
                requestUri)
        {
            // Must match the segment after MetaData.asmx/ in the request URL, otherwise the
            // converter's replacement leaves the path unchanged.
            ServiceMethod = "GetItemType";
        }

        /// <summary>
        /// Used in the path only when RequestMethod is Get.
        /// </summary>
        public string ItemTypeId { get; set; }

        public HttpRequestMethod RequestMethod { get; set; }

        public override string GetRequestQueryOptions()
        {
            return RequestQueryOptionsString;
        }

        public override Uri GetRequestSpecificUrl(Uri serviceRootUrl)
        {
            // For a GET with ItemTypeId abc the path becomes ItemType('abc'), addressing one item
            // type; any other method gives the bare ItemType entity set.
            var requestSpecificUrlPathPart = RequestMethod == HttpRequestMethod.Get
                ? $"('{ItemTypeId}')"
                : string.Empty;

            // The path is appended to the service root only because the root ends in a slash, e.g.
            // .../odata/ plus ItemType('abc') gives .../odata/ItemType('abc').
            return new Uri(serviceRootUrl, "ItemType" + requestSpecificUrlPathPart);
        }
    }
}
