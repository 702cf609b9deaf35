using System;

namespace Rennora.Utility.Collections
{
	/// <summary>
	/// Base for items looked up by name. ID stays at -1 until it is assigned.
	/// </summary>
	[ Serializable() ]
	public class NamedItemBase
	{
        /// <summary>
        /// If ID is not set then value will be -1
        /// </summary>
        private int iD = -1;

        public int ID
        {
            get { return iD; }
            set { iD = value; }
        }
        
        private string name;

		public string Name
		{
			get {return name;}
			set {name = value;}
		}
	}
}
