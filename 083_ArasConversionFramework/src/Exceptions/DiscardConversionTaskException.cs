using System;

namespace Aras.ConversionFramework.Exceptions
{
    /// <summary>
    /// Thrown by a handler method (directly, or named as the type of a server fault) to end the
    /// task as Discarded instead of Failed.
    /// </summary>
    [Serializable]
    public class DiscardConversionTaskException : Exception
    {
        public DiscardConversionTaskException(string message)
            : base(message)
        {
        }

        public DiscardConversionTaskException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
