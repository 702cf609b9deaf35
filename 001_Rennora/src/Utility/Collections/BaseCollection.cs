/*
 * Stores items in an ArrayList behind ICollection and lets subclasses hook changes. InternalAdd
 * and InternalRemove run before an item is added or removed, InternalClear runs after Clear, and
 * InitializeValues runs after construction and again on ResetValues. The constructor appends
 * initialSize nulls through Add so typed subclasses can give those slots defaults. Swap, Sort and
 * the InternalArray setter bypass every hook.
 */
using System;
using System.Collections;

namespace Rennora.Utility.Collections
{
	public class BaseCollection:ICollection
	{
		[NonSerialized]
		public object Owner;

		private ArrayList _internalArray;

		public BaseCollection():this(0)
		{
		}

		public BaseCollection(int initialSize):this(initialSize,new ArrayList(initialSize))
		{
		}

		/// <summary>
		/// A list already holding more than initialSize items makes the Capacity assignment throw;
		/// otherwise the nulls follow its existing items.
		/// </summary>
		public BaseCollection(int initialSize,ArrayList a)
		{
			_internalArray=a;
			_internalArray.Capacity=initialSize;

			for (int i=0;i<initialSize;i++)
			{
				Add(null);
			}

			// Runs before any derived constructor body, so overrides can rely only on field
			// initializers.
			InitializeValues();
		}

		public ArrayList InternalArray
		{
			get
			{
				return _internalArray;
			}

			set
			{
				_internalArray.Clear();

				for (int i=0;i<value.Count;i++)
				{
					_internalArray.Add(value[i]);
				}
			}
		}
		
		protected object this[int index]
		{
			get
			{
				return InternalArray[index];
			}
		}
		
		public void CopyTo(Array a,int index)
		{
			_internalArray.CopyTo(a,
            	index);
		}

		public int Count
		{
			get
			{
				return _internalArray.Count;
			}
            
        }

		public object SyncRoot
		{
			get
			{
				return this;
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return _internalArray.GetEnumerator();
		}
        
        public void Clear()
        {
            _internalArray.Clear();
            InternalClear();
        }
        
		protected virtual void InternalAdd(object o)
		{
		}

		protected virtual void InternalRemove(object o)
		{
		}
        
		protected virtual void InternalClear()
		{
		}

		protected virtual void InitializeValues()
		{
		}

		public void CopyFrom(ICollection c)
		{
			this.Clear();
            
			foreach (object o in c)
			{
				Add(o);
			}
		}

		/// <summary>
		/// If InternalAdd throws, the item is never stored.
		/// </summary>
		protected int Add(object o)
		{
			InternalAdd(o);
            
			return _internalArray.Add(o);
		}
        
		public void ResetValues()
		{
			InitializeValues();
		}

		public void RemoveAt(int index)
		{
			InternalRemove(this[index]);
			_internalArray.RemoveAt(index);
		}

		public void Swap(int i,int j)
		{
            object o = _internalArray[i];
			_internalArray[i] = _internalArray[j];
			_internalArray[j] = o;
		}

		/// <summary>
		/// InternalRemove runs even when o is absent; only the first occurrence is removed.
		/// </summary>
		public void Remove(object o)
		{
			InternalRemove(o);
			_internalArray.Remove(o);
		}
		
        public bool Contains(object o)
        {
            return _internalArray.Contains(o);
        }

		public void Sort(IComparer Comparer)
		{
			_internalArray.Sort(Comparer);
		}
	}
}
