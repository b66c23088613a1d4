/*
 * Immutable snapshot of one relationship family. Every value is set once by the constructor, and
 * the collections are exposed only as read-only interfaces holding the references passed in.
 */
using System;
using System.Collections.Generic;
using Aras.DerivedRelationships.Cache;
using Aras.Server.Core;

namespace Aras.DerivedRelationships.DataModel
{
    /// <summary>
    /// A relationship family with its query definition, query items, family elements and event handlers.
    /// </summary>
    internal class RelationshipFamily
    {
        /// <summary>
        /// The constructor takes name before id and takes the other values in a different order
        /// from the properties, so positional callers must follow this parameter list exactly.
        /// </summary>
        internal RelationshipFamily(string name, DrQueryDefinition queryDefinition, IReadOnlyCollection<QueryItem> queryItems, IReadOnlyCollection<FamilyElement> familyElements,
            string id, LifeCycleStateInfo state, DateTime modifiedOn, PersistentType persistentType, IReadOnlyCollection<RelationshipFamilyEventHandler> eventHandlers)
        {
            Name = name;
            QueryDefinition = queryDefinition;
            QueryItems = queryItems;
            FamilyElements = familyElements;
            Id = id;
            State = state;
            ModifiedOn = modifiedOn;
            PersistentType = persistentType;
            RelationshipFamilyEventHandlers = eventHandlers;
        }

        internal string Id { get; }
        internal string Name { get; }
        internal DrQueryDefinition QueryDefinition { get; }
        internal IReadOnlyCollection<QueryItem> QueryItems { get; }
        internal IReadOnlyCollection<FamilyElement> FamilyElements { get; }
        internal LifeCycleStateInfo State { get; }
        internal DateTime ModifiedOn { get; }
        internal PersistentType PersistentType { get; }
        internal IReadOnlyCollection<RelationshipFamilyEventHandler> RelationshipFamilyEventHandlers { get; }
    }
}
