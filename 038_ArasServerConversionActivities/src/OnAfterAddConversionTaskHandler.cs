/*
 * Runs after a conversion task is added. It loads the task's ConversionRule with one level of
 * related items, replaces the task's rule_id content with the full rule item, and runs the rule's
 * OnTaskAfterCreate event handlers against a copy of the task. A fault from the rule lookup is
 * copied to the output and ends the handler. An event handler error is thrown as an
 * InnovatorServerException that carries that error's document.
 */
using System.Xml;

using Aras.ConversionFramework.Models;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Conversion.Activities
{
    internal sealed class OnAfterAddConversionTaskHandler : IActionHandler<OnAfterAddConversionTask>
    {
        private readonly IGetItem _getItem;
        private readonly IErrorLookup _errorLookup;
        private readonly Innovator _innovator;

        public OnAfterAddConversionTaskHandler(
            IGetItem getItem, 
            IErrorLookup errorLookup,
            IServerConnection serverConnection)
        {
            _getItem = getItem;
            _errorLookup = errorLookup;
            _innovator = new Innovator(serverConnection);
        }

        public void Invoke(OnAfterAddConversionTask action)
        {
            XmlElement nodeItem = Soap.GetNotNullRequestItem(action.InDom, _errorLookup);

            string ruleId = nodeItem.GetNodeElement("rule_id");

            XmlDocument ruleItemDom = BaseXml.CreateNewXMLDocument();
            XmlDocument faultDom = BaseXml.CreateNewXMLDocument();

            ruleItemDom.LoadXml("<Item type='ConversionRule' action='get' levels='1' />");
            // A missing rule_id becomes an empty id rather than null, so the get still runs and
            // the lookup decides the outcome.
            ruleItemDom.DocumentElement.SetAttribute("id", ruleId ?? string.Empty);
            
            // Despite its name, faultDom receives the whole response, both faults and the found
            // rule item.
            _getItem.GetItem(ruleItemDom, faultDom);

            if (Soap.HasAnyFault(faultDom))
            {
                BaseXml.CopyXmlDocument(action.OutDom, faultDom);
                return;
            }

            XmlElement nodeRuleItem = Soap.GetNotNullRequestItem(faultDom, _errorLookup);

            XmlNode nodeTaskRuleId = nodeItem.SelectSingleNode("rule_id");
            // RemoveAll also drops rule_id's attributes before the rule item is imported under it.
            nodeTaskRuleId.RemoveAll();
            BaseXml.ImportNode(nodeRuleItem, action.InDom, nodeTaskRuleId);

            Item ruleItem = _innovator.newItem("ConversionRule");
            ruleItem.dom = faultDom;
            ruleItem.node = nodeRuleItem;

            ConversionRule conversionRule = new ConversionRule { Item = ruleItem };

            Item item = _innovator.newItem();
            // loadAML parses the task XML, which now includes the expanded rule, into a separate
            // item, so event handlers work on a copy of the request.
            item.loadAML(nodeItem.OuterXml);
            
            XmlDocument faultDom2 = null;
            // The callback returns false for the first error result and keeps its DOM, and a false
            // return from ExecuteEventHandlers leads to the throw.
            if (!conversionRule.ExecuteEventHandlers(ConversionRuleEventType.OnTaskAfterCreate, item,
                result =>
                {
                    if (result.isError())
                    {
                        faultDom2 = result.dom;
                        return false;
                    }

                    return true;
                }))
            {
                throw new InnovatorServerException(faultDom2);
            }
        }
    }
}
