/*
 * Contract for supplying cached family elements as a read-only collection.
 */
using System.Collections.Generic;
using Aras.DerivedRelationships.DataModel;

namespace Aras.DerivedRelationships.Cache
{
    internal interface ICacheFamilyElement
    {
        IReadOnlyCollection<FamilyElement> GetFamilyElements();
    }
}
