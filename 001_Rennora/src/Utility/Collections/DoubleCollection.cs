/*
 * Holds doubles behind a one-based indexer; InitializeValues sets each prefilled slot to 0.0, and
 * ResetValues resets all current items the same way.
 */
using System;

namespace Rennora.Utility.Collections
{
	public class DoubleCollection:BaseCollection
	{
		public DoubleCollection(int initialSize):base(initialSize)
		{
		}

		protected override void InitializeValues()
		{
			for(int i = 0; i < this.InternalArray.Count; i++)
			{
				InternalArray[i] = Convert.ToDouble(0);
			}
		}
		
      
		/// <summary>
		/// Indexer with 1 lower base
		/// </summary>
		public double this[int index]
		{
			get
			{
				return (double)(InternalArray[index-1]);
			}
			
			set
			{
				InternalArray[index-1]=value;
			}
		}

        public void Add(double d)
        {
            // Casting to object picks the protected base Add rather than this overload.
            this.Add((object)d);
        }
	}
}
