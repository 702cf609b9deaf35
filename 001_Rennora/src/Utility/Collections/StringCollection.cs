/*
 * Holds strings behind a one-based indexer; InitializeValues sets each prefilled slot to an empty
 * string, and ResetValues does the same for each current item.
 */
using System.Collections;

namespace Rennora.Utility.Collections
{
	public class StringCollection:BaseCollection
	{
		public StringCollection(int initialSize):base(initialSize)
		{
		}

		public StringCollection(int initialSize,ArrayList a):base(initialSize,a)
		{
		}

		protected override void InitializeValues()
		{
			for (int i=0;i<this.InternalArray.Count;i++)
			{
				InternalArray[i] = "";
			}
		}
		
		/// <summary>
		/// Indexer with 1 lower base
		/// </summary>
		public string this[int index]
		{
			get
			{
				// Example: this[1] reads element 0, and this[0] throws.
				return (string)(InternalArray[index-1]);
			}
			
			set
			{
				InternalArray[index-1]=value;
			}
		}

		public void Add(string s)
		{
			base.Add(s);
		}
	}
}
