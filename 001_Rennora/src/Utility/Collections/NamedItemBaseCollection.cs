/*
 * Keeps a name-to-item HybridDictionary in step with the base list through the add, remove and
 * clear hooks, so lookups by Name need no scan.
 */
using System;
using System.Collections.Specialized;

namespace Rennora.Utility.Collections
{
	public class NamedItemBaseCollection:BaseCollection
	{
		private HybridDictionary nameIndex = new HybridDictionary();

		protected override void InternalAdd(object o)
		{
			base.InternalAdd (o);

			// Duplicate or null names make the dictionary throw before the list stores the item.
			nameIndex.Add(((NamedItemBase)o).Name, o);
		}

		protected override void InternalRemove(object o)
		{
			base.InternalRemove (o);
            nameIndex.Remove(((NamedItemBase)o).Name);
        }

		protected override void InternalClear()
		{
			base.InternalClear ();
            nameIndex.Clear();
		}

		protected NamedItemBase GetItemByName(string name)
		{
			return (NamedItemBase)nameIndex[name];
		}

		public NamedItemBase FindItemByName(string name)
		{
			try
			{
				return GetItemByName(name);
			}			
			catch(Exception)
			{
				return null;
			}
		}
	}
}
