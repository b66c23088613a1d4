/*
 * Carries the id of the identity list to load; Validate rejects a null or empty id.
 */
namespace Aras.Server.Core.Application.IdentityList.Get
{
    internal class Request
    {
        public Request(string identityListId)
        {
            IdentityListId = identityListId;
        }

        public string IdentityListId { get; }
    }
}
