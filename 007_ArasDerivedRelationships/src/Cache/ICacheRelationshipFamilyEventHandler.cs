/*
 * Contract for supplying cached relationship family event handlers as a read-only collection.
 */
using System.Collections.Generic;
using Aras.DerivedRelationships.DataModel;

namespace Aras.DerivedRelationships.Cache
{
    internal interface ICacheRelationshipFamilyEventHandler
    {
        IReadOnlyCollection<RelationshipFamilyEventHandler> GetRelationshipFamiliesEventHandlers();
    }
}
