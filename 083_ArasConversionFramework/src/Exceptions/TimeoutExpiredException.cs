using System;

namespace Aras.ConversionFramework.Exceptions
{
    /// <summary>
    /// The OnConvert handler got no conversion result within the rule's timeout.
    /// </summary>
    [Serializable]
    public class TimeoutExpiredException : Exception
    {
        public TimeoutExpiredException(string message)
            : base(message)
        {
        }
    }
}
