using System.Collections.Generic;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.DerivedRelationships;

/// <summary>
/// Tracks item changes around actions and brings the derived relationships up to date on flush.
/// </summary>
internal interface IDerivedRelationshipsChangeTracker : Aras.Server.Core.Abstractions.Internal.IDerivedRelationshipsChangeTracker
{
    void BeforeAction(string actionName, ChangeType changeType, ItemTypeInfo itemType, string[] idlist);

    void AfterAction(ChangeType changeType, ItemTypeInfo itemType, string[] idlist);

    void FlushTracks();

    void CreateTemporaryUnidrRelationships(ItemTypeInfo itemType, IReadOnlyDictionary<string, string> newIdByOldId);
}

/// <summary>
/// Creates the derived relationships change tracker of a request.
/// </summary>
internal interface IDerivedRelationshipsChangeTrackerCreator
{
    IDerivedRelationshipsChangeTracker CreateChangeTracker();
}
