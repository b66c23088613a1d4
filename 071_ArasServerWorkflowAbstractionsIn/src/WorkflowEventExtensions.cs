/*
 * Translates a WorkflowEvent value into two other forms: the matching EventSpecificData member and
 * a lower-case, underscore-separated string name. The two extension methods are independent of
 * each other. Each starts from a fallback value and overwrites it in a switch covering the same
 * nine event kinds, so a kind missing from either switch keeps that method's fallback rather than
 * throwing.
 */
using System;
using Aras.Server.Core.Abstractions.Internal;


namespace Aras.Server.Workflow.Abstractions.Internal
{
    public static class WorkflowEventExtensions
    {
        /// <summary>
        /// Any event kind not listed below, including values added to the enum later, maps to
        /// EventSpecificData.None.
        /// </summary>
        public static EventSpecificData ToEventSpecificData(this WorkflowEvent eventType)
        {
            var result = EventSpecificData.None;

            switch (eventType)
            {
                // Each case maps to the EventSpecificData member with the same name; for example
                // OnEscalate yields EventSpecificData.OnEscalate.
                case WorkflowEvent.OnActivate:
                    result = EventSpecificData.OnActivate;
                    break;
                case WorkflowEvent.OnAssign:
                    result = EventSpecificData.OnAssign;
                    break;
                case WorkflowEvent.OnClose:
                    result = EventSpecificData.OnClose;
                    break;
                case WorkflowEvent.OnDelegate:
                    result = EventSpecificData.OnDelegate;
                    break;
                case WorkflowEvent.OnDue:
                    result = EventSpecificData.OnDue;
                    break;
                case WorkflowEvent.OnEscalate:
                    result = EventSpecificData.OnEscalate;
                    break;
                case WorkflowEvent.OnRefuse:
                    result = EventSpecificData.OnRefuse;
                    break;
                case WorkflowEvent.OnRemind:
                    result = EventSpecificData.OnRemind;
                    break;
                case WorkflowEvent.OnVote:
                    result = EventSpecificData.OnVote;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Each string is written out by hand rather than built from the enum name, so OnRefuse
        /// yields "on_refuse", and renaming an enum member leaves its string unchanged.
        /// </summary>
        public static String WorkflowEventToString(this WorkflowEvent eventType)
        {
            // default(String) is null, so an event kind with no case below returns null rather
            // than throwing.
            var result = default(String);

            switch (eventType)
            {
                case WorkflowEvent.OnActivate:
                    result = "on_activate";
                    break;
                case WorkflowEvent.OnAssign:
                    result = "on_assign";
                    break;
                case WorkflowEvent.OnClose:
                    result = "on_close";
                    break;
                case WorkflowEvent.OnDelegate:
                    result = "on_delegate";
                    break;
                case WorkflowEvent.OnDue:
                    result = "on_due";
                    break;
                case WorkflowEvent.OnEscalate:
                    result = "on_escalate";
                    break;
                case WorkflowEvent.OnRefuse:
                    result = "on_refuse";
                    break;
                case WorkflowEvent.OnRemind:
                    result = "on_remind";
                    break;
                case WorkflowEvent.OnVote:
                    result = "on_vote";
                    break;
            }

            return result;
        }
    }
}
