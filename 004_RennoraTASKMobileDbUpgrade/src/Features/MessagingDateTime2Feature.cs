/*
 * Reports whether the message queue tables already store timestamps as datetime2, and how much
 * space those tables take. Both answers come from a DatabaseUtil that SetConnection builds from
 * the connection's server, database and credentials.
 */
using Rennora.TASKMobile.Utilities.DbUpgradeTools;
using System.Collections.Generic;
using System;

namespace Rennora.TASKMobile.DbUpgrade.Features
{
    public class MessagingDateTime2Feature : IFeature
    {
        /// <summary>
        /// The combined size of these tables is reported as the space this conversion needs.
        /// </summary>
        private readonly List<string> messagingTableList = new List<string>()
        {
            "TM_MESSAGE_QUEUE",
            "TM_MESSAGE_QUEUE_LOG",
            "TM_MESSAGE_QUEUE_LOG_HIST",
            "TM_MESSAGE_QUEUE_HIST",
            "TM_MESSAGE_QUEUE_AUTO_RETRY"
        };

        private DatabaseUtil db;
        private double diskSpaceRequired;

        public string DatabaseType
        {
            get { return "Raldaro"; }
        }

        public string Description
        {
            get { return "Converts datatype from datetime to datetime2 to enable more accurate message ordering for processing"; }

        }

        public double DiskSpaceRequired
        {
            get
            {
                // Queried again on every read, so the grid and the total each hit the database.
                // The db field is null until SetConnection runs.
                this.diskSpaceRequired = this.db.GetTotalTableSize(this.messagingTableList);
                return this.diskSpaceRequired;
            }
        }

        public bool IsInstalled
        {
            get
            {
                var currentDataType = this.db.GetColumnDataType("TM_MESSAGE_QUEUE", "MSG_TIME");
                // A missing or empty type counts as not installed, so the feature is still
                // offered. For example, "DATETIME2" matches, while "datetime" does not.
                return !string.IsNullOrEmpty(currentDataType) && currentDataType.Equals("datetime2", StringComparison.OrdinalIgnoreCase);
            }
        }

        public string Name
        {
            get { return "Messaging precision timing"; }
        }

        public void SetConnection(Connection connection)
        {
            this.db = new DatabaseUtil(connection.Server, connection.Database, connection.Username, connection.Password);
        }
    }
}
