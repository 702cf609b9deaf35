namespace Rennora.Data.Mapping
{
	using System;
	using System.Reflection;
	using System.Data;

	/// <summary>
	/// Maps attributes on objects to database parameters.
	/// </summary>
	public sealed class DBParameterAttributeMapper
	{
        /// <summary>
        /// Maps an attribute value from an object to a specified database parameter.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="name">The name of the attribute.</param>
        /// <param name="parameter">The database parameter.</param>
        /// <param name="paramPrefix">The database proviers specific prefix for parameters.</param>
        /// <returns>true if mapped successfully, false otherwise.</returns>
		public static bool MapAttributeToParameter(Object obj, string name, IDbDataParameter parameter, string paramPrefix)
		{
			// Returns false and leaves the parameter untouched when no property carries an
			// attribute with this name.
			bool bMapped = false;
			DBParameterAttribute dBParmAttribute;
			System.Reflection.PropertyInfo property;

			if (GetAttribute(obj, name, out dBParmAttribute, out property))
			{
				// The provider prefix is prepended, e.g. "@" + "CustomerId" gives "@CustomerId".
				parameter.ParameterName = paramPrefix + dBParmAttribute.Name;
				parameter.DbType = dBParmAttribute.Type;
				parameter.Size = dBParmAttribute.Size;
				parameter.Direction = dBParmAttribute.Direction;
				// The value is read at mapping time; a null property value is passed as null, not
				// DBNull.Value.
				parameter.Value = property.GetValue(obj, null);
				bMapped = true;
			}
			return bMapped;
		}

        /// <summary>
        /// Gets a specified attribute defined in an object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="name">The name of the attribute.</param>
        /// <param name="attribute">Returns the attribute.</param>
        /// <param name="property">Returns the property that the attribute lives in.</param>
        /// <returns>true if attribute is found, false otherwise.</returns>
		public static bool GetAttribute(Object obj, string name, out DBParameterAttribute attribute, out System.Reflection.PropertyInfo property)
		{
			// Public properties are scanned in reflection order, and the first attribute whose
			// Name matches exactly (case-sensitive) wins; obj must not be null.
			bool bFound = false;
			attribute = null;
			property = null;

			PropertyInfo[] properties = obj.GetType().GetProperties();
			foreach (PropertyInfo prop in properties)
			{
				property = (PropertyInfo) prop;

				DBParameterAttribute[] attributes = (DBParameterAttribute[])(property.GetCustomAttributes(typeof(DBParameterAttribute), false));
				foreach (DBParameterAttribute temp in attributes)
				{
					attribute = temp;
					if (temp.Name == name)
					{
						bFound = true;
						break;
					}
				}
				if (bFound)
					break;
			}
			// On a miss the outputs are not reset: attribute and property keep the last ones
			// inspected, so callers must test the result before using them.
			return bFound;
		}
	}
}
