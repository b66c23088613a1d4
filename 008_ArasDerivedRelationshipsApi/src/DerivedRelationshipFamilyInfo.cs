/*
 * Immutable view of one relationship family: an id string and the collection of its
 * DerivedRelationshipInfo entries. The internal constructor means only this assembly builds it.
 */
using System.Collections.Generic;

namespace Aras.DerivedRelationships.Api
{
    public class DerivedRelationshipFamilyInfo
    {
        internal DerivedRelationshipFamilyInfo(string derivedRelationshipFamilyId, IReadOnlyCollection<DerivedRelationshipInfo> derivedRelationshipInfos)
        {
            DerivedRelationshipFamilyId = derivedRelationshipFamilyId;
            DerivedRelationshipInfos = derivedRelationshipInfos;
        }

        public string DerivedRelationshipFamilyId { get; }
        public IReadOnlyCollection<DerivedRelationshipInfo> DerivedRelationshipInfos { get; }
    }
}
