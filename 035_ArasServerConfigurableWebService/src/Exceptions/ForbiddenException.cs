/*
 * Exception type for a forbidden request; its constructors pass message and inner exception
 * straight to Exception.
 */
using System;

namespace Aras.Server.ConfigurableWebServices.Exceptions;

public class ForbiddenException : Exception
{
    public ForbiddenException()
    {
    }

    public ForbiddenException(string message)
        : base(message)
    {
    }

    public ForbiddenException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
