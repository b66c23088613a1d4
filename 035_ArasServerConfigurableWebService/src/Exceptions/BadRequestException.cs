/*
 * Exception type for a bad request; its constructors pass message and inner exception straight to
 * Exception.
 */
using System;

namespace Aras.Server.ConfigurableWebServices.Exceptions;

public class BadRequestException : Exception
{
    public BadRequestException()
    {
    }

    public BadRequestException(string message)
        : base(message)
    {
    }

    public BadRequestException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
