/*
 * Checks a Refresh request. It throws ArgumentNullException for a null request and
 * ArgumentException for a null IdentityListInfoCacheable or a null or empty IdentityListId, and
 * otherwise returns true; whitespace-only IDs pass.
 */
using System;
using Aras.Server.Core;

namespace Aras.Server.Core.Application.IdentityList.LastActivityTime.Refresh
{
    internal class Validate : IQuery<Request, bool>
    {
        public bool Ask(Request request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if(request.IdentityListInfoCacheable == null)
            {
                throw new ArgumentException($"Value cannot be null: {nameof(request.IdentityListInfoCacheable)}");
            }

            if (string.IsNullOrEmpty(request.IdentityListInfoCacheable.IdentityListId))
            {
                throw new ArgumentException($"Value cannot be null or empty: {nameof(request.IdentityListInfoCacheable.IdentityListId)}");
            }

            return true;
        }
    }
}
