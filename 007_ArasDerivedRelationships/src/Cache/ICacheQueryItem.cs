/*
 * Contract for supplying cached query items as a read-only collection.
 */
using System.Collections.Generic;
using Aras.DerivedRelationships.DataModel;

namespace Aras.DerivedRelationships.Cache
{
    internal interface ICacheQueryItem
    {
        IReadOnlyCollection<QueryItem> GetQueryItems();
    }
}
