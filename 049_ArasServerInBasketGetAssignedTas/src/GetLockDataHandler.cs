/*
 * Maps a task's lock owner to a lock state code and icon path by comparing it with the current
 * user's id.
 */
using System;
using Aras.Mediator;

namespace Aras.Server.InBasket.GetAssignedTasksInternal
{
    internal sealed class GetLockDataHandler : IActionHandler<GetLockData, (string lockStateValue, string lockPicValue)>
    {
        public (string lockStateValue, string lockPicValue) Invoke(GetLockData action)
        {
            var lockedById = action.LockedById;
            var lockOwnerId = action.ArasUserId;

            // Null or empty LockedById means unlocked: state "0" and no icon.
            if (string.IsNullOrEmpty(lockedById))
            {
                return ("0", string.Empty);
            }
            else if (string.Equals(lockedById, lockOwnerId, StringComparison.Ordinal))
            {
                // An ordinal, case-sensitive id match gives "1"; any other non-empty owner gives
                // "2".
                return ("1", "../images/LockedByMe.svg");
            }
            else
            {
                return ("2", "../images/LockedByOthers.svg");
            }
        }
    }
}
