/*
 * Copies four kinds of template relationships from an original activity onto its clone: Activity
 * Task, Activity Transition, Activity Variable and Activity Method. It issues one
 * CopyRelationshipsFromTemplate action per kind, in that order. Each call looks up the item type
 * by its name from the cache and passes an empty string as the last argument.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Cloning;

namespace Aras.Server.Workflow.Activities.Cloning
{
    internal sealed class CopyActivityRelationshipsHandler : IActionHandler<CopyActivityRelationships>
    {
        private readonly IActionProcessor _actionProcessor;
        private readonly ICacheItemType _cacheItemType;

        public CopyActivityRelationshipsHandler( IActionProcessor actionProcessor, ICacheItemType cacheItemType)
        {
            _actionProcessor = actionProcessor;
            _cacheItemType = cacheItemType;
        }

        public void Invoke(CopyActivityRelationships action)
        {
            XmlElement clonedActivity =  action.ClonedActivity;
            // Despite its name, this variable holds the original activity's id, which the helper
            // receives as its originalActivityId.
            string clonedActivityId = action.OriginalActivityId;
            CopyRelationshipsFromTemplate(clonedActivity, clonedActivityId, "Activity Task");
            CopyRelationshipsFromTemplate(clonedActivity, clonedActivityId, "Activity Transition");
            CopyRelationshipsFromTemplate(clonedActivity, clonedActivityId, "Activity Variable");
            CopyRelationshipsFromTemplate(clonedActivity, clonedActivityId, "Activity Method");
        }

        private void CopyRelationshipsFromTemplate(
            XmlElement clonedActivity,
            string originalActivityId,
            string relationshipName)
        {
            // The relationship name is used twice: to fetch the item type from the cache and as
            // the name passed on to the action.
            _actionProcessor.Process(new CopyRelationshipsFromTemplate(clonedActivity, originalActivityId,
                _cacheItemType.GetItemType(CriteriaType.Name, relationshipName), relationshipName, string.Empty));
        }
    }
}
