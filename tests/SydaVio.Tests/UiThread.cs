using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SydaVio.Tests
{
    /// <summary>
    /// Runs test code on one STA thread for the whole test run: Mono's Windows Forms posts every
    /// await continuation to the thread that first used it, so all forms must live on that one.
    /// </summary>
    internal static class UiThread
    {
        public static readonly string Stubs = Path.GetFullPath(
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs"));

        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        static UiThread()
        {
            // The dialogs' system sounds play into the sound card stand-in.
            Environment.SetEnvironmentVariable("ALSA_CONFIG_PATH", Path.Combine(Stubs, "asound.conf"));

            var thread = new Thread(() =>
            {
                foreach (Action action in Work.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Runs action on the UI thread and hands each form that opens meanwhile, once it shows,
        /// to answer, on the same thread.
        /// </summary>
        public static void Run(Action action, Action<Form> answer)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            Work.Add(() =>
            {
                var seen = new HashSet<Form>(Application.OpenForms.Cast<Form>());
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (form.Visible && seen.Add(form))
                            answer(form);
                    }
                };
                timer.Start();

                try { action(); }
                catch (Exception e) { error = e; }
                finally
                {
                    timer.Dispose();
                    done.Set();
                }
            });

            Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "the UI thread did not finish");
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
