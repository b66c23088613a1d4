/*
 * Turns a file download token into a user token. Each Get call reads the discovery document,
 * builds a bearer authenticator that signs in the plugin account through a password token
 * provider, then asks an authentication broker at the Innovator base URI to validate the file
 * token for the stored database and file id and promote it. All inputs are fixed at construction,
 * so every Get repeats the discovery lookup and the broker round trip.
 */
using System;
using Aras.IOM.ServerExtensions;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.IOM.OAuth;
using Aras.PDFTron.BrokerService;

namespace Aras.PDFTron
{
    internal class UserTokenByFileTokenProvider : IUserTokenProvider
    {
        readonly PdfTronUserInfo _pdfTronUserInfo;
        readonly IDiscoveryDocumentProvider _discoveryDocumentProvider;
        readonly Uri _innovatorServerBaseUri;
        readonly string _dbName;
        readonly string _fileId;
        readonly string _fileToken;
        public UserTokenByFileTokenProvider(PdfTronUserInfo pdfTronUserInfo, IDiscoveryDocumentProvider discoveryDocumentProvider,
            Uri innovatorServerBaseUri, string dbName, string fileId, string fileToken)
        {
            _pdfTronUserInfo = pdfTronUserInfo;
            _discoveryDocumentProvider = discoveryDocumentProvider;
            _innovatorServerBaseUri = innovatorServerBaseUri;
            _dbName = dbName;
            _fileId = fileId;
            _fileToken = fileToken;
        }
        public string Get()
        {
            // The discovery document supplies both the token endpoint for the password request and
            // the protocol type for the authenticator.
            var discoveryDocument = this._discoveryDocumentProvider.GetDiscoveryDocument();
            PasswordTokenProviderOptions passwordTokenProviderOptions = new PasswordTokenProviderOptions
            {
                TokenEndpoint = discoveryDocument.TokenEndpoint,
                ClientId = "IOMApp",
                UserName = this._pdfTronUserInfo.PdfTronUser,
                Password = this._pdfTronUserInfo.PdfTronPassword,
                Database = _dbName
            };
            var authenticator = new BearerTokenAuthenticator(new PasswordTokenProvider(passwordTokenProviderOptions), discoveryDocument.ProtocolType);

            string userToken = string.Empty;
            // The broker gets a null cookie container, so the shown AuthenticationBroker creates
            // an empty one; the using block disposes the broker even when validation throws.
            using (
                IAuthenticationBroker authenticationBroker =
                    new WrappedAuthenticationBroker(new AuthenticationBroker(this._innovatorServerBaseUri, null, authenticator)))
            {
                // These parameters bind the token check to this database and this file id.
                FileDownloadParameters downloadParam = new FileDownloadParameters { dbName = _dbName, fileId = _fileId };
                userToken = authenticationBroker.ValidateFileDownloadTokenAndPromote(this._fileToken, downloadParam);
            }
            return userToken;
        }
    }
}
