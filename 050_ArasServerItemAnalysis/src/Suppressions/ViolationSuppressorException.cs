/*
 * Declares a sealed exception for violation suppressor errors that derives directly from
 * System.Exception, unlike the parse error type, which derives from ItemAnalysisEngineException.
 */
using System.Diagnostics.CodeAnalysis;

namespace Aras.Server.ItemAnalysis.Suppressions;

[SuppressMessage("Performance", "CA1032:Implement standard exception constructors", Justification = "Keep it as simple as possible.")]
public sealed class ViolationSuppressorException : System.Exception
{
    public ViolationSuppressorException()
    {
    }

    public ViolationSuppressorException(string message)
            : base(message)
    {
    }

    /// <summary>
    /// Wraps a lower-level failure so that callers can still reach it through InnerException.
    /// </summary>
    public ViolationSuppressorException(string message, System.Exception innerException)
            : base(message, innerException)
    {
    }
}
