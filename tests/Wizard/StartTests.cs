/*
 * Tests how the wizard starts. Main shows its four pages with the first one active and Back
 * disabled, and Cancel hides it. The first page lists the two packaged databases. When their
 * package folders are missing, a message is shown and Next stays disabled. Each test passes a step
 * that waits for a state and a step that checks it and cancels.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Rennora.TASKMobile.DbUpgrade;
using Xunit;
using static Tests.Wizard.WizardScript;

namespace Tests.Wizard
{
    /// <summary>
    /// Tests in the "Wizard" collection run one after another under xUnit, as they share the
    /// wizard's UI thread.
    /// </summary>
    [Collection("Wizard")]
    public class StartTests
    {
        [Fact]
        public void W1_Main_opens_the_four_pages_on_step_one_and_Cancel_closes_it()
        {
            DbUpgradeWizardForm wizard = null;
            // Captures the wizard only once its first page is on screen; the check step returns
            // true so that both steps count as done.
            Run(() => (wizard = Open<DbUpgradeWizardForm>()) != null && Page(wizard) is DbUpgradeWizardStep1,
                () =>
                {
                    Assert.Equal(4, Find<Panel>(wizard, "pagePnl").Controls.Count);
                    Assert.False(Find<Button>(wizard, "backBtn").Enabled);
                    Click(wizard, "cancelBtn");
                    return true;
                });
            // Checked after Run returns, once Main has ended.
            Assert.False(wizard.Visible);
        }

        [Fact]
        public void W2_Step1_lists_the_packaged_databases_and_says_so_when_there_are_none()
        {
            DataGridView grid = null;
            // The as cast yields null until the grid exists, and the rows are checked only once it
            // has filled.
            Run(() => (grid = Open<DbUpgradeWizardForm>()?.Controls.Find("databaseUpdatesGrid", true).FirstOrDefault() as DataGridView) != null && grid.Rows.Count > 0,
                () =>
                {
                    // Compares the names in the order the grid shows them.
                    Assert.Equal(new[] { "Raldaro", "DataMart" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["DatabaseColumn"].Value));
                    Click(Open<DbUpgradeWizardForm>(), "cancelBtn");
                    return true;
                });

            // Renaming both folders beside the test binaries hides the packages; the finally block
            // renames them back so later tests still find them.
            string packages = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Raldaro"), hidden = packages + ".away";
            string dataMart = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "DataMart"), hiddenMart = dataMart + ".away";
            Directory.Move(packages, hidden);
            Directory.Move(dataMart, hiddenMart);
            try
            {
                // Under Mono the page is shown twice as the wizard opens, and so is the message.
                Run(() => MessageText() == "No Databases configured for upgrade.",
                    () =>
                    {
                        // Answers every message with OK and returns false, so the step repeats
                        // until no message is left and Next is disabled; only then does it cancel
                        // and finish.
                        if (MessageText() != null) AnswerMessage(DialogResult.OK);
                        else if (Open<DbUpgradeWizardForm>() is DbUpgradeWizardForm wizard && !Find<Button>(wizard, "nextBtn").Enabled)
                        {
                            Click(wizard, "cancelBtn");
                            return true;
                        }
                        return false;
                    });
            }
            finally
            {
                Directory.Move(hidden, packages);
                Directory.Move(hiddenMart, dataMart);
            }
        }
    }
}
