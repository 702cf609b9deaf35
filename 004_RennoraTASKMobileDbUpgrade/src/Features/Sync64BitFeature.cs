/*
 * Reports whether the sync tables already use 64-bit values, judged from the type of a single key
 * column. As its space estimate, it sums the size of all the sync tables.
 */
using Rennora.TASKMobile.Utilities.DbUpgradeTools;
using System;
using System.Collections.Generic;

namespace Rennora.TASKMobile.DbUpgrade.Features
{
    public class Sync64BitFeature : IFeature
    {
        /// <summary>
        /// Every table listed here counts toward the space estimate, although only
        /// SY_OUTBOUND_QUEUE is checked to decide whether the feature is installed.
        /// </summary>
        private readonly List<string> syncTableList = new List<string>()
        {
            "SY_OUTBOUND_QUEUE",
            "SY_INBOUND_QUEUE",
            "SY_INBOUND_QUEUE_RESENT",
            "SY_BLOB_QUEUE",
            "SY_BLOB_LOG",
            "SY_STAT_CLIENT_EXCEPTION",
            "SY_SUBSCRIPTION"
        };

        private DatabaseUtil db;

        private double diskSpaceRequired;

        public string Name
        {
            get { return "Sync 64 bit"; }
        }

        public string Description
        {
            get { return "Upgrades sync tables to support 64-bit values to allow for increased data storage"; }
        }

        public double DiskSpaceRequired
        {
            get
            {
                // Runs a new size query on each read, and it requires SetConnection to have run
                // first.
                this.diskSpaceRequired = this.db.GetTotalTableSize(this.syncTableList);
                return this.diskSpaceRequired;
            }
        }

        public bool IsInstalled
        {
            get
            {
                var currentDataType = this.db.GetColumnDataType("SY_OUTBOUND_QUEUE", "OBQ_ID");
                // Counts as installed only when the column type is bigint, in any letter case. A
                // null or empty result leaves the feature listed as outstanding.
                return !string.IsNullOrEmpty(currentDataType) && currentDataType.Equals("bigint", StringComparison.OrdinalIgnoreCase);
            }
        }

        public string DatabaseType
        {
            get { return "Raldaro"; }
        }

        public void SetConnection(Connection connection)
        {
            this.db = new DatabaseUtil(connection.Server, connection.Database, connection.Username, connection.Password);
        }
    }
}
