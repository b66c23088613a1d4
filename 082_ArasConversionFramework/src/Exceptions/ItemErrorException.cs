/*
 * Defines an exception that can carry an Aras IOM error Item, with its message taken from that
 * item's error string; the other constructors follow the usual exception set.
 */
using System;
using System.Runtime.Serialization;
using System.Security;

using Aras.IOM;

namespace Aras.ConversionFramework.Exceptions
{
    [Serializable]
    public class ItemErrorException : Exception
    {
        protected ItemErrorException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }

        public ItemErrorException()
            : base()
        {
        }

        public ItemErrorException(string message)
            : base(message)
        {
        }

        public ItemErrorException(string message, Exception ex)
            : base(message, ex)
        {
        }

        /// <summary>
        /// Chains to the message constructor, so GetErrorString runs first, and a null item throws
        /// ArgumentNullException before Error is assigned.
        /// </summary>
        public ItemErrorException(Item error) :
            this(GetErrorString(error))
        {
            Error = error;
        }

        private static string GetErrorString(Item error)
        {
            if (error == null)
            {
                throw new ArgumentNullException(nameof(error));
            }
            return error.getErrorString();
        }

        /// <summary>
        /// Null for every constructor except the Item one, and GetObjectData does not write it, so
        /// it is null after deserialization.
        /// </summary>
        public Item Error { private set; get; }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
