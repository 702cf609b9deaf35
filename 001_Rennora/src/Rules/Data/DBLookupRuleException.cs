/*
 * Raised by the database lookup validator when it receives a rule of another type, or cannot find
 * a value for a required SQL parameter.
 */
using System;
using System.Runtime.Serialization;

namespace Rennora.Rules.Data
{
	#region DBLookupRuleException
	public class DBLookupRuleException : ApplicationException
	{
		public DBLookupRuleException() {}
		public DBLookupRuleException(string message) : base(message) {}
		public DBLookupRuleException(string message, Exception inner) : base(message, inner) {}
		protected DBLookupRuleException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
	#endregion
}
