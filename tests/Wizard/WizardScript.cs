using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Rennora.TASKMobile.DbUpgrade;
using Xunit;

namespace Tests.Wizard
{
    /// <summary>Starts the program's Main as a user would and plays the steps on its windows, one at a
    /// time from a timer, modal dialogs included: a step returns true once it has acted.</summary>
    public static class WizardScript
    {
        static readonly BlockingCollection<Action> jobs = new BlockingCollection<Action>();
        static List<Form> earlier = new List<Form>();

        static WizardScript()
        {
            // Every run goes through one UI thread, as in the program.
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                // An exception that escapes the program's handlers fails the run (Mono would end the message loop).
                Application.ThreadException += (s, e) => failure = failure ?? e.Exception;
                foreach (Action job in jobs.GetConsumingEnumerable()) job();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(params Func<bool>[] steps)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            jobs.Add(() => { try { RunOnUiThread(steps); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
            if (!done.Wait(TimeSpan.FromMinutes(3))) throw new TimeoutException("the wizard's thread is stuck at step " + next, failure);
            if (error != null) throw error;
        }

        static DbUpgradeWizardForm wizard;
        static int next;
        static Exception failure;

        /// <summary>The wizard of this run. Mono leaves it out of OpenForms once its control box changes.</summary>
        public static DbUpgradeWizardForm UpgradeWizard => wizard = wizard ?? Open<DbUpgradeWizardForm>();

        static void RunOnUiThread(Func<bool>[] steps)
        {
            earlier = Application.OpenForms.Cast<Form>().ToList();
            wizard = null;
            next = 0;
            failure = null;
            DateTime deadline = DateTime.Now.AddSeconds(90);
            var timer = new System.Windows.Forms.Timer { Interval = 150 };
            timer.Tick += (s, e) =>
            {
                try
                {
                    if (failure != null) throw failure;
                    if (next < steps.Length && steps[next]()) next++;
                    else if (DateTime.Now > deadline) throw new TimeoutException("step " + next + " never came");
                }
                catch (Exception ex)
                {
                    failure = failure ?? ex;
                    timer.Stop();
                    foreach (Form form in Application.OpenForms.Cast<Form>().Reverse().ToList()) form.Close();
                    wizard?.Close();
                }
            };
            timer.Start();
            // A fresh start: the settings (and the upgrade configuration read from them) as a new process reads them.
            Assembly program = typeof(DbUpgradeWizardForm).Assembly;
            ((System.Configuration.ApplicationSettingsBase)program.GetType("Rennora.TASKMobile.DbUpgrade.Properties.Settings").GetProperty("Default").GetValue(null)).Reload();
            program.EntryPoint.Invoke(null, null);
            timer.Stop();
            timer.Dispose();
            if (failure != null) throw new Exception("wizard script failed", failure);
            Assert.Equal(steps.Length, next);
        }

        public static T Open<T>() where T : Form => Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible && !earlier.Contains(f));

        public static T Find<T>(Control root, string name) where T : Control => (T)root.Controls.Find(name, true).First();

        /// <summary>The text of the message box on screen, or null.</summary>
        public static string MessageText()
        {
            Form box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible);
            return box == null ? null : (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        }

        public static void AnswerMessage(DialogResult answer)
        {
            Form box = Application.OpenForms.Cast<Form>().Last(f => f.GetType().Name == "MessageBoxForm" && f.Visible);
            var buttons = (Button[])box.GetType().GetField("buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            buttons.First(b => b != null && b.Text.Replace("&", "") == answer.ToString()).PerformClick();
        }

        /// <summary>The wizard's page on screen.</summary>
        public static Form Page(DbUpgradeWizardForm wizard) =>
            wizard.Controls.Find("pagePnl", true).First().Controls.Cast<Form>().FirstOrDefault(p => p.Visible);

        /// <summary>Clicks later, from the message loop, so that a dialog it opens does not hold up the script.</summary>
        public static void Click(Control root, string button) => Later(root, () => Find<Button>(root, button).PerformClick());

        public static void Later(Control root, Action action) => root.BeginInvoke(action);

        public static Func<bool> When(Func<bool> ready, Action action) => () =>
        {
            if (!ready()) return false;
            action();
            return true;
        };
    }
}
