/*
 * Starts a child workflow for an activity that names a subflow map. It resolves the map id and
 * instantiates a new Workflow Process for the same source item. It then links that process to the
 * source item through a Workflow relationship, starts it, and only after that promotes the
 * activity to Active. Every step writes into the one result document, instantiationResult, which
 * is checked for faults after each call. The first fault throws InnovatorServerException and the
 * later steps do not run.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation;
using Aras.Server.Workflow.Abstractions.Internal.Process;

namespace Aras.Server.Workflow.Activities.Activation
{
    internal sealed class ActivateSubflowActivityHandler : IActionHandler<ActivateSubflowActivity>
    {
        private readonly ICacheItemType _cacheItemType;
        private readonly IGetItem _getItem;
        private readonly IErrorLookup _errorLookup;
        private readonly IItemTypeModule _itemTypeModule;
        private readonly IAddItem _addItem;
        private readonly IActionProcessor _actionProcessor;

        public ActivateSubflowActivityHandler(
            ICacheItemType cacheItemType,
            IGetItem getItem,
            IErrorLookup errorLookup,
            IItemTypeModule itemTypeModule,
            IAddItem addItem,
            IActionProcessor actionProcessor)
        {
            _cacheItemType = cacheItemType;
            _getItem = getItem;
            _errorLookup = errorLookup;
            _itemTypeModule = itemTypeModule;
            _addItem = addItem;
            _actionProcessor = actionProcessor;
        }

        public void Invoke(ActivateSubflowActivity action)
        {
            ActivateActivitySubflow(action.Activity, action.WorkflowProcessInfo, action.ProcessSource.SourceItName, action.ProcessSource.SourceItemId, action.ProcessSource.SourceItid);
        }

        private void ActivateActivitySubflow(
            WorkflowProcessActivity activity,
            WorkflowProcess workflowProcessInfo,
            string sourceItName,
            string sourceItemId,
            string sourceItid)
        {
            // An activity with a null or empty Subflow returns at once and is not promoted by this
            // handler.
            if (string.IsNullOrEmpty(activity.Subflow))
                return;
            var workflowMapItemType = _cacheItemType.GetItemType(CriteriaType.Name, "Workflow Map");
            // Looks up the Workflow Map whose id equals the activity's Subflow value and reads
            // back its id column.
            var workflowMapId = ((IInnovatorDataSet)_getItem
                .GetItemInfoFromDatabase(workflowMapItemType,
                    new[] {"id"},
                    new ItemCriteria(_errorLookup, "id", activity.Subflow))).GetValue<string>("id");

            var instantiationProperties = new Dictionary<string, string>();
            // The child process is named after the parent process and the activity, e.g. process
            // "Release" and activity "Review" give "Release: Review". ParentActivity ties the
            // child back to this activity.
            instantiationProperties.Add("NewProcessName", workflowProcessInfo.Name + ": " + activity.Name);
            instantiationProperties.Add("ParentActivity", activity.Id);
            
            XmlDocument instantiationResult = BaseXml.CreateNewXMLDocument();
            _actionProcessor.Process(new InstantiateWorkflow(workflowMapId, sourceItName, sourceItemId, instantiationProperties,
                instantiationResult));
            if (instantiationResult.HasAnyFault())
                throw new InnovatorServerException(instantiationResult);

            // The XPath searches the whole result for the first Workflow Process item and takes
            // its id as the new process id.
            string workflowProcessId = ((XmlElement) instantiationResult.SelectSingleNode("//Item[@type='Workflow Process']")).GetAttribute("id");

            XmlDocument relshipAdd = BaseXml.CreateNewXMLDocument("<Item />");
            XmlElement itemNode = relshipAdd.DocumentElement;

            // Builds a Workflow relationship item whose related item is the new process; its
            // source_type and source_id are then pointed at the source item.
            itemNode = _itemTypeModule.CreateNewRelationship("Workflow", itemNode, workflowProcessId, instantiationResult);
            XmlItem.SetItemProperty(itemNode, "source_type", sourceItid);
            XmlItem.SetItemProperty(itemNode, "source_id", sourceItemId);
            // The returned element replaces the placeholder root, so the document passed to
            // AddItem holds exactly the relationship item.
            relshipAdd.ReplaceChild(itemNode, relshipAdd.DocumentElement);

            // The same result document receives the add response, so the fault check below also
            // sees faults from this call.
            _addItem.AddItem(relshipAdd, instantiationResult);
            if (instantiationResult.HasAnyFault())
                throw new InnovatorServerException(instantiationResult);

            // relshipAdd is reused: LoadXml discards the added relationship and replaces it with a
            // startWorkflow request for the new process id.
            relshipAdd.LoadXml("<Item type='Workflow Process' action='startWorkflow' id='" + workflowProcessId + "'/>");
            _actionProcessor.Process(new StartWorkflow(relshipAdd, instantiationResult));
            if (instantiationResult.HasAnyFault())
                throw new InnovatorServerException(instantiationResult);

            // Promotion is the final step, so a fault in instantiation, linking or start means the
            // activity is never promoted here.
            _actionProcessor.Process(new PromoteActivity(activity, "Active"));
        }
    }
}
