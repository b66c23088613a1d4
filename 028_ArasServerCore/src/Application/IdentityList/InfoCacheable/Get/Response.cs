/*
 * Wraps the IdentityListInfoCacheable returned by Get.Query after its list text has been checked.
 */
namespace Aras.Server.Core.Application.IdentityList.InfoCacheable.Get
{
    internal class Response
    {
        public IdentityListInfoCacheable IdentityListInfoCacheable { get; }

        public Response(IdentityListInfoCacheable identityListInfoCacheable)
        {
            IdentityListInfoCacheable = identityListInfoCacheable;
        }
    }
}
