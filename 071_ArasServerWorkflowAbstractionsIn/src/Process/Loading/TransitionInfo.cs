/*
 * Immutable description of one transition, the item type GetTransitions is declared to yield.
 * FromActivity and ToActivity are plain strings. X and Y are untyped objects, like those in
 * ActivityInfo, and Segments holds TransitionSegment points.
 */
using System;
using System.Collections.Generic;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Loading
{
    public sealed class TransitionInfo
    {
        public TransitionInfo(string fromActivity, string toActivity, string actName, object x, object y, string exitId, string authentication, IEnumerable<TransitionSegment> segments)
        {
            this.FromActivity = fromActivity;
            this.ToActivity = toActivity;
            this.ActName = actName;
            this.X = x;
            this.Y = y;
            this.ExitId = exitId;
            this.Authentication = authentication;
            this.Segments = segments;
        }

        public string FromActivity {
            get; 
        }

        public string ToActivity {
            get;
        }

        public string ActName {
            get; 
        }

        public Object X {
            get; 
        }

        public Object Y {
            get; 
        }

        public string ExitId {
            get; 
        }

        public string Authentication {
            get; 
        }

        /// <summary>
        /// The sequence is stored exactly as passed: a null stays null, and a deferred LINQ query
        /// is evaluated again on every enumeration.
        /// </summary>
        public IEnumerable<TransitionSegment> Segments {
            get; 
        }
    }
}
