/*
 * Wizard page that finds the features each selected database still lacks and lists them with their
 * disk space needs. It keeps the Next button disabled until the user ticks the confirmation box.
 * OnShow collects the outstanding features by reflection, binds them to the grid and writes their
 * total size. When nothing is outstanding, or resources are not to be shown, it moves straight on
 * to the next page.
 */
using Rennora.TASKMobile.Utilities.DbUpgradeTools;
using Rennora.TASKMobile.DbUpgrade.Features;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Rennora.TASKMobile.DbUpgrade
{
    public class ResourceConfirmationWizardStep : DbUpgradeWizardStepBase
    {
        private DataGridView featureUpdatesGrid;
        private Label lblFreeDiskSpace;
        public CheckBox confirmCheckbox;
        private Label lblWarning;

        public ResourceConfirmationWizardStep()
        {
            InitializeComponent();
        }

        protected override void OnShow()
        {
            List<IFeature> outstandingFeatures = GetFeatureListToBeInstalled();
            bool showResources = true;

            // Only the last selected database in the list decides showResources. With no database
            // selected, it stays true.
            foreach (DatabaseConfiguration dbConfig in UpgradeWork.Databases)
            {
                if (dbConfig.Selected)
                    showResources = dbConfig.ShowResources;
            }

            // The skip path calls the wizard's Next directly, so the page never waits on the
            // checkbox when there is nothing to confirm.
            if (outstandingFeatures.Any() & showResources)
            {
                BuildFeatureGrid(outstandingFeatures);

                SetTotalUpgradeSpaceRequired(outstandingFeatures);

                // Next stays disabled until confirmCheckbox_CheckedChanged sees the box ticked.
                DisableNextButton();
                this.Refresh();
            }
            else
                ((DbUpgradeWizardForm)ParentForm).Next();
        }

        private List<IFeature> GetFeatureListToBeInstalled()
        {
            List<IFeature> currentFeatures = new List<IFeature>();
            Type featureLookupType = typeof(IFeature);
            // Every concrete class in this assembly that implements IFeature is picked up without
            // any registration. Each one needs a parameterless constructor for
            // Activator.CreateInstance.
            IEnumerable<Type> listOfFeatures = GetType().Assembly.GetTypes().Where(t => featureLookupType.IsAssignableFrom(t) && !t.IsInterface);

            IList<IFeature> allAvailableFeatures = new List<IFeature>();

            IFeature feature;
            foreach (var item in listOfFeatures)
            {
                feature = Activator.CreateInstance(item) as IFeature;
                if (feature != null)
                {
                    allAvailableFeatures.Add(feature);
                }
            }

            foreach (DatabaseConfiguration dbConfiguration in UpgradeWork.Databases)
            {
                if (!dbConfiguration.Selected)
                    continue;

                // The match ignores case through ToLower, so a DatabaseType of "Abc" matches a
                // DatabaseName of "abc". These template instances are never connected and only
                // supply DatabaseType.
                IEnumerable<IFeature> availableFeatures = allAvailableFeatures.Where(x => x.DatabaseType.ToLower() == dbConfiguration.DatabaseName.ToLower());

                // Each database gets its own instances, so a feature that matches two databases
                // reads each one's size through that database's connection.
                foreach (IFeature f in availableFeatures.Select(x => (IFeature)Activator.CreateInstance(x.GetType())))
                {
                    f.SetConnection(dbConfiguration.Connection);
                    // IsInstalled runs a query, so each selected database costs one query per
                    // matching feature.
                    if (!f.IsInstalled)
                    {
                        currentFeatures.Add(f);
                    }
                }
            }

            // A feature appears once for each selected database that still lacks it, so two
            // matching databases give two rows.
            return currentFeatures;
        }

        private void BuildFeatureGrid(List<IFeature> features)
        {
            // Columns come from the IFeature attributes: Browsable(false) members are hidden and
            // DisplayName gives the headers. Binding reads DiskSpaceRequired, which queries the
            // database.
            // An array binds by its element type, IFeature, whose attributes name the columns;
            // Mono would take the columns from the first item's class.
            featureUpdatesGrid.DataSource = features.ToArray();
            featureUpdatesGrid.AutoResizeColumns();
            
            this.Refresh();
        }
        private void SetTotalUpgradeSpaceRequired(List<IFeature> features)
        {
            double total = 0;
            foreach(IFeature f in features)
            {
                // Each read issues a new size query. For example, sizes of 1.5 and 2.25 make the
                // label end in "3.75 Gb".
                total += f.DiskSpaceRequired;
            }
            // The double is turned into text using the current culture's number format.
            lblFreeDiskSpace.Text = "Estimated disk space required for feature(s) upgrade: " + total + " Gb";
            lblWarning.Text = "This upgrade may take several hours depending on the amount of data in your database(s).";
            this.Refresh();
        }

        private void confirmCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            // Apart from OnShow, this handler is the only code on the page that changes the Next
            // button.
            if (confirmCheckbox.Checked)
                EnableNextButton();
            else
                DisableNextButton();
            this.Refresh();
        }

        #region Windows Form Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.confirmCheckbox = new System.Windows.Forms.CheckBox();
            this.featureUpdatesGrid = new System.Windows.Forms.DataGridView();
            this.lblFreeDiskSpace = new System.Windows.Forms.Label();
            this.lblWarning = new System.Windows.Forms.Label();
            this.topPnl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pageImg)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.featureUpdatesGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // versionLabel
            // 
            this.versionLabel.Location = new System.Drawing.Point(331, 10);
            this.versionLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.versionLabel.Size = new System.Drawing.Size(100, 16);
            // 
            // topPnl
            // 
            this.topPnl.Margin = new System.Windows.Forms.Padding(4);
            this.topPnl.Size = new System.Drawing.Size(636, 80);
            // 
            // pageImg
            // 
            this.pageImg.Location = new System.Drawing.Point(439, 7);
            this.pageImg.Margin = new System.Windows.Forms.Padding(4);
            this.pageImg.Size = new System.Drawing.Size(208, 80);
            // 
            // titleLbl
            // 
            this.titleLbl.Location = new System.Drawing.Point(21, 10);
            this.titleLbl.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            // 
            // descriptionLbl
            // 
            this.descriptionLbl.Location = new System.Drawing.Point(23, 30);
            this.descriptionLbl.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.descriptionLbl.Size = new System.Drawing.Size(400, 39);
            this.descriptionLbl.Text = "Please review the required space for each feature below.";
            // 
            // topStripPanel
            // 
            this.topStripPanel.Dock = System.Windows.Forms.DockStyle.None;
            this.topStripPanel.Location = new System.Drawing.Point(0, 75);
            this.topStripPanel.Margin = new System.Windows.Forms.Padding(4);
            this.topStripPanel.Size = new System.Drawing.Size(632, 5);
            // 
            // confirmCheckbox
            // 
            this.confirmCheckbox.BackColor = System.Drawing.Color.Transparent;
            this.confirmCheckbox.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.confirmCheckbox.ForeColor = System.Drawing.Color.Red;
            this.confirmCheckbox.Location = new System.Drawing.Point(125, 313);
            this.confirmCheckbox.Margin = new System.Windows.Forms.Padding(4);
            this.confirmCheckbox.Name = "confirmCheckbox";
            this.confirmCheckbox.Size = new System.Drawing.Size(408, 36);
            this.confirmCheckbox.TabIndex = 9;
            this.confirmCheckbox.Text = "I confirm I have enough disk space to perform the upgrade.";
            this.confirmCheckbox.UseVisualStyleBackColor = false;
            this.confirmCheckbox.CheckedChanged += new System.EventHandler(this.confirmCheckbox_CheckedChanged);
            // 
            // featureUpdatesGrid
            // 
            this.featureUpdatesGrid.AllowUserToAddRows = false;
            this.featureUpdatesGrid.AllowUserToDeleteRows = false;
            this.featureUpdatesGrid.AllowUserToResizeColumns = false;
            this.featureUpdatesGrid.AllowUserToResizeRows = false;
            this.featureUpdatesGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.featureUpdatesGrid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.featureUpdatesGrid.BackgroundColor = System.Drawing.Color.White;
            this.featureUpdatesGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.featureUpdatesGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.featureUpdatesGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.featureUpdatesGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.featureUpdatesGrid.DefaultCellStyle = dataGridViewCellStyle2;
            this.featureUpdatesGrid.Location = new System.Drawing.Point(125, 101);
            this.featureUpdatesGrid.Margin = new System.Windows.Forms.Padding(4);
            this.featureUpdatesGrid.MultiSelect = false;
            this.featureUpdatesGrid.Name = "featureUpdatesGrid";
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.featureUpdatesGrid.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.featureUpdatesGrid.RowHeadersVisible = false;
            this.featureUpdatesGrid.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.featureUpdatesGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.featureUpdatesGrid.Size = new System.Drawing.Size(408, 161);
            this.featureUpdatesGrid.TabIndex = 10;
            // 
            // lblFreeDiskSpace
            // 
            this.lblFreeDiskSpace.AutoSize = true;
            this.lblFreeDiskSpace.ForeColor = System.Drawing.Color.Red;
            this.lblFreeDiskSpace.Location = new System.Drawing.Point(133, 266);
            this.lblFreeDiskSpace.Name = "lblFreeDiskSpace";
            this.lblFreeDiskSpace.Size = new System.Drawing.Size(0, 17);
            this.lblFreeDiskSpace.TabIndex = 11;
            this.lblFreeDiskSpace.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblWarning
            // 
            this.lblWarning.AutoSize = true;
            this.lblWarning.ForeColor = System.Drawing.Color.Red;
            this.lblWarning.Location = new System.Drawing.Point(42, 290);
            this.lblWarning.Name = "lblWarning";
            this.lblWarning.Size = new System.Drawing.Size(0, 17);
            this.lblWarning.TabIndex = 12;
            this.lblWarning.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ResourceConfirmationWizardStep
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
            this.ClientSize = new System.Drawing.Size(636, 362);
            this.Controls.Add(this.lblWarning);
            this.Controls.Add(this.lblFreeDiskSpace);
            this.Controls.Add(this.featureUpdatesGrid);
            this.Controls.Add(this.confirmCheckbox);
            this.Name = "ResourceConfirmationWizardStep";
            this.Controls.SetChildIndex(this.confirmCheckbox, 0);
            this.Controls.SetChildIndex(this.featureUpdatesGrid, 0);
            this.Controls.SetChildIndex(this.lblFreeDiskSpace, 0);
            this.Controls.SetChildIndex(this.topPnl, 0);
            this.Controls.SetChildIndex(this.lblWarning, 0);
            this.topPnl.ResumeLayout(false);
            this.topPnl.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pageImg)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.featureUpdatesGrid)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
