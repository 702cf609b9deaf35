using System;

namespace Rennora.Utility
{
	public class StringUtils
	{
        /// <summary>
        /// Null and DBNull both become "". Every result is trimmed.
        /// </summary>
        public static string SafeString(object val)
        {
            string sVal = "";

            if (val != null)
            {
                if(val is System.DBNull)
                {
                    sVal = "";
                }
                else
                {
                    sVal = val.ToString();
                }
            }

            return sVal.Trim();
        }

        /// <summary>
        /// Return the given substring in a more forgiving manner
        /// ie: if the indicies are out of range then they'll get clipped so we don't throw an exception.
        /// String representing the substring inclusively of specified starting and ending points.
        /// </summary>
        public static string SubString(string s, int startIndex, int endIndex)
        {
                int highest, counter, temp;
                string retVal = "";

                counter = startIndex; temp = endIndex;
                //set the defaults if indicies out of range
                if (counter < 0) { counter = 0; }

                if (s.Length > 0)
                {
                    highest = s.Length - 1;

                    if ((temp < 0) || (temp > highest)) //not equal b/c s will still be shorter
                    {
                        temp = highest;
                    }

                    // A start past the end or past endIndex leaves the result empty.
                    if (counter <= temp)
                    {
                        retVal = s.Substring(counter, (temp - counter) + 1);
                    }
                }
                else
                {
                    // When s is empty, the result is spaces of the requested length. Example: 0, 2
                    // gives three spaces; an endIndex below startIndex gives "".
                    retVal = s.PadRight(Math.Max(temp - counter + 1, 0), ' ');
                }

                return retVal;
        }


        /// <summary>
        /// Converts bool to Y/N string
        /// </summary>
        public static string GetBoolAsYNString(bool val)
        {
            string resVal = "N";

            if (val == true)
            {
                resVal = "Y";
            }
            return resVal;
        }

        /// <summary>
        /// Converts Y/N to bool
        /// </summary>
        public static bool GetBoolFromYNString(string val)
        {
            if (String.IsNullOrEmpty(val))
            {
                return false;
            }
            // The comparison ignores case, so "y" and "Y" both give true. Any other text gives
            // false.
            return (String.Compare(val, "Y", true) == 0);
        }

        public static bool IsEmpty(string s)
        {
            return s == null || s == string.Empty;
        }

        public static bool GetBoolFromTrueFalseString(string val)
        {
            bool result;

            // Text that TryParse rejects, or null, gives false. Accepted text is "True" or "False"
            // in any case, with surrounding spaces allowed.
            if (bool.TryParse(val, out result))
            {
                return result;
            }

            return false;
        }

        public static string GetTrueFalseStringFromBool(bool val)
        {
            return val.ToString();
        }

        /// <summary>
        /// Only angle brackets are escaped. Ampersands and quotes pass through unchanged.
        /// </summary>
        public static string FormatForHTML(string s)
        {
            s = s.Replace("<", "&lt;");
            s = s.Replace(">", "&gt;");
            return s;
        }

        public static string ReverseFormatForHTML(string s)
        {
            s = s.Replace("&lt;", "<");
            s = s.Replace("&gt;", ">");
            return s;
        }
    }
}
