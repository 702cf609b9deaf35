namespace Rennora.TASKMobile.DbUpgrade
{
	#region Using directives
    using System.IO;
    using System.Reflection;
	#pragma warning disable 419
    using Rennora.TASKMobile.DbUpgrade.Properties;
    using Rennora.TASKMobile.Utilities.DbUpgradeTools;
    using Rennora.Windows.Forms.Wizard;
    #pragma warning restore 419
    #endregion

    /// <summary>
    /// Formn For DataBase Upgrade Wizard
    /// </summary>
    public partial class DbUpgradeWizardForm : CustomWizardForm
    {
        /// <summary>
        /// The upgrade work built from the available database configurations.
        /// </summary>
        private UpgradeConfiguration upgradeWork;

        #region Constructor & Initialization Work

        /// <summary>
        /// Initializes a new instance of the DbUpgradeWizardForm class.
        /// </summary>
        public DbUpgradeWizardForm()
        {
            InitializeComponent();
            // Built once when the form is created, so scripts added to the folder later are not
            // seen until the wizard restarts.
            this.upgradeWork = BuildUpgradeWork();
        }

		private UpgradeConfiguration BuildUpgradeWork()
		{
			var upgradeConfig = new UpgradeConfiguration();

			// Script paths are taken relative to the folder of this assembly, not the current
			// working directory.
			var processDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			var allDatabaseConfigurations = Settings.Default.UpgradeConfig.Databases;
			foreach (var dbConfig in allDatabaseConfigurations)
			{
				var path = string.Format("{0}\\{1}\\{2}", processDirectory, dbConfig.Directory, dbConfig.SourceFile);
				// Configurations whose script file is absent are left out, so the result may hold
				// none of them.
				if (File.Exists(path))
				{
					upgradeConfig.Databases.Add(dbConfig);
				}
			}

			return upgradeConfig;
		}

        #endregion

        /// <summary>
        /// Gets the upgradeWork.
        /// </summary>
        /// <value>The upgradeWork.</value>
        internal UpgradeConfiguration UpgradeWork
        {
            get { return this.upgradeWork; }
        }

        /// <summary>
        /// Gets or sets the work done.
        /// </summary>
        /// <value>The work done.</value>
        public static string WorkDone { get; set; }

        /// <summary>
        /// Gets or sets the SQL executed.
        /// </summary>
        /// <value>The SQL executed.</value>
        public static string SqlExecuted { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DbUpgradeWizardForm"/> is succeeded.
        /// </summary>
        /// <value><c>true</c> if succeeded; otherwise, <c>false</c>.</value>
        public static bool Succeeded { get; set; }

        /// <summary>
        /// Navigate to the next page in the wizard
        /// </summary>
        public void Next()
        {
            ShowPage(true);
        }

		#region Clean up
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
		#endregion
	}
}
