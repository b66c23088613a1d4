/*
 * Abstract base holding an event payload string; here it hides System.EventArgs.
 */
using System;
namespace Aras.DerivedRelationships.Api
{
    public abstract class EventArgs
    {
        protected EventArgs(string eventData)
        {
            EventData = eventData;
        }

        public string EventData { get; }
    }
}
