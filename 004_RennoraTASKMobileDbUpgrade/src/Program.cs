using Rennora.TASKMobile.Utilities.DbUpgradeTools;
using System;
using System.Windows.Forms;
using Rennora.Windows.Forms.Wizard;
using Rennora.Windows.Forms;

namespace Rennora.TASKMobile.DbUpgrade
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            //Used wizard pages defined with custom pages to modify layout
            DbUpgradeWizardForm dbUpgradeWizard = new DbUpgradeWizardForm();

            // Page order is the wizard order. The resource confirmation page must follow step 1,
            // so the databases are already selected when it runs.
            dbUpgradeWizard.AddPage(new DbUpgradeWizardStep1());
            dbUpgradeWizard.AddPage(new ResourceConfirmationWizardStep());
            dbUpgradeWizard.AddPage(new DbUpgradeWizardStep2());
            dbUpgradeWizard.AddPage(new DbUpgradeWizardStep3());

            // Modal dialog; the application ends when the wizard closes. Disposing it disposes its
            // pages, and the first page disposes the connection dialog it created.
            dbUpgradeWizard.ShowDialog();
            dbUpgradeWizard.Dispose();
        }
    }
}
