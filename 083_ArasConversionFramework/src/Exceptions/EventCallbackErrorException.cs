using System;

namespace Aras.ConversionFramework.Exceptions
{
    /// <summary>
    /// The callback that applies an asynchronous conversion result failed; the inner exception
    /// is the cause.
    /// </summary>
    [Serializable]
    public class EventCallbackErrorException : Exception
    {
        public EventCallbackErrorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
