/*
 * Immutable snapshot of one activity, the item type that GetActivities in this Loading area is
 * declared to yield. Every value except the two coordinates is kept as a string. The two state
 * flags are computed from State on each read rather than stored.
 */
using System;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Loading
{
    public sealed class ActivityInfo
    {
        public ActivityInfo(string id, string state, string name, string label, object x, object y, string icon, string message, string priority, string aDate, string cDate)
        {
            this.Id = id;
            this.State = state;
            this.Name = name;
            this.Label = label;
            this.X = x;
            this.Y = y;
            this.Icon = icon;
            this.Message = message;
            this.Priority = priority;
            this.ADate = aDate;
            this.CDate = cDate;
        }

        public string Id {
            get;
        }
        public string State
        {
            get;
        }

        public string Name
        {
            get;
        }

        public string Label
        {
            get; 
        }

        /// <summary>
        /// Typed as object, so the constructor accepts any coordinate value, and callers must cast
        /// or convert it themselves; the same holds for Y.
        /// </summary>
        public Object X
        {
            get;
        }


        public Object Y
        {
            get; 
        }

        public string Icon
        {
            get; 
        }

        public string Message
        {
            get; 
        }

        public string Priority
        {
            get; 
        }

        public string ADate
        {
            get; 
        }

        public string CDate
        {
            get; 
        }

        public bool IsActive
        {
            get
            {
                // The comparison is ordinal and case-sensitive: "Active" matches, while "active"
                // or a null State gives false.
                return string.Equals(this.State, "Active", StringComparison.Ordinal);
            }
        }

        public bool IsClosed
        {
            get
            {
                // The same rule applies to "Closed"; a state that is neither value, such as
                // "Pending", makes both flags false.
                return string.Equals(this.State, "Closed", StringComparison.Ordinal);
            }
        }
    }
}
