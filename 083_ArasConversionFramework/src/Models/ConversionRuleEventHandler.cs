/*
 * Reads and writes a rule event handler's event_type property as a ConversionRuleEventType, stored
 * as the enum member's name.
 */
using Aras.ConversionFramework.Models.DAL;
using System;

namespace Aras.ConversionFramework.Models
{
    internal class ConversionRuleEventHandler : RelationshipItemContext<ConversionRule, Method>
    {
        internal ConversionRuleEventType EventType
        {
            get
            {
                // Enum.Parse throws when the stored text is missing or is not a member name.
                return (ConversionRuleEventType)Enum.Parse(typeof(ConversionRuleEventType), Item.getProperty("event_type"));
            }
            set
            {
                Item.setProperty("event_type", value.ToString());
            }
        }
    }
}
