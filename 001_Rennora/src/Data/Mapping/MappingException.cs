using System;
using System.Runtime.Serialization;

namespace Rennora.Data.Mapping
{
    /// <summary>
    /// A base <see cref="Exception"/> that is thrown when an exception occurs using the <see cref="Mapper"/> class.
    /// </summary>
    public class MappingException : ApplicationException
    {
        /// <summary>
        /// Catching this type also catches MappingRequiredException, which derives from it.
        /// </summary>
        public MappingException(){}
        public MappingException(string message) : base(message){}
        public MappingException(string message, System.Exception inner) : base(message, inner){}
        /// <summary>
        /// Serialization constructor, needed for the exception to be deserialized.
        /// </summary>
        protected MappingException(SerializationInfo info, StreamingContext context) : base(info, context){}
    }
}
