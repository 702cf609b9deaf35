/*
 * Carries the name, location and media set id of one backup of a named database, passed from
 * DatabaseUtil to the data layer's backup call; it holds no logic.
 */
namespace Rennora.TASKMobile.Utilities.DbUpgradeTools
{
    class BackupDetail
    {
        string databaseName;
        string backupName;
        string backupLocation;
        /// <summary>
        /// Stays 0 unless set; DatabaseUtil's Backup(location, name) overload never sets it.
        /// </summary>
        int mediaSetId;

        public string DatabaseName
        {
            get { return databaseName; }
            set { databaseName = value; }
        }

        public string BackupName
        {
            get { return backupName; }
            set { backupName = value; }
        }

        public string BackupLocation
        {
            get { return backupLocation; }
            set { backupLocation = value; }
        }

        public int MediaSetId
        {
            get { return mediaSetId; }
            set { mediaSetId = value; }
        }
    }
}
