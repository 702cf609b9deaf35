/*
 * Fully releases a COM object by calling ReleaseComObject until its count reaches zero, then
 * returns true; any other object is left alone and gives false.
 */
using System;
using System.Runtime.InteropServices;

namespace Rennora.Utility.Interop
{
    public class ComUtils
    {
        private ComUtils()
        {}

        public static bool ReleaseComObject(Object comObject)
        {
            bool returnVal = false;

            if (Marshal.IsComObject(comObject))
            {
                while (0 < Marshal.ReleaseComObject(comObject)) ;
                GC.SuppressFinalize(comObject);
                returnVal = true;
            }

            return returnVal;
        }
    }
}
