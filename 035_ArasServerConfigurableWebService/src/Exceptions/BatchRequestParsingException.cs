/*
 * Internal exception for failures while parsing a batch request; the constructors forward message
 * and inner exception to Exception unchanged.
 */
using System;

namespace Aras.Server.ConfigurableWebServices.Exceptions;

internal class BatchRequestParsingException : Exception
{
    public BatchRequestParsingException()
    {
    }

    public BatchRequestParsingException(string message)
        : base(message)
    {
    }

    public BatchRequestParsingException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
