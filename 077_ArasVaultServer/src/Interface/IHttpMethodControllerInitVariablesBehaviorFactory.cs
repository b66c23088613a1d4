/*
 * Declares the contracts the vault server works through. A factory gives the
 * variable-initialization behavior for an HTTP method and server. A disposable broker validates
 * file download tokens, and a factory creates such brokers. A delegate creates a storage plug-in's
 * stored file.
 */
namespace Aras.Vault.Server
{
    internal interface IHttpMethodControllerInitVariablesBehaviorFactory
    {
        BaseInitVariablesBehavior CreateInitVariablesBehavior(string method, VaultServer server);
    }

    internal interface IAuthenticationBroker : IDisposable
    {
        string ValidateFileDownloadTokenAndPromote(string fileToken, FileDownloadParameters param);

        string ValidateFileDownloadTokenAndPromoteAccessToken(string fileToken, FileDownloadParameters param);
    }

    internal interface IAuthenticationBrokerFactory
    {
        /// <summary>
        /// A broker is tied to one server URI, cookie container and authenticator.
        /// </summary>
        IAuthenticationBroker CreateBroker(Uri uri, System.Net.CookieContainer cookieContainer, Aras.IOM.ServerExtensions.Authentication.IAuthenticator authenticator);
    }

    /// <summary>
    /// Creates the stored file of a storage plug-in: database, file id, transaction id, container prefix, file name.
    /// </summary>
    internal delegate Plugins.Abstractions.IStoredFile GetStoredFile(string dbName, string fileId, string transactionId, string containerPrefix, string fileName, Plugins.Abstractions.IMimeTypeMappingConfiguration mimeTypeMappingConfiguration);
}
