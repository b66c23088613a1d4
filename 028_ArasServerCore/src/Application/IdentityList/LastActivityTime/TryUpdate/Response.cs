/*
 * Result of TryUpdate.Command; Generate.Query treats a null IdentityListInfo as a row that was not
 * updated.
 */
namespace Aras.Server.Core.Application.IdentityList.LastActivityTime.TryUpdate
{
    internal class Response
    {
        public IdentityListInfo IdentityListInfo { get; }

        public Response(IdentityListInfo identityListInfo)
        {
            IdentityListInfo = identityListInfo;
        }
    }
}
