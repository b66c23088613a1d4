/*
 * Passes file download token checks straight to the wrapped AuthenticationBroker and owns that
 * client, disposing it on the first Dispose call; any later call does nothing.
 */
using Aras.IOM.ServerExtensions;
using System;

namespace Aras.PDFTron.BrokerService
{
    internal class WrappedAuthenticationBroker : IAuthenticationBroker, IDisposable
    {
        private readonly AuthenticationBroker Client;
        bool _disposed;

        public WrappedAuthenticationBroker(AuthenticationBroker brokerClient)
        {
            Client = brokerClient;
        }

        #region Methods

        public string ValidateFileDownloadTokenAndPromote(string fileToken, FileDownloadParameters param)
        {
            return Client.ValidateFileDownloadTokenAndPromote(fileToken, param);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    Client.Dispose();
                }
            }
            // Set outside the check, so after a Dispose(false) call a later Dispose(true) no
            // longer disposes the client.
            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
