/*
 * Reports how many rows the create-if-not-exists operation updated.
 */
namespace Aras.Server.Core.Application.IdentityList.CreateIfNotExists
{
    internal class Response
    {
        public Response(int numberOfRowsUpdated)
        {
            NumberOfRowsUpdated = numberOfRowsUpdated;
        }

        public int NumberOfRowsUpdated { get; }
    }
}
