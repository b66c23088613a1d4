/*
 * Declares the exceptions for item object errors, each deriving from BaseItemObjectException so a
 * caller can catch that base to handle all of them. Every type offers the same three constructors
 * (none, a message, or a message with an inner exception), and each one passes its arguments
 * straight to its base.
 */
using System;

namespace Aras.Server.Core.Abstractions.Internal.ObjectModel.ExceptionTypes
{
    public class BaseItemObjectException : Exception
    {
        /// <summary>
        /// With no arguments, the message and inner exception are left to Exception's defaults.
        /// </summary>
        public BaseItemObjectException()
        { }
        public BaseItemObjectException(string message, Exception exception)
            : base(message, exception)
        { }
        public BaseItemObjectException(string message)
            : base(message)
        { }
    }

    public class InvalidExpressionException : BaseItemObjectException
    {
        public InvalidExpressionException()
        { }
        public InvalidExpressionException(string message, Exception exception)
            : base(message, exception)
        { }
        public InvalidExpressionException(string message)
            : base(message)
        { }
    }

    public class PropertyIsNotNullableException : BaseItemObjectException
    {
        public PropertyIsNotNullableException()
        { }
        public PropertyIsNotNullableException(string message, Exception exception)
            : base(message, exception)
        { }
        public PropertyIsNotNullableException(string message)
            : base(message)
        { }
    }

    public class PropertyIsUnknownException : BaseItemObjectException
    {
        public PropertyIsUnknownException()
        { }
        public PropertyIsUnknownException(string message, Exception exception)
            : base(message, exception)
        { }
        public PropertyIsUnknownException(string message)
            : base(message)
        { }
    }

    /// <summary>
    /// ItemObject.DefineProperty throws this when a property with the same name is already defined,
    /// replacing the dictionary's ArgumentException and carrying no message or inner exception.
    /// </summary>
    public class PropertyAlreadyExistsException : BaseItemObjectException
    {
        public PropertyAlreadyExistsException()
        { }
        public PropertyAlreadyExistsException(string message, Exception exception)
            : base(message, exception)
        { }
        public PropertyAlreadyExistsException(string message)
            : base(message)
        { }
    }
}
