/*
 * Declares an ApplicationException subclass whose constructors only forward a message, an inner
 * exception or serialization data to the base class.
 */
using System;

namespace Rennora.Security
{
    public class AuthenticationException : ApplicationException
    {
        public AuthenticationException()
        {
        }

        public AuthenticationException(string message)
            : base(message)
        {
        }

        public AuthenticationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor, used when the exception is deserialized.
        /// </summary>
        protected AuthenticationException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
