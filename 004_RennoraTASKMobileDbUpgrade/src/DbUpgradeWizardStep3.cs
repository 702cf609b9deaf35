/*
 * Final wizard page: shows success in green or failure in red from DbUpgradeWizardForm.Succeeded,
 * puts the WorkDone log in a text box and disables Back, with a button that copies the log to the
 * clipboard.
 */
using System;
using Rennora.TASKMobile.Utilities.DbUpgradeTools;
using System.Windows.Forms;

namespace Rennora.TASKMobile.DbUpgrade
{
    public class DbUpgradeWizardStep3 : DbUpgradeWizardStepBase
    {
        public DbUpgradeWizardStep3()
        {
            InitializeComponent();
        }

        protected override void OnShow()
        {
            this.DisableBackButton();

            // Both outcomes fill the same template; only the word and the color differ.
            if (DbUpgradeWizardForm.Succeeded)
            {
                descriptionLbl.Text = string.Format("The database upgrade {0}. Please review the log for details.", "succeeded");
                descriptionLbl.ForeColor = System.Drawing.Color.Green;
            }
            else
            {
                descriptionLbl.Text = string.Format("The database upgrade {0}. Please review the log for details.", "failed");
                descriptionLbl.ForeColor = System.Drawing.Color.Red;
            }

            txtWorkDone.Text = DbUpgradeWizardForm.WorkDone;

        }

        private void cmdCopyToClipboard_Click(object sender, EventArgs e)
        {
            // Passing true keeps the copied text on the clipboard after the application exits.
            Clipboard.SetDataObject(DbUpgradeWizardForm.WorkDone, true);
        }

        private void DisableBackButton()
        {
            // Found by name under the page's grandparent, the wizard form, as on the upgrade page.
            Button backButton = (Button)Parent.Parent.Controls.Find("backBtn", true)[0];
            backButton.Enabled = false;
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DbUpgradeWizardStep3));
            this.txtWorkDone = new System.Windows.Forms.TextBox();
            this.cmdCopyToClipboard = new System.Windows.Forms.Button();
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
            this.descriptionLbl.Size = new System.Drawing.Size(274, 32);
            this.descriptionLbl.Text = "The database upgrade {0}.";
            // 
            // topStripPanel
            // 
            this.topStripPanel.Size = new System.Drawing.Size(474, 4);
            // 
            // txtWorkDone
            // 
            this.txtWorkDone.Location = new System.Drawing.Point(19, 71);
            this.txtWorkDone.Multiline = true;
            this.txtWorkDone.Name = "txtWorkDone";
            this.txtWorkDone.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtWorkDone.Size = new System.Drawing.Size(450, 177);
            this.txtWorkDone.TabIndex = 1;
            // 
            // cmdCopyToClipboard
            // 
            this.cmdCopyToClipboard.Location = new System.Drawing.Point(371, 254);
            this.cmdCopyToClipboard.Name = "cmdCopyToClipboard";
            this.cmdCopyToClipboard.Size = new System.Drawing.Size(98, 23);
            this.cmdCopyToClipboard.TabIndex = 3;
            this.cmdCopyToClipboard.Text = "Copy to Clipboard";
            this.cmdCopyToClipboard.UseVisualStyleBackColor = true;
            this.cmdCopyToClipboard.Click += new System.EventHandler(this.cmdCopyToClipboard_Click);
            // 
            // DbUpgradeWizardStep3
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
            this.ClientSize = new System.Drawing.Size(474, 280);
            this.Controls.Add(this.txtWorkDone);
            this.Controls.Add(this.cmdCopyToClipboard);
            this.Name = "DbUpgradeWizardStep3";
            this.Text = "SQLCompareWizardStep5";
            this.Controls.SetChildIndex(this.cmdCopyToClipboard, 0);
            this.Controls.SetChildIndex(this.txtWorkDone, 0);
            this.Controls.SetChildIndex(this.topPnl, 0);
            this.topPnl.ResumeLayout(false);
            this.topPnl.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pageImg)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private TextBox txtWorkDone;
        private Button cmdCopyToClipboard;
        private System.ComponentModel.IContainer components = null;

    }
}
