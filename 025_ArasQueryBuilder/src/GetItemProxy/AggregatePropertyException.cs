/*
 * Declares another Exception subclass with no members of its own, so handlers can tell it apart
 * from other failures only by its type.
 */
using System;

namespace Aras.QueryBuilder.GetItemProxy
{
    public class AggregatePropertyException: Exception
    {
        public AggregatePropertyException()
        {
        }

        public AggregatePropertyException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the given exception as InnerException, so its stack trace is preserved.
        /// </summary>
        public AggregatePropertyException(string message, Exception exception)
            : base(message, exception)
        {
        }
    }
}
