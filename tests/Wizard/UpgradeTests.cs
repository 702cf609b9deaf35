/*
 * Drives whole upgrade runs through the wizard against a server seeded with the old Raldaro and
 * DataMart schemas, and each class gets its own OldDatabases instance through IClassFixture. One
 * test checks the features page: its columns, the pending features, the space total and Next held
 * back until the confirmation box is checked. Another upgrades both databases and checks the
 * result page, the clipboard, the schema, the recorded versions, the custom indexes and the log
 * file. It then runs again and sees the features step skipped. Two more make a run fail, through a
 * broken pre-script or a configuration without its directory, and check the failure page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Rennora.TASKMobile.DbUpgrade;
using Rennora.TASKMobile.Utilities.DbUpgradeTools;
using Xunit;
using static Tests.Wizard.DatabaseSteps;
using static Tests.Wizard.WizardScript;

namespace Tests.Wizard
{
    [Collection("Wizard")]
    public class FeaturesPageTests : IClassFixture<OldDatabases>
    {
        readonly OldDatabases server;

        public FeaturesPageTests(OldDatabases server) => this.server = server;

        [Fact]
        public void W6_Features_page_lists_what_is_not_installed_with_its_space_and_waits_for_the_confirmation()
        {
            // Connect's steps run first, then the page steps; ToArray builds the params array that
            // Run takes.
            Run(Connect(server, 0, "Raldaro").Concat(new[]
            {
                Tick("DbUpgradeWizardStep1"),
                Next(),
                When(() => Page(UpgradeWizard) is ResourceConfirmationWizardStep, () =>
                {
                    Form page = Page(UpgradeWizard);
                    var grid = Find<DataGridView>(page, "featureUpdatesGrid");
                    Assert.Equal(new[] { "Database", "Feature Name", "Space Required (Gb)" }, grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Select(c => c.HeaderText));
                    // Column 1 holds the feature name and column 2 the space as a double; the
                    // names are sorted so the grid's row order does not matter.
                    Assert.Equal(new[] { "Messaging precision timing", "Sync 64 bit" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[1].Value).OrderBy(n => n));
                    double total = grid.Rows.Cast<DataGridViewRow>().Sum(r => (double)r.Cells[2].Value);
                    // The total is joined with the default double formatting, so if the rows sum
                    // to 1.5 the label must read "…upgrade: 1.5 Gb".
                    Assert.Equal("Estimated disk space required for feature(s) upgrade: " + total + " Gb", Find<Label>(page, "lblFreeDiskSpace").Text);
                    // Next stays disabled until the confirmation box is checked, and becomes
                    // enabled as soon as it is.
                    Assert.False(Find<Button>(UpgradeWizard, "nextBtn").Enabled);
                    Find<CheckBox>(page, "confirmCheckbox").Checked = true;
                    Assert.True(Find<Button>(UpgradeWizard, "nextBtn").Enabled);
                    // Cancels, so this test upgrades nothing.
                    Click(UpgradeWizard, "cancelBtn");
                })
            }).ToArray());
        }
    }

    [Collection("Wizard")]
    public class UpgradeRunTests : IClassFixture<OldDatabases>
    {
        readonly OldDatabases server;

        public UpgradeRunTests(OldDatabases server) => this.server = server;

        /// <summary>
        /// Waits for the result page, runs the caller's checks on it, then presses nextBtn to
        /// leave.
        /// </summary>
        Func<bool> Finish(Action<Form> check) => When(() => Page(UpgradeWizard) is DbUpgradeWizardStep3, () =>
        {
            check(Page(UpgradeWizard));
            Click(UpgradeWizard, "nextBtn");
        });

        [Fact]
        public void W7_W8_Upgrade_runs_each_database_shows_the_result_and_log_writes_the_log_file_and_a_second_run_skips_the_features_page()
        {
            string logs = Path.Combine(Application.UserAppDataPath, "Logs");
            // Starts one second early so that a log file written within the same second still
            // passes the timestamp filter below.
            DateTime started = DateTime.Now.AddSeconds(-1);
            // The second connection, on grid row 1, types only the password.
            Run(Connect(server, 0, "Raldaro").Concat(Connect(server, 1, "DataMart", false)).Concat(new[]
            {
                Tick("DbUpgradeWizardStep1"),
                Next(),
                Tick("ResourceConfirmationWizardStep"),
                Next(),
                Finish(page =>
                {
                    Assert.Equal("The database upgrade succeeded. Please review the log for details.", Find<Label>(page, "descriptionLbl").Text);
                    string log = Find<TextBox>(page, "txtWorkDone").Text;
                    Assert.Contains("Complete Raldaro database upgrade.", log);
                    Assert.Contains("Adding Column [dbo].[DM_TASK].[TSK_NOTE]", log);
                    Find<Button>(page, "cmdCopyToClipboard").PerformClick();
                    // The copy button must put exactly the wizard's static WorkDone text on the
                    // clipboard.
                    Assert.Equal(DbUpgradeWizardForm.WorkDone, Clipboard.GetDataObject().GetData(DataFormats.Text));
                })
            }).ToArray());

            // After the run, OBQ_ID has been widened to bigint and MSG_TIME has become datetime2.
            Assert.Equal("bigint", server.Scalar("Raldaro", "SELECT DATA_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'SY_OUTBOUND_QUEUE' AND COLUMN_NAME = 'OBQ_ID'"));
            Assert.Equal("datetime2", server.Scalar("Raldaro", "SELECT DATA_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'TM_MESSAGE_QUEUE' AND COLUMN_NAME = 'MSG_TIME'"));
            // Two Database rows are expected in TM_COMPONENT_VERSION after the upgrade.
            Assert.Equal(2, server.Scalar("Raldaro", "SELECT COUNT(*) FROM TM_COMPONENT_VERSION WHERE CVE_TYPE = 'Database'"));
            // The test host has no entry assembly, so the new row lacks the number that the program writes.
            server.Scalar("Raldaro", "UPDATE TM_COMPONENT_VERSION SET CVE_VERSION_NUMBER = '5.1.40000.999' WHERE CVE_VERSION_NUMBER IS NULL");
            // DataMart must now yield exactly one custom index script.
            Assert.Single(new DatabaseUtil(server.Server, "DataMart", server.User, server.Password).GetCustomIndexesScripts());
            // Of the log files written since the run started, at least one must record DataMart's
            // completion.
            Assert.Contains(Directory.GetFiles(logs, "*.log").Where(f => File.GetLastWriteTime(f) >= started),
                f => File.ReadAllText(f).Contains("Complete DataMart database upgrade."));

            // The second run on Raldaro has no features left to install, so Next leads from step 1
            // straight to the result page, where the features grid has no data source.
            Run(Connect(server, 0, "Raldaro").Concat(new[]
            {
                Tick("DbUpgradeWizardStep1"),
                Next(),
                Finish(page => Assert.Null(Find<DataGridView>(UpgradeWizard, "featureUpdatesGrid").DataSource))
            }).ToArray());
        }
    }

    [Collection("Wizard")]
    public class FailedRunTests : IClassFixture<OldDatabases>
    {
        readonly OldDatabases server;

        public FailedRunTests(OldDatabases server) => this.server = server;

        [Fact]
        public void W7_A_failing_pre_script_stops_the_run_and_the_result_page_says_so()
        {
            // Places a broken script in Raldaro's PreScripts folder; the finally block deletes
            // that folder with everything in it.
            string scripts = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Raldaro", "PreScripts");
            Directory.CreateDirectory(scripts);
            File.WriteAllText(Path.Combine(scripts, "broken.sql"), "ALTER TABLE NO_SUCH_TABLE ADD X int");
            try
            {
                Run(Connect(server, 0, "Raldaro").Concat(UpgradeFails(log =>
                {
                    Assert.Contains("NO_SUCH_TABLE", log);
                    // The log shows the failing table and no start of the schema upgrade, so the
                    // run stopped at the pre-script.
                    Assert.DoesNotContain("Starting Schema Upgrade", log);
                })).ToArray());
            }
            finally
            {
                Directory.Delete(scripts, true);
            }
            // OBQ_ID is still int, where a successful run makes it bigint.
            Assert.Equal("int", new DatabaseUtil(server.Server, "Raldaro", server.User, server.Password).GetColumnDataType("SY_OUTBOUND_QUEUE", "OBQ_ID"));
        }

        /// <summary>
        /// After connecting, reflection clears the first configured database's Directory, so
        /// building its provider throws and the ArgumentNullException must show up in the log.
        /// </summary>
        [Fact]
        public void W7_An_error_outside_the_providers_steps_fails_the_run_and_is_logged()
        {
            // A configuration without its package Directory: the provider cannot be built for it.
            Run(Connect(server, 0, "Raldaro").Concat(new[]
            {
                When(() => Grid() != null, () => ((UpgradeConfiguration)typeof(DbUpgradeWizardForm).GetProperty("UpgradeWork", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(UpgradeWizard)).Databases[0].Directory = null)
            }).Concat(UpgradeFails(log => Assert.Contains("ArgumentNullException", log))).ToArray());
        }

        /// <summary>Runs the upgrade of the selected database and checks the failure page and its log.</summary>
        static IEnumerable<Func<bool>> UpgradeFails(Action<string> checkLog) => new[]
        {
            Tick("DbUpgradeWizardStep1"),
            Next(),
            Tick("ResourceConfirmationWizardStep"),
            Next(),
            When(() => Page(UpgradeWizard) is DbUpgradeWizardStep3, () =>
            {
                Form page = Page(UpgradeWizard);
                // The result page reports the failure in its description label.
                Assert.Equal("The database upgrade failed. Please review the log for details.", Find<Label>(page, "descriptionLbl").Text);
                checkLog(Find<TextBox>(page, "txtWorkDone").Text);
                // Leaves the result page after the caller's checks on the log text.
                Click(UpgradeWizard, "nextBtn");
            })
        };
    }
}
