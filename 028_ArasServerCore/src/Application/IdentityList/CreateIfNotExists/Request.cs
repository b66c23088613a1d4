/*
 * Wraps the IdentityListInfo that a create-if-not-exists operation should store.
 */
namespace Aras.Server.Core.Application.IdentityList.CreateIfNotExists
{
    internal class Request
    {
        public Request(in IdentityListInfo identityListInfo)
        {
            IdentityListInfo = identityListInfo;
        }

        public IdentityListInfo IdentityListInfo { get; }
    }
}
