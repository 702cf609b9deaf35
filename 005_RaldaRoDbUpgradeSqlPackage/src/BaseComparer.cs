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

        protected int percent;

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
            }
            // Raised even for an empty message. The percent is the share of the blocks run so far,
            // the current one included (100 / blocks each, using integer division: 33 with 3 blocks).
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
