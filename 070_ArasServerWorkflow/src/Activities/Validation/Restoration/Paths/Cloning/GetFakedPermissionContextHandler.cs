/*
 * Compares an activity's stored permission with the Activity item type's default. It packs both
 * ids and the result into a FakedPermissionsInfo, which the set-default and restore handlers use.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Paths.Cloning;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Paths.Cloning.DataAccess;

namespace Aras.Server.Workflow.Activities.Validation.Restoration.Paths.Cloning
{
    sealed class GetFakedPermissionContextHandler : IActionHandler<GetFakedPermissionContext, FakedPermissionsInfo>
    {
        private readonly IActionProcessor _actionProcessor;
        private readonly ICacheItemType _cacheItemType;

        public GetFakedPermissionContextHandler(IActionProcessor actionProcessor, ICacheItemType cacheItemType)
        {
            _actionProcessor = actionProcessor;
            _cacheItemType = cacheItemType;
        }

        #region Implementation of IHandler<GetFakedPermissionContext,FakedPermissionsInfo>

        public FakedPermissionsInfo Invoke(GetFakedPermissionContext action)
        {
            var data = _actionProcessor
                .Process<IInnovatorDataSet>(new GetOriginalPermissionsIdDataSet(action.ActivityId));

            if (data != null)
            {
                var defaultPermissionId = _cacheItemType.GetItemType(CriteriaType.Name, "Activity")
                    .DefaultPermissionId;

                var activityPermissionId = data.GetValue<string>("permission_id");
                // Null and empty compare equal here. For example, stored "A" against default "D"
                // gives true, while null against "" gives false. Only a true value makes the other
                // handlers change the database.
                var isFaked = (activityPermissionId ?? string.Empty) != (defaultPermissionId ?? string.Empty);
                return new FakedPermissionsInfo(activityPermissionId, defaultPermissionId, isFaked);
            }

            // Null means no data set came back, and the path clone then skips cloning and returns
            // null.
            return null;
        }

        #endregion
    }
}
