/*
 * An OAuthServerException that always carries the error code "incompatible_hash_use_md5", with an
 * optional message and inner exception.
 */
using Aras.OAuth.Model.Exceptions;
using System;

namespace Aras.OAuth.Server
{
    internal class UseMd5HashException : OAuthServerException
    {
        /// <summary>
        /// The (string)null cast selects the base constructor overload that takes a string message.
        /// </summary>
        internal UseMd5HashException() : base("incompatible_hash_use_md5", (string)null)
        {
        }

        internal UseMd5HashException(string message) : base("incompatible_hash_use_md5", message)
        {
        }

        internal UseMd5HashException(string message, Exception inner) : base("incompatible_hash_use_md5", message, inner)
        {
        }
    }
}
