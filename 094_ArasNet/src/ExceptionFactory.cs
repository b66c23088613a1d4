using System;
using System.Collections.Generic;

namespace Aras.Net
{
    public static class ExceptionFactory
    {
        /// <summary>
        /// One exception that carries every failure of a request tried at several addresses.
        /// </summary>
        public static AggregateException CreateAggregatedException(string message, IEnumerable<Exception> innerExceptions)
        {
            return new AggregateException(message, innerExceptions);
        }
    }
}
