/*
 * Exception thrown for failed validation; its constructors forward to ApplicationException. The
 * resource overload loads a message by key through Resources.GetString and fills its placeholders
 * from args.
 */
using System;

namespace Rennora.Utility
{
    public class ValidationException : ApplicationException
    {
        public ValidationException()
        {
        }

        public ValidationException(string message)
            : base(message)
        {
        }

        public ValidationException(string resource, object[] args)
            : base(FormatMessage(resource, args))
        {
        }

        public ValidationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected ValidationException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        private static string FormatMessage(string resource, object[] args)
        {
            string message = Resources.GetString(resource);
            // A key with no resource yields a null format, and string.Format then throws.
            message = string.Format(message, args);
            return message;
        }
    }
}
