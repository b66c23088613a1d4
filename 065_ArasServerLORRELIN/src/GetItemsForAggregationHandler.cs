/*
 * Builds the aggregation result for a request. It fetches the items by id, and on a fault it
 * copies that fault into the output and stops. Otherwise it reads the optional depth limits,
 * ensures a license is consumed, collects the items for aggregation and replaces the output
 * document with the result.
 */
using System.Xml;
using Aras.Server.Core;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Server.LORRELIN
{
    internal sealed class GetItemsForAggregationHandler : Mediator.IActionHandler<GetItemsForAggregationAction>
    {
        private readonly Mediator.IActionProcessor _actionProcessor;

        public GetItemsForAggregationHandler(Mediator.IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public void Invoke(GetItemsForAggregationAction action)
        {
            var inDom = action.InDom;
            var outDom = action.OutDom;

            XmlDocument tempResultDom = _actionProcessor.Process(new GetAllItemsByIds(inDom));
            
            // A fault is passed through unchanged, and no license is consumed on this path.
            if(Soap.HasAnyFault(tempResultDom))
            {
                // The output is cleared before each import, so the imported element ends up as its
                // only root.
                outDom.RemoveAll();
                BaseXml.ImportNode(tempResultDom.DocumentElement, outDom, outDom);
                return;
            }
            
            string fileSelectionDepth = XmlItem.GetItemProperty(inDom, "file_selection_depth");
            string itemSelectionDepth = XmlItem.GetItemProperty(inDom, "item_selection_depth");
            int? fileSelectionDepthValue = null;
            int? itemSelectionDepthValue = null;
            
            // A missing or empty depth stays null and is passed to the collector as null.
            // Non-numeric text makes Conversions.ToInteger throw.
            if(!string.IsNullOrEmpty(fileSelectionDepth))
            {
                fileSelectionDepthValue = Conversions.ToInteger(fileSelectionDepth);
            }
            
            if(!string.IsNullOrEmpty(itemSelectionDepth))
            {
                itemSelectionDepthValue = Conversions.ToInteger(itemSelectionDepth);
            }
            
            _actionProcessor.Process(new Lorrelin.LorrelinManager.EnsureConsumeLicense());
            
            // The XPath matches Envelope and Body in the SOAP 1.1 envelope namespace or with no
            // namespace, then takes each Result/Item beneath them.
            XmlDocument temp = _actionProcessor.Process(new Lorrelin.LorrelinManager.ItemsForAggregation.CollectItemsForAggregation(tempResultDom.SelectNodes("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result/Item"), fileSelectionDepthValue, itemSelectionDepthValue));
            
            outDom.RemoveAll();
            BaseXml.ImportNode(temp.DocumentElement, outDom, outDom);
        }
    }
}
