/*
 * The mutable message and percentage that the provider's Status event carries.
 */
using System;

namespace Rennora.TASKMobile.Utilities.DbUpgradeTools
{
    public class UpgradeStatusEventArgs : EventArgs
    {
        public string Message { get; set; }

        public int Percentage { get; set; }
    }
}
