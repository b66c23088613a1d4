/*
 * Supplies the two properties a subdomain permission condition may use, permission_id and
 * current_state. Both are item-typed and bound to the given query item's RefId. These are the
 * names SubdomainPermissionConditionVisitor reads back.
 */
using System.Collections.Generic;
using Aras.QueryBuilder.DataModel;

namespace Aras.Server.Core.AccessControl.Domain
{
    internal sealed class SubdomainPermissionConditionPropertiesProvider : IPropertiesProvider
    {
        public IReadOnlyCollection<QueryItemPropertyModel> GetAvailableProperties(QueryItemModel queryItemModel)
        {
            // A null query item gets an empty list rather than an exception.
            if (queryItemModel == null)
            {
                return new List<QueryItemPropertyModel>();
            }

            const string permissionPropertyId = "1151F87BD0274540BAB9C28F420727F4";

            const string currentStatePropertyId = "21CDF17079E9432A95DB3929442A64E8";

            const string permissionTypeID = "89EFD332D76955727D75D8B365B52DC4"; // permission

            const string lifeCycleStateTypeID = "89EFD332D7695572AA33C2F3E282541B"; // lifeCycleState

            // The same two properties are offered for every query item; only the RefId differs
            // between calls.
            return new List<QueryItemPropertyModel>
            {
                new QueryItemPropertyModel(
                    permissionPropertyId,
                    "permission_id",
                    "permission_id",
                    "item",
                    false,
                    permissionTypeID,
                    queryItemModel.RefId),
                new QueryItemPropertyModel(
                    currentStatePropertyId,
                    "current_state",
                    "current_state",
                    "item",
                    false,
                    lifeCycleStateTypeID,
                    queryItemModel.RefId)
            };
        }
    }
}
