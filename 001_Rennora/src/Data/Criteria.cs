/*
 * Holds one filter condition: a property name, a value kept as text, and a ParseAs setting for how
 * that text is read.
 */
using System;

namespace Rennora.Data {
	public class Criteria {
		private string property;
		private string value;
		private ParseAs parseAs;

		public Criteria() {
		}

		/// <summary>
		/// Defaults the parse mode to ParseAs.String.
		/// </summary>
		public Criteria(string property, string value) :this(property, value, ParseAs.String) {
		}

		public Criteria(string property, string value, ParseAs parseAs) {
			this.property = property;
			this.value = value;
			this.parseAs = parseAs;
		}

		public string Property {
			get { return property; }
			set { property = value; }
		}

		public string Value {
			get { return value; }
			set { this.value = value; }
		}

		public ParseAs ParseAs {
			get { return parseAs; }
			set { parseAs = value; }
		}
	}
}
