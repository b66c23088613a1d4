/*
 * Answers an in-basket request by reading the view mode and user from the request document, asking
 * the action processor for the assigned activity records, and writing each selected activity into
 * the response document. Every data step is sent through the processor as a separate action, so
 * this handler only orders the calls and filters their results. A missing view mode tag writes a
 * fault into the response. An unsupported mode or a null activity result returns with no items
 * attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.InBasket.Activities;
using Aras.Server.Workflow.Abstractions.Internal.InBasket.Items;
using Aras.Server.Workflow.Abstractions.Internal.InBasket.Users;

namespace Aras.Server.Workflow.InBasket
{
    internal sealed class GetAssignedActivitiesHandler : IActionHandler<GetAssignedActivities>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly IActionProcessor _actionProcessor;

        public GetAssignedActivitiesHandler(
            IErrorLookup errorLookup,
            IActionProcessor actionProcessor)
        {
            _errorLookup = errorLookup;
            _actionProcessor = actionProcessor;
        }

        public void Invoke(GetAssignedActivities action)
        {
            GetAssignedActivities(action.InDom, action.OutDom, action.Optimized);
        }

        private void GetAssignedActivities(XmlDocument inDom, XmlDocument outDom, bool optimized)
        {
            // The "//" XPath picks the first inBasketViewMode element at any depth of the request,
            // not only one directly under the root.
            var inBasketViewModeNode = inDom.SelectSingleNode("//inBasketViewMode");
            if (inBasketViewModeNode == null)
            {
                Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault,
                                     _errorLookup.Lookup("GetAssignedActivities_InternalError"),
                                     "Workflow: GetAssignedActivities: inBasketViewMode Tag expected");
                return;
            }

            // This runs before the mode check, so whatever it adds to outDom stays there even when
            // the mode is rejected. Its result is the node that every attached activity is written
            // into below.
            var activityOutputXml = Soap.MakeBordersImplementation(outDom);
            var inBasketViewMode = inBasketViewModeNode.InnerText;

            if (!CheckInBasketModeIsSupported(inBasketViewMode))
            {
                return;
            }

            var userId = _actionProcessor.Process(new GetUserId(inDom));

            // ToArray reads the sequence once because it is walked twice below. A null result from
            // the processor ends the request before any activity is attached.
            var infoForPerformDataStructure = _actionProcessor.Process(
                    new GetAssignedActivitiesInfo(userId, inBasketViewMode, optimized))?.ToArray();

            if (infoForPerformDataStructure == null)
            {
                return;
            }

            // Item ids are grouped by item type id for the selection lookup, while allActivityIds
            // keeps one activity id per record for fetching activity XML. For example, two records
            // on one item type give one key holding two item ids.
            var activitiesIdsByTypes = new Dictionary<string, List<string>>(infoForPerformDataStructure.Length);
            var allActivityIds = new List<string>(infoForPerformDataStructure.Length);

            foreach (var activityInfo in infoForPerformDataStructure)
            {
                activitiesIdsByTypes.AddValueToList(activityInfo.ItemTypeId, activityInfo.ItemId);
                allActivityIds.Add(activityInfo.Id);
            }

            var idsToSelect = _actionProcessor.Process(new GetItemsToSelect(activitiesIdsByTypes));
            var itemsByActivitiesIds = _actionProcessor.Process(new GetActivitiesXml(allActivityIds, optimized));

            foreach (var info in infoForPerformDataStructure)
            {
                // A record is attached only when its item is in idsToSelect and a non-null XML
                // node exists for its activity id.
                if (!idsToSelect.Contains(info.ItemId))
                {
                    continue;
                }

                if (!itemsByActivitiesIds.TryGetValue(info.Id, out var itemNode) || itemNode == null)
                {
                    continue;
                }

                _actionProcessor.Process(new AttachAssignedActivityToXml(info, itemNode, activityOutputXml, outDom, optimized));
            }
        }

        private static bool CheckInBasketModeIsSupported(string inBasketViewMode)
        {
            // Only the exact, case-sensitive values Active, Pending and Both pass, so "active" or
            // "BOTH" are rejected.
            return !string.IsNullOrEmpty(inBasketViewMode)
                && (string.Equals(inBasketViewMode, "Active", StringComparison.Ordinal)
                    || string.Equals(inBasketViewMode, "Pending", StringComparison.Ordinal)
                    || string.Equals(inBasketViewMode, "Both", StringComparison.Ordinal));
        }
    }
}
