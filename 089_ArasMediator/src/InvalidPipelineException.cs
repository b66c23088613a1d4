/*
 * Exception carrying an optional message and inner exception, through the three usual base
 * constructors.
 */
namespace Aras.Mediator;

public class InvalidPipelineException : Exception
{
    public InvalidPipelineException() : base()
    {
    }

    public InvalidPipelineException(string message) : base(message)
    {
    }

    public InvalidPipelineException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
