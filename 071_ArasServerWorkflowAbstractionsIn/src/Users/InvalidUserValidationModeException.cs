/*
 * Sealed exception type with the three usual constructors, each passing its arguments straight to
 * Exception.
 */
using System;

namespace Aras.Server.Workflow.Abstractions.Internal.Users
{
  public sealed class InvalidUserValidationModeException : Exception
  {
    public InvalidUserValidationModeException() { }
    /// <summary>
    /// A null message makes Message fall back to the base default text.
    /// </summary>
    public InvalidUserValidationModeException(string? message) : base(message) { }
    public InvalidUserValidationModeException(string? message, Exception? innerException) : base(message, innerException) { }
  }
}
