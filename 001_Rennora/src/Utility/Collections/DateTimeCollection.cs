/*
 * Holds DateTime values behind a one-based indexer; InitializeValues sets every prefilled slot to
 * today's date, and ResetValues does so again for all current items.
 */
using System;
using System.Collections;

namespace Rennora.Utility.Collections
{
	public class DateTimeCollection:BaseCollection
	{
		public DateTimeCollection(int initialSize):base(initialSize)
		{
		}

		public DateTimeCollection(int initialSize,ArrayList a):base(initialSize,a)
		{
		}

		protected override void InitializeValues()
		{
            for(int i = 0; i < this.InternalArray.Count; i++)
            {
                InternalArray[i] = DateTime.Today;
            }
		}
		
		
		/// <summary>
		/// Indexer with 1 lower base
		/// </summary>
		public DateTime this[int index]
		{
			get
			{
				// Example: this[1] reads element 0, and this[0] throws.
				return (DateTime)(InternalArray[index-1]);
			}
			
			set
			{
				InternalArray[index-1]=value;
			}
		}

		public void Add(DateTime dt)
		{
			// Appends directly, skipping the InternalAdd hook.
			InternalArray.Add(dt);
		}
	}
}
