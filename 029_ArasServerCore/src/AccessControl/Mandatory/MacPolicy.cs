/*
 * Immutable mandatory access control policy with five conditions (get, update, delete, discover
 * and show-permission-warning), the item types it applies to and its exempt identities.
 * EnumerateConditions lets callers handle the five conditions uniformly, and DebuggerDisplay shows
 * the id and name in the debugger.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Aras.Server.Core.AccessControl.Mandatory
{
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    internal class MacPolicy
    {
        public MacPolicy(string id, string name, string description, MacCondition get, MacCondition update, MacCondition delete, MacCondition discover, MacCondition showPermissionWarning, IReadOnlyCollection<ItemTypeInfo> appliedTo, IReadOnlyCollection<IdentityInfo> exemptIdentities)
        {
            Id = id;
            Name = name;
            Description = description;
            ShowPermissionWarning = showPermissionWarning;
            Discover = discover;
            Get = get;
            Update = update;
            Delete = delete;
            AppliedTo = appliedTo;
            ExemptIdentities = exemptIdentities;
        }

        private string DebuggerDisplay => FormattableString.Invariant($"MacPolicy: {Id} {Name}");
        public string Id { get; }
        public string Name { get; }
        public string Description { get; }
        public MacCondition ShowPermissionWarning { get; }
        public MacCondition Discover { get; }
        public MacCondition Get { get; }
        public MacCondition Update { get; }
        public MacCondition Delete { get; }
        public IReadOnlyCollection<ItemTypeInfo> AppliedTo { get; }
        public IReadOnlyCollection<IdentityInfo> ExemptIdentities { get; }

        /// <summary>
        /// Lazily yields the five conditions as stored, in the fixed order Get, Update, Delete,
        /// Discover, ShowPermissionWarning, null ones included. A new condition property is
        /// enumerated only if it is added here.
        /// </summary>
        public IEnumerable<MacCondition> EnumerateConditions()
        {
            yield return Get;
            yield return Update;
            yield return Delete;
            yield return Discover;
            yield return ShowPermissionWarning;
        }
    }
}
