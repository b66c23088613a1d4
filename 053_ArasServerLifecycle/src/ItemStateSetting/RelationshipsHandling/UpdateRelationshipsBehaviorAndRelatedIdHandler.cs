/*
 * Applies a lifecycle state's item behavior to the relationships of the given source items. It
 * asks the action processor for their relationship instances grouped by relationship type. For
 * each type it then sends one request that updates the behavior property on all of that type's
 * relationship rows. When some rows point at a related item, it sends a second request that may
 * float those related items.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting.RelationshipsHandling;
using Aras.Server.Lifecycle.ItemStateSetting.RelationshipsHandling.Versioning;
using Aras.Server.Lifecycle.ItemStateSetting.RelationshipsHandling.DataAccess;

namespace Aras.Server.Lifecycle.ItemStateSetting.RelationshipsHandling {
    internal sealed class UpdateRelationshipsBehaviorAndRelatedIdHandler : IActionHandler<UpdateRelationshipsBehaviorAndRelatedId> {
        private readonly IActionProcessor _actionProcessor;

        public UpdateRelationshipsBehaviorAndRelatedIdHandler(IActionProcessor actionProcessor) {
            _actionProcessor = actionProcessor;
        }

        public void Invoke(UpdateRelationshipsBehaviorAndRelatedId action) {
            ItemTypeInfo itemType = action.ItemType;
            IList<string> sourceIds = action.SourceIds;
            LifeCycleStateInfo lifeCycleState = action.LifeCycleState;

            // An empty or null behavior ends the handler before any query, so states without a
            // behavior leave relationships untouched.
            if (string.IsNullOrEmpty(lifeCycleState.ItemBehavior)) {
                return;
            }

            Dictionary<RelationshipTypeInfo, List<RelationshipInstance>> relshipIdsByRelTypeInfo = _actionProcessor.Process<Dictionary<RelationshipTypeInfo, List<RelationshipInstance>>>(new GetRelationshipInstances(itemType.Id, sourceIds));

            foreach (KeyValuePair<RelationshipTypeInfo, List<RelationshipInstance>> relationshipType in relshipIdsByRelTypeInfo) {
                RelationshipTypeInfo relTypeInfo = relationshipType.Key;
                List<RelationshipInstance> relshipsInstances = relationshipType.Value;

                // Relationship ids fill a fixed array with one entry per instance, while related
                // ids skip instances without a related item, so the two can differ in length;
                // three rows where one lacks a related id give three relationship ids and two
                // related ids.
                string[] relshipIds = new string[relshipsInstances.Count];
                List<string> relatedIds = new List<string>();
                for (int i = 0; i < relshipsInstances.Count; i++) {
                    RelationshipInstance ri = relshipsInstances[i];
                    relshipIds[i] = ri.Id;
                    if (!string.IsNullOrEmpty(ri.RelatedId)) {
                        relatedIds.Add(ri.RelatedId);
                    }
                }

                _actionProcessor.Process(new UpdateBehaviorProperty(relTypeInfo, lifeCycleState, relshipIds));
                // The float request is skipped when no instance of this type has a related item.
                if (relatedIds.Count > 0) {
                    _actionProcessor.Process(new FloatRelatedItems(relationshipType.Key, lifeCycleState, relshipIds, relatedIds));
                }
            }
        }
    }
}
