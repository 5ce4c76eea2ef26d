using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using Xunit;

namespace SydaVio.Tests
{
    /// <summary>
    /// Runs test code on one STA thread for the whole test run. Mono's Windows Forms posts every
    /// await continuation to the thread that first used it, so all forms must live on that one.
    /// </summary>
    internal static class UiThread
    {
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        static UiThread()
        {
            var thread = new Thread(() =>
            {
                foreach (Action action in Work.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action action)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            Work.Add(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });

            Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "the UI thread did not finish");
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
