/*
 * Handles replication publication tasks for one database: dropping, recreating, updating articles,
 * scripting articles and starting the snapshot agent. Each call builds a new DatabaseDb from the
 * stored server, database and credentials, so this class keeps no state between calls.
 */
using Rennora.TASKMobile.Utilities.DbUpgradeTools.Data;

namespace Rennora.TASKMobile.Utilities.DbUpgradeTools
{
    public class PublicationUtils
    {
        private readonly string _serverName;
        private readonly string _databaseName;
        private readonly string _username;
        private readonly string _password;

        public PublicationUtils(string serverName, string databaseName, string username, string password)
        {
            _serverName = serverName;
            _databaseName = databaseName;
            _username = username;
            _password = password;
        }

        /// <summary>
        /// The snapshot location is read before the drop and returned, so a caller can pass it to
        /// CreatePublication to rebuild the publication there.
        /// </summary>
        public string DropPublication()
        {
            var db = GetSchemaDb();
            
            var snapShotLocation = db.GetPublicationSnapshotLocation(_databaseName);

            db.DropPublication(_databaseName);

            return snapShotLocation;
        }

        public string UpdateArticles(string articleDetail)
        {
            var db = GetSchemaDb();

            return db.UpdatePublicationArticlesProcedure(_databaseName, articleDetail);
        }

        public string GenerateArticlesScript()
        {
            var db = GetSchemaDb();
            return db.GeneratePublicationArticleScript(_databaseName);
        }

        public void CreatePublication(string snapshotLocation)
        { 
            var db = GetSchemaDb();
            db.CreatePublication(_databaseName, snapshotLocation);
        }

        public bool StartSnapshotAgent()
        {
            var db = GetSchemaDb();
            return db.StartSnapshotAgent(_databaseName);
        }

        private DatabaseDb GetSchemaDb()
        {
            return new DatabaseDb(_serverName, _databaseName, _username, _password);
        }
    }
}
