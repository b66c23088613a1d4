/*
 * Wraps a ConversionRule item. It reads the rule's numeric limits and converter type, and runs the
 * rule's event handler methods in sort order against a copy of a request item, stopping when a
 * caller-supplied check rejects a result.
 */
using Aras.ConversionFramework.Models.DAL;
using Aras.IOM;
using System;
using System.Globalization;
using System.Linq;

namespace Aras.ConversionFramework.Models
{
    [Serializable]
    public class ConversionRule : ItemContext
    {
        public ConversionRule()
        {
            InitializeRelationships();
        }

        /// <summary>
        /// Both lists are created with this rule as owner and with the relationship type names
        /// given here.
        /// </summary>
        private void InitializeRelationships()
        {
            ConversionRuleEventHandlers = new RelationshipItemList<ConversionRuleEventHandler, ConversionRule, Method>(this, "ConversionRuleEventHandler");
          ConversionRuleEventTemplates = new RelationshipItemList<ConversionRuleEventTemplate, ConversionRule, Method>(this, "ConversionRuleEventTemplate");
        }

        /// <summary>
        /// Because the default is an empty string, a missing or non-numeric property makes
        /// int.Parse throw FormatException rather than yield zero.
        /// </summary>
        internal int Timeout => int.Parse(Item.getProperty("timeout", string.Empty), CultureInfo.InvariantCulture);

        internal int Cutoff => int.Parse(Item.getProperty("cutoff", string.Empty), CultureInfo.InvariantCulture);

        internal int Delay => int.Parse(Item.getProperty("delay", string.Empty), CultureInfo.InvariantCulture);

        public ConverterType ConverterType
        {
            get
            {
                // Each read builds a fresh ConverterType wrapper around the item held in
                // converter_type.
                var converterTypeItem = Item.getPropertyItem("converter_type");
                return new ConverterType
                {
                    Item = converterTypeItem
                };
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                Item.setPropertyItem("converter_type", value.Item);
            }
        }

        internal RelationshipItemList<ConversionRuleEventHandler, ConversionRule, Method> ConversionRuleEventHandlers { get; private set; }

        internal RelationshipItemList<ConversionRuleEventTemplate, ConversionRule, Method> ConversionRuleEventTemplates { get; private set; }

        /// <summary>
        /// Returns true when every matching handler's result passes processResultFunc, or when no
        /// handler matches. Returns false at the first rejected result and skips the remaining
        /// handlers.
        /// </summary>
        internal bool ExecuteEventHandlers(ConversionRuleEventType eventType, Item inParam, Func<Item, bool> processResultFunc)
        {
            var handlers = ConversionRuleEventHandlers
                            .Where(handler => handler.EventType == eventType)
                            .OrderBy(handler => handler.SortOrder);

            // The request is a new item loaded from the input's XML, so setting the action below
            // leaves inParam unchanged.
            var request = Innovator.newItem();
            request.loadAML(inParam.node.OuterXml);

            foreach (var handler in handlers)
            {
                // Each handler's related Method name becomes the action, so the same request is
                // applied once per handler.
                request.setAction(handler.RelatedID.Name);

                Item result = request.apply();
                if (!processResultFunc.Invoke(result))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
