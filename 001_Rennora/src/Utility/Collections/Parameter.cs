/*
 * A serializable named item with a type name, value, default value and description. Setting
 * TypeName resolves it through Type.GetType, which throws when the type can't be found. A non-null
 * Value or DefaultValue fills TypeName only while it is unset. Reading Value falls back to
 * DefaultValue, and the As* views convert that result and are skipped by XML serialization.
 */
using System;

namespace Rennora.Utility.Collections
{
	[ Serializable() ]
	public class Parameter : NamedItemBase
	{
        private string typeName;
        private Type type;
        private object value;
        private object defaultValue;
        private string description;

	    #region Constructors

		public Parameter()
		{
		}

		/// <summary>
		/// Order matters: TypeName is resolved before Value, so a null or unknown typeName throws
		/// here and a given name is never replaced by the value's type.
		/// </summary>
		public Parameter(string name,
			string description,
			string typeName,
			object value)
		{
			this.Name = name;
			this.Description = description;
			this.TypeName = typeName;
			this.Value = value;
		}

		public Parameter(string name,
			string description,
			string typeName) : this(name,
				description,
				typeName,
				null)
		{
		}

		/// <summary>
		/// The assembly-qualified name lets Type.GetType find types outside the core library and
		/// the calling assembly.
		/// </summary>
		public Parameter(string name,
			string description,
			Type type,
			object value) : this(name,
			description,
			type.AssemblyQualifiedName,
			value)
		{
		}

		public Parameter(string name,
			string description,
			Type type) : this(name,
				description,
				type,
				null)
		{
		}
		#endregion

		public static Parameter StringParameter(string name,
			string description,
			string value)
		{
			return new Parameter(name,
				description,
				value.GetType(),
				value);
		}

		public static Parameter IntParameter(string name,
			string description,
			int value)
		{
			return new Parameter(name,
				description,
				value.GetType(),
				value);
		}

		public static Parameter BooleanParameter(string name,
			string description,
			bool value)
		{
			return new Parameter(name,
				description,
				value.GetType(),
				value);
		}

		public static Parameter DoubleParameter(string name,
			string description,
			double value)
		{
			return new Parameter(name,
				description,
				value.GetType(),
				value);
		}

		public static Parameter DateTimeParameter(string name,
			string description,
			DateTime value)
		{
			return new Parameter(name,
				description,
				value.GetType(),
				value);
		}

		public string Description
		{
			get {return description;}
			set {description = value;}
		}

		public string TypeName
		{
			get{ return typeName;}
			set
			{
				typeName = value;
				type = Type.GetType(typeName, true);
			}
		}

		public object Value
		{
			get
			{
				// A null value can't override a default: with DefaultValue 5 and Value set to
				// null, Value reads 5.
				if(value != null)
				{
					return value;
				}
				else
				{
					return defaultValue;
				}
			}
			set 
			{
				this.value = value;

				// Example: Value = 3 on a fresh parameter sets TypeName to Int32's qualified name;
				// a later string value leaves it as Int32.
				if(this.TypeName == null && this.value != null)
				{
					this.TypeName = this.value.GetType().AssemblyQualifiedName;
				}
			}
		}
	
		public object DefaultValue
		{
			get
			{
				return defaultValue;
			}
			set 
			{
				defaultValue = value;

				if(this.TypeName == null && defaultValue != null)
				{
					this.TypeName = defaultValue.GetType().AssemblyQualifiedName;
				}
			}
		}

        [System.Xml.Serialization.XmlIgnore]
		public string AsString
		{
			get
			{
				return Convert.ToString(this.Value);
			}
			set
			{
				this.Value = value;
			}
		}

        [System.Xml.Serialization.XmlIgnore]	
		public int AsInt
		{
			get
			{
				// A null Value reads as 0 here and "" in AsString; non-numeric text throws.
				return Convert.ToInt32(this.Value);
			}
			set
			{
				this.Value = value;
			}
		}

        [System.Xml.Serialization.XmlIgnore]
		public double AsDouble
		{
			get
			{
				return Convert.ToDouble(this.Value);
			}
			set
			{
				this.Value = value;
			}
		}

        [System.Xml.Serialization.XmlIgnore]
		public DateTime AsDateTime
		{
			get
			{
				return Convert.ToDateTime(this.Value);
			}
			set
			{
				this.Value = value;
			}
		}
		[System.Xml.Serialization.XmlIgnore]
		public bool AsBoolean
		{
			get
			{
				return Convert.ToBoolean(this.Value);
			}
			set
			{
				this.Value = value;
			}
		}
	}
}
