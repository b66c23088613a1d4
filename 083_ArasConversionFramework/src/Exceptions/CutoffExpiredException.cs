using System;

namespace Aras.ConversionFramework.Exceptions
{
    /// <summary>
    /// The handler did not succeed within the rule's cutoff; the task is discarded.
    /// </summary>
    [Serializable]
    public class CutoffExpiredException : Exception
    {
        public CutoffExpiredException(string message)
            : base(message)
        {
        }
    }
}
