/*
 * Builds the steps a user performs on the wizard's first page and in the database connection
 * dialog, each as a Func<bool> that does nothing and returns false until its window or control is
 * ready. Connect chains them in order: it opens a row's dialog by raising the grid's cell click,
 * types the login, moves focus through the database list, picks the database once it is listed and
 * saves, then waits for the dialog to close. Next and Tick drive the wizard's own button and
 * confirmation check box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Rennora.TASKMobile.DbUpgrade;
using static Tests.Wizard.WizardScript;

namespace Tests.Wizard
{
    /// <summary>The stand-in holding Raldaro and DataMart in their old form.</summary>
    public class OldDatabases : SqlServerStandInFixture
    {
        /// <summary>
        /// Seeds both databases from their old-form scripts; the first base argument is left null.
        /// </summary>
        public OldDatabases() : base(null, Seed("Raldaro", "raldaro_old.sql"), Seed("DataMart", "datamart_old.sql")) { }
    }

    /// <summary>What a user does on step 1 and in the connection dialog.</summary>
    public static class DatabaseSteps
    {
        /// <summary>
        /// Searches the wizard's whole control tree and returns null while there is no wizard or
        /// the grid is hidden or has no rows, which the steps read as not ready yet.
        /// </summary>
        public static DataGridView Grid() => UpgradeWizard?.Controls.Find("databaseUpdatesGrid", true).OfType<DataGridView>().FirstOrDefault(g => g.Visible && g.Rows.Count > 0);

        /// <summary>Clicks the database's link in the grid, which opens the connection dialog.</summary>
        public static Func<bool> OpenDialog(int row) => When(() => Grid() != null, () => Later(Grid(), () =>
            typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Grid(), new object[] { new DataGridViewCellEventArgs(Grid().Columns["DatabaseColumn"].Index, row) })));

        /// <summary>
        /// The newest visible connection dialog opened during this run, or null.
        /// </summary>
        public static DbConfigForm Dialog() => Open<DbConfigForm>();

        /// <summary>
        /// Throws if the dialog is closed or no control has that name, and that failure ends the
        /// run.
        /// </summary>
        public static void Type(string field, string text) => Find<Control>(Dialog(), field).Text = text;

        /// <summary>
        /// Focus goes to the user name box first, then to the database list.
        /// </summary>
        public static Func<bool> ListDatabases() => When(() => Dialog() != null, () =>
        {
            Find<TextBox>(Dialog(), "usernameTextbox").Focus();
            // The second focus change is posted through BeginInvoke, so the message loop handles
            // the first change before it runs.
            Later(Dialog(), () => Find<ComboBox>(Dialog(), "databasesComboBox").Focus());
        });

        /// <summary>
        /// Waits until the list holds exactly this name; the run's overall deadline is the only
        /// time limit.
        /// </summary>
        public static Func<bool> Choose(string database) =>
            When(() => Find<ComboBox>(Dialog(), "databasesComboBox").Items.Contains(database), () =>
            {
                Find<ComboBox>(Dialog(), "databasesComboBox").SelectedItem = database;
                // The click is deferred, so this step counts as done before the save runs.
                Click(Dialog(), "SaveButton");
            });

        /// <summary>Opens the row's dialog, enters the login (server and user only when asked), picks the database and saves.</summary>
        public static IEnumerable<Func<bool>> Connect(SqlServerStandInFixture server, int row, string database, bool typeServerAndUser = true)
        {
            yield return OpenDialog(row);
            yield return When(() => Dialog() != null, () =>
            {
                // When false, the server and user fields keep what the dialog already shows and
                // only the password is typed.
                if (typeServerAndUser)
                {
                    Type("serversCombobox", server.Server);
                    Type("usernameTextbox", server.User);
                }
                Type("passwordTextBox", server.Password);
            });
            yield return ListDatabases();
            yield return Choose(database);
            // Completes only once the dialog has gone, so the following steps start from the
            // wizard alone.
            yield return () => Dialog() == null;
        }

        /// <summary>
        /// Waits for Next to become enabled, for example after a page's confirmation box is
        /// checked.
        /// </summary>
        public static Func<bool> Next() => When(() => Find<Button>(UpgradeWizard, "nextBtn").Enabled, () => Click(UpgradeWizard, "nextBtn"));

        /// <summary>
        /// Compares the visible page's type name, such as "DbUpgradeWizardStep1", before checking
        /// that page's confirmCheckbox.
        /// </summary>
        public static Func<bool> Tick(string page) => When(() => Page(UpgradeWizard)?.GetType().Name == page,
            () => Find<CheckBox>(Page(UpgradeWizard), "confirmCheckbox").Checked = true);
    }
}
