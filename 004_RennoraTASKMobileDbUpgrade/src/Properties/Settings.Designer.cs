namespace Rennora.TASKMobile.DbUpgrade.Properties
{
    using Rennora.TASKMobile.Utilities.DbUpgradeTools;

    /// <summary>
    /// The program's settings: the upgrade configuration (application scope) and the last server
    /// and user entered (user scope, kept by Save).
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<UpgradeConfiguration><Databases><Database><DatabaseName>Raldaro</DatabaseName><KeyTable>SY_OUTBOUND_QUEUE</KeyTable><Directory>Raldaro</Directory><SourceFile>Raldaro.dacpac</SourceFile><WriteVersion>true</WriteVersion><SupportsCustomIndexes>false</SupportsCustomIndexes></Database><Database><DatabaseName>DataMart</DatabaseName><KeyTable>DM_TASK</KeyTable><Directory>DataMart</Directory><SourceFile>DataMart.dacpac</SourceFile><WriteVersion>false</WriteVersion><SupportsCustomIndexes>true</SupportsCustomIndexes></Database></Databases></UpgradeConfiguration>")]
        public UpgradeConfiguration UpgradeConfig
        {
            get { return ((UpgradeConfiguration)(this["UpgradeConfig"])); }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Servername
        {
            get { return ((string)(this["Servername"])); }
            set { this["Servername"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Username
        {
            get { return ((string)(this["Username"])); }
            set { this["Username"] = value; }
        }
    }
}
