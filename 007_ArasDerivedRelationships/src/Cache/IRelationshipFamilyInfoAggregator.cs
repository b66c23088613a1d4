/*
 * Contract for getting the relationship families of one persistence type, given as a
 * PersistentType value.
 */
using System.Collections.Generic;
using Aras.DerivedRelationships.DataModel;

namespace Aras.DerivedRelationships.Cache
{
    internal interface IRelationshipFamilyInfoAggregator
    {
        IReadOnlyCollection<RelationshipFamily> GetRelationshipFamilies(PersistentType persistentType);
    }
}
