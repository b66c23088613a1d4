/*
 * Exposes a rule event template's lock_dependencies flag and its event_type, which is parsed as a
 * ConversionTaskEventType.
 */
using Aras.ConversionFramework.Models.DAL;
using System;

namespace Aras.ConversionFramework.Models
{
    internal class ConversionRuleEventTemplate : RelationshipItemContext<ConversionRule, Method>
    {
        internal bool LockDependencies
        {
            get
            {
                // The flag is stored as "1" or "0". A missing value, which is read as empty, or
                // any other text throws InvalidOperationException.
                switch (Item.getProperty("lock_dependencies", string.Empty))
                {
                    case "0":
                        return false;
                    case "1":
                        return true;
                    default:
                        throw new InvalidOperationException("lock_dependencies");
                }
            }
            set
            {
                Item.setProperty("lock_dependencies", value ? "1" : "0");
            }
        }


        internal ConversionTaskEventType EventType
        {
            get
            {
                // Enum.Parse throws when event_type holds text that is not a member name.
                return (ConversionTaskEventType)Enum.Parse(typeof(ConversionTaskEventType), Item.getProperty("event_type"));
            }
            set
            {
                Item.setProperty("event_type", value.ToString());
            }
        }
    }
}
