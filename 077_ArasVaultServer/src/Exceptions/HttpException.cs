using System.Net;

namespace Aras.Vault.Server.Exceptions
{
    /// <summary>
    /// A failure answered with the given HTTP status.
    /// </summary>
    internal class HttpException : Exception
    {
        public HttpException(HttpStatusCode httpCode, string message) : base(message)
        {
            HttpCode = httpCode;
        }

        public HttpStatusCode HttpCode { get; }
    }

    /// <summary>
    /// The upload request could not be read into a file chunk.
    /// </summary>
    internal class ModelBindingException : Exception
    {
        public ModelBindingException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A replication step failed at the source vault or at the Innovator server.
    /// </summary>
    internal class ReplicationException : Exception
    {
        public ReplicationException(string message) : base(message)
        {
        }
    }
}
