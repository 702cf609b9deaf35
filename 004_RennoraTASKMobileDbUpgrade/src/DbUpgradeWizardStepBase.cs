/*
 * Base page for the upgrade wizard steps. It adds a version label to the shared header and gives
 * subclasses lazy access to the parent wizard's upgrade configuration. It also offers helpers that
 * show a wait cursor and toggle the wizard's Next button. The configuration and the button can
 * only be reached once the page is hosted inside the wizard, so subclasses should use them from
 * show or event handlers, not from constructors.
 */
using Rennora.TASKMobile.Utilities.DbUpgradeTools;
using System.ComponentModel;
using System.Windows.Forms;
using Rennora.Windows.Forms.Wizard;
using Rennora.Windows.Forms;

namespace Rennora.TASKMobile.DbUpgrade
{
    public class DbUpgradeWizardStepBase : CustomWizardPageForm
    {
        protected Label versionLabel;
        /// <summary>
        /// Fetched from the parent wizard on first use and then cached. While the page has no
        /// DbUpgradeWizardForm parent, this returns null and tries again on the next read.
        /// </summary>
        protected UpgradeConfiguration UpgradeWork {
            get {
                if (upgradeCache == null
                    && ParentForm as DbUpgradeWizardForm != null)
                {
                    upgradeCache = ((DbUpgradeWizardForm)ParentForm).UpgradeWork;
                }
                return upgradeCache;
            }
        }
        private UpgradeConfiguration upgradeCache = null;

        public DbUpgradeWizardStepBase()
        {
            InitializeComponent();
            // Replaces the designer's placeholder text with the application's product version at
            // run time.
            versionLabel.Text = Application.ProductVersion;
        }

        #region General Methods
        protected void StartBusy()
        {
            this.Cursor = Cursors.WaitCursor;
        }

        protected void EndBusy()
        {
            this.Cursor = Cursors.Default;
        }

        protected void EnableNextButton()
        {
            // Climbs two parent levels and searches all their descendants. Indexing [0] throws if
            // no control named nextBtn is found there, and the same holds in DisableNextButton.
            Button nextButton = (Button)this.Parent.Parent.Controls.Find("nextBtn", true)[0];
            nextButton.Enabled = true;
        }
        protected void DisableNextButton()
        {
            Button nextButton = (Button)this.Parent.Parent.Controls.Find("nextBtn", true)[0];
            nextButton.Enabled = false;
        }
        #endregion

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DbUpgradeWizardStepBase));
            this.versionLabel = new System.Windows.Forms.Label();
            this.topPnl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pageImg)).BeginInit();
            this.SuspendLayout();
            // 
            // topPnl
            // 
            this.topPnl.Controls.Add(this.versionLabel);
            this.topPnl.Controls.SetChildIndex(this.pageImg, 0);
            this.topPnl.Controls.SetChildIndex(this.titleLbl, 0);
            this.topPnl.Controls.SetChildIndex(this.descriptionLbl, 0);
            this.topPnl.Controls.SetChildIndex(this.versionLabel, 0);
            this.topPnl.Controls.SetChildIndex(this.topStripPanel, 0);
            // 
            // pageImg
            // 
            this.pageImg.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this.pageImg.Image = ((System.Drawing.Image)(resources.GetObject("pageImg.Image")));
            this.pageImg.Location = new System.Drawing.Point(340, 6);
            this.pageImg.Size = new System.Drawing.Size(154, 65);
            // 
            // titleLbl
            // 
            this.titleLbl.Size = new System.Drawing.Size(288, 17);
            this.titleLbl.Text = "Raldaro Database Upgrade Wizard";
            // 
            // descriptionLbl
            // 
            this.descriptionLbl.Location = new System.Drawing.Point(17, 24);
            this.descriptionLbl.Size = new System.Drawing.Size(305, 32);
            this.descriptionLbl.Text = "";
            // 
            // versionLabel
            // 
            this.versionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.versionLabel.ForeColor = System.Drawing.Color.DimGray;
            this.versionLabel.Location = new System.Drawing.Point(248, 8);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new System.Drawing.Size(70, 13);
            this.versionLabel.TabIndex = 4;
            this.versionLabel.Text = "5.1.40000.999";
            this.versionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // DbUpgradeWizardStepBase
            // 
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(491, 320);
            this.Name = "DbUpgradeWizardStepBase";
            this.topPnl.ResumeLayout(false);
            this.topPnl.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pageImg)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
