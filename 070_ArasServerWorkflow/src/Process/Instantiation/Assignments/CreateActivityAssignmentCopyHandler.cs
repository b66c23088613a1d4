/*
 * Builds one Activity Assignment relationship for an activity and identity in a fresh XML document
 * and marks it enabled with the given sort order. FillNodeWithNonSystemProps then copies the
 * remaining non-system property values from the dataset onto it, using the cached Activity
 * Assignment item type definition.
 */
using System.Globalization;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.Assignments;

namespace Aras.Server.Workflow.Process.Instantiation.Assignments
{
    internal sealed class CreateActivityAssignmentCopyHandler : IActionHandler<CreateActivityAssignmentCopy>
    {
        private readonly ICacheItemType _cacheItemType;
        private readonly IItemTypeModule _itemTypeModule;
        private readonly IActionProcessor _actionProcessor;

        public CreateActivityAssignmentCopyHandler(
            ICacheItemType cacheItemType,
            IItemTypeModule itemTypeModule,
            IActionProcessor actionProcessor)
        {
            _cacheItemType = cacheItemType;
            _itemTypeModule = itemTypeModule;
            _actionProcessor = actionProcessor;
        }

        public void Invoke(CreateActivityAssignmentCopy action)
        {
            var newDom = BaseXml.CreateNewXMLDocument();
            var assignmentItemTypeInfo = _cacheItemType.GetItemType(Core.CriteriaType.Name, "Activity Assignment");

            var relationshipNode = _itemTypeModule.CreateNewRelationship("Activity Assignment", action.Activity, action.RelatedId, newDom);
            XmlItem.SetItemProperty(relationshipNode, "is_disabled", "0");
            // Invariant culture keeps the text form of the sort order independent of the server's
            // culture settings.
            XmlItem.SetItemProperty(relationshipNode, "sort_order", action.SortOrder.ToString(CultureInfo.InvariantCulture));

            // The cast requires Rs to hold an InnovatorDataSet; any other implementation throws
            // InvalidCastException here.
            _actionProcessor.Process(new FillNodeWithNonSystemProps((InnovatorDataSet)action.Rs, assignmentItemTypeInfo, relationshipNode));
        }
    }
}
