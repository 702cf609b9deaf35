/*
 * Data-layer exception whose message is either passed in directly or built from a named string in
 * the assembly's resource table. That string is looked up and formatted for the current thread's
 * culture.
 */
using System;
using System.Runtime.Serialization;
using System.Resources;
using System.Globalization;
using System.Threading;
using System.Reflection;

namespace Rennora.Data
{
	public class DataException: ApplicationException
	{
		public const string NoDataFound = "NO_DATA_FOUND";

		public DataException():	base() {
		}

		public DataException(string message):
			base(message) {
		}

		public DataException(object[] args, string resource):
			base(FormatResourceMessage(args, resource)) {
		}

		private static string FormatResourceMessage(object[] args, string resource) {
			ResourceManager rm = new ResourceManager("Rennora.Data.Resources.Resources", Assembly.GetExecutingAssembly());
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// A resource name with no entry gives null here, and string.Format then throws
			// ArgumentNullException instead of building a message.
			string message = rm.GetString(resource, culture);
			message = string.Format(message,args);
			return message;
		}
		
		public DataException(string message, Exception inner):
			base(message, inner) {
		}

		protected DataException(SerializationInfo info, StreamingContext context):
			base(info, context) {
		}

	}
}
