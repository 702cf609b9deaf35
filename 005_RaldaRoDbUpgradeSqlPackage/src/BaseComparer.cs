using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;
using Rennora.TASKMobile.Utilities.DbUpgradeTools;

namespace RaldaRo.DbUpgrade.SqlPackage
{
    /// <summary>
    /// Base for classes that run script blocks and report progress, collecting every server message
    /// in a text log.
    /// </summary>
    public abstract class BaseComparer
    {
        public event EventHandler<StatusUpdateEventArgs> StatusUpdate;

        protected readonly StringBuilder logger;

        protected List<string> Blocks = new List<string>();

        private int percent;

        protected BaseComparer()
        {
            logger = new StringBuilder();
        }

        /// <summary>
        ///     Exposes the private StatusUpdate event
        /// </summary>
        /// <param name="message"></param>
        protected void OnStatusUpdateEventArgs(string message)
        {
            StatusUpdate?.Invoke(this, new StatusUpdateEventArgs(message, percent));
        }

        protected void HandleStatusUpdate(object sender, SqlInfoMessageEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Message))
            {
                logger.AppendLine(e.Message);
                // Each non-empty server message adds 100 / Blocks.Count percent, using integer
                // division: with 3 blocks each adds 33. More messages than blocks push the total
                // past 100, and an empty Blocks list throws DivideByZeroException.
                percent += 100 / Blocks.Count;
            }
            // Raised even for an empty message, which then carries the unchanged percent.
            OnStatusUpdateEventArgs(e.Message);
        }

        public string GetLog()
        {
            return logger.ToString();
        }

        public abstract void ApplyChanges();

        public abstract void ExecuteScripts(List<string> scripts);
    }
}
