namespace Rennora.TASKMobile.DbUpgrade {
	#pragma warning disable 419
	using System;
	using System.Collections.Generic;
	using System.Data.SqlClient;
	using System.Linq;
	using System.Reflection;
	using System.Windows.Forms;
	using Rennora.TASKMobile.DbUpgrade.Properties;
	using Rennora.TASKMobile.Utilities.DbUpgradeTools;
	#pragma warning restore 419

	/// <summary>
	/// Database Configuration dialog for upgrades to Task Mobile 
	/// </summary>
	public partial class DbConfigForm : Form
	{
		/// <summary>
		/// Text for the Server field
		/// </summary>
		private string ServerName 
		{
			get { return serversCombobox.Text; }
			set { serversCombobox.Text = value; }
		}

		/// <summary>
		/// Text for the Database field
		/// </summary>
		private string DatabaseName 
		{
			get { return databasesComboBox.Text; }
			set { databasesComboBox.Text = value; }
		}

		/// <summary>
		/// Text for the Username field
		/// </summary>
		private string Username 
		{
			get { return usernameTextbox.Text; }
			set { usernameTextbox.Text = value; }
		}

		/// <summary>
		/// Text for the Password field
		/// </summary>
		private string Password 
		{
			get { return passwordTextBox.Text; }
			set { passwordTextBox.Text = value; }
		}

		/// <summary>
		/// To show Resource folder
		/// </summary>
		public bool ShowResources
		{
			get { return this.showResources; }
			set { this.showResources = value; }
		}

		/// <summary>
		/// Key table to use to determine if site is correct
		/// </summary>
		private string keyTable = string.Empty;

		/// <summary>
		/// Name of the Raldaro application being upgraded
		/// </summary>
		private string applicationName = string.Empty;

		/// <summary>
		/// Connection object to be displayed and edited
		/// </summary>
		private Connection connection;

		/// <summary>
		/// True if databases were looked up
		/// </summary>
		private bool databasesLookedUp;

		/// <summary>
		/// Custom Indexes Scripts
		/// </summary>
		private List<CustomIndex> customIndexesScripts;

		/// <summary>
		/// True if custom indexes are supported by the database
		/// </summary>
		private bool supportsCustomIndexes;

		/// <summary>
		/// To shwo Resource folder
		/// </summary>
		private bool showResources;

		/// <summary>
		/// Gets or sets the CustomIndexesScripts.
		/// </summary>
		/// <value>The CustomIndexesScripts.</value>
		public List<CustomIndex> CustomIndexesScripts
		{
			get
			{
				return this.customIndexesScripts;
			}
			set
			{
				this.customIndexesScripts = value;
			}
		}
		///-------------------------
		///--------Constructor & Initialization Work------
		///-------------------------
		public DbConfigForm()
		{
			InitializeComponent();
			versionLabel.Text = Application.ProductVersion;
		}

		/// <summary>
		/// Setup variables and text
		/// </summary>
		/// <param name="connection">Connection object</param>
		///  <param name="keyTable">Key table'</param>
		///  <param name="applicationName">Application name</param>
		///  <param name="supportsCustomIndexes">supportsCustomIndexes</param>
		public void Setup(Connection connection, string keyTable, string applicationName, bool supportsCustomIndexes)
		{
			// The prompt is built before the fields are filled, so it names the application even
			// when no connection is passed.
			descriptionLbl.Text = String.Format(Resources.DatabaseConfigPrompt, applicationName);
			this.applicationName = applicationName;

			this.connection = connection;
			this.keyTable = keyTable;
			this.supportsCustomIndexes = supportsCustomIndexes;
			this.databasesLookedUp = false;
			this.showResources = true;
			// A null connection clears the fields, but Save later writes into this connection, so
			// callers must pass one for Save to succeed.
			if (connection != null)
			{
				ServerName = connection.Server;
				DatabaseName = connection.Database;
				Username = connection.Username;
				Password = connection.Password;
			}
			else
			{
				ResetFields();
			}

			// Runs last so remembered server and user only fill fields that the connection left
			// empty; an existing value is never overwritten.
			LoadLastEnteredDetails();
		}

		/// <summary>
		/// Fills empty server and user fields with the last entered details.
		/// </summary>
		private void LoadLastEnteredDetails()
		{
			// The null checks keep an unset setting from being written into the field; an empty
			// remembered value still leaves it empty.
			if (Settings.Default.Servername != null && string.IsNullOrEmpty(ServerName))
				ServerName = Settings.Default.Servername;

			if (Settings.Default.Username != null && string.IsNullOrEmpty(Username))
				Username = Settings.Default.Username;
		}

		///-------------------------
		///------Migration specific methods-----
		///-------------------------

		/// <summary>
		/// Shows the wait cursor during busy activities
		/// </summary>
		private void StartBusy()
		{
			Cursor = Cursors.WaitCursor;
		}

		/// <summary>
		/// Restores the cursor after busy activity completed
		/// </summary>
		private void EndBusy()
		{
			Cursor = Cursors.Default;
		}

		/// <summary>
		/// Resets the form fields to defaults
		/// </summary>
		private void ResetFields()
		{
			ServerName = string.Empty;
			DatabaseName = string.Empty;
			Username = string.Empty;
			Password = string.Empty;
		}

		/// <summary>
		/// Event handler for when the database combobox receives focus
		/// </summary>
		/// <param name="sender">button control calling the handler</param>
		/// <param name="e">event arguments</param>
		private void HandleDatabasesComboBox_Enter(object sender, EventArgs e)
		{
			// The list is fetched once; a non-empty list means a lookup already ran for the
			// current credentials. A lookup that returns no databases is repeated on every focus.
			if (databasesComboBox.Items.Count > 0)
				return;

			StartBusy();
			try
			{
				// The current database text goes into the utility even though it is the value
				// being chosen; it may be empty at this point.
				var utility = new DatabaseUtil(ServerName,
				                               DatabaseName,
				                               Username,
				                               Password);
				List<string> list = utility.GetDatabases();
				foreach (string item in list)
				{
					// Add Database Name			                 
					databasesComboBox.Items.Add(item);
				}

				// Set only when the lookup succeeds, so later credential edits clear the list and
				// force a fresh lookup.
				this.databasesLookedUp = true;
			}
			catch (SqlException)
			{
				MessageBox.Show(
					@"Unable to connect to the database with the credentials provided.",
					this.Text,
					MessageBoxButtons.OK,
					MessageBoxIcon.Exclamation);
			}
			catch (Exception)
			{
				MessageBox.Show(
					@"An unknown error has occured.",
					this.Text,
					MessageBoxButtons.OK,
					MessageBoxIcon.Exclamation);
			}

			// Reached after either catch as well, so the cursor is always restored; an exception
			// outside the two catches cannot occur because the second catches everything.
			EndBusy();
		}
		/// <summary>
		/// Clears the database combobox if the database credentials are changed.
		/// </summary>
		/// <param name="sender">control calling the handler</param>
		/// <param name="e">event arguments</param>
		private void HandleTextChanged(object sender, EventArgs e)
		{
			MaintainControlState();
			// Without the flag, typing into a field before any lookup would needlessly wipe the
			// database entry supplied by Setup.
			if (this.databasesLookedUp)
				ClearDatabases();
		}

		/// <summary>
		/// Determines which controls can be enabled based on what data is available
		/// </summary>
		private void MaintainControlState()
		{
			// Save needs all four fields; the database list needs only server and login, since it
			// is what supplies the database name.
			SaveButton.Enabled			= !string.IsNullOrEmpty(ServerName) &&
											!string.IsNullOrEmpty(DatabaseName) &&
											!string.IsNullOrEmpty(Username) &&
											!string.IsNullOrEmpty(Password);

			databasesComboBox.Enabled	= !string.IsNullOrEmpty(ServerName) &&									 
											!string.IsNullOrEmpty(Username) &&
											!string.IsNullOrEmpty(Password);
		}

		/// <summary>
		/// Event to enable/disable controls
		/// </summary>
		/// <param name="sender">control calling the handler</param>
		/// <param name="e">event arguments</param>
		private void HandleDatabaseSelected(object sender, EventArgs e)
		{
			MaintainControlState();
		}

		/// <summary>
		/// Event to enable/disable controls
		/// </summary>
		/// <param name="sender">control calling the handler</param>
		/// <param name="e">event arguments</param>
		private void HandleDatabasesTextChanged(object sender, EventArgs e)
		{
			MaintainControlState();
		}

		/// <summary>
		/// Clears the list of databases when a server is selected
		/// </summary>
		/// <param name="sender">control calling the handler</param>
		/// <param name="e">event arguments</param>
		private void HandleServerSelected(object sender, EventArgs e)
		{
			// A different server has a different set of databases, so the old list and choice are
			// dropped.
			ClearDatabases();
		}

		/// <summary>
		/// Clears the variables and list of databases
		/// </summary>
		private void ClearDatabases()
		{
			// The selection and text are reset before the items are removed, so the list does not
			// keep showing a name from the old server.
			databasesComboBox.SelectedIndex = -1;
			databasesComboBox.Text = string.Empty;
			databasesComboBox.Items.Clear();
		}

		/// <summary>
		/// Populates the servers combo box with sql server instances it finds on the network
		/// </summary>
		/// <param name="sender">control calling the handler</param>
		/// <param name="e">event arguments</param>
		private void HandleBrowseServers(object sender, EventArgs e)
		{
			PreBrowseServers();
			// Any typed server name is lost here because the busy text has already replaced it,
			// and it is cleared again afterwards.
			serversCombobox.Items.Clear();
            List<string> servers = DatabaseUtil.GetServers();
            foreach (string item in servers)
            {
                serversCombobox.Items.Add(item);
            }
            PostBrowseServers();
		}

		/// <summary>
		/// Handles UI management during busy actions
		/// </summary>
		private void PreBrowseServers()
		{
			StartBusy();
			MaintainElements(false, "Working...Please Wait...");
			// Forces a repaint so the busy text and disabled controls show before the blocking
			// network scan starts.
			Refresh();
		}

		/// <summary>
		/// Handles UI management after busy actions
		/// </summary>
		private void PostBrowseServers()
		{
			MaintainElements(true, string.Empty);
			EndBusy();
		}

		/// <summary>
		/// Maintain the control appearance 
		/// </summary>
		/// <param name="enabled">true to enable controls</param>
		/// <param name="text">text to display in the server textbox</param>
		private void MaintainElements(bool enabled, string text)
		{
			serversCombobox.Text = text;
			serversCombobox.Enabled = enabled;
			usernameTextbox.Enabled = enabled;
			passwordTextBox.Enabled = enabled;
			CancelButton.Enabled = enabled;
			browseButton.Enabled = enabled;
		}

		/// <summary>
		/// Saves the variables that have changed into the connection and returns to the wizard
		/// </summary>
		/// <param name="sender">control calling the handler</param>
		/// <param name="e">event arguments</param>
		private void SaveButton_Click(object sender, EventArgs e)
		{
			StartBusy();
			// On a connection failure there is no list, after a message, and nothing is saved.
			List<string> tables = GetDatabaseTables();
			if (tables == null)
			{
				EndBusy();
				return;
			}


			// Short-circuits: the version is only checked once the key table is accepted, so the
			// user sees at most one question at a time.
			bool isValid = ValidateKeyTable(tables)
						&& ValidateVersion(tables);

			if (!isValid)
			{
				EndBusy();
				return;
			}

			// The connection is changed only after both checks pass; a rejected Save leaves it
			// untouched.
			connection.Server = ServerName;
			connection.Database = DatabaseName;
			connection.Password = Password;
			connection.Username = Username;

			// Only server and user are remembered; the password is never written to settings.
			Settings.Default.Servername = connection.Server;
			Settings.Default.Username = connection.Username;
			Settings.Default.Save();

			if (supportsCustomIndexes)
			{
				DatabaseUtil utility = new DatabaseUtil(ServerName,
				                               DatabaseName,
				                               Username,
				                               Password);
				// Read after the connection is saved so the scripts match the database the wizard
				// will upgrade.
				this.customIndexesScripts = utility.GetCustomIndexesScripts();
			}

			EndBusy();
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Checks the KeyTable that is supplied properly covers the database we're upgrading
		/// </summary>
		/// <param name="tables">The list of tables we need to be found in the Database</param>
		/// <returns>FALSE if we should prevent upgrading</returns>
		private bool ValidateKeyTable(List<string> tables)
		{
			// An empty key table means the caller asked for no site check.
			if (string.IsNullOrEmpty(keyTable))
			{
				return true;
			}

			if (! tables.Contains(keyTable))
			{
				// A missing key table turns the resource folder off even if the user then answers
				// Yes.
				this.showResources = false;
				return MessageBox.Show(
					String.Format(Resources.ConfirmCorrectTable , applicationName),
					Resources.ConfirmCorrectTableCaption,
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Question) == DialogResult.Yes;
			}

			return true;
		}

		private bool ValidateVersion(List<string> tables)
		{
			// Databases without the version table have no recorded version and are allowed
			// through.
			if (!tables.Contains("TM_COMPONENT_VERSION"))
			{
				return true;
			}

			var utility = new DatabaseUtil(ServerName,
			                               DatabaseName,
			                               Username,
			                               Password);
			var version = utility.GetCurrentDatabaseVersion();
			// An empty version is treated as unknown and allowed; a value that is not a valid
			// version string throws here.
			if (!string.IsNullOrEmpty(version))
			{
				// compare the database against the version of this app
				var versionDb = new System.Version(version);
				var versionExe = Assembly.GetExecutingAssembly().GetName().Version;
				if (versionDb.CompareTo(versionExe) > 0)
				{
					return MessageBox.Show(
						Resources.ConfirmCorrectVersion,
						Resources.ConfirmCorrectVersionCaption,
						MessageBoxButtons.YesNo,
						MessageBoxIcon.Question) == DialogResult.Yes;
				}
			}
			return true;
		}

		/// <summary>
		/// EventHandler
		/// </summary>
		/// <param name="sender">control calling the handler</param>
		/// <param name="e">event arguments</param>
		private void CancelButton_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		/// <summary>
		/// Returns a table list from the database in the server, database, and user provided in the form for the application 
		/// </summary>
		/// <returns>List of database table names</returns>
		private List<string> GetDatabaseTables()
		{
			// Null when the server cannot be reached with these credentials.
			List<string> tables = new List<string>();
			try
			{
				var utility = new DatabaseUtil(ServerName,
				                               DatabaseName,
				                               Username,
				                               Password);

				tables.AddRange(utility.GetTables());
			}
			catch (SqlException)
			{
				MessageBox.Show(
					@"Unable to connect to the database with the credentials provided.",
					Text,
					MessageBoxButtons.OK,
					MessageBoxIcon.Exclamation);
				return null;
			}

			return tables;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
