/*
 * Polls whether internet sharing is active on a background thread and reports each result through
 * OnStatusUpdated. Init stops any earlier thread and starts a fresh one, Start and Pause switch
 * reporting on and off without touching the thread, and Close stops it. The state begins as Idle,
 * the enum's default, so nothing is reported until Start is called.
 */
using System.Threading;

namespace GamingCenter.CtrlInternetSharing
{
    class SharingStatusUpdater
    {
        enum State
        {
            Idle,
            Updating
        }

        public delegate void dlg_statusUpdated(bool isSharing);
        /// <summary>
        /// Raised on the worker thread, not the UI thread, so WPF handlers must go through a
        /// Dispatcher before touching controls.
        /// </summary>
        public event dlg_statusUpdated OnStatusUpdated;

        private Thread trdUpdater;
        private bool IsTrdRunning = true;
        private State CurState;

        public SharingStatusUpdater()
        {
        }

        public void Init()
        {
            CloseTrdUpdate();
            StartUpdateThread();            
        }

        public void Start()
        {
            ChangeState(State.Updating);
        }

        public void Pause()
        {
            ChangeState(State.Idle);
        }

        public void Close()
        {
            CloseTrdUpdate();            
        }

        void ChangeState(State state)
        {
            if (state == CurState)
                return;

            CurState = state;
        }

        bool IsUpdating()
        {
            if (CurState == State.Updating)
                return true;
            else
                return false;
        }

        void NotifyStatusUpdated(bool isSharing)
        {
            if (OnStatusUpdated != null)
                OnStatusUpdated(isSharing);
        }

        void TrdUpdateFunc()
        {
            while (IsTrdRunning)
            {
                // The wait comes before each check, so reports arrive at most every 15 seconds and
                // the first one no sooner than 15 seconds after Init; a Pause during the wait
                // suppresses that round's report.
                Thread.Sleep(15000);
                if (IsUpdating())
                {
                    NotifyStatusUpdated(InternetSharingUtil.IsSharing());
                }
            }
        }

        void StartUpdateThread()
        {
            IsTrdRunning = true;
            trdUpdater = new System.Threading.Thread(TrdUpdateFunc);
            trdUpdater.IsBackground = true;
            trdUpdater.Start();
        }

        void CloseTrdUpdate()
        {
            // Clearing the flag lets the loop end after its current sleep, while Abort stops it at
            // once; any exception from Abort is ignored.
            IsTrdRunning = false;
            if (trdUpdater != null)
            {
                if (trdUpdater.IsAlive)
                {
                    try
                    {
                        trdUpdater.Abort();
                    }
                    catch (System.Exception)
                    {
                    }
                    finally
                    {
                        trdUpdater = null;
                    }
                }
            }
        }
    }
}
