/*
 * Input for TryUpdate.Command: the identity-list info to write and the IncludeIdentityListToSelect
 * flag.
 */
namespace Aras.Server.Core.Application.IdentityList.LastActivityTime.TryUpdate
{
    internal class Request
    {
        public IdentityListInfo IdentityListInfo { get; }
        public bool IncludeIdentityListToSelect { get; }

        /// <summary>
        /// The flag defaults to false, and only Generate.Query sets it.
        /// </summary>
        public Request(IdentityListInfo identityListInfo, bool includeIdentityListToSelect = false)
        {
            IdentityListInfo = identityListInfo;
            IncludeIdentityListToSelect = includeIdentityListToSelect;
        }
    }
}
