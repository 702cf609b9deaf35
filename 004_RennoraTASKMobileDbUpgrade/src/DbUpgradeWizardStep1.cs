/*
 * Lets the user pick which configured databases to upgrade, edit each one's connection in a dialog
 * and mark whether custom indexes are kept, then enables Next only when at least one database is
 * selected and the backup box is ticked. OnShow binds the grid straight to UpgradeWork.Databases
 * and hooks every configuration's PropertyChanged, so ticks and dialog results land on the same
 * objects the upgrade page later reads. A single lazily created DbConfigForm serves every row, and
 * its results are copied back after each dialog. Cell painting turns the preserve-indexes box into
 * an inert empty frame on rows other than DataMart rows with index scripts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Rennora.TASKMobile.Utilities.DbUpgradeTools;
using Rennora.TASKMobile.Utilities.DbUpgradeTools.DbUpgradeProviders;

namespace Rennora.TASKMobile.DbUpgrade
{
    /// <summary>
    /// The grid's row index doubles as the index into UpgradeWork.Databases, so the grid must stay
    /// bound directly to that list with rows neither added nor deleted, both of which are switched
    /// off in the designer code.
    /// </summary>
    public class DbUpgradeWizardStep1 : DbUpgradeWizardStepBase
    {
        #region Properties
        /// <summary>
        /// Inputted config.
        /// </summary>
        private DbConfigForm configForm;

        /// <summary>
        /// Created on first use and then kept, so every row opens the same dialog; Setup reloads it
        /// from the chosen configuration, and its CustomIndexesScripts and ShowResources reflect
        /// the last dialog shown.
        /// </summary>
        private DbConfigForm ConfigForm
        {
            get
            {
                if (configForm == null)
                {
                    configForm = new DbConfigForm();
                }

                return configForm;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="DbUpgradeWizardStep1"/> class.
        /// </summary>
        public DbUpgradeWizardStep1()
        {
            InitializeComponent();
        }

        #endregion
        /// <summary>
        /// Called when the page is displayed.
        /// </summary>
        protected override void OnShow()
        {
            base.OnShow();

            // With no databases the page only warns; MaintainNextButton then leaves Next disabled
            // because its loop finds nothing selected.
            if (UpgradeWork == null ||
                UpgradeWork.Databases == null ||
                UpgradeWork.Databases.Count == 0)
            {
                MessageBox.Show("No Databases configured for upgrade.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
                MaintainNextButton();
            }
            else
            {
                foreach (DatabaseConfiguration cfg in UpgradeWork.Databases)
                {
                    cfg.PropertyChanged += HandleConfiguration_PropertyChanged;
                }

                //Hack to make the initial capital name to standard as in config for the orders sake
                foreach (DatabaseConfiguration cfg in UpgradeWork.Databases)
                {
                    // Normalizes one database name to the capitalization used elsewhere; only an
                    // exact, case-sensitive match is rewritten, and this happens before the grid
                    // is bound so the grid shows the new spelling.
                    if (cfg.DatabaseName == "RaldaRo")
                    {
                        cfg.DatabaseName = "Raldaro";
                    }
                }

                databaseUpdatesGrid.DataSource = UpgradeWork.Databases;
                MaintainNextButton();
            }

        }

        #region Event Handlers
        /// <summary>
        /// Handles the PropertyChanged event of the DatabaseConfiguration items.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">THe Event Arguments.</param>
        void HandleConfiguration_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change on any configuration re-checks Next first; the dialog then opens
            // only for a selected configuration missing its database, server, user name or
            // password, so ticking an incomplete row forces its details to be filled in.
            DatabaseConfiguration dbUpConfig = (DatabaseConfiguration)sender;
            MaintainNextButton();

            if (dbUpConfig.Selected)
            {
                if (string.IsNullOrEmpty(dbUpConfig.Connection.Database) || string.IsNullOrEmpty(dbUpConfig.Connection.Server) || string.IsNullOrEmpty(dbUpConfig.Connection.Username) || string.IsNullOrEmpty(dbUpConfig.Connection.Password))
                {
                    this.ShowConfigForm(dbUpConfig);
                }
            }
        }

        /// <summary>
        /// Handles the CellContentClick of the database grid.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">The Event Arguments.</param>
        private void HandleDataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            DatabaseConfiguration selectedConfig;

            if (!TryGetSelectedItem(e.RowIndex, out selectedConfig))
            {
                return;
            }

            // Clicking the database link opens the dialog, whose OK or cancel result decides
            // Selected, and then copies the dialog's index scripts onto the row.
            if (e.ColumnIndex == DatabaseColumn.Index)
            {
                this.ShowConfigForm(selectedConfig);
                this.CheckPreserveCustomIndexes(selectedConfig);
            }
            else if (databaseUpdatesGrid.CurrentCell.OwningColumn.DataPropertyName == SelectedColumn.DataPropertyName &&
                databaseUpdatesGrid.CurrentCell.IsInEditMode == true)
            {
                // A check box cell holds its new value in edit mode until committed; EndEdit
                // pushes it into the bound configuration so Selected is current when
                // CheckPreserveCustomIndexes reads it, using scripts from whatever the shared
                // dialog last held.
                DataGridView senderGrid = (DataGridView)sender;
                senderGrid.EndEdit();
                this.CheckPreserveCustomIndexes(selectedConfig);
            }
        }

        /// <summary>
        /// Shows the Db config form whilst setting the values from the selected config.
        /// </summary>
        /// <param name="selectedConfig">The selected configuration.</param>
        private void ShowConfigForm(DatabaseConfiguration selectedConfig)
        {
            this.ConfigForm.Setup(selectedConfig.Connection, selectedConfig.KeyTable, selectedConfig.DatabaseName, selectedConfig.SupportsCustomIndexes);

            // OK selects the database; cancelling or closing the dialog any other way clears
            // Selected, even if it was ticked before.
            selectedConfig.Selected = (this.ConfigForm.ShowDialog() == DialogResult.OK);

            // ShowResources from this dialog is applied to every selected configuration, not only
            // the one just edited.
            foreach (DatabaseConfiguration db in UpgradeWork.Databases)
            {
                if (db.Selected)
                    db.ShowResources = this.ConfigForm.ShowResources;
            }
            Refresh();
        }

        private void CheckPreserveCustomIndexes(DatabaseConfiguration selectedConfig)
        {
            // Only databases that support custom indexes take scripts. PreserveCustomIndexes
            // follows Selected only when at least one script exists; with a null or empty list the
            // flag keeps its previous value. Example: a selected row with three scripts gets true,
            // and deselecting it and clicking again sets it false.
            if (selectedConfig != null && selectedConfig.SupportsCustomIndexes)
            {
                selectedConfig.CustomIndexesScripts = this.ConfigForm.CustomIndexesScripts;

                if (selectedConfig.CustomIndexesScripts != null && selectedConfig.CustomIndexesScripts.Count > 0)
                {
                    selectedConfig.PreserveCustomIndexes = selectedConfig.Selected;
                }

                this.Refresh();
            }
        }

        /// <summary>
        /// Maintains the Next Button's state - enabled/disabled.
        /// </summary>
        private void MaintainNextButton()
        {
            // Next is enabled by the first selected configuration found, and only while the backup
            // box is ticked. Example: two databases, one selected, box unticked: the loop never
            // returns, so Next is disabled.
            if (UpgradeWork != null && UpgradeWork.Databases != null && UpgradeWork.Databases.Count > 0)
            {
                foreach (DatabaseConfiguration cfg in UpgradeWork.Databases)
                {
                    if (cfg.Selected && confirmCheckbox.Checked)
                    {
                        this.EnableNextButton();
                        return;
                    }
                }
            }

            this.DisableNextButton();
        }

        private bool TryGetSelectedItem(int index, out DatabaseConfiguration config)
        {
            // Returns false with config null for any index outside 0..Count-1, including the -1
            // that header-row events carry, so callers can leave early.
            if ((index > -1) && (index < UpgradeWork.Databases.Count))
            {
                config = UpgradeWork.Databases[index];
                return true;
            }
            else
            {
                config = null;
                return false;
            }
        }
        #endregion

        #region Event Handlers

        private void HandleConfirmCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            MaintainNextButton();
        }

        private void HandleCustIndCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            MaintainNextButton();
        }

        /// <summary>
        /// Handles painting of index column cells depending on grid state.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">The Event Argumemnts.</param>
        private void databaseUpdatesGrid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {

            DatabaseConfiguration selectedConfig;

            if (!TryGetSelectedItem(e.RowIndex, out selectedConfig))
            {
                return;
            }

            else if (e.ColumnIndex == PreserveCustomIndexesColumnNo && e.RowIndex > -1)
            {
                // The preserve-indexes cell is made read-only and drawn as an empty frame on any
                // row whose name is not exactly DataMart, and on a DataMart row with null scripts;
                // a DataMart row with a script list, even an empty one, stays editable. This is
                // reapplied on every paint.
                if(databaseUpdatesGrid.Rows[e.RowIndex].Cells[DatabaseNameCellNo].Value != DBNull.Value)
                {
                    if ((string)databaseUpdatesGrid.Rows[e.RowIndex].Cells[DatabaseNameCellNo].Value != "DataMart")
                    {
                        repaintCells(e);
                    }
                    else if (selectedConfig.CustomIndexesScripts == null)
                    {
                        repaintCells(e);
                    }
                    else
                    {
                        databaseUpdatesGrid[e.ColumnIndex,e.RowIndex].ReadOnly = false;
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Disposes the field rather than the property, so no dialog is created just to be
            // disposed.
            if (disposing && (configForm != null))
            {
                configForm.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: columns bind by DataPropertyName to configuration properties, three of
        /// them hidden; the grid's CellContentClick and CellPainting and the confirm box's
        /// CheckedChanged are wired to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DbUpgradeWizardStep1));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.databaseUpdatesGrid = new System.Windows.Forms.DataGridView();
            this.SelectedColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.DatabaseColumn = new System.Windows.Forms.DataGridViewLinkColumn();
            this.PreserveCustomIndexes = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.SupportsCustomIndexes = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.KeyTable = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.SourceFile = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.confirmCheckbox = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.topPnl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pageImg)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.databaseUpdatesGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // topPnl
            // 
            this.topPnl.Size = new System.Drawing.Size(474, 65);
            // 
            // pageImg
            // 
            this.pageImg.Image = ((System.Drawing.Image)(resources.GetObject("pageImg.Image")));
            this.pageImg.Location = new System.Drawing.Point(329, 6);
            this.pageImg.Size = new System.Drawing.Size(156, 65);
            // 
            // titleLbl
            // 
            this.titleLbl.ForeColor = System.Drawing.SystemColors.ControlText;
            // 
            // descriptionLbl
            // 
            this.descriptionLbl.ForeColor = System.Drawing.SystemColors.ControlText;
            this.descriptionLbl.Size = new System.Drawing.Size(290, 32);
            this.descriptionLbl.Text = "Please select the source from the options below.";
            // 
            // topStripPanel
            // 
            this.topStripPanel.Size = new System.Drawing.Size(474, 4);
            // 
            // databaseUpdatesGrid
            // 
            this.databaseUpdatesGrid.AllowUserToAddRows = false;
            this.databaseUpdatesGrid.AllowUserToDeleteRows = false;
            this.databaseUpdatesGrid.AllowUserToResizeColumns = false;
            this.databaseUpdatesGrid.AllowUserToResizeRows = false;
            this.databaseUpdatesGrid.BackgroundColor = System.Drawing.Color.White;
            this.databaseUpdatesGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.databaseUpdatesGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.databaseUpdatesGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.databaseUpdatesGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.SelectedColumn,
            this.DatabaseColumn,
            this.PreserveCustomIndexes,
            this.SupportsCustomIndexes,
            this.KeyTable,
            this.SourceFile});
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.databaseUpdatesGrid.DefaultCellStyle = dataGridViewCellStyle1;
            this.databaseUpdatesGrid.Location = new System.Drawing.Point(131, 80);
            this.databaseUpdatesGrid.MultiSelect = false;
            this.databaseUpdatesGrid.Name = "databaseUpdatesGrid";
            this.databaseUpdatesGrid.RowHeadersVisible = false;
            this.databaseUpdatesGrid.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.databaseUpdatesGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.databaseUpdatesGrid.Size = new System.Drawing.Size(230, 131);
            this.databaseUpdatesGrid.TabIndex = 1;
            this.databaseUpdatesGrid.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.HandleDataGridView_CellContentClick);
            this.databaseUpdatesGrid.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.databaseUpdatesGrid_CellPainting);
            // 
            // SelectedColumn
            // 
            this.SelectedColumn.DataPropertyName = "Selected";
            this.SelectedColumn.FalseValue = "false";
            this.SelectedColumn.HeaderText = "";
            this.SelectedColumn.IndeterminateValue = "false";
            this.SelectedColumn.Name = "SelectedColumn";
            this.SelectedColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.SelectedColumn.TrueValue = "true";
            this.SelectedColumn.Width = 30;
            // 
            // DatabaseColumn
            // 
            this.DatabaseColumn.DataPropertyName = "DatabaseName";
            this.DatabaseColumn.HeaderText = "Database";
            this.DatabaseColumn.Name = "DatabaseColumn";
            this.DatabaseColumn.Text = "";
            // 
            // PreserveCustomIndexes
            // 
            this.PreserveCustomIndexes.DataPropertyName = "PreserveCustomIndexes";
            this.PreserveCustomIndexes.FalseValue = "false";
            this.PreserveCustomIndexes.HeaderText = "Preserve Indexes*";
            this.PreserveCustomIndexes.IndeterminateValue = "false";
            this.PreserveCustomIndexes.Name = "PreserveCustomIndexes";
            this.PreserveCustomIndexes.TrueValue = "true";
            // 
            // SupportsCustomIndexes
            // 
            this.SupportsCustomIndexes.DataPropertyName = "SupportsCustomIndexes";
            this.SupportsCustomIndexes.FalseValue = "false";
            this.SupportsCustomIndexes.HeaderText = "Supports Indexes";
            this.SupportsCustomIndexes.IndeterminateValue = "false";
            this.SupportsCustomIndexes.Name = "SupportsCustomIndexes";
            this.SupportsCustomIndexes.TrueValue = "true";
            this.SupportsCustomIndexes.Visible = false;
            // 
            // KeyTable
            // 
            this.KeyTable.DataPropertyName = "KeyTable";
            this.KeyTable.HeaderText = "KeyTable";
            this.KeyTable.Name = "KeyTable";
            this.KeyTable.Visible = false;
            // 
            // SourceFile
            // 
            this.SourceFile.DataPropertyName = "SourceFile";
            this.SourceFile.HeaderText = "SourceFile";
            this.SourceFile.Name = "SourceFile";
            this.SourceFile.Visible = false;
            // 
            // confirmCheckbox
            // 
            this.confirmCheckbox.BackColor = System.Drawing.Color.Transparent;
            this.confirmCheckbox.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.confirmCheckbox.ForeColor = System.Drawing.Color.Red;
            this.confirmCheckbox.Location = new System.Drawing.Point(94, 215);
            this.confirmCheckbox.Name = "confirmCheckbox";
            this.confirmCheckbox.Size = new System.Drawing.Size(306, 29);
            this.confirmCheckbox.TabIndex = 8;
            this.confirmCheckbox.Text = "I confirm I have working backups of the target databases.";
            this.confirmCheckbox.UseVisualStyleBackColor = false;
            this.confirmCheckbox.CheckedChanged += new System.EventHandler(this.HandleConfirmCheckbox_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.Red;
            this.label1.Location = new System.Drawing.Point(89, 244);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(274, 13);
            this.label1.TabIndex = 9;
            this.label1.Text = "* Preserve all custom indexes.";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.Color.Red;
            this.label2.Location = new System.Drawing.Point(96, 264);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(269, 13);
            this.label2.TabIndex = 10;
            this.label2.Text = "Custom indexing only applies to the DataMart database.";
            // 
            // DbUpgradeWizardStep1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
            this.ClientSize = new System.Drawing.Size(474, 294);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.confirmCheckbox);
            this.Controls.Add(this.databaseUpdatesGrid);
            this.Name = "DbUpgradeWizardStep1";
            this.Text = "SQL Compare";
            this.Controls.SetChildIndex(this.databaseUpdatesGrid, 0);
            this.Controls.SetChildIndex(this.topPnl, 0);
            this.Controls.SetChildIndex(this.confirmCheckbox, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.topPnl.ResumeLayout(false);
            this.topPnl.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pageImg)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.databaseUpdatesGrid)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Repaints cell for selected item.
        /// </summary>
        /// <param name="e">DataGridViewCellPaintingEventArgs object</param>
        private void repaintCells(DataGridViewCellPaintingEventArgs e)
        {

            // Read-only stops clicks from changing the value; the cell background is then erased,
            // a light gray outline drawn inset 43 px left, 45 right and 5 top and bottom, and
            // Handled set so the check box glyph is not drawn. Example: a 100×22 cell gets a 12×12
            // frame at (43, 5).
            databaseUpdatesGrid[e.ColumnIndex, e.RowIndex].ReadOnly = true;

            Rectangle rectCell = new Rectangle(e.CellBounds.X + 43,
                      e.CellBounds.Y + 5,
                      e.CellBounds.Width - 88,
                      e.CellBounds.Height - 10);
            using (Brush gridBrush = new SolidBrush(this.databaseUpdatesGrid.GridColor))
            using (Brush backColorBrush = new SolidBrush(e.CellStyle.BackColor))
            using (Pen gridLinePen = new Pen(gridBrush))
            {
                // Erase the cell.
                e.Graphics.FillRectangle(backColorBrush, e.CellBounds);

                //Draw the cell border.
                e.Graphics.DrawRectangle(Pens.LightGray, rectCell);

                e.Handled = true;
            }
        }

        private int PreserveCustomIndexesColumnNo { get { return PreserveCustomIndexes.Index; } }
        private int DatabaseNameCellNo { get { return DatabaseColumn.Index; } }

        private DataGridView databaseUpdatesGrid;
        private DataGridViewCheckBoxColumn SelectedColumn;
        private DataGridViewLinkColumn DatabaseColumn;
        private DataGridViewCheckBoxColumn PreserveCustomIndexes;
        private DataGridViewCheckBoxColumn SupportsCustomIndexes;
        private DataGridViewTextBoxColumn KeyTable;
        private DataGridViewTextBoxColumn SourceFile;

        private CheckBox confirmCheckbox;
        private Label label1;
        private Label label2;

        private IContainer components = null;
    }
}
