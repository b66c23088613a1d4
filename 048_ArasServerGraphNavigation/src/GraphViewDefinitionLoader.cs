/*
 * Builds a GraphViewDefinition from one structured get request. The request returns the view item
 * with its item type, node and connector relationships, and each node and connector carries its
 * view template and its type with type properties. LoadFromDatabase fetches that tree and, when
 * one is referenced, the query definition. It then loads nodes first and connectors next;
 * connectors look up their endpoints among the nodes and add themselves to the nodes' connector
 * lists. Item types come last, because they look up entry nodes by id. While loading, nodes also
 * fill the query definition's alias-to-node mapping.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.Server.Core;
using Aras.Server.Core.GraphNavigation;
using Aras.Server.Core.MethodInvocation.Compilers;
using Aras.Server.GraphNavigation.Builders;

#nullable enable

namespace Aras.Server.GraphNavigation;

internal static class GraphViewDefinitionLoader
{
    #region Public Methods

    public static GraphViewDefinition LoadFromDatabase(
        IOM.Innovator innovator, ICacheItemType cacheItemType,
        IServerMethodTypeCompiler methodTypeCompiler, ICacheMethod cacheMethod, string id)
    {
        // A null or empty id skips the database entirely and returns the default view.
        if (!string.IsNullOrEmpty(id))
        {
            // LoadNodes uses the data access layer only to find a card view id for nodes that have
            // no view template.
            IDataAccessLayer dataAccessLayer = new DataAccessLayer(innovator);
            // A single apply returns every relationship level that CreateGvdRequest asked for.
            Item gvdItem = CreateGvdRequest(innovator, id).apply();

            string name = gvdItem.getProperty("name");
            var description = gvdItem.getProperty("description");

            string? queryDefinitionId = gvdItem.getProperty("query_definition_id");
            ParsedQueryDefinition? queryDefinition;

            // Without a query_definition_id the view has no query definition. In that case nodes
            // and connectors must not reference query items, because LoadNodes and LoadConnectors
            // dereference the query definition with the null-forgiving operator.
            if (!string.IsNullOrEmpty(queryDefinitionId))
            {
                Item queryDefinitionItem = innovator.newItem("qry_QueryDefinition", "get");
                queryDefinitionItem.setID(queryDefinitionId!);
                // The query definition is requested with two levels of nested items before it is
                // parsed into ParsedQueryDefinition.
                queryDefinitionItem.setAttribute("levels", "2");
                queryDefinitionItem = queryDefinitionItem.apply();
                queryDefinition = new(queryDefinitionItem);
            }
            else
                queryDefinition = null;

            // The order matters. Connectors and item types look up nodes by id with First, so
            // nodes must already be loaded. An id that matches no loaded node makes First throw
            // InvalidOperationException.
            IList<GraphNodeDefinition> nodes = LoadNodes(gvdItem, dataAccessLayer, cacheItemType,
                methodTypeCompiler, cacheMethod, queryDefinition);

            IList<GraphConnectorDefinition> connectors = LoadConnectors(gvdItem, nodes, cacheItemType,
                methodTypeCompiler, cacheMethod, queryDefinition);

            IList<GraphViewItemType> itemTypes = LoadItemTypes(gvdItem, cacheItemType, nodes);

            return new GraphViewDefinition(id, name, description,
                itemTypes, nodes, connectors, queryDefinition);
        }

        return GraphViewDefinition.CreateDefault();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Produces one GraphViewItemType per gn_GraphViewItemType relationship, in relationship order.
    /// The ItemTypeInfo comes from the cache by related_id.
    /// </summary>
    private static IList<GraphViewItemType> LoadItemTypes(Item gvdItem, ICacheItemType cacheItemType,
        IEnumerable<GraphNodeDefinition> nodeDefinitions)
    {
        var result = new List<GraphViewItemType>();

        Item itemTypeRelationships = gvdItem.getRelationships("gn_GraphViewItemType");

        for (int i = 0; i < itemTypeRelationships.getItemCount(); i++)
        {
            Item itemTypeRelationship = itemTypeRelationships.getItemByIndex(i);

            string itemTypeId = itemTypeRelationship.getProperty("related_id");
            ItemTypeInfo itemTypeInfo = cacheItemType.GetItemType(CriteriaType.Id, itemTypeId);

            string nodeDefinitionId = itemTypeRelationship.getProperty("entry_graph_view_node_id");
            // An empty entry node id gives no entry node. A non-empty id must name a node loaded
            // by LoadNodes, or First throws.
            GraphNodeDefinition? nodeDefinition = !string.IsNullOrEmpty(nodeDefinitionId)
                ? nodeDefinitions.First(definition => definition.Id == nodeDefinitionId)
                : null;

            result.Add(new GraphViewItemType(itemTypeInfo, nodeDefinition));
        }

        return result;
    }

    /// <summary>
    /// For each gn_GraphViewNode relationship, this reads the view, the start and end query items,
    /// both reference paths, and the node type with its properties, then builds a
    /// GraphNodeDefinition.
    /// </summary>
    private static IList<GraphNodeDefinition> LoadNodes(Item gvdItem, IDataAccessLayer dataAccessLayer, ICacheItemType cacheItemType,
        IServerMethodTypeCompiler methodTypeCompiler, ICacheMethod cacheMethod, ParsedQueryDefinition? queryDefinition)
    {
        var result = new List<GraphNodeDefinition>();

        Item nodeRelationships = gvdItem.getRelationships("gn_GraphViewNode");

        for (int i = 0; i < nodeRelationships.getItemCount(); i++)
        {
            Item node = nodeRelationships.getItemByIndex(i);

            string nodeDefinitionId = node.getID();
            string viewId = string.Empty;

            // The view id is taken from the related item of the first gn_NodeViewTemplate
            // relationship. If there is no view or no template it stays empty, and the data access
            // layer fills it further down.
            Item nodeViewProperty = node.getPropertyItem("node_view_id");
            if (nodeViewProperty is not null)
            {
                Item nodeViewTemplateRelationships = nodeViewProperty.getRelationships("gn_NodeViewTemplate");
                if (nodeViewTemplateRelationships.getItemCount() > 0)
                    viewId = nodeViewTemplateRelationships.getItemByIndex(0).getPropertyItem("related_id").getID();
            }

            var startQueryItemProperty = node.getPropertyItem("start_query_item_id");
            QueryItem? startQueryItem = null;
            // A start or end query item is resolved through the query definition's ref_id index.
            // This requires the view to have a query definition whenever a node references a query
            // item.
            if (startQueryItemProperty is not null)
            {
                startQueryItem = queryDefinition!.QueryItemsByRefId[startQueryItemProperty.getProperty("ref_id")];
            }

            var endQueryItemProperty = node.getPropertyItem("end_query_item_id");
            QueryItem? endQueryItem = null;
            if (endQueryItemProperty is not null)
            {
                endQueryItem = queryDefinition!.QueryItemsByRefId[endQueryItemProperty.getProperty("ref_id")];
            }

            string extQueryReferencePath = node.getProperty("ext_query_reference_path");
            string intQueryReferencePath = node.getProperty("int_query_reference_path");

            Item typeProperty = node.getPropertyItem("node_type_id");

            string typeId = typeProperty.getID();
            string typeName = typeProperty.getProperty("name");
            string itemTypeId = typeProperty.getProperty("itemtype_id");

            // A node type without itemtype_id gets no ItemTypeInfo, so its NodeType.ItemType stays
            // null.
            ItemTypeInfo? itemTypeInfo = !string.IsNullOrEmpty(itemTypeId)
                ? cacheItemType.GetItemType(CriteriaType.Id, itemTypeId)
                : null;

            string valueBuilderMethodId = typeProperty.getProperty("value_builder_method_id");
            string keyBuilderMethodId = typeProperty.getProperty("key_builder_method_id");

            // Each gn_NodeTypeProperty becomes a TypeProperty holding its name, value template and
            // value builder method id, plus the shared compiler and method cache.
            Item typeProperties = typeProperty.getRelationships("gn_NodeTypeProperty");
            var typePropertiesList = new List<TypeProperty>();

            for (int j = 0; j < typeProperties.getItemCount(); j++)
            {
                Item property = typeProperties.getItemByIndex(j);
                string name = property.getProperty("name");
                string valueTemplate = property.getProperty("value_template");
                string valueMethodId = property.getProperty("value_builder_method_id");

                typePropertiesList.Add(new TypeProperty(name, valueTemplate, valueMethodId, methodTypeCompiler,
                    cacheMethod));
            }

            var nodeType = new NodeType(typeId, typeName, itemTypeInfo, valueBuilderMethodId, keyBuilderMethodId,
                typePropertiesList, methodTypeCompiler, cacheMethod);

            // This is the fallback card lookup, keyed by this view's id and the node type's item
            // type id. The item type id may be empty here.
            if (string.IsNullOrEmpty(viewId))
            {
                viewId = dataAccessLayer.GetGraphViewNodeCardId(gvdItem.getID(), itemTypeId);
            }

            GraphNodeDefinition graphNodeDefinition = new(nodeDefinitionId, nodeType, viewId, startQueryItem,
                endQueryItem, extQueryReferencePath, intQueryReferencePath);
            result.Add(graphNodeDefinition);

            // When a query definition exists, each node is stored under its start query item's
            // alias, and a later node with the same alias replaces an earlier one. This requires
            // every node to have a start query item whenever the view has a query definition.
            if (queryDefinition is not null)
                queryDefinition.NodeDefinitionsMapping[graphNodeDefinition.StartQueryItem!.Alias] = graphNodeDefinition;
        }

        return result;
    }

    /// <summary>
    /// Builds connectors the same way LoadNodes builds nodes. In addition, it resolves an item type
    /// for each query item end and attaches every connector to its endpoint nodes, which changes
    /// those shared node definitions.
    /// </summary>
    private static IList<GraphConnectorDefinition> LoadConnectors(Item gvdItem, IList<GraphNodeDefinition> nodes, ICacheItemType cacheItemType,
        IServerMethodTypeCompiler methodTypeCompiler, ICacheMethod cacheMethod, ParsedQueryDefinition? queryDefinition)
    {
        var result = new List<GraphConnectorDefinition>();
        Item connectorRelationships = gvdItem.getRelationships("gn_GraphViewConnector");
        for (int i = 0; i < connectorRelationships.getItemCount(); i++)
        {
            Item connector = connectorRelationships.getItemByIndex(i);

            string connectorDefinitionId = connector.getID();
            string viewId = string.Empty;

            // The view id is taken the same way as for nodes, but there is no fallback lookup. A
            // connector without a view template keeps an empty view id.
            var connectorViewProperty = connector.getPropertyItem("connector_view_id");
            if (connectorViewProperty is not null)
            {
                Item connectorViewTemplateRelationships = connectorViewProperty.getRelationships("gn_ConnectorViewTemplate");
                if (connectorViewTemplateRelationships.getItemCount() > 0)
                    viewId = connectorViewTemplateRelationships.getItemByIndex(0).getPropertyItem("related_id").getID();
            }

            var startQueryItemProperty = connector.getPropertyItem("start_query_item_id");
            QueryItem? startQueryItem = null;
            ItemTypeInfo? startQueryItemType = null;
            if (startQueryItemProperty is not null)
            {
                startQueryItem = queryDefinition!.QueryItemsByRefId[startQueryItemProperty.getProperty("ref_id")];
                // A referenced query item is assumed to have an ItemTypeId, which is looked up in
                // the item type cache.
                startQueryItemType = cacheItemType.GetItemType(CriteriaType.Id, startQueryItem.ItemTypeId!);
            }

            var endQueryItemProperty = connector.getPropertyItem("end_query_item_id");
            QueryItem? endQueryItem = null;
            ItemTypeInfo? endQueryItemType = null;
            if (endQueryItemProperty is not null)
            {
                endQueryItem = queryDefinition!.QueryItemsByRefId[endQueryItemProperty.getProperty("ref_id")];
                endQueryItemType = cacheItemType.GetItemType(CriteriaType.Id, endQueryItem.ItemTypeId!);
            }

            // The connector type gets an item type only when both ends compare equal with ==. If
            // both ends are missing, the result is null. If one end is missing or the two differ,
            // the result is also null.
            ItemTypeInfo? itemType = startQueryItemType == endQueryItemType ? startQueryItemType : null;

            string intQueryReferencePath = connector.getProperty("int_query_reference_path");

            Item typeProperty = connector.getPropertyItem("connector_type_id");

            string typeId = typeProperty.getID();
            string typeName = typeProperty.getProperty("name");
            // The endpoints are read from the connector relationship itself, not from its type,
            // and they hold ids of gn_GraphViewNode relationships.
            string sourceEndPointId = connector.getProperty("source_endpoint_id");
            string targetEndPointId = connector.getProperty("target_endpoint_id");
            string valueBuilderMethodId = typeProperty.getProperty("value_builder_method_id");
            string keyBuilderMethodId = typeProperty.getProperty("key_builder_method_id");

            Item typeProperties = typeProperty.getRelationships("gn_ConnectorTypeProperty");
            var typePropertiesList = new List<TypeProperty>();
            for (int j = 0; j < typeProperties.getItemCount(); j++)
            {
                Item property = typeProperties.getItemByIndex(j);
                string name = property.getProperty("name");
                string valueTemplate = property.getProperty("value_template");
                string valueMethodId = property.getProperty("value_builder_method_id");

                typePropertiesList.Add(new TypeProperty(name, valueTemplate, valueMethodId, methodTypeCompiler,
                    cacheMethod));
            }

            var connectorType = new ConnectorType(typeId, typeName, itemType, valueBuilderMethodId,
                keyBuilderMethodId, typePropertiesList, methodTypeCompiler, cacheMethod);

            // Both endpoint ids must match ids of loaded nodes, or First throws.
            GraphNodeDefinition sourceEndPoint = nodes.First(node => node.Id == sourceEndPointId);
            GraphNodeDefinition targetEndPoint = nodes.First(node => node.Id == targetEndPointId);

            var connectorDefinition = new GraphConnectorDefinition(connectorDefinitionId, connectorType, viewId,
                sourceEndPoint, targetEndPoint, startQueryItem, endQueryItem, intQueryReferencePath);

            // For a self-loop, the source and target are the same node, so adding it both ways
            // would list it twice on one node. An is_incoming value of "1" files it as incoming
            // only; any other value, including empty, files it as outgoing only.
            if (sourceEndPointId == targetEndPointId)
            {
                if (connector.getProperty("is_incoming") == "1")
                    targetEndPoint.IncomingConnectors.Add(connectorDefinition);
                else
                    sourceEndPoint.OutgoingConnectors.Add(connectorDefinition);
            }
            else
            {
                // A connector between two different nodes is recorded as outgoing on its source
                // and as incoming on its target.
                sourceEndPoint.OutgoingConnectors.Add(connectorDefinition);
                targetEndPoint.IncomingConnectors.Add(connectorDefinition);
            }

            result.Add(connectorDefinition);
        }

        return result;
    }

    /// <summary>
    /// Builds the nested get request without sending it. The view, its item type relationships, and
    /// its node and connector relationships, each with view template, type and type properties,
    /// come back from one apply.
    /// </summary>
    private static Item CreateGvdRequest(IOM.Innovator innovator, string id)
    {
        Item gvdItem = innovator.newItem("gn_GraphViewDefinition", "get");
        gvdItem.setID(id);
        // The select list limits which properties are returned. name, description and
        // query_definition_id are the only ones LoadFromDatabase reads from the view item.
        gvdItem.setAttribute("select", "name,description,query_definition_id");

        Item entryGvnRelationship = innovator.newItem("gn_GraphViewItemType", "get");
        entryGvnRelationship.setAttribute("select", "related_id,entry_graph_view_node_id");
        gvdItem.addRelationship(entryGvnRelationship);

        // Nodes and connectors use the same request shape. Only the item type names and the type's
        // selected columns differ, and only node types select itemtype_id, which LoadNodes needs.
        gvdItem.addRelationship(CreateGvdRelationshipRequest(innovator, "gn_GraphViewNode", "node_view_id",
            "node_type_id", "gn_NodeViewDefinition", "gn_NodeViewTemplate", "gn_NodeType",
            "id,name,key_builder_method_id,value_builder_method_id,itemtype_id", "gn_NodeTypeProperty"));

        gvdItem.addRelationship(CreateGvdRelationshipRequest(innovator, "gn_GraphViewConnector", "connector_view_id",
            "connector_type_id", "gn_ConnectorViewDefinition", "gn_ConnectorViewTemplate", "gn_ConnectorType",
            "id,name,key_builder_method_id,value_builder_method_id", "gn_ConnectorTypeProperty"));

        return gvdItem;
    }

    private static Item CreateGvdRelationshipRequest(IOM.Innovator innovator, string gvdRelationshipName,
        string viewPropertyName, string typePropertyName, string viewRelationshipName,
        string viewTemplateRelationshipName, string typeRelationshipName, string typeProperties,
        string propertyRelationshipName)
    {
        Item node = innovator.newItem(gvdRelationshipName, "get");
        // One select list serves both kinds of relationship. It names node-only columns such as
        // ext_query_reference_path and connector-only ones such as source_endpoint_id,
        // target_endpoint_id and is_incoming.
        node.setAttribute("select", $"{viewPropertyName},{typePropertyName},start_query_item_id,end_query_item_id,ext_query_reference_path,int_query_reference_path,id,source_endpoint_id,target_endpoint_id,is_incoming");

        Item nodeView = innovator.newItem(viewRelationshipName, "get");
        nodeView.setAttribute("select", "id,name");
        Item nodeViewTemplate = innovator.newItem(viewTemplateRelationshipName, "get");
        // The parenthesised list selects name and template_definition on the related template
        // item. The loaders then read that item's id as the view id.
        nodeViewTemplate.setAttribute("select", "related_id(name,template_definition)");
        nodeView.addRelationship(nodeViewTemplate);
        node.setPropertyItem(viewPropertyName, nodeView);

        Item nodeType = innovator.newItem(typeRelationshipName, "get");
        nodeType.setAttribute("select", typeProperties);
        Item typeProperty = innovator.newItem(propertyRelationshipName, "get");
        typeProperty.setAttribute("select", "name,value_template,value_builder_method_id");
        nodeType.addRelationship(typeProperty);
        node.setPropertyItem(typePropertyName, nodeType);

        // Query items are fetched only for ref_id, the key the loaders use to look them up in
        // QueryItemsByRefId.
        var startQueryItem = innovator.newItem("qry_QueryItem", "get");
        startQueryItem.setAttribute("select", "ref_id");
        node.setPropertyItem("start_query_item_id", startQueryItem);

        var endQueryItem = innovator.newItem("qry_QueryItem", "get");
        endQueryItem.setAttribute("select", "ref_id");
        node.setPropertyItem("end_query_item_id", endQueryItem);

        return node;
    }

    #endregion
}
