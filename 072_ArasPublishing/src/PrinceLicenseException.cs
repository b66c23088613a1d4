/*
 * Defines an exception type whose three constructors hand an optional message and inner exception
 * straight to the base Exception class.
 */
using System;

namespace Aras.Publishing
{
    public class PrinceLicenseException : Exception
    {
        public PrinceLicenseException()
        {

        }

        public PrinceLicenseException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the wrapped exception available as InnerException.
        /// </summary>
        public PrinceLicenseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
