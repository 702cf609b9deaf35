/*
 * Pairs a custom index name with its SQL query text, one for each row read by
 * DatabaseUtil.GetCustomIndexesScripts.
 */
namespace Rennora.TASKMobile.Utilities.DbUpgradeTools
{
    public class CustomIndex
    {
        public string customIndexName { get; set; }
        public string customIndexQuery { get; set; }

        public CustomIndex(string customIndexName, string customIndexQuery)
        {
            this.customIndexName = customIndexName;
            this.customIndexQuery = customIndexQuery;
        }
    }
}
