/*
 * Serializable application exception whose constructors all pass their arguments on to
 * ApplicationException; one of them first formats the message.
 */
using System;
using System.Runtime.Serialization;

namespace Tortador
{
    [Serializable]
    public class TortadorException : ApplicationException
    {
        public TortadorException()
        {
        }

        public TortadorException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The message is built with string.Format, so a placeholder such as "{1}" with only one
        /// argument throws FormatException.
        /// </summary>
        public TortadorException(string formatedMessage, params object[] args)
            : base(string.Format(formatedMessage, args))
        {
        }

        public TortadorException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Called by serialization when the exception is rebuilt from stored data.
        /// </summary>
        protected TortadorException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
