/*
 * Stores string pairs in insertion order and looks them up by key, ignoring case.
 * NameValuePairFilter supplies its Filter method as the predicate for List.Find. Add appends even
 * when the key is already present. The indexer updates the first matching pair, or appends a new
 * pair when no key matches.
 */
using System;
using System.Collections.Generic;

namespace Rennora.Collections
{
	internal class NameValuePairFilter
	{
		private string key;

		public NameValuePairFilter(string key)
		{
			this.key = key;
		}

		public bool Filter(NameValuePair entry)
		{
			// Calls string.Compare with ignoreCase set to true, so "Name" and "NAME" match.
			return (string.Compare(entry.Key, key, true) == 0);
		}
	}

	public class NameValuePair
	{
		private string key;
		private string value;

        public NameValuePair() : base() { }

		public NameValuePair(string key, string value)
		{
			this.Key = key;
			this.Value = value;
		}

		public string Key
		{
			get { return this.key; }
			set { this.key = value; }
		}

		public string Value
		{
			get { return this.value; }
			set { this.value = value; }
		}
	}

	// Modelled on the classic NameValueCollection
	public class NameValuePairCollection : List<NameValuePair>
	{
		public NameValuePairCollection() : base() {}
		
        public void Add(string name, string value)
		{
			base.Add( new NameValuePair(name,value));
		}

        public string this[string key]
        {
            get
            {
                NameValuePair item = FindItem(key);

                // A missing key reads as an empty string, the same result as a pair whose value is
                // empty.
                if (item == null)
                    return string.Empty;

                return item.Value;
            }

            set
            {
                NameValuePair item = FindItem(key);

                if (item == null)
                {
                    item = new NameValuePair(key, value);

                    base.Add(item);
                }
                else
                {
                    item.Value = value;
                }

            }
        }

		private NameValuePair FindItem(string key)
		{
			NameValuePairFilter filter = new NameValuePairFilter(key);
			// Find returns the first match in list order, or null when nothing matches.
			NameValuePair nvp = Find(new Predicate<NameValuePair>(filter.Filter));
			return nvp;        
		}

        public string[] GetKeys()
        {
            // Keys come out in list order, with one slot per pair and duplicates included.
            string[] names = new string[Count];
            int i = 0;
            foreach (NameValuePair nvp in this)
            {
                names[i] = nvp.Key;
                i++;
            }
            return names;
        }
	}

}
