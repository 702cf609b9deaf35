namespace Rennora.TASKMobile.DbUpgrade
{
    partial class DbUpgradeWizardForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DbUpgradeWizardForm));
            this.SuspendLayout();
            // 
            // cancelBtn
            // 
            this.cancelBtn.Location = new System.Drawing.Point(412, 10);
            // 
            // DbUpgradeWizardForm
            // 
            this.ClientSize = new System.Drawing.Size(487, 324);
            this.ControlBox = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DbUpgradeWizardForm";
            this.Text = "Raldaro Database Upgrade Wizard";
            this.ResumeLayout(false);
        }
    }
}
