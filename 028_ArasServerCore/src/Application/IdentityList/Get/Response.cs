/*
 * Wraps the loaded IdentityListInfo, which is null when no row matched the id.
 */
namespace Aras.Server.Core.Application.IdentityList.Get
{
    internal class Response
    {
        public Response(IdentityListInfo identityListInfo)
        {
            IdentityListInfo = identityListInfo;
        }

        public IdentityListInfo IdentityListInfo { get; }
    }
}
