using Microsoft.Graph;

namespace Aras.Server.Mailing.Abstractions
{
    /// <summary>
    /// Supplies a ready Microsoft Graph client for the cloud mail and directory service.
    /// </summary>
    internal interface IMicrosoftGraphServiceClientProvider
    {
        /// <summary>
        /// Get Microsoft Graph client
        /// </summary>
        /// <returns><see cref="GraphServiceClient"/>Client</returns>
        GraphServiceClient GetClient();
    }
}
