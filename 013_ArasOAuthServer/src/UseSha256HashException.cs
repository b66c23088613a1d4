/*
 * An OAuthServerException that always carries the error code "incompatible_hash_use_sha256", with
 * an optional message and inner exception.
 */
using Aras.OAuth.Model.Exceptions;
using System;

namespace Aras.OAuth.Server
{
    internal class UseSha256HashException : OAuthServerException
    {
        /// <summary>
        /// The (string)null cast selects the base constructor overload that takes a string message.
        /// </summary>
        internal UseSha256HashException() : base("incompatible_hash_use_sha256", (string)null)
        {
        }

        internal UseSha256HashException(string message) : base("incompatible_hash_use_sha256", message)
        {
        }

        internal UseSha256HashException(string message, Exception inner) : base("incompatible_hash_use_sha256", message, inner)
        {
        }
    }
}
