using System;

namespace Aras.Server.Conversion.Exceptions
{
    /// <summary>
    /// A conversion failure reported by the conversion server or found in the task's result.
    /// </summary>
    public class ConversionException : Exception
    {
        public ConversionException(string message)
            : base(message)
        {
        }
    }
}
