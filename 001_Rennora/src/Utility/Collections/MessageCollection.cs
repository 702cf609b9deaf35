/*
 * A List of Message that answers whether any message has Error severity and how many do,
 * rescanning every item on each property read.
 */
using System.Collections.Generic;

namespace Rennora.Utility.Collections
{
	public class MessageCollection:List<Message>
	{
        public int ErrorCount
        {
            get { return this.GetErrorCount(); }
        }

        public bool HasErrors
        {
            get { return this.GetHasErrors(); }
        }

		private bool GetHasErrors()
		{
			foreach(Message item in this) 
			{
				if(item.Severity == Severity.Error) 
				{
					// Returns at the first error found.
					return true;
				}
			}

			return false;
		}

		private int GetErrorCount()
		{
			int count = 0;

			foreach(Message item in this) 
			{
				if(item.Severity == Severity.Error) 
				{
					count++;
				}
			}
			return count;
		}
	}
}
