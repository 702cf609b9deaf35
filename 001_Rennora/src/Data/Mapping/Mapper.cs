namespace Rennora.Data.Mapping
{
	using System;
	using System.Reflection;
	using System.Data;
	using System.Web;
	using System.Web.Security;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.WebControls.WebParts;
	using System.Web.UI.HtmlControls;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Runtime.CompilerServices;

	/// <summary>
	/// Provides a utility to map a dataReader to a generic object.
	/// </summary>
	/// <remarks>
	/// MapProperty attributes must be used to tell the Mapper class which fields/properties to include in
	/// the map and the string value is the field name as returned in a DataReader.  BuildFieldMap will
	/// return a collection of only the fields and properties which have MapProperty attributes.  This
	/// field map object is passed to the MapDataReaderToObject to map the values from the DataReader to
	/// the object (this is the most efficent way to perform a mapping in a loop).
	/// 
	/// Usage:
	/// (1) Construct the object that you want the fields/properties mapped to.  To begin mapping you can
	///			simply call MapDataReaderToObject and pass the DataReader and an instance of your object.  If
	///			you have many mappings to do inside a loop then you can improve performance using the
	///			following methods.
	/// (2) Call BuildFieldMap and pass your dataReader and object to it.  The Mapper will map the object's
	///			properties and fields with MapProperty attributes in to the field map object.
	/// (3) Call MapDataReaderToObject in the loop, pass it your dataReader, your object, and the field map
	///			that you built in step 2.  The Mapper will read the values from the dataReader as given by the
	///			field map and place them in your object.
	/// </remarks>
	public class Mapper
	{
        /// <summary>
        /// Holds maps built from a type alone, keyed by Type, for the MapValueTo/FromObjectProperty
        /// overloads that take no map. A cached map keeps the translation callbacks found when it
        /// was built, so callbacks registered later never reach it.
        /// </summary>
        private static readonly HybridDictionary mapCache = new HybridDictionary();
        /// <summary>
        /// Per-type setter callbacks. It is only touched by Synchronized static methods, which lock
        /// on the Mapper type.
        /// </summary>
        private static readonly Dictionary<Type, MappingTranslationCallback> translationCache = new Dictionary<Type, MappingTranslationCallback>();

		/// <summary>
		/// All members are static.
		/// </summary>
		private Mapper()
		{
		}

        /// <summary>
        /// Gets the map from the cache or builds it and adds it to the cache if it doesn't exist.
        /// </summary>
        /// <param name="type">The Type.</param>
        /// <returns>The map.</returns>
		private static MapItemCollection GetMap(Type type)
		{
			// Lookup and insert each take the lock on their own, so two threads may both build a
			// map for one type; the later insert wins, and both maps are built the same way.
			MapItemCollection map = null;

			if(!GetMapFromCache(type, ref map))
			{
				map = BuildFieldMap(type);
				AddMapToCache(type, ref map);
			}

			return map;
		}

        /// <summary>
        /// Gets the map from the cache taking threading into account.  Out returns the map if found.
        /// </summary>
        /// <param name="type">The Type.</param>
        /// <param name="map">The map out parameter.</param>
        /// <returns>true if map exists in cache, false otherwise.</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private static bool GetMapFromCache(Type type, ref MapItemCollection map)
		{
		    if (mapCache.Contains(type))
			{
				map = mapCache[type] as MapItemCollection;
			    return true;
			}

		    return false;
		}

        /// <summary>
        /// Adds a map to the cache.
        /// </summary>
        /// <param name="type">The Type.</param>
        /// <param name="map">The map.</param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private static void AddMapToCache(Type type, ref MapItemCollection map)
		{
			mapCache[type] = map;
		}

        /// <summary>
        /// Looks up the fields index within a data reader.
        /// </summary>
        /// <param name="mi">The map item.</param>
        /// <param name="dataReader">The data reader.</param>
        /// <returns>true if index is found, false otherwise.</returns>
		private static bool LookupFieldIndex(IndexedMapItem mi, IDataReader dataReader)
		{
            try
            {
                // GetOrdinal throws IndexOutOfRangeException when the reader has no such column;
                // that is the only miss handled here.
                mi.FieldIndex = dataReader.GetOrdinal(mi.Mapping.FieldName);
                return true;
            }
            catch (IndexOutOfRangeException ex)
            {
                // Required defaults to true, so a missing column fails unless the attribute says
                // otherwise; an optional mapping is simply left out of the map.
                if (mi.Mapping.Required)
                {
                    throw new MappingRequiredException(string.Format("Required mapping cannot be made, cannot find {0}", mi.Mapping.FieldName), ex);
                }

                return false;
            }
		}

        /// <summary>
        /// Builds a map given a data reader and an object.
        /// </summary>
        /// <param name="map">The existing field map, or an empty one.</param>
        /// <param name="dataReader">The data reader.</param>
        /// <param name="obj">The object.</param>
		private static void AddToMap(MapItemCollection map, IDataReader dataReader, Object obj)
		{
		    // Fields are added before properties, and the lookups by field name stop at the first
		    // match, so a field wins over a property mapped to the same name.
		    MappingTranslationCallback setTranslationCallback;

			// fields
		    FieldInfo[] fields = obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
		    foreach (FieldInfo field in fields)
            {
                // Attributes that derive from MappingBaseAttribute but not from
                // MapPropertyAttribute, such as MappingAttribute, match neither branch and are
                // ignored.
                object[] attributes = field.GetCustomAttributes(true);
		        setTranslationCallback = GetSetterTranslationCallback(field.FieldType);

        		foreach (Object a in attributes)
				{
					if (a is MappingBaseAttribute)
					{
						if (a is MapSubPropertiesAttribute)
						{
						    MapSubPropertiesAttribute mspa = (MapSubPropertiesAttribute) a;
						    IndexedMapItem mi = new IndexedMapItem();

						    mi.Mapping = mspa.Mapping;
						    mi.ObjectMember = field;

						    if (LookupFieldIndex(mi, dataReader))
						    {
						        // The sub-object must already be set, or this throws
						        // NullReferenceException. Its runtime type, not the declared one,
						        // is searched, so the map fits only objects whose sub-object has
						        // that type.
						        Type subType = field.GetValue(obj).GetType();
						        // A public field is preferred over a public property of the same
						        // name; if neither exists, Member is null and the next line
						        // throws.
						        mi.Member = (MemberInfo)subType.GetField(mspa.PropertyName) ?? subType.GetProperty(mspa.PropertyName);
						        // The callback is chosen by the sub-member's type, not by the
						        // containing member's type.
						        mi.Mapping.SetTranslationCallback = GetSetterTranslationCallback(mi.Member is FieldInfo ? ((FieldInfo)mi.Member).FieldType : ((PropertyInfo)mi.Member).PropertyType);
						        map.Add(mi);
						    }
						}
						else if (a is MapPropertyAttribute)
						{
							MapPropertyAttribute mpa = (MapPropertyAttribute) a;
                            IndexedMapItem mi = new IndexedMapItem();

						    mi.Mapping = mpa.Mapping;
						    // This writes into the attribute's Mapping and overwrites any callback
						    // set there, with null when none is registered for the type.
						    mi.Mapping.SetTranslationCallback = setTranslationCallback;

						    // Member is set and the item added only when the column exists, so
						    // optional columns that are missing never enter the map.
						    if (LookupFieldIndex(mi, dataReader))
						    {
						        mi.Member = field;
						        map.Add(mi);
						    }
						}
					}
				}
			}

            PropertyInfo[] properties = obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (PropertyInfo property in properties)
            {
                object[] attributes = property.GetCustomAttributes(true);
                setTranslationCallback = GetSetterTranslationCallback(property.PropertyType);

                foreach (Object a in attributes)
                {
                    if (a is MappingBaseAttribute)
                    {
                        if (a is MapSubPropertiesAttribute)
                        {
                            MapSubPropertiesAttribute mpa = (MapSubPropertiesAttribute)a;
                            IndexedMapItem mi = new IndexedMapItem();

                            mi.Mapping = mpa.Mapping;
                            mi.ObjectMember = property;

                            if (LookupFieldIndex(mi, dataReader))
                            {
                                // As with fields, the containing property must return a non-null
                                // object when the map is built.
                                Type subType = property.GetValue(obj, null).GetType();
                                mi.Member = (MemberInfo)subType.GetField(mpa.PropertyName) ?? subType.GetProperty(mpa.PropertyName);
                                mi.Mapping.SetTranslationCallback = GetSetterTranslationCallback(mi.Member is FieldInfo ? ((FieldInfo)mi.Member).FieldType : ((PropertyInfo)mi.Member).PropertyType);
                                map.Add(mi);
                            }
                        }
                        else if (a is MapPropertyAttribute)
                        {
							MapPropertyAttribute mpa = (MapPropertyAttribute) a;
							IndexedMapItem mi = new IndexedMapItem();

							mi.Mapping = mpa.Mapping;
							mi.Mapping.SetTranslationCallback = setTranslationCallback;

                            if (LookupFieldIndex(mi, dataReader))
                            {
                                mi.Member = property;
                                map.Add(mi);
                            }
						}
					}
				}
			}
		}

        /// <summary>
        /// Builds a map given a type.
        /// </summary>
        /// <param name="map">The existing field map, or an empty one.</param>
        /// <param name="type">The Type.</param>
        private static void AddToMap(MapItemCollection map, Type type)
        {
            MappingTranslationCallback setTranslationCallback;

            // Without a reader no column index is known, so these are plain MapItems.
            // MapDataReaderToObject skips them; they serve only the value-by-name methods.
            FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
            foreach (FieldInfo field in fields)
            {
                object[] attributes = field.GetCustomAttributes(true);
                setTranslationCallback = GetSetterTranslationCallback(field.FieldType);
                foreach (Object a in attributes)
                {
                    if (a is MappingBaseAttribute)
                    {
                        if (a is MapSubPropertiesAttribute)
                        {
                            // Finding the member on a sub-object needs a live instance, which a
                            // Type alone cannot supply.
                            throw new MappingException("It is not possible to map sub properties using only the type.");
                        }

                        if (a is MapPropertyAttribute)
                        {
                            MapPropertyAttribute mpa = (MapPropertyAttribute)a;
                            MapItem mi = new MapItem();

                            mi.Mapping = mpa.Mapping;
                            mi.Mapping.SetTranslationCallback = setTranslationCallback;
                            mi.Member = field;

                            map.Add(mi);
                        }
                    }
                }
            }

            PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (PropertyInfo property in properties)
            {
                object[] attributes = property.GetCustomAttributes(true);
                setTranslationCallback = GetSetterTranslationCallback(property.PropertyType);
                foreach (Object a in attributes)
                {
                    if (a is MappingBaseAttribute)
                    {
                        if (a is MapSubPropertiesAttribute)
                        {
                            throw new MappingException("It is not possible to map sub properties using only the type.");
                        }
                        
                        if (a is MapPropertyAttribute)
                        {
                            MapPropertyAttribute mpa = (MapPropertyAttribute)a;
                            MapItem mi = new MapItem();

                            mi.Mapping = mpa.Mapping;
                            mi.Mapping.SetTranslationCallback = setTranslationCallback;
                            mi.Member = property;

                            map.Add(mi);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a database compatible string value from a given value.
        /// </summary>
        /// <param name="val">The source value.</param>
        /// <returns>The database compatible string from the value.</returns>
		private static string SafeString(object val)
		{
			// null and DBNull both become the empty string, so a string member never receives null
			// through this path.
			string strVal = "";
			if (val != null)
			{
				if (val is DBNull)
				{
					strVal = "";
				}
				else
				{
					strVal = val.ToString();
				}
			}
			return strVal;
		}

        /// <summary>
        /// Returns a database compatible bool value from a given value.
        /// </summary>
        /// <param name="val">The source value.</param>
        /// <returns>The database compatible bool from the value.</returns>
		private static bool SafeBool(object val)
		{
			bool returnVal = false;
			if (val != null)
			{
				if (val is DBNull)
				{
					returnVal = false;
				}
				else
				{
					// A value that is not a bool is true only when its text is "Y" in any case:
					// "y" gives true, while "Yes", "1" and 1 give false.
					returnVal = val is bool ? (bool)val : (val.ToString().ToUpper() == "Y");
				}
			}
			return returnVal;
		}

        /// <summary>
        /// Returns a database compatible int value from a given value.
        /// </summary>
        /// <param name="val">The source value.</param>
        /// <returns>The database compatible int from the value.</returns>
		private static int SafeInt(object val)
		{
			int returnVal = 0;
			if (val != null)
			{
				if (val is DBNull)
				{
					returnVal = 0;
				}
				else
				{
					// Convert.ToInt32 rounds half to even (2.5 gives 2, 3.5 gives 4). It throws
					// FormatException or OverflowException for values it cannot convert; these are
					// not ArgumentExceptions, so they reach the caller unwrapped.
					returnVal = Convert.ToInt32(val);
				}
			}
			return returnVal;
		}

        /// <summary>
        /// Returns a database compatible double value from a given value.
        /// </summary>
        /// <param name="val">The source value.</param>
        /// <returns>The database compatible double from the value.</returns>
		private static double SafeDouble(object val)
		{
			double returnVal = 0;
			if (val != null)
			{
				if (val is DBNull)
				{
					returnVal = 0;
				}
				else
				{
					returnVal = Convert.ToDouble(val);
				}
			}
			return returnVal;
		}

        /// <summary>
        /// Sets field value from a database compatible value.
        /// </summary>
        /// <param name="mapItem">The given mapping.</param>
        /// <param name="field">The field.</param>
        /// <param name="obj">The object.</param>
        /// <param name="val">The value.</param>
		private static void SetFieldValue(MapItem mapItem, FieldInfo field, Object obj, object val)
		{
			try
			{
                // A registered callback takes priority over every built-in conversion and receives
                // the raw value, DBNull included.
                if (mapItem.Mapping.SetTranslationCallback != null)
                {
                    field.SetValue(obj, mapItem.Mapping.SetTranslationCallback(val));
                }
                else if (field.FieldType.Equals(typeof(bool)))
				{
					field.SetValue(obj, SafeBool(val));
				}
				else if (field.FieldType.Equals(typeof(int)))
				{
					field.SetValue(obj, SafeInt(val));
				}
				else if (field.FieldType.Equals(typeof(double)))
				{
					field.SetValue(obj, SafeDouble(val));
				}
				else if (field.FieldType.Equals(typeof(string)))
				{
					string strVal = SafeString(val);
					// Trim runs before ForceUpper; both apply only to string members.
					if (mapItem.Mapping.Trim)
					{
						strVal = strVal.Trim();
					}

					if (mapItem.Mapping.ForceUpper)
					{
						strVal = strVal.ToUpper();
					}
					field.SetValue(obj, strVal);
				}
				else if (val is DBNull)
				{
					// Fields have no bool? branch, so a bool? field gets null for DBNull and the
					// raw value otherwise.
					field.SetValue(obj, null);
				}
				else
				{
					// Any other type gets the raw value; a type mismatch makes SetValue throw
					// ArgumentException, which is rewrapped below.
					field.SetValue(obj, val);
				}
			}
			catch(ArgumentException ex)
			{
				// Only ArgumentException is wrapped; the message names the value's type and the
				// target member.
				throw new MappingException(string.Format("Unable to map {0} to field {1}.{2} of type {3}", val == null ? "null" : val.GetType().ToString(), obj.GetType().ToString(), field.Name, field.FieldType.ToString()), ex);
			}
		}

        /// <summary>
        /// Sets property value from a database compatible value.
        /// </summary>
        /// <param name="mapItem">The given mapping.</param>
        /// <param name="property">The property.</param>
        /// <param name="obj">The object.</param>
        /// <param name="val">The value.</param>
        private static void SetPropertyValue(MapItem mapItem, PropertyInfo property, Object obj, object val)
		{
			try
			{
			    if (mapItem.Mapping.SetTranslationCallback != null)
			    {
			        property.SetValue(obj, mapItem.Mapping.SetTranslationCallback(val), null);
			    }
			    else if (property.PropertyType.Equals(typeof(bool)))
				{
					property.SetValue(obj, SafeBool(val), null);
				}
				else if (property.PropertyType.Equals(typeof(bool?)))
				{
					// bool? keeps DBNull as null rather than false; other values go through
					// SafeBool.
					if (val is DBNull)
                    {
                        property.SetValue(obj, null, null);
					}
					else
                    {
                        property.SetValue(obj, SafeBool(val), null);
					}
				}
				else if (property.PropertyType.Equals(typeof(int)))
				{
					property.SetValue(obj, SafeInt(val), null);
				}
				else if (property.PropertyType.Equals(typeof(double)))
				{
					property.SetValue(obj, SafeDouble(val), null);
				}
				else if (property.PropertyType.Equals(typeof(string)))
				{
					string strVal = SafeString(val);
					if (mapItem.Mapping.Trim)
					{
						strVal = strVal.Trim();
					}

					if (mapItem.Mapping.ForceUpper)
					{
						strVal = strVal.ToUpper();
					}
					property.SetValue(obj, strVal, null);
				}
				else if (val is DBNull)
				{
					property.SetValue(obj, null, null);
				}
                else
                {
                    property.SetValue(obj, val, null);
                }
            }
			catch(ArgumentException ex)
			{
				throw new MappingException(string.Format("Unable to map {0} to property {1}.{2} of type {3}", val == null ? "null" : val.GetType().ToString(), obj.GetType().ToString(), property.Name, property.PropertyType.ToString()), ex);
			}
		}

        /// <summary>
        /// Gets field value as a database compatible value and returns it.
        /// </summary>
        /// <param name="mapItem">The given mapping.</param>
        /// <param name="field">The field.</param>
        /// <param name="obj">The object.</param>
        /// <returns>The value.</returns>
        private static object GetFieldValue(MapItem mapItem, FieldInfo field, Object obj)
		{
			object val = null;
			try
			{
				// Reading applies no translation callback. Only bool, int, double and string are
				// normalized, the same way as on writing, and a null string comes back empty.
				if (field.FieldType.Equals(typeof(bool)))
				{
					val = SafeBool(field.GetValue(obj));
				}
				else if (field.FieldType.Equals(typeof(int)))
				{
					val = SafeInt(field.GetValue(obj));
				}
				else if (field.FieldType.Equals(typeof(double)))
				{
					val = SafeDouble(field.GetValue(obj));
				}
				else if (field.FieldType.Equals(typeof(string)))
				{
					string strVal = SafeString(field.GetValue(obj));
					if (mapItem.Mapping.Trim)
					{
						strVal = strVal.Trim();
					}

					if (mapItem.Mapping.ForceUpper)
					{
						strVal = strVal.ToUpper();
					}
					val = strVal;
				}
				else
				{
					val = field.GetValue(obj);
				}
				return val;
			}
			catch(ArgumentException ex)
			{
				throw new MappingException(string.Format("Unable to map {0} from field {1}.{2} of type {3}", val == null ? "null" : val.GetType().ToString(), obj.GetType().ToString(), field.Name, field.FieldType.ToString()), ex);
			}
		}

        /// <summary>
        /// Gets property value as a database compatible value and returns it.
        /// </summary>
        /// <param name="mapItem">The given mapping.</param>
        /// <param name="property">The property.</param>
        /// <param name="obj">The object.</param>
        /// <returns>The value.</returns>
        private static object GetPropertyValue(MapItem mapItem, PropertyInfo property, Object obj)
		{
			object val = null;
			try
			{
				if (property.PropertyType.Equals(typeof(bool)))
				{
					val = SafeBool(property.GetValue(obj, null));
				}
				else if (property.PropertyType.Equals(typeof(int)))
				{
					val = SafeInt(property.GetValue(obj, null));
				}
				else if (property.PropertyType.Equals(typeof(double)))
				{
					val = SafeDouble(property.GetValue(obj, null));
				}
				else if (property.PropertyType.Equals(typeof(string)))
				{
					string strVal = SafeString(property.GetValue(obj, null));
					if (mapItem.Mapping.Trim)
					{
						strVal = strVal.Trim();
					}

					if (mapItem.Mapping.ForceUpper)
					{
						strVal = strVal.ToUpper();
					}
					val = strVal;
				}
				else
				{
					val = property.GetValue(obj, null);
				}
				return val;
			}
			catch(ArgumentException ex)
			{
				throw new MappingException(string.Format("Unable to map {0} from property {1}.{2} of type {3}", val == null ? "null" : val.GetType().ToString(), obj.GetType().ToString(), property.Name, property.PropertyType.ToString()), ex);
			}
		}

		/// <summary>
		/// Builds a mapping to a database reader and an object.  This mapping can
		/// be used to repeatedly map to similar objects.
		/// </summary>
		/// <param name="dataReader">The data reader.</param>
		/// <param name="obj">The object to map to.</param>
		/// <returns>A field map to be used in repeated mapping access.</returns>
		public static MapItemCollection BuildFieldMap(IDataReader dataReader, Object obj)
		{
            // Each build looks up every column again, so reuse the result across rows instead of
            // rebuilding it per record.
            MapItemCollection map = new MapItemCollection();
            AddToMap(map, dataReader, obj);

            return map;
		}

        /// <summary>
        /// Builds a mapping to a specific type.  This mapping can
        /// be used to repeatedly map to similar objects.
        /// </summary>
        /// <param name="type">the type.</param>
        /// <returns>A field map to be used in repeated mapping access.</returns>
        public static MapItemCollection BuildFieldMap(Type type)
        {
            MapItemCollection map = new MapItemCollection();
            AddToMap(map, type);

            return map;
        }

        /// <summary>
        /// Maps a database value to an object's property determined by a given field name.
        /// </summary>
        /// <param name="obj">The destination object.</param>
        /// <param name="fieldName">The field name to base the property determination on.</param>
        /// <param name="value">The value to map.</param>
        /// <returns>true if value was mapped, false otherwise.</returns>
        public static bool MapValueToObjectProperty(Object obj, string fieldName, object value)
		{
			// obj must not be null. The map comes from the type cache, so a type with sub-property
			// attributes makes this throw MappingException.
			MapItemCollection map = GetMap(obj.GetType());

			return MapValueToObjectProperty(map, obj, fieldName, value);
		}

        /// <summary>
        /// Maps a database value to an object's property determined by a given field name.
        /// </summary>
        /// <param name="map">An existing field map.</param>
        /// <param name="obj">The destination object.</param>
        /// <param name="fieldName">The field name to base the property determination on.</param>
        /// <param name="value">The value to map.</param>
        /// <returns>true if value was mapped, false otherwise.</returns>
        public static bool MapValueToObjectProperty(MapItemCollection map, Object obj, string fieldName, object value)
        {
		    bool returnVal = false;

            foreach (MapItem mi in map)
		    {
		        // Field names compare case-sensitively, and only the first matching item is set,
		        // even when several members map this field.
		        if (mi.Mapping.FieldName == fieldName)
		        {
		            if (mi.Member is FieldInfo)
		            {
		                // fields
                        SetFieldValue(mi, mi.Member as FieldInfo, obj, value);
		            }
		            else
		            {
		                // properties
		                SetPropertyValue(mi, mi.Member as PropertyInfo, obj, value);
		            }
		            returnVal = true;
                    break;
		        }
		    }

		    return returnVal;
		}

        /// <summary>
        /// Maps an object's string property to a value determined by a given field name.
        /// </summary>
        /// <param name="obj">The source object.</param>
        /// <param name="fieldName">The field name to base the property determination on.</param>
        /// <param name="value">The value to map.</param>
        /// <returns>true if a value was returned, false otherwise.</returns>
        public static bool MapValueFromObjectProperty(Object obj, string fieldName, out string value)
        {
            MapItemCollection map = GetMap(obj.GetType());

			return MapValueFromObjectProperty(map, obj, fieldName, out value);
        }

        /// <summary>
        /// Maps an object's string property to a value determined by a given field name.
        /// </summary>
        /// <param name="map">An existing field map.</param>
        /// <param name="obj">The source object.</param>
        /// <param name="fieldName">The field name to base the property determination on.</param>
        /// <param name="value">The value to map.</param>
        /// <returns>true if a value was returned, false otherwise.</returns>
        public static bool MapValueFromObjectProperty(MapItemCollection map, Object obj, string fieldName, out string value)
        {
        	bool returnVal = false;
        	object val;
        	returnVal = MapValueFromObjectProperty(map, obj, fieldName, out val);
            // Convert.ToString turns null into the empty string, so a miss yields false together
            // with an empty value.
            value = Convert.ToString(val);

            return returnVal;
        }

        /// <summary>
        /// Maps an object's property to a db compatible value determined by a given field name.
        /// </summary>
        /// <param name="obj">The source object.</param>
        /// <param name="fieldName">The field name to base the property determination on.</param>
        /// <param name="value">The value to map.</param>
        /// <returns>true if a value was returned, false otherwise.</returns>
        public static bool MapValueFromObjectProperty(Object obj, string fieldName, out object value)
        {
            MapItemCollection map = GetMap(obj.GetType());

			return MapValueFromObjectProperty(map, obj, fieldName, out value);
        }

        /// <summary>
        /// Maps an object's property to a db compatible value determined by a given field name.
        /// </summary>
        /// <param name="map">An existing field map.</param>
        /// <param name="obj">The source object.</param>
        /// <param name="fieldName">The field name to base the property determination on.</param>
        /// <param name="value">The value to map.</param>
        /// <returns>true if a value was returned, false otherwise.</returns>
        public static bool MapValueFromObjectProperty(MapItemCollection map, Object obj, string fieldName, out object value)
        {
            bool returnVal = false;
            // value stays null when no item matches.
            value = null;

            foreach (MapItem mi in map)
            {
                if (mi.Mapping.FieldName == fieldName)
                {
                    if (mi.Member is FieldInfo)
                    {
                        // fields
						value = GetFieldValue(mi, mi.Member as FieldInfo, obj);
                    }
                    else
                    {
                        // properties
						value = GetPropertyValue(mi, mi.Member as PropertyInfo, obj);
                    }
                    returnVal = true;
                    break;
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Maps a <see cref="IDataReader"/> to an object using a given field map.
        /// </summary>
        /// <remarks>
        /// To create an field map use the method <see cref="BuildFieldMap(Type)"/>
        /// or <see cref="BuildFieldMap(IDataReader,object)"/>. 
        /// </remarks>
        /// <param name="dataReader">The data reader.</param>
        /// <param name="obj">The destination object.</param>
		/// <param name="map">A field map.</param>
        /// <param name="readRecord">Reads a record from the reader.</param>
        /// <returns>true if it was able to map, false if there are no rows.</returns>
		public static bool MapDataReaderToObject(IDataReader dataReader, Object obj, MapItemCollection map, bool readRecord)
		{
			bool retVal = true;
			if (readRecord)
			{
				// With readRecord false the caller must already have moved the reader onto a row,
				// and the result is then always true.
				retVal = dataReader.Read();
			}

			if (retVal)
			{
			    IndexedMapItem indexedMapItem;

				foreach (MapItem mi in map)
                {
                    // Only indexed items are applied, so a map from BuildFieldMap(Type) maps
                    // nothing here yet still returns true.
                    if (mi is IndexedMapItem)
                    {
                        indexedMapItem = (IndexedMapItem) mi;

                        // Sub-property items are written onto the object held in the containing
                        // member, which is read afresh for each row.
                        Object objToUse = GetObjectToUse(indexedMapItem, obj);

                        if (indexedMapItem.Member is FieldInfo)
                        {
                            // fields
                            SetFieldValue(indexedMapItem, indexedMapItem.Member as FieldInfo, objToUse, dataReader.GetValue(indexedMapItem.FieldIndex));
                        }
                        else
                        {
                            // properties
                            SetPropertyValue(indexedMapItem, indexedMapItem.Member as PropertyInfo, objToUse, dataReader.GetValue(indexedMapItem.FieldIndex));
                        }
                    }
				}
			}
			return retVal;
		}

		/// <summary>
		/// If the containing member holds null at this point, the later SetValue throws
		/// TargetException, which is not wrapped into MappingException.
		/// </summary>
		private static object GetObjectToUse(IndexedMapItem indexedMapItem, Object obj)
		{
            if (indexedMapItem.ObjectMember != null)
            {
                if (indexedMapItem.ObjectMember is FieldInfo)
                {
                    return (indexedMapItem.ObjectMember as FieldInfo).GetValue(obj);
                }
                else
                {
                    return (indexedMapItem.ObjectMember as PropertyInfo).GetValue(obj, null);
                }
            }
            else
            {
                return obj;
            }
		}

        /// <summary>
        /// Maps a <see cref="IDataReader"/> to an object using a given field map.
        /// </summary>
        /// <remarks>
        /// To create an field map use the method <see cref="BuildFieldMap(Type)"/>
        /// or <see cref="BuildFieldMap(IDataReader,object)"/>. 
        /// </remarks>
        /// <param name="dataReader">The data reader.</param>
        /// <param name="obj">The destination object.</param>
        /// <param name="map">A field map.</param>
        /// <returns>true if it was able to map, false if there are no rows.</returns>
        public static bool MapDataReaderToObject(IDataReader dataReader, Object obj, MapItemCollection map)
        {
            return MapDataReaderToObject(dataReader, obj, map, true);
        }

        /// <summary>
        /// Maps a <see cref="IDataReader"/> to an object by reading
        /// a record in from the reader.
        /// </summary>
        /// <param name="dataReader">The data reader.</param>
        /// <param name="obj">The destination object.</param>        
        /// <returns>true if it was able to map, false if there are no rows.</returns>
        public static bool MapDataReaderToObject(IDataReader dataReader, Object obj)
        {
            return MapDataReaderToObject(dataReader, obj, true);
        }

        /// <summary>
        /// Maps a <see cref="IDataReader"/> to an object.
        /// </summary>
        /// <param name="dataReader">The data reader.</param>
        /// <param name="obj">The destination object.</param>
        /// <param name="readRecord">Reads a record from the reader.</param>
        /// <returns>true if it was able to map, false if there are no rows.</returns>
		public static bool MapDataReaderToObject(IDataReader dataReader, Object obj, bool readRecord)
		{
			// A fresh map, with one GetOrdinal per mapping, is built on every call; in a loop,
			// build the map once and pass it in.
			MapItemCollection map = BuildFieldMap(dataReader, obj);
			return MapDataReaderToObject(dataReader, obj, map, readRecord);
        }

        /// <summary>
        /// Registers a callback that is called when a value is translated from a
        /// database value to the type defined.
        /// </summary>
        /// <param name="type">The type of the property to map.</param>
        /// <param name="callback">The method called when a value is to be translated.</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void RegisterSetterTranslationCallback(Type type, MappingTranslationCallback callback)
        {
            // Dictionary.Add throws ArgumentException when the type is already registered. Maps
            // cached earlier keep the callbacks they had.
            translationCache.Add(type, callback);
        }

        /// <summary>
        /// Gets the translation callback from cache for a given type.
        /// </summary>
        /// <param name="type">The type of the property to map.</param>
        /// <returns>The callback specified given a type.</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static MappingTranslationCallback GetSetterTranslationCallback(Type type)
        {
            // if type is in cache, return it
            if (translationCache.ContainsKey(type))
                return translationCache[type];

            // null means no callback, so the built-in conversions in SetFieldValue and
            // SetPropertyValue apply.
            return null;
        }

    }
}
