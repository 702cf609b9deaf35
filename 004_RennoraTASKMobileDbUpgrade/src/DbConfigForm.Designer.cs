namespace Rennora.TASKMobile.DbUpgrade
{
	partial class DbConfigForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Panel topPnl;
		private System.Windows.Forms.Label versionLabel;
		private System.Windows.Forms.PictureBox pageImg;
		private System.Windows.Forms.Label titleLbl;
		private System.Windows.Forms.Label descriptionLbl;
		private System.Windows.Forms.Panel topStripPanel;
		private System.Windows.Forms.Button CancelButton;
		private System.Windows.Forms.Button SaveButton;
		private System.Windows.Forms.Button browseButton;
		private System.Windows.Forms.ComboBox databasesComboBox;
		private System.Windows.Forms.Label lblDatabase;
		private System.Windows.Forms.Label lblServer;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.TextBox usernameTextbox;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.Label lblUsername;
		private System.Windows.Forms.ComboBox serversCombobox;

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DbConfigForm));
			this.CancelButton = new System.Windows.Forms.Button();
			this.SaveButton = new System.Windows.Forms.Button();
			this.browseButton = new System.Windows.Forms.Button();
			this.databasesComboBox = new System.Windows.Forms.ComboBox();
			this.lblDatabase = new System.Windows.Forms.Label();
			this.lblServer = new System.Windows.Forms.Label();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.usernameTextbox = new System.Windows.Forms.TextBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.lblUsername = new System.Windows.Forms.Label();
			this.serversCombobox = new System.Windows.Forms.ComboBox();
			this.topPnl = new System.Windows.Forms.Panel();
			this.titleLbl = new System.Windows.Forms.Label();
			this.descriptionLbl = new System.Windows.Forms.Label();
			this.topStripPanel = new System.Windows.Forms.Panel();
			this.versionLabel = new System.Windows.Forms.Label();
			this.pageImg = new System.Windows.Forms.PictureBox();
			this.topPnl.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pageImg)).BeginInit();
			this.SuspendLayout();
			// 
			// CancelButton
			// 
			this.CancelButton.Location = new System.Drawing.Point(404, 294);
			this.CancelButton.Name = "CancelButton";
			this.CancelButton.Size = new System.Drawing.Size(75, 23);
			this.CancelButton.TabIndex = 32;
			this.CancelButton.Text = "Cancel";
			this.CancelButton.UseVisualStyleBackColor = true;
			this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
			// 
			// SaveButton
			// 
			this.SaveButton.Enabled = false;
			this.SaveButton.Location = new System.Drawing.Point(323, 294);
			this.SaveButton.Name = "SaveButton";
			this.SaveButton.Size = new System.Drawing.Size(75, 23);
			this.SaveButton.TabIndex = 31;
			this.SaveButton.Text = "Save";
			this.SaveButton.UseVisualStyleBackColor = true;
			this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
			// 
			// browseButton
			// 
			this.browseButton.Location = new System.Drawing.Point(390, 70);
			this.browseButton.Name = "browseButton";
			this.browseButton.Size = new System.Drawing.Size(75, 23);
			this.browseButton.TabIndex = 27;
			this.browseButton.Text = "Browse";
			this.browseButton.UseVisualStyleBackColor = true;
			this.browseButton.Click += new System.EventHandler(this.HandleBrowseServers);
			// 
			// databasesComboBox
			// 
			this.databasesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.databasesComboBox.Enabled = false;
			this.databasesComboBox.FormattingEnabled = true;
			this.databasesComboBox.Location = new System.Drawing.Point(72, 150);
			this.databasesComboBox.Name = "databasesComboBox";
			this.databasesComboBox.Size = new System.Drawing.Size(393, 21);
			this.databasesComboBox.TabIndex = 30;
			this.databasesComboBox.SelectedIndexChanged += new System.EventHandler(this.HandleDatabaseSelected);
			this.databasesComboBox.TextChanged += new System.EventHandler(this.HandleDatabasesTextChanged);
			this.databasesComboBox.Enter += new System.EventHandler(this.HandleDatabasesComboBox_Enter);
			// 
			// lblDatabase
			// 
			this.lblDatabase.AutoSize = true;
			this.lblDatabase.Location = new System.Drawing.Point(11, 153);
			this.lblDatabase.Name = "lblDatabase";
			this.lblDatabase.Size = new System.Drawing.Size(53, 13);
			this.lblDatabase.TabIndex = 33;
			this.lblDatabase.Text = "Database";
			// 
			// lblServer
			// 
			this.lblServer.AutoSize = true;
			this.lblServer.Location = new System.Drawing.Point(11, 74);
			this.lblServer.Name = "lblServer";
			this.lblServer.Size = new System.Drawing.Size(38, 13);
			this.lblServer.TabIndex = 32;
			this.lblServer.Text = "Server";
			// 
			// passwordTextBox
			// 
			this.passwordTextBox.Location = new System.Drawing.Point(72, 124);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.PasswordChar = '*';
			this.passwordTextBox.Size = new System.Drawing.Size(393, 20);
			this.passwordTextBox.TabIndex = 29;
			this.passwordTextBox.TextChanged += new System.EventHandler(this.HandleTextChanged);
			// 
			// usernameTextbox
			// 
			this.usernameTextbox.Location = new System.Drawing.Point(72, 98);
			this.usernameTextbox.Name = "usernameTextbox";
			this.usernameTextbox.Size = new System.Drawing.Size(393, 20);
			this.usernameTextbox.TabIndex = 28;
			this.usernameTextbox.TextChanged += new System.EventHandler(this.HandleTextChanged);
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new System.Drawing.Point(11, 127);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(53, 13);
			this.lblPassword.TabIndex = 31;
			this.lblPassword.Text = "Password";
			// 
			// lblUsername
			// 
			this.lblUsername.AutoSize = true;
			this.lblUsername.Location = new System.Drawing.Point(11, 101);
			this.lblUsername.Name = "lblUsername";
			this.lblUsername.Size = new System.Drawing.Size(29, 13);
			this.lblUsername.TabIndex = 30;
			this.lblUsername.Text = "User";
			// 
			// serversCombobox
			// 
			this.serversCombobox.FormattingEnabled = true;
			this.serversCombobox.Location = new System.Drawing.Point(72, 71);
			this.serversCombobox.Name = "serversCombobox";
			this.serversCombobox.Size = new System.Drawing.Size(312, 21);
			this.serversCombobox.TabIndex = 26;
			this.serversCombobox.SelectedIndexChanged += new System.EventHandler(this.HandleServerSelected);
			this.serversCombobox.TextChanged += new System.EventHandler(this.HandleTextChanged);
			// 
			// topPnl
			// 
			this.topPnl.BackColor = System.Drawing.Color.White;
			this.topPnl.Controls.Add(this.titleLbl);
			this.topPnl.Controls.Add(this.descriptionLbl);
			this.topPnl.Controls.Add(this.topStripPanel);
			this.topPnl.Controls.Add(this.versionLabel);
			this.topPnl.Controls.Add(this.pageImg);
			this.topPnl.Location = new System.Drawing.Point(0, 0);
			this.topPnl.Name = "topPnl";
			this.topPnl.Size = new System.Drawing.Size(491, 65);
			this.topPnl.TabIndex = 35;
			// 
			// titleLbl
			// 
			this.titleLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.titleLbl.Location = new System.Drawing.Point(16, 8);
			this.titleLbl.Name = "titleLbl";
			this.titleLbl.Size = new System.Drawing.Size(226, 13);
			this.titleLbl.TabIndex = 6;
			this.titleLbl.Text = "Raldaro Database Upgrade Wizard";
			// 
			// descriptionLbl
			// 
			this.descriptionLbl.Location = new System.Drawing.Point(17, 24);
			this.descriptionLbl.Name = "descriptionLbl";
			this.descriptionLbl.Size = new System.Drawing.Size(305, 32);
			this.descriptionLbl.TabIndex = 7;
			// 
			// topStripPanel
			// 
			this.topStripPanel.BackColor = System.Drawing.Color.White;
			this.topStripPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.topStripPanel.Location = new System.Drawing.Point(0, 61);
			this.topStripPanel.Name = "topStripPanel";
			this.topStripPanel.Size = new System.Drawing.Size(491, 4);
			this.topStripPanel.TabIndex = 8;
			// 
			// versionLabel
			// 
			this.versionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.versionLabel.ForeColor = System.Drawing.Color.DimGray;
			this.versionLabel.Location = new System.Drawing.Point(248, 8);
			this.versionLabel.Name = "versionLabel";
			this.versionLabel.Size = new System.Drawing.Size(69, 13);
			this.versionLabel.TabIndex = 4;
			this.versionLabel.Text = "0.0.0.0";
			this.versionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pageImg
			// 
			this.pageImg.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.pageImg.Image = ((System.Drawing.Image)(resources.GetObject("pageImg.Image")));
			this.pageImg.Location = new System.Drawing.Point(329, 6);
			this.pageImg.Name = "pageImg";
			this.pageImg.Size = new System.Drawing.Size(156, 65);
			this.pageImg.TabIndex = 5;
			this.pageImg.TabStop = false;
			// 
			// DbConfigForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(487, 324);
			this.ControlBox = false;
			this.Controls.Add(this.browseButton);
			this.Controls.Add(this.databasesComboBox);
			this.Controls.Add(this.lblDatabase);
			this.Controls.Add(this.lblServer);
			this.Controls.Add(this.passwordTextBox);
			this.Controls.Add(this.usernameTextbox);
			this.Controls.Add(this.lblPassword);
			this.Controls.Add(this.lblUsername);
			this.Controls.Add(this.serversCombobox);
			this.Controls.Add(this.SaveButton);
			this.Controls.Add(this.CancelButton);
			this.Controls.Add(this.topPnl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DbConfigForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Raldaro Database Upgrade Wizard";
			this.topPnl.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pageImg)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
