using System;
using Aras.IOM;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Security;

namespace Aras.Server.MassPromote
{
    /// <summary>
    ///     Sets the item as locked by the identity. The lock is set during the constructor method and released during the
    ///     .Dispose method
    /// </summary>
    internal sealed
    class MpoLockedItemScope : IDisposable
    {
        private readonly ISecurityPermissions _securityPermissions;
        private readonly Identity _identity;
        private readonly Item _item;
        /// <summary>
        ///     Locks the item. It must not hold a lock for the new locker or else an exception will be thrown. This will also
        ///     set the current user Identity for the current thread, while a lock is being held
        /// </summary>
        public
        MpoLockedItemScope(ISecurityPermissions securityPermissions, Item item, bool setStatusError = false)
        {
            _securityPermissions = securityPermissions;
            // Every lock, update and unlock runs under the mpo_Manager identity, not the caller's
            // own.
            _identity = Identity.GetByName("mpo_Manager");
            _item = item;
            LockItem(setStatusError);
        }
        
        public
        void UpdateItem()
        {
            // Applies the item's current properties as an update; an error result throws.
            using (OpenMpoManagerScope())
            {
                ItemHelper.AssertItem(_item.apply("update"));
            }
        }
        
        public
        void Dispose()
        {
            using (OpenMpoManagerScope())
            {
                // Unlock failures throw from Dispose, which inside a using block replaces any
                // exception already in flight.
                ItemHelper.AssertItem(_item.unlockItem());
            }
        }

        private
        void LockItem(bool setStatusError)
        {
            using (OpenMpoManagerScope())
            {
                // Lock failure surfaces as an exception from the constructor, so no scope exists
                // and Dispose never runs.
                var resultItem = _item.lockItem();
                ItemHelper.AssertItem(resultItem);
                if (setStatusError)
                {
                    // Copies status_error from the lock result into the held item so callers see
                    // the server's current value.
                    _item.setProperty("status_error", resultItem.getProperty("status_error"));
                }
            }
        }
        
        private
        IDisposable OpenMpoManagerScope()
        {
            return _securityPermissions.GrantIdentity(_identity);
        }
    }
}
