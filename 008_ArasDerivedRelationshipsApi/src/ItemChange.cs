/*
 * Immutable record of one item change: the item's id and type name, the Action taken, a list of
 * initial identity ids, and a map from id string to grant state.
 */
using System.Collections.Generic;
using Aras.DerivedRelationships.Api.Enums;

namespace Aras.DerivedRelationships.Api
{
    public sealed class ItemChange
    {
        /// <summary>
        /// Both collections are stored as passed, with no copy and no null check, so later changes
        /// the caller makes to them show through.
        /// </summary>
        internal ItemChange(string itemId, string itemTypeName, Action action, IReadOnlyCollection<string> userIdentitiesInitialIds, IReadOnlyDictionary<string, IdentityGrant> userIdentitiesGrantedId)
        {
            ItemId = itemId;
            ItemTypeName = itemTypeName;
            Action = action;
            UserIdentitiesInitialIds = userIdentitiesInitialIds;
            UserIdentitiesGrantedId = userIdentitiesGrantedId;
        }

        public string ItemId { get; }
        public string ItemTypeName { get; }
        public Action Action { get; }
        public IReadOnlyCollection<string> UserIdentitiesInitialIds { get; }
        public IReadOnlyDictionary<string, IdentityGrant> UserIdentitiesGrantedId { get; }
    }
}
