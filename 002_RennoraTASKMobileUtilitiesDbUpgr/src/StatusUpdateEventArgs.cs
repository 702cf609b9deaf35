/*
 * Immutable progress data, a message and a percentage, that
 * DbUpgradeProviderBase.HandleComparerStatusUpdate forwards into its own status reporting.
 */
using System;

namespace Rennora.TASKMobile.Utilities.DbUpgradeTools
{
    public class StatusUpdateEventArgs : EventArgs
    {
        private readonly int _percentage;
        private readonly string _message;

        public int Percentage
        {
            get { return _percentage; }
        }

        public string Message
        {
            get { return _message; }
        }

        /// <summary>
        /// Leaves Message null and Percentage 0; the one-argument constructor also sets 0.
        /// </summary>
        public StatusUpdateEventArgs()
        {
        }

        public StatusUpdateEventArgs(string message)
        {
            _message = message;
            _percentage = 0;
        }

        public StatusUpdateEventArgs(string message, int percentage)
        {
            _message = message;
            _percentage = percentage;
        }
    }
}
