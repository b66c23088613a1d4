/*
 * Defines an exception that can carry an integer status code along with its message.
 */
using System;

namespace Aras.Vault.Server.Exceptions
{
    public class ContextResponseException: Exception
    {
        /// <summary>
        /// Stays 0 unless the exception is built with the message-and-status-code constructor,
        /// because the other three constructors leave it unset.
        /// </summary>
        public int ErrorStatusCode { get; }

        public ContextResponseException(string message) : base(message)
        {
        }

        public ContextResponseException(string message, int statusCode) : base(message)
        {
            ErrorStatusCode = statusCode;
        }

        public ContextResponseException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public ContextResponseException()
        {
        }
    }
}
