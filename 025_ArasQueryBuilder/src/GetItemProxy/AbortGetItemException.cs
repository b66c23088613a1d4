/*
 * Defines an Exception subclass that adds no members; each constructor forwards its message and
 * inner exception unchanged to the base Exception.
 */
using System;

namespace Aras.QueryBuilder.GetItemProxy
{
    public class AbortGetItemException : Exception
    {
        public AbortGetItemException()
        {
        }

        public AbortGetItemException(string message)
            : base(message)
        {
        }

        public AbortGetItemException(string message, Exception exception)
            : base(message, exception)
        {
        }
    }
}
