using System;

namespace Aras.PDFTron.BrokerService
{
    /// <summary>
    /// Authentication broker operations
    /// </summary>
    internal interface IAuthenticationBroker : IDisposable
    {
        /// <summary>
        /// Gives the opportunity to validate file token and return file url with user token.
        /// </summary>
        /// <param name="token">File token</param>
        /// <param name="param">File parameters</param>
        /// <returns>Url to file</returns>
        string ValidateFileDownloadTokenAndPromote(string token, FileDownloadParameters param);
    }
}
