/*
 * Runs the upgrade of every selected database on a BackgroundWorker while the wizard's Back,
 * Cancel, Next and close box are disabled. Each database gets its own SqlPackageDbUpgradeProvider,
 * run one after another and all writing to one shared StringBuilder; provider status events travel
 * through ReportProgress to the progress bar and label on the UI thread. When the worker finishes,
 * the outcome and log text are stored in DbUpgradeWizardForm's static Succeeded and WorkDone
 * before the wizard moves on, and leaving the page writes them, with SqlExecuted, to a log file
 * and re-enables the buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Rennora.TASKMobile.Utilities.DbUpgradeTools;
using Rennora.TASKMobile.Utilities.DbUpgradeTools.DbUpgradeProviders;
using RaldaRo.DbUpgrade.SqlPackage;

namespace Rennora.TASKMobile.DbUpgrade
{
    public class DbUpgradeWizardStep2 : DbUpgradeWizardStepBase
    {
        private BackgroundWorker bw;
        #region Constructor
        public DbUpgradeWizardStep2()
        {
            InitializeComponent();
        }
        #endregion
        /// <summary>
        /// Created once per page and never cleared, so a second run on the same page appends to the
        /// text of the first.
        /// </summary>
        private StringBuilder logger = new StringBuilder();

        protected override void OnShow()
        {
            this.DisableBackButton();
            this.DisableCancelButtons();
            this.DisableNextButton();

            Refresh();
            // With nothing selected, returns before starting the worker, leaving Back and Cancel
            // usable.
            if (UpgradeWork == null || UpgradeWork.Databases.FindAll(db => db.Selected == true).Count == 0)
            {
                this.EnableBackButton();
                this.EnableCancelButtons();
                return;
            }

            List<DatabaseConfiguration> activeDbList = UpgradeWork.Databases.FindAll(db => db.Selected == true);

            bw = new BackgroundWorker();

            // tell the background worker to raise an event 
            // when its state changes
            bw.WorkerReportsProgress = true;
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.ProgressChanged += new ProgressChangedEventHandler(_bw_ProgressChanged);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            bw.RunWorkerAsync(activeDbList);

        }

        void _bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            UpgradeStatusEventArgs state = e.UserState as UpgradeStatusEventArgs;

            if (state != null)
            {
                // Percentages outside the bar's range, 0 to 100 unless changed, are dropped rather
                // than assigned, since ProgressBar.Value rejects them; an empty message keeps the
                // previous label text.
                if (state.Percentage >= progressBar1.Minimum && state.Percentage <= progressBar1.Maximum) 
                    progressBar1.Value = state.Percentage;

                if (!string.IsNullOrEmpty(state.Message))
                {
                    lblDoing.Text = state.Message;
                }
            }
            Application.DoEvents();
        }

        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            List<DatabaseConfiguration> activeDbList = (List<DatabaseConfiguration>)e.Argument;

            bool dbUpgradeOutcome = true;
            // Databases run in list order and the first failure stops the loop. Example: three
            // selected and the second returns false: the third is never started and the result is
            // false.
            foreach (DatabaseConfiguration dbUpConfig in activeDbList)
            {
                List<DbUpgradeOptions> dbUpgradeOptions = new List<DbUpgradeOptions>();

                dbUpgradeOptions.Add(DbUpgradeOptions.AllowDataDeletions);

                if (dbUpConfig.PreserveCustomIndexes)
                    dbUpgradeOptions.Add(DbUpgradeOptions.PreserveCustomIndexes);

                IDbUpgradeProvider dbUpgradeProvider;
                dbUpgradeProvider = new SqlPackageDbUpgradeProvider(dbUpConfig, logger);


                // ReportProgress carries the percentage and the whole event args across to
                // _bw_ProgressChanged, which runs on the UI thread.
                dbUpgradeProvider.Status += (s, ev) => ((BackgroundWorker)sender).ReportProgress(ev.Percentage, ev);

                bool result = dbUpgradeProvider.Execute();

                if (result == false)
                {
                    dbUpgradeOutcome = false;
                    break;
                }
            }

            e.Result = dbUpgradeOutcome;
        }


        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Set before Next() so that the following page and OnHide can read them. An exception
            // that escaped the worker fails the run and is kept in the log.
            if (e.Error != null)
                this.logger.AppendLine(string.Format("Error: {0}", e.Error));
            // Error is checked first because reading e.Result after the worker threw raises an
            // exception.
            DbUpgradeWizardForm.Succeeded = e.Error == null && (bool)e.Result;
            DbUpgradeWizardForm.WorkDone = this.logger.ToString();
            ((DbUpgradeWizardForm)Wizard).Next();
        }

        private static void CreateLogFile()
        {
            // The log folder is the LogFilePath app setting under the per-user application data
            // path, created if missing.
            string logPath = Path.Combine(Application.UserAppDataPath, ConfigurationManager.AppSettings["LogFilePath"]);
            if (Directory.Exists(logPath) == false)
            {
                Directory.CreateDirectory(logPath);
            }

            // Named by day, month, year, hour and minute, so two runs in the same minute write the
            // same file and the later one overwrites it.
            string logFileName = DateTime.Now.ToString("ddMMyyyy_HHmm") + ".log";

            FileInfo logFilename = new FileInfo(Path.Combine(logPath, logFileName));

            FileStream logFile = logFilename.Create();

            logFile.Close();

            // File contents: the run log, a separator line, then the SQL text from SqlExecuted.
            StreamWriter writer = logFilename.CreateText();
            writer.WriteLine(DbUpgradeWizardForm.WorkDone);
            writer.WriteLine("");
            writer.WriteLine("===============================================================");
            writer.WriteLine("");
            writer.WriteLine("");
            writer.WriteLine(DbUpgradeWizardForm.SqlExecuted);
            writer.Write(writer.NewLine);
            writer.Close();
        }

        protected override void OnHide()
        {
            // WorkDone is filled in by bw_RunWorkerCompleted, so after a run the log file is
            // written as the page is left.
            if (DbUpgradeWizardForm.WorkDone != null)
            {
                CreateLogFile();
            }

            this.EnableCancelButtons();
            this.EnableNextButton();
            this.EnableBackButton();
        }

        private void EnableNextButton()
        {
            // The button helpers find buttons by name anywhere under the page's grandparent, the
            // wizard form; a missing button makes the [0] index throw.
            Button nextButton = (Button)Parent.Parent.Controls.Find("nextBtn", true)[0];
            nextButton.Enabled = true;
        }

        private void DisableNextButton()
        {
            Button nextButton = (Button)Parent.Parent.Controls.Find("nextBtn", true)[0];
            nextButton.Enabled = false;
        }

        private void EnableCancelButtons()
        {
            Button cancelButton = (Button)Parent.Parent.Controls.Find("cancelBtn", true)[0];
            cancelButton.Enabled = true;
            this.ShowControlBox(true);
        }

        private void DisableCancelButtons()
        {
            Button cancelButton = (Button)Parent.Parent.Controls.Find("cancelBtn", true)[0];
            cancelButton.Enabled = false;
            this.ShowControlBox(false);
        }

        private void EnableBackButton()
        {
            Button backButton = (Button)Parent.Parent.Controls.Find("backBtn", true)[0];
            backButton.Enabled = true;
        }

        private void DisableBackButton()
        {
            Button backButton = (Button)Parent.Parent.Controls.Find("backBtn", true)[0];
            backButton.Enabled = false;
        }

        /// <summary>
        /// Sets the wizard form's ControlBox to the argument, so true shows the close box and false
        /// hides it; does nothing when the page is not hosted two levels down.
        /// </summary>
        private void ShowControlBox(bool hide)
        {
            if (Parent != null)
            {
                if (this.Parent.Parent != null)
                    ((DbUpgradeWizardForm)this.Parent.Parent).ControlBox = hide;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DbUpgradeWizardStep2));
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lblDoing = new System.Windows.Forms.Label();
            this.topPnl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pageImg)).BeginInit();
            this.SuspendLayout();
            // 
            // topPnl
            // 
            this.topPnl.Size = new System.Drawing.Size(474, 65);
            // 
            // pageImg
            // 
            this.pageImg.Image = ((System.Drawing.Image)(resources.GetObject("pageImg.Image")));
            this.pageImg.Location = new System.Drawing.Point(328, 6);
            this.pageImg.Size = new System.Drawing.Size(150, 65);
            // 
            // titleLbl
            // 
            this.titleLbl.ForeColor = System.Drawing.SystemColors.ControlText;
            // 
            // descriptionLbl
            // 
            this.descriptionLbl.ForeColor = System.Drawing.SystemColors.ControlText;
            this.descriptionLbl.Size = new System.Drawing.Size(281, 32);
            this.descriptionLbl.Text = "The target database is now being upgraded.";
            // 
            // topStripPanel
            // 
            this.topStripPanel.Size = new System.Drawing.Size(474, 4);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(21, 131);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(450, 23);
            this.progressBar1.TabIndex = 2;
            // 
            // lblDoing
            // 
            this.lblDoing.Location = new System.Drawing.Point(22, 112);
            this.lblDoing.Name = "lblDoing";
            this.lblDoing.Size = new System.Drawing.Size(448, 16);
            this.lblDoing.TabIndex = 3;
            this.lblDoing.Text = "Working...";
            // 
            // DbUpgradeWizardStep2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
            this.ClientSize = new System.Drawing.Size(474, 157);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.lblDoing);
            this.Name = "DbUpgradeWizardStep2";
            this.Text = "SQLCompareWizardStep4";
            this.Controls.SetChildIndex(this.lblDoing, 0);
            this.Controls.SetChildIndex(this.progressBar1, 0);
            this.Controls.SetChildIndex(this.topPnl, 0);
            this.topPnl.ResumeLayout(false);
            this.topPnl.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pageImg)).EndInit();
            this.ResumeLayout(false);

        }

        private ProgressBar progressBar1;
        private Label lblDoing;
        private IContainer components = null;
    }
}
