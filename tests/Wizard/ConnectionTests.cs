/*
 * Drives the upgrade wizard's connection dialog with WizardScript steps against the OldDatabases
 * server fixture, each When pairing a condition on the UI with the action to take once it holds.
 * Steps run in the listed order, each condition describing the state the previous action leaves:
 * the dialog open, databases listed, or a message box shown or gone.
 */
using System.Linq;
using System.Windows.Forms;
using Rennora.TASKMobile.DbUpgrade;
using Xunit;
using static Tests.Wizard.DatabaseSteps;
using static Tests.Wizard.WizardScript;

namespace Tests.Wizard
{
    /// <summary>
    /// The Wizard collection runs these tests one at a time, so no two drive the UI at once.
    /// </summary>
    [Collection("Wizard")]
    public class ConnectionTests : IClassFixture<OldDatabases>
    {
        readonly OldDatabases server;

        public ConnectionTests(OldDatabases server) => this.server = server;

        [Fact]
        public void W3_Connection_dialog_checks_the_login_and_the_key_table_remembers_them_and_Cancel_deselects()
        {
            // Row 0: a wrong password is rejected with a message and the right one lists
            // databases; choosing master prompts about the Raldaro database, answering No keeps
            // the dialog open, and choosing Raldaro closes it and selects the row.
            Run(OpenDialog(0),
                When(() => Dialog() != null, () =>
                {
                    Type("serversCombobox", server.Server);
                    Type("usernameTextbox", server.User);
                    Type("passwordTextBox", "wrong");
                }),
                ListDatabases(),
                When(() => MessageText() == "Unable to connect to the database with the credentials provided.", () => AnswerMessage(DialogResult.OK)),
                When(() => MessageText() == null, () => Type("passwordTextBox", server.Password)),
                ListDatabases(),
                Choose("master"),
                When(() => MessageText()?.Contains("Raldaro database") == true, () => AnswerMessage(DialogResult.No)),
                When(() => MessageText() == null && Dialog() != null, () => { }),
                Choose("Raldaro"),
                When(() => Dialog() == null, () => Assert.Equal(true, Grid().Rows[0].Cells["SelectedColumn"].Value)),
                OpenDialog(1),
                When(() => Dialog() != null, () =>
                {
                    // The dialog for row 1 opens with the server and user entered for row 0.
                    Assert.Equal(server.Server, Find<ComboBox>(Dialog(), "serversCombobox").Text);
                    Assert.Equal(server.User, Find<TextBox>(Dialog(), "usernameTextbox").Text);
                    Click(Dialog(), "CancelButton");
                }),
                When(() => Dialog() == null, () =>
                {
                    // Cancel closes the dialog without selecting row 1.
                    Assert.Equal(false, Grid().Rows[1].Cells["SelectedColumn"].Value);
                    Click(UpgradeWizard, "cancelBtn");
                }));
        }

        [Fact]
        public void W3_Save_when_the_server_cannot_be_reached_says_so_and_keeps_the_dialog_open()
        {
            // A separate server, so disposing it leaves the shared fixture running.
            var gone = new OldDatabases();
            Run(OpenDialog(0),
                When(() => Dialog() != null, () =>
                {
                    Type("serversCombobox", gone.Server);
                    Type("usernameTextbox", gone.User);
                    Type("passwordTextBox", gone.Password);
                }),
                ListDatabases(),
                When(() => Find<ComboBox>(Dialog(), "databasesComboBox").Items.Contains("Raldaro"), () =>
                {
                    Find<ComboBox>(Dialog(), "databasesComboBox").SelectedItem = "Raldaro";
                    // Stopped after the databases were listed but before Save, so Save's own
                    // connection check fails.
                    gone.Dispose();
                    Click(Dialog(), "SaveButton");
                }),
                When(() => MessageText() == "Unable to connect to the database with the credentials provided.", () => AnswerMessage(DialogResult.OK)),
                When(() => MessageText() != "Unable to connect to the database with the credentials provided.", () =>
                {
                    // After OK no message remains and the dialog is still open, so it has to be
                    // cancelled.
                    Assert.Null(MessageText());
                    Click(Dialog(), "CancelButton");
                }),
                When(() => Dialog() == null, () => Click(UpgradeWizard, "cancelBtn")));
        }

        [Fact]
        public void W5_Custom_indexes_are_read_on_Save_and_only_DataMart_may_preserve_them()
        {
            // Connects Raldaro on row 0 and DataMart on row 1 before checking the grid.
            Run(Connect(server, 0, "Raldaro").Concat(Connect(server, 1, "DataMart")).Concat(new[]
            {
                When(() => Grid() != null, () =>
                {
                    // Refreshed before reading so the cells show the values read on Save.
                    Grid().Refresh();
                    DataGridViewRow raldaro = Grid().Rows[0], dataMart = Grid().Rows[1];
                    // Only DataMart preserves custom indexes by default and lets the user change
                    // it; the Raldaro cell is read-only.
                    Assert.Equal(true, dataMart.Cells["PreserveCustomIndexes"].Value);
                    Assert.False(dataMart.Cells["PreserveCustomIndexes"].ReadOnly);
                    Assert.True(raldaro.Cells["PreserveCustomIndexes"].ReadOnly);
                    Click(UpgradeWizard, "cancelBtn");
                })
            }).ToArray());
        }
    }
}
