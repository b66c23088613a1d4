/*
 * Contract for supplying cached family element query item records as a read-only collection.
 */
using System.Collections.Generic;
using Aras.DerivedRelationships.DataModel;

namespace Aras.DerivedRelationships.Cache
{
    internal interface ICacheFamilyElementQueryItem
    {
        IReadOnlyCollection<FamilyElementQueryItem> GetFamilyElementQueryItems();
    }
}
