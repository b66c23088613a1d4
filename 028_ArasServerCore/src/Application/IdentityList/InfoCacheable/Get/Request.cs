/*
 * Pairs an identity-list ID with the list text it was computed from, so Get.Query can detect
 * collisions.
 */
namespace Aras.Server.Core.Application.IdentityList.InfoCacheable.Get
{
    internal class Request
    {
        public string IdentityListId { get; }
        public string IdentityList { get; }

        public Request(string identityListId, string identityList)
        {
            IdentityListId = identityListId;
            IdentityList = identityList;
        }
    }
}
