using Aras.Server.Core.BrokerService;
using System.ServiceModel;

namespace Aras.Server.WebServices
{
    /// <summary>
    /// Interface for the service that retrieves downloadTokens for IOM File download feature.
    /// </summary>
    [ServiceContract]
    public interface IAuthenticationBrokerWebService
    {
        /// <summary>
        /// Retrieves a downloadToken for the IOM File download feature.
        /// </summary>
        /// <param name="param">Defines the call parameters.</param>
        /// <returns>Returns a download token to be used for file download.</returns>
        [OperationContract]
        string GetFileDownloadToken(FileDownloadParameters param);

        /// <summary>
        /// Validates a downloadToken for the IOM File download feature.
        /// </summary>
        /// <param name="token">The download token to validate.</param>
        /// <param name="param">Defines the call parameters.</param>
        [OperationContract]
        void ValidateFileDownloadToken(string token, FileDownloadParameters param);

        /// <summary>
        /// Validates a downloadToken for the IOM File download feature and, if successfull, promotes it to Access Token.
        /// </summary>
        /// <param name="token">The download token to validate and promote.</param>
        /// <param name="param">Defines the call parameters.</param>
        /// <returns>Returns the promoted Access Token.</returns>
        [OperationContract]
        string ValidateFileDownloadTokenAndPromote(string token, FileDownloadParameters param);

        /// <summary>
        /// Validates a Download Token for the IOM File download feature and, if successfull, promotes it to Access Token.
        /// </summary>
        /// <param name="token">The download token to validate and promote.</param>
        /// <param name="param">Defines the call parameters.</param>
        /// <returns>Returns the promoted Access Token.</returns>
        [OperationContract]
        string ValidateFileDownloadTokenAndPromoteAccessToken(string token, FileDownloadParameters param);

        /// <summary>
        /// Retrieves a bunch downloadTokens for the IOM File download feature.
        /// </summary>
        /// <param name="parameters">Defines the call parameters.</param>
        /// <returns>Returns download tokens to be used for file download.</returns>
        [OperationContract]
        string[] GetFilesDownloadTokens(FileDownloadParameters[] parameters);
    }
}
