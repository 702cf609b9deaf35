/*
 * Holds the server, database and credentials used to open SQL connections.
 */
namespace Rennora.TASKMobile.Utilities.DbUpgradeTools
{
    public class Connection
    {
        public string Database { get; set; }
        public string Server { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
