/*
 * Exception for a schema definition that cannot be found; constructors pass message and inner
 * exception to Exception unchanged.
 */
using System;

namespace Aras.Server.ConfigurableWebServices.Exceptions;

public class SchemaDefinitionNotFoundException : Exception
{
    public SchemaDefinitionNotFoundException()
    {
    }

    public SchemaDefinitionNotFoundException(string message)
        : base(message)
    {
    }

    public SchemaDefinitionNotFoundException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
