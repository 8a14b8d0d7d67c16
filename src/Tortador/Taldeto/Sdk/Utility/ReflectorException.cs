/*
 * Defines a serializable ApplicationException that carries only a message and an optional inner
 * exception.
 */
using System;
using System.Runtime.Serialization;

namespace Tortador.Taldeto.Sdk.Utility
{
    [Serializable]
    public class ReflectorException : System.ApplicationException
    {
        public ReflectorException()
        {
        }

        public ReflectorException(String message)
            : base(message)
        {
        }

        public ReflectorException(String message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Lets the exception be rebuilt from serialized data, which the Serializable attribute
        /// needs.
        /// </summary>
        protected ReflectorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
