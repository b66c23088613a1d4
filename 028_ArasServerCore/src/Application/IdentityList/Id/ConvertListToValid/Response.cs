/*
 * Carries the id list with all single quotes removed.
 */
namespace Aras.Server.Core.Application.IdentityList.Id.ConvertListToValid
{
    internal class Response
    {
        public Response(string identityList)
        {
            IdentityList = identityList;
        }

        public string IdentityList { get; }
    }
}
