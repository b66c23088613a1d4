/*
 * Exception carrying an optional OAuth error code alongside the message. ErrorCode is set only by
 * the overloads taking errorCode and stays null otherwise, including with the single-string
 * constructor, which treats its text as the message.
 */
using System;

namespace Aras.OAuth.Model.Exceptions
{
    public class OAuthServerException : Exception
    {
        public string ErrorCode { get; }

        public OAuthServerException() : base() { }

        public OAuthServerException(string message)
            : this(null, message, null) { }

        public OAuthServerException(string message, Exception exception) : base(message, exception) { }

        public OAuthServerException(string errorCode, string message)
            : this(errorCode, message, null) { }

        public OAuthServerException(string errorCode, string message, Exception exception)
            : base(message, exception)
        {
            ErrorCode = errorCode;
        }
    }
}
