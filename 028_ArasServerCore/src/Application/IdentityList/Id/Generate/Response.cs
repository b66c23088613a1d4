/*
 * Carries the id generated for an identity list.
 */
namespace Aras.Server.Core.Application.IdentityList.Id.Generate
{
    internal class Response
    {
        public Response(string generatedId)
        {
            GeneratedId = generatedId;
        }

        public string GeneratedId { get; }
    }
}
