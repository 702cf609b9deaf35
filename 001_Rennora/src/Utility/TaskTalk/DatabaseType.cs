namespace Rennora.Utility.TaskTalk
{
    /// <summary>
    /// The numeric values index the provider arrays in DatabaseConfiguration.
    /// </summary>
    public enum DatabaseType
    {
        dbMSSQL = 0,
        dbOracle = 1
    }
}
