using System;

namespace Aras.ConversionFramework.Exceptions
{
    /// <summary>
    /// The handler's retry delay after a failure has not passed yet; the task is left for a later cycle.
    /// </summary>
    [Serializable]
    public class DelayNotReachedException : Exception
    {
        public DelayNotReachedException(string message)
            : base(message)
        {
        }
    }
}
