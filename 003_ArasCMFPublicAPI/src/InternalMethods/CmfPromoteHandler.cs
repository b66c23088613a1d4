/*
 * Base handler for after-promote and after-reset-lifecycle events that push a per-state setting
 * onto bound elements. Main maps the event item's type to its content type. It reads each life
 * cycle state's setting from the column the subclass names, and collects the item types generated
 * for bound element types. It then groups the transitioned item ids by the setting of their new
 * state and hands each group to the subclass. GetSettingFieldName is called before any query, and
 * OnPromoteToStateWithSetting once per distinct non-empty setting.
 */
using Aras.IOM;
using Aras.Server.Core;
using System.Collections.Generic;
using System.Xml;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.CMF.PublicAPI.InternalMethods
{
    internal abstract class CmfPromoteHandler : IInternalMethod
    {
        private readonly ICacheItemType _cacheItemType;
        private readonly IServerConnection _serverConnection;
        internal CmfPromoteHandler(ICacheItemType cacheItemType,
            IServerConnection serverConnection)
        {
            _cacheItemType = cacheItemType;
            _serverConnection = serverConnection;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            var innovator = new Innovator(_serverConnection);

            var settingFieldName = GetSettingFieldName();

            var rootNode = inDom.DocumentElement;
            // The event item's type name is resolved through the cache, and its id selects the
            // content type linked to that item type.
            var itemType = _cacheItemType.GetItemType(CriteriaType.Name, rootNode.GetAttribute("type"));

            var contentType = innovator.newItem("cmf_ContentType", "get");
            var elementType = innovator.newItem("cmf_ElementType", "get");
            var elementBinding = innovator.newItem("cmf_ElementBinding", "get");
            var lifeCycleState = innovator.newItem("cmf_DocumentLifeCycleState", "get");

            contentType.addRelationship(elementType);
            contentType.addRelationship(lifeCycleState);
            elementType.addRelationship(elementBinding);

            contentType.setAttribute("select", "id");
            elementType.setAttribute("select", "id, generated_type");
            elementBinding.setAttribute("select", "tracking_mode");
            // The selected column comes from the subclass, so each mode handler reuses this one
            // query.
            lifeCycleState.setAttribute("select", "life_cycle_state_id, " + settingFieldName);

            contentType.setProperty("linked_item_type", itemType.Id);
            // The result replaces the query item; all relationships read below come from it.
            contentType = contentType.apply();

            var stateSettings = new Dictionary<string, string>();

            var lifeCycleStates = contentType.getRelationships("cmf_DocumentLifeCycleState");
            for (int i = 0; i < lifeCycleStates.getItemCount(); i++)
            {
                var lifeCycleStateItem = lifeCycleStates.getItemByIndex(i);
                // Keyed by life cycle state id; a duplicate state id keeps the last row's value.
                stateSettings[lifeCycleStateItem.getProperty("life_cycle_state_id")] = lifeCycleStateItem.getProperty(settingFieldName);
            }

            var boundItemTypes = new Dictionary<string, ItemTypeInfo>();
            var elementTypes = contentType.getRelationships("cmf_ElementType");
            for (int i = 0; i < elementTypes.getItemCount(); i++)
            {
                var elementTypeItem = elementTypes.getItemByIndex(i);
                // Only element types with exactly one binding contribute; generated_type is looked
                // up as an item type id, and repeated generated types collapse to one entry.
                if (elementTypeItem.getRelationships("cmf_ElementBinding").getItemCount() == 1)
                {
                    var boundItemTypeName = elementTypeItem.getProperty("generated_type");
                    boundItemTypes[boundItemTypeName] = _cacheItemType.GetItemType(CriteriaType.Id, boundItemTypeName);
                }
            }

            var eventArgPromote = eventData as OnAfterPromoteEventArgs;
            // Promote events supply item transitions; any other event data is cast to the reset
            // args, so an unrelated type throws InvalidCastException.
            var transitionItemsForClassifications = eventArgPromote != null
                ? GetTransitionItemsForPromoteEvent(stateSettings, eventArgPromote)
                : GetTransitionItemsForResetLifecycleEvent(stateSettings, (OnAfterResetLifecycleEventArgs)eventData);

            foreach (var transitionItemsForClassification in transitionItemsForClassifications)
            {
                var stateSetting = transitionItemsForClassification.Key;
                var idlist = transitionItemsForClassification.Value;
                this.OnPromoteToStateWithSetting(stateSetting, idlist, boundItemTypes);
            }
        }

        /// <summary>
        /// Groups item ids by the setting of their target state, dropping states with no row or an
        /// empty setting. Example: A and B moved to S1 with setting X and C to S2 with no setting
        /// gives {X: [A, B]}.
        /// </summary>
        private static Dictionary<string, List<string>> GetTransitionItemsForPromoteEvent(
            Dictionary<string, string> stateSettings, OnAfterPromoteEventArgs eventArgs)
        {
            var transitionFilesForClassifications = new Dictionary<string, List<string>>();

            foreach (var lifeCycleTransitionPair in eventArgs.ItemTransitions)
            {
                var lifeCycleStateId = lifeCycleTransitionPair.Value.ToState.Id;
                string fieldSettingName;
                if (stateSettings.TryGetValue(lifeCycleStateId, out fieldSettingName) && !string.IsNullOrEmpty(fieldSettingName))
                {
                    List<string> idlist;
                    if (!transitionFilesForClassifications.TryGetValue(fieldSettingName, out idlist))
                    {
                        transitionFilesForClassifications[fieldSettingName] = idlist = new List<string>();
                    }
                    idlist.Add(lifeCycleTransitionPair.Key);
                }
            }

            return transitionFilesForClassifications;
        }

        /// <summary>
        /// Same grouping as for promotion, but using each item's new lifecycle state id after a
        /// reset.
        /// </summary>
        private static Dictionary<string, List<string>> GetTransitionItemsForResetLifecycleEvent(
            Dictionary<string, string> stateSettings, OnAfterResetLifecycleEventArgs eventArgs)
        {
            var transitionItemsForClassifications = new Dictionary<string, List<string>>();

            foreach (var transitionItem in eventArgs.ItemResetInfoDict)
            {
                var lifeCycleStateId = transitionItem.Value.NewLifecycleStateId;
                string fieldSettingName;
                if (stateSettings.TryGetValue(lifeCycleStateId, out fieldSettingName) && !string.IsNullOrEmpty(fieldSettingName))
                {
                    List<string> idlist;
                    if (!transitionItemsForClassifications.TryGetValue(fieldSettingName, out idlist))
                    {
                        transitionItemsForClassifications[fieldSettingName] = idlist = new List<string>();
                    }

                    idlist.Add(transitionItem.Key);
                }
            }

            return transitionItemsForClassifications;
        }

        /// <summary>
        /// Names the cmf_DocumentLifeCycleState column read for every state.
        /// </summary>
        protected abstract string GetSettingFieldName();

        /// <summary>
        /// Receives one setting value with the ids of all items that moved into states carrying it.
        /// </summary>
        protected abstract void OnPromoteToStateWithSetting(
            string stateSetting,
            List<string> idlist,
            Dictionary<string, ItemTypeInfo> boundItemTypes);
    }
}
