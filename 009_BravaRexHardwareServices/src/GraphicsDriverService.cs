/*
 * Watches a named, manual-reset, system-wide event on a background thread. Each time the event is
 * signalled, it raises Reset on that thread. The thread starts in the constructor and runs until
 * the wait or a handler throws.
 */
using System;
using System.Threading;

namespace BravaRex.HardwareServices
{
    #region Using Dirrectives

    using BravaRex.Common;
    #endregion

    public class GraphicsDriverService : IGraphicsDriverService
    {
        #region Constants

        private const string DriverResetEventHandleName = @"XtuGraphicsDriverReset";

        private const string EventWatchThreadName = "GraphicsDriverEventThread";
        #endregion
        
        #region Events

        /// <summary>
        /// Starts with an empty handler, so invoking it needs no null check when there are no
        /// subscribers.
        /// </summary>
        public event EventHandler Reset = (p, t) => { };
        
        public GraphicsDriverService()
        {
            var graphicsResetHandlerThread = new Thread(new ThreadStart(GraphicsDriverResetThreadProc))
            {
                Name = EventWatchThreadName,
                IsBackground = true
            };

            // As a background thread, it does not keep the process alive at shutdown.
            graphicsResetHandlerThread.Start();
        }

        private void GraphicsDriverResetThreadProc()
        {
            Log.LogImportant("Starting graphics driver reset event watch");

            try
            {
                using (var driverSignal = new EventWaitHandle(false, EventResetMode.ManualReset, DriverResetEventHandleName))
                {
                    // WaitOne has no timeout here, so the loop ends only through an exception.
                    while (driverSignal.WaitOne())
                    {
                        Log.LogInformation("Received graphics driver reset event signal");
                        Reset(this, EventArgs.Empty);
                        // A manual-reset event stays signalled until it is reset, so WaitOne would
                        // return again straight away without this call. Because the reset follows
                        // the handlers, a signal that arrives while they run is cleared here.
                        driverSignal.Reset();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex + "Exception caught in the graphics driver reset thread proc. Watcher will terminate.");
            }

            Log.LogError("Graphics driver reset event watcher stopped");
        }

        #endregion
    }
}
