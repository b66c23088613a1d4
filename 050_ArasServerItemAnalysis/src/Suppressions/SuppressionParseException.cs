using System;
using System.Diagnostics.CodeAnalysis;

namespace Aras.Server.ItemAnalysis.Suppressions;

/// <summary>
/// Suppression parse error.
/// </summary>
internal class SuppressionParseException : ItemAnalysisEngineException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SuppressionParseException"/> class.
    /// </summary>
    public SuppressionParseException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SuppressionParseException"/> class with
    /// a specified error message.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public SuppressionParseException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SuppressionParseException"/> class with a
    /// specified error message and a reference to the inner exception that is the cause of this
    /// exception.
    /// </summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    /// <param name="innerException">
    /// The exception that is the cause of the current exception.
    /// </param>
    public SuppressionParseException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
