using System;
using System.Collections.Generic;
using System.Reflection;

namespace Rennora.Reflection {
	/// <summary>
	/// Process-wide cache of PropertyInfo lookups, keyed by type and then by property name.
	/// </summary>
	public class ReflectionUtils:
		Dictionary<Type, Dictionary<string, PropertyInfo>> {
		private static readonly ReflectionUtils cachedProperties;
		static ReflectionUtils() {
			cachedProperties = new ReflectionUtils();
		}
		private ReflectionUtils(){
			// This will cache locally all the PropertyInfo types for the 
			// types we want to cache
		}

		/// <summary>
		/// The shared dictionaries are read and written under a lock on the cache, so concurrent
		/// first lookups on one type add it once.
		/// </summary>
		public static bool TryGetTypeProperty(Type t, string propertyName, out PropertyInfo property) {
			Dictionary<string, PropertyInfo> propertyList;
			lock (cachedProperties) {
				if (!cachedProperties.TryGetValue(t, out propertyList)) {
					propertyList = new Dictionary<string, PropertyInfo>();
					cachedProperties.Add(t, propertyList);
				}
				if (!propertyList.TryGetValue(propertyName, out property)) {
					// Only public instance properties are found; a missing name is looked up again on
					// every call because null is not cached.
					property = t.GetProperty(propertyName);
					if (property != null) {
						propertyList.Add(propertyName, property);
					}
				}
			}
			return (property != null);
		}


		/// <summary>
		/// Sets the specified property value for the data member of the 
		/// data object
		/// </summary>	
		public static bool SetPropertyValue(object dataObject, string propertyName, object value) {	
			PropertyInfo pInfo;
			// Returns false both when the property is absent and when it is read-only.
			if (TryGetTypeProperty(dataObject.GetType(), propertyName, out pInfo)) {
				if (pInfo.CanWrite) {
					pInfo.SetValue(dataObject, value, null);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// value is null whenever false is returned.
		/// </summary>
		public static bool GetPropertyValue(object dataObject, string propertyName, out object value) {		
			PropertyInfo pInfo;
			if (TryGetTypeProperty(dataObject.GetType(), propertyName, out pInfo)) {				
				if (pInfo.CanRead) {
					value = pInfo.GetValue(dataObject, null);
					return true;
				}
			}
			value = null;
			return false;
		}
	}
}
