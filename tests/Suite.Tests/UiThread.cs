using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Suite.Tests
{
    /// <summary>
    /// Mono's Windows Forms keeps to the thread that first uses it: every window of the tests is
    /// made, used and closed on this one thread.
    /// </summary>
    public static class UiThread
    {
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static UiThread()
        {
            var thread = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static T Run<T>(Func<T> function)
        {
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { result = function(); }
                    catch (Exception e) { error = e; }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                throw new AggregateException(error);
            return result;
        }

        public static void Run(Action action) => Run(() => { action(); return 0; });
    }
}
