namespace Aras.Server.Core.BrokerService {
    /// <summary>
    /// The download token broker that the AuthenticationBroker web service runs, in a context of
    /// its own made for each call.
    /// </summary>
    public interface ITempContextAuthenticationBrokerImplementation {
        string GetFileDownloadToken( FileDownloadParameters param );

        string[] GetFilesDownloadTokens( FileDownloadParameters[] parameters );

        void ValidateFileDownloadToken( string token, FileDownloadParameters param );

        string ValidateFileDownloadTokenAndPromote( string token, FileDownloadParameters param );

        string ValidateFileDownloadTokenAndPromoteAccessToken( string token, FileDownloadParameters param );
    }

    /// <summary>
    /// The file, and the database it is in, that a download token is asked for. On the SOAP route
    /// its members are in the namespace of the data contract the object model's broker client sends.
    /// </summary>
    [System.Xml.Serialization.XmlType( Namespace = "http://schemas.datacontract.org/2004/07/Aras.AuthenticationBroker" )]
    public class FileDownloadParameters {
        public string fileId { get; set; }

        public string dbName { get; set; }
    }

    /// <summary>A refused request for or check of a download token; its message goes back to the caller.</summary>
    public class AuthenticationBrokerValidationException: System.Exception {
        public AuthenticationBrokerValidationException( string message ): base( message ) {
        }
    }
}
