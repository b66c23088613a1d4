/*
 * Carries the raw comma-separated, possibly quoted, identity id list.
 */
namespace Aras.Server.Core.Application.IdentityList.Id.ConvertListToValid
{
    internal class Request
    {
        public Request(string identityList)
        {
            IdentityList = identityList;
        }

        public string IdentityList { get; }
    }
}
