using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
    /// <summary>
    /// The request's change tracking: each action on items is handed on, before and after, to the
    /// derived relationships tracker, which brings the derived relationships up to date before the
    /// commit. Nothing is kept between the two calls.
    /// </summary>
    internal sealed class ChangeTrackerInternal : IChangeTracker
    {
        private readonly IDerivedRelationshipsChangeTracker _derivedRelationshipsChangeTracker;

        public ChangeTrackerInternal(IDerivedRelationshipsChangeTracker derivedRelationshipsChangeTracker)
        {
            _derivedRelationshipsChangeTracker = derivedRelationshipsChangeTracker;
        }

        public IActionState BeforeAction(string actionName, ChangeType changeType, ItemTypeInfo itemType, string[] idlist)
        {
            _derivedRelationshipsChangeTracker.BeforeAction(actionName, changeType, itemType, idlist);
            return null;
        }

        public void AfterAction(string actionName, ChangeType changeType, ItemTypeInfo itemType, string[] idlist, Dictionary<string, string> actionParams, IActionState actionState)
        {
            _derivedRelationshipsChangeTracker.AfterAction(changeType, itemType, idlist);
        }
    }
}
