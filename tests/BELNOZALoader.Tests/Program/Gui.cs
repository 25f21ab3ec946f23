/*
 * Gives tests one long-lived STA thread on which all window code runs, fed through a blocking
 * queue, plus reflection helpers that reach private fields and methods and a timer-driven way to
 * answer modal dialogs. Run blocks the test thread until its action has finished there and
 * rethrows any exception with its original stack.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BELNOZALoader.Tests {
    /// <summary>
    /// Runs test code on one thread that owns every window, as the program's own UI thread does,
    /// and reaches the windows' private controls and handlers.
    /// </summary>
    static class Gui {
        /// <summary>
        /// The static constructor's thread takes these actions one at a time in order, so no two
        /// tests run window code at once.
        /// </summary>
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static Gui() {
            Thread t = new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); });
            t.IsBackground = true;
            // Windows Forms needs a single-threaded apartment for its windows and dialogs;
            // IsBackground lets the test process end while the loop still waits.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        public static void Run(Action action) {
            Exception error = null;
            using (ManualResetEvent done = new ManualResetEvent(false)) {
                work.Add(() => {
                    try { action(); } catch (Exception e) { error = e; }
                    done.Set();
                });
                // The two-minute limit keeps a dialog nobody answers from hanging the run;
                // ExceptionDispatchInfo keeps the failing assertion's stack trace.
                Assert.True(done.WaitOne(TimeSpan.FromMinutes(2)), "the UI thread did not finish");
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static T Get<T>(object form, string name) {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        public static object Call(object form, string name, params object[] args) {
            return form.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        /// <summary>
        /// Lets the modal loop run until the condition holds.
        /// </summary>
        public static void WaitFor(Func<bool> condition) {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!condition() && DateTime.Now < end) {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(condition(), "timed out");
        }

        /// <summary>
        /// Answers the next modal dialog of type T once it shows: answer acts on it as a user would.
        /// </summary>
        public static void Answer<T>(Action<T> answer) where T : Form {
            // A Windows Forms timer still ticks on this thread while ShowDialog runs its own
            // message loop, so it is started before the call that opens the dialog and polls every
            // 50 ms; it stops at the first visible T, answering only one dialog.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += (s, e) => {
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (dialog == null) return;
                timer.Stop();
                timer.Dispose();
                answer(dialog);
            };
            timer.Start();
        }

        public static void Click(Form dialog, string text) {
            Controls<Button>(dialog).First(b => b.Text == text).PerformClick();
        }

        /// <summary>
        /// Walks depth first, each control before its children, in the order of each Controls
        /// collection; tests rely on that order to index combo boxes.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<T> Controls<T>(Control parent) {
            foreach (Control c in parent.Controls) {
                if (c is T) yield return (T)(object)c;
                foreach (T inner in Controls<T>(c)) yield return inner;
            }
        }
    }
}
