/*
 * Mapper.LookupFieldIndex throws this when a mapping marked Required names a field the data reader
 * lacks; since it derives from MappingException, handlers for that catch it too.
 */
using System;
using System.Runtime.Serialization;

namespace Rennora.Data.Mapping
{
    public class MappingRequiredException : MappingException
    {
        public MappingRequiredException() { }
        public MappingRequiredException(string message) : base(message) { }
        public MappingRequiredException(string message, System.Exception inner) : base(message, inner) { }
        protected MappingRequiredException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
