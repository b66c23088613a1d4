/*
 * Wraps the IdentityListInfoCacheable that Generate.Query returns for Get.Query to hand to the
 * cache.
 */
namespace Aras.Server.Core.Application.IdentityList.InfoCacheable.Generate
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
