/*
 * Fills in a new bound element's missing tracking_mode and resolution_mode before it is added.
 * Elements with no bound item id, or with both modes already set, are left alone. Otherwise one
 * nested query reads the element type, its binding, its content type, the per-state settings and
 * the life cycle start states. A second query reads the document's current state and
 * classification. GetConfigValue then merges the binding's values with the matching state's values
 * and writes the result into the incoming XML.
 */
using Aras.IOM;
using Aras.Server.Core;
using System;
using System.Xml;

namespace Aras.CMF.PublicAPI.InternalMethods
{
	internal class CmfElementBeforeAdd: IInternalMethod
	{
	    /// <summary>
	    /// Content type property that names the linked document item type; used both to filter the
	    /// query and to read that type's name back from the result.
	    /// </summary>
	    private const string LinkedItemTypePropertyName = "linked_item_type";
		private readonly IServerConnection _serverConnection;

        public CmfElementBeforeAdd(IServerConnection serverConnection)
		{
			_serverConnection = serverConnection;
		}

		public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
		{
			var inRootNode = inDom.DocumentElement;

			// Only elements bound to another item are handled; when both bound id properties are
			// empty the add proceeds unchanged.
			if (string.IsNullOrEmpty(GetProperty(inRootNode, "bound_item_id")) &&
				string.IsNullOrEmpty(GetProperty(inRootNode, "bound_item_config_id")))
			{
				return;
			}

			// When the caller supplied both modes there is nothing to derive, so both queries
			// below are skipped.
			if (!string.IsNullOrEmpty(GetProperty(inRootNode, "tracking_mode")) &&
				!string.IsNullOrEmpty(GetProperty(inRootNode, "resolution_mode")))
			{
				return;
			}

			var inn = new Innovator(_serverConnection);
			var elementType = inRootNode.GetAttribute("type");

		    // A single query returns the element type by name with its binding and its content
		    // type. Under the content type it also returns the per-state settings and, through the
		    // linked item type, every life cycle map start state with its class path.
		    var elementItemTypeQuery = inn.newItem("cmf_ElementType", "get");
		    elementItemTypeQuery.setProperty("name", elementType);
		    elementItemTypeQuery.setAttribute("select", "id, source_id, related_id");

		    var elementBindingQuery = inn.newItem("cmf_ElementBinding", "get");
		    elementItemTypeQuery.addRelationship(elementBindingQuery);
            elementBindingQuery.setAttribute("select", "tracking_mode, resolution_mode");


		    var contentTypeQuery = inn.newItem("cmf_ContentType", "get");
			contentTypeQuery.setAttribute("select", "id, classification, linked_item_type");

            // Nesting the ItemType query under linked_item_type puts the life cycle maps in the
            // same result, where GetStartState finds them by XPath without another query.
            contentTypeQuery.setPropertyItem(LinkedItemTypePropertyName, GetStartStateForItemTypeQuery(inn));

            elementItemTypeQuery.setPropertyItem("source_id", contentTypeQuery);

		    var lifeCycleStateQuery = inn.newItem("cmf_DocumentLifeCycleState", "get");
		    contentTypeQuery.addRelationship(lifeCycleStateQuery);
            lifeCycleStateQuery.setAttribute("select", "life_cycle_state_id, tracking_mode, resolution_mode");
            
			var res = elementItemTypeQuery.apply();

			if (res.isError())
			{
				throw new InnovatorDatabaseException(res.getErrorString());
			}

			var elementBindingItems = res.getRelationships("cmf_ElementBinding");
			// An element type without a binding leaves both modes unset.
			if (elementBindingItems.getItemCount() == 0)
			{
				return;
			}

			// Only the first binding is used if several are returned.
			var elementBinding = elementBindingItems.getItemByIndex(0);

			var sourceContentType = res.getPropertyItem("source_id");
			var linkedItemTypeName = sourceContentType.getPropertyAttribute(LinkedItemTypePropertyName, "name");
			var sourceItemTypeQuery = inn.newItem(linkedItemTypeName, "get");
			// The incoming element's source_id is the document id; that document's current state
			// and classification decide which per-state settings apply.
			sourceItemTypeQuery.setID(GetProperty(inRootNode, "source_id"));
			sourceItemTypeQuery.setAttribute("select", "current_state, classification");
			var sourceItemTypeRes = sourceItemTypeQuery.apply();
			if (sourceItemTypeRes.isError())
			{
				throw new InnovatorDatabaseException(sourceItemTypeRes.getErrorString());
			}

			var currentLifeCycleStateId = sourceItemTypeRes.getProperty("current_state");
			if (string.IsNullOrEmpty(currentLifeCycleStateId))
			{
				// A document not yet in a state falls back to the start state of the life cycle
				// map whose class path equals its classification; no match yields null, and then
				// only binding values are used.
				currentLifeCycleStateId = GetStartState(res, sourceItemTypeRes.getProperty("classification"));
			}
			var currentLifeCycleConfig = GetDocumentLifeCycleState(sourceContentType, currentLifeCycleStateId);

			// Each mode is derived only when missing, so a value the caller supplied is kept even
			// when the other one is filled in.
			if (string.IsNullOrEmpty(GetProperty(inRootNode, "tracking_mode")))
			{
				var trackingMode = GetConfigValue(currentLifeCycleConfig, elementBinding, "tracking_mode");
				XmlItem.SetItemProperty(inRootNode, "tracking_mode", trackingMode);
			}

			if (string.IsNullOrEmpty(GetProperty(inRootNode, "resolution_mode")))
			{
				var resolutionMode = GetConfigValue(currentLifeCycleConfig, elementBinding, "resolution_mode");
				XmlItem.SetItemProperty(inRootNode, "resolution_mode", resolutionMode);
			}
		}

		/// <summary>
		/// Returns the start_state of the life cycle map whose ItemType Life Cycle class_path
		/// exactly equals classification, or null when none matches.
		/// </summary>
		private static string GetStartState(Item contentType, string classification)
		{
			var query = "//Item[@type='ItemType']/Relationships/Item[@type='ItemType Life Cycle' and class_path='" + classification + "']/related_id/Item[@type='Life Cycle Map']";
			var ltMap = contentType.getItemsByXPath(query);
		    return ltMap != null && ltMap.getItemCount() != 0 ? ltMap.getProperty("start_state") : null;
		}

        /// <summary>
        /// Builds, without running, the ItemType query: its life cycle relationships with
        /// class_path and the related map's start_state.
        /// </summary>
        private static Item GetStartStateForItemTypeQuery(Innovator innovator)
        {
            var contentType = innovator.newItem("ItemType", "get");
            var lifeCycleType = innovator.newItem("ItemType Life Cycle", "get");
            var lifeCycle = innovator.newItem("Life Cycle Map", "get");
            lifeCycle.setAttribute("select", "start_state");
            lifeCycleType.setAttribute("select", "related_id, class_path");
            lifeCycleType.setPropertyItem("related_id", lifeCycle);
            contentType.setAttribute("select", "id");
            contentType.addRelationship(lifeCycleType);
            return contentType;
        }

	    /// <summary>
	    /// The binding's value wins when there is no state config, when the state value is empty,
	    /// or when it begins with Hard and the state value does not begin with Force. Otherwise the
	    /// state value is returned with every Force removed, ignoring case. Examples: binding HardA
	    /// with state B gives HardA; with state ForceB it gives B; binding A with state B gives B.
	    /// The Hard and Force prefix checks are case-sensitive.
	    /// </summary>
	    private static string GetConfigValue(Item currentLifeCycleConfig, Item elementBindingConfig, string propertyName)
		{
			if (currentLifeCycleConfig == null)
			{
				return elementBindingConfig.getProperty(propertyName);
			}

			var currentLifeCycleConfigVal = currentLifeCycleConfig.getProperty(propertyName);
			var elementBindingConfigVal = elementBindingConfig.getProperty(propertyName);

			if (string.IsNullOrEmpty(currentLifeCycleConfigVal))
			{
				return elementBindingConfigVal;
			}

			if (!string.IsNullOrEmpty(elementBindingConfigVal) &&
				elementBindingConfigVal.StartsWith("Hard", StringComparison.Ordinal) &&
				currentLifeCycleConfigVal.IndexOf("Force", StringComparison.Ordinal) != 0)
			{
				return elementBindingConfigVal;
			}

			return currentLifeCycleConfigVal.Replace("Force", string.Empty, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Linear scan for the first per-state row whose life_cycle_state_id equals currentState;
		/// null when the state is empty or has no row.
		/// </summary>
		private static Item GetDocumentLifeCycleState(Item contentType, string currentState)
		{
            if (string.IsNullOrEmpty(currentState))
            {
                return null;
            }

			var docLifeCycleStateItems = contentType.getRelationships("cmf_DocumentLifeCycleState");
			var docLifeCycleStateItemsCount = docLifeCycleStateItems.getItemCount();
			for (var i = 0; i < docLifeCycleStateItemsCount; i++)
			{
				var docLifeCycleStateItem = docLifeCycleStateItems.getItemByIndex(i);
				if (docLifeCycleStateItem.getProperty("life_cycle_state_id") == currentState)
				{
					return docLifeCycleStateItem;
				}
			}

			return null;
		}

		private static string GetProperty(XmlElement node, string property)
		{
			return BaseXml.GetNodeElement(node, property);
		}
	}
}
