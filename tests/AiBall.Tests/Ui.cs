/*
 * Runs a test form on its own STA thread with a message loop and lets a script drive it through
 * reflection-raised events and menu clicks, pumping messages between steps so handlers settle. A
 * Windows Forms timer on that same thread checks the open forms every 100 ms. It records and
 * closes each message box, and answers each folder browser with FolderToChoose. Pump, WaitFor and
 * the control helpers are meant to be called from the script, because they run on the UI thread
 * and need the form that Run stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace AiBall.Tests
{
    /// <summary>
    /// Runs a form on its own UI thread as the program would, and drives it through its controls.
    /// Message boxes are closed as they open and their texts kept; a folder dialog gets
    /// FolderToChoose and OK.
    /// </summary>
    public sealed class Ui
    {
        public readonly List<string> Messages = new List<string>();
        public string FolderToChoose;
        /// <summary>
        /// Each dialog is handled at most once, so one still open on the next tick is not closed or
        /// clicked again.
        /// </summary>
        readonly HashSet<Form> _handled = new HashSet<Form>();
        Form _form;

        /// <summary>
        /// With threadChecks a control touched from another thread throws, as on Windows under a
        /// debugger. Mono's message box on a worker thread touches the other windows too, so a run
        /// that shows one goes without.
        /// </summary>
        public static void Run<T>(Func<T> create, Action<T, Ui> script, bool threadChecks = false) where T : Form
        {
            // Set before the thread creates any controls, and reset to false after the join so the
            // next run does not inherit it.
            Control.CheckForIllegalCrossThreadCalls = threadChecks;
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                Ui ui = new Ui();
                // Created on the UI thread, the timer ticks only while that thread pumps messages:
                // inside Pump, or inside a modal dialog's own loop, which lets dialogs opened with
                // ShowDialog be dismissed.
                System.Windows.Forms.Timer watcher = new System.Windows.Forms.Timer { Interval = 100 };
                watcher.Tick += (s, e) => ui.CloseDialogs();
                watcher.Start();
                try
                {
                    T form = create();
                    ui._form = form;
                    form.Show();
                    // Lets the events raised by Show and the first layout run before the script
                    // starts.
                    ui.Pump(300);
                    script(form, ui);
                }
                catch (Exception e)
                {
                    // Kept and rethrown on the test thread after the join, with the original stack
                    // trace preserved.
                    error = e;
                }
                finally
                {
                    if (ui._form != null && !ui._form.IsDisposed) ui._form.Close();
                    // Pumps once more so closing handlers run while the timer can still dismiss
                    // any dialog they open.
                    ui.Pump(300);
                    watcher.Stop();
                }
            });
            // Windows Forms and its common dialogs need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            Control.CheckForIllegalCrossThreadCalls = false;
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        void CloseDialogs()
        {
            // Works on a copy, so forms that open or close during the loop do not change the
            // sequence being iterated.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (f == _form || !_handled.Add(f)) continue;
                FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                FieldInfo owner = f.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                {
                    lock (Messages) Messages.Add((string)text.GetValue(f));
                    // Queued, so the close runs after this tick returns rather than inside it.
                    f.BeginInvoke((MethodInvoker)f.Close);
                }
                else if (owner != null && owner.GetValue(f) is FolderBrowserDialog)
                {
                    ((FolderBrowserDialog)owner.GetValue(f)).SelectedPath = FolderToChoose;
                    // Clicking the button lets the dialog take its OK path with the path already
                    // set.
                    Button ok = f.Controls.OfType<Button>().First(b => b.Text == "OK");
                    f.BeginInvoke((MethodInvoker)ok.PerformClick);
                }
            }
        }

        public void Pump(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            // Pump(300) gives roughly 30 DoEvents passes with 10 ms sleeps between them.
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public void WaitFor(Func<bool> condition, int timeoutMs, string what)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition() && DateTime.Now < end) Pump(20);
            // Checks again, so a condition that became true during the last pump still passes.
            Assert.True(condition(), what);
        }

        public void WaitForMessage(string message, int timeoutMs)
        {
            WaitFor(() => { lock (Messages) return Messages.Contains(message); }, timeoutMs, "message \"" + message + "\"");
        }

        public T Find<T>(string name) where T : Control
        {
            // Searches nested controls, and throws unless exactly one control has that name.
            return (T)_form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Clicks a control that the user can see and use.
        /// </summary>
        public void Click(string name)
        {
            Control control = Find<Control>(name);
            Assert.True(control.Visible && control.Enabled, name + " can be clicked");
            // Raises the Click handlers directly, without mouse input, which is why visibility and
            // enablement are asserted first.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
            Pump(50);
        }

        public void PressKey(string name, Keys key)
        {
            // Unlike Click, this does not check whether the control is visible or enabled.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Find<Control>(name), new object[] { new KeyEventArgs(key) });
            Pump(50);
        }

        public void ClickMenu(string name)
        {
            ToolStripMenuItem item = Menu(_form.MainMenuStrip.Items, name);
            item.PerformClick();
            Pump(50);
        }

        static ToolStripMenuItem Menu(ToolStripItemCollection items, string name)
        {
            foreach (ToolStripMenuItem item in items.OfType<ToolStripMenuItem>())
            {
                // Depth-first, so the first match in menu order wins, including items in submenus.
                ToolStripMenuItem found = item.Name == name ? item : Menu(item.DropDownItems, name);
                if (found != null) return found;
            }
            return null;
        }

        public static TValue Field<TValue>(object target, string name)
        {
            Type type = target.GetType();
            // Looks up both public and private fields, instance and static, on the object's
            // runtime type.
            FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
            return (TValue)field.GetValue(target);
        }
    }
}
