/*
 * Carries the identity-list info from which Generate.Query builds or refreshes the stored record.
 */
namespace Aras.Server.Core.Application.IdentityList.InfoCacheable.Generate
{
    internal class Request
    {
        public IdentityListInfo IdentityListInfo { get; }

        public Request(IdentityListInfo identityListInfo)
        {
            IdentityListInfo = identityListInfo;
        }
    }
}
