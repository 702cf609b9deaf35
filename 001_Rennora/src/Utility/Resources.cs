/*
 * Looks up strings in this assembly's resource set named after this namespace plus ".Resources",
 * for the current culture. The constants are keys for the validation messages.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Globalization;

namespace Rennora.Utility
{
	public sealed class Resources : MarshalByRefObject
	{
        public const string RequiredMsg = "VAL_NOT_NULL_MSG";
        public const string InvalidMaxLengthMsg = "VAL_MAX_LENTH_MSG";
        public const string InvalidMinLengthMsg = "VAL_MIN_LENTH_MSG";
		
		private Resources()
		{
		}
		
		public static string GetString(string res)
		{
            ResourceManager whichManager =
                new ResourceManager(typeof(Resources).Namespace 
                + ".Resources", Assembly.GetExecutingAssembly());
            // An unknown key gives null.
            return whichManager.GetString(res,
                CultureInfo.CurrentCulture);
		}
	}
}
