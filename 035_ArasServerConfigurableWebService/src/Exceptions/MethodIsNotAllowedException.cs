/*
 * Exception for a disallowed request method that can also carry the list of methods that are
 * allowed.
 */
using System;
using System.Collections.Generic;

namespace Aras.Server.ConfigurableWebServices.Exceptions;

public class MethodIsNotAllowedException : Exception
{
    public MethodIsNotAllowedException()
    {
    }

    public MethodIsNotAllowedException(string message)
        : base(message)
    {
    }

    public MethodIsNotAllowedException(string message, IList<string> allowedMethods)
        : base(message)
    {
        AllowedMethods = allowedMethods;
    }

    public MethodIsNotAllowedException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public MethodIsNotAllowedException(string message, Exception innerException, IList<string> allowedMethods)
        : base(message, innerException)
    {
        AllowedMethods = allowedMethods;
    }

    /// <summary>
    /// Null when built through a constructor without allowedMethods; otherwise the list is stored
    /// as passed, not copied.
    /// </summary>
    public IList<string> AllowedMethods { get; }
}
