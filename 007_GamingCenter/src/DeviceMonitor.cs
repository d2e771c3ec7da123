/*
 * Watches, on a background thread, whether the default device ID reported by a Volume differs from
 * that Volume's own device ID, and raises OnDeviceChanged when it does. Init starts the thread
 * after stopping any earlier one. Start and Pause switch between polling and idling, and Close
 * drops all handlers and stops the thread. The state starts as Idle, the first enum member, so
 * nothing is checked until Start is called. The event fires again on every 10-second poll for as
 * long as the two IDs differ.
 */
using System;
using System.Threading;
using WMIHookFnLib;

namespace GamingCenter
{
    class DeviceMonitor
    {
        public delegate void dlg_devChanged();
        public event dlg_devChanged OnDeviceChanged;

        Volume mVol;
        Thread trdMonitor;
        bool IsTrdRunning = true;

        enum State { Idle, Normal }

        State CurState;

        public DeviceMonitor() 
        { 
        }

        public void SetDevice(Volume vol)
        {
            mVol = vol;
        }

        public void Init() 
        {
            CloseTrdUpdate();
            StartUpdateThread();
        }

        public void Start() 
        { 
            ChangeState(State.Normal); 
        }

        public void Pause()
        { 
            ChangeState(State.Idle); 
        }

        public void Close()
        {
            OnDeviceChanged = null;
            CloseTrdUpdate();
        }

        void ChangeState(State state)
        {
            if (state == CurState)
            {
                return;
            }

            CurState = state;
        }

        bool IsPaused()
        {
            return CurState == State.Idle ? true : false;
        }

        void NotifyDefaultDeviceChanged()
        {
            if (OnDeviceChanged != null)
            {
                OnDeviceChanged();
            }
        }

        void TrdMonitorFunc() 
        {
            while (IsTrdRunning)
            {
                // Sleeps first, so the first comparison comes 10 seconds after the thread starts.
                Thread.Sleep(1000 * 10);

                if (IsPaused())
                {
                    continue;
                }

                if (mVol == null)
                {
                    continue;
                }

                // Any exception from the Volume calls is dropped, and polling resumes at the next
                // cycle.
                try
                {
                    string defDevID = mVol.GetDefaultDeviceID();

                    // An empty default ID counts as no information and raises nothing.
                    if (defDevID == string.Empty)
                    {
                        continue;
                    }
   
                    if (defDevID != mVol.GetDeviceID())
                    {
                        NotifyDefaultDeviceChanged();
                    }
                }
                catch
                {
                }
            }
        }

        void StartUpdateThread()
        {
            // The flag is set again here because CloseTrdUpdate clears it, and Init always calls
            // CloseTrdUpdate first.
            IsTrdRunning = true;
            trdMonitor = new Thread(TrdMonitorFunc);
            trdMonitor.IsBackground = true;
            trdMonitor.Start();
        }

        void CloseTrdUpdate()
        {
            IsTrdRunning = false;
            if (trdMonitor != null && trdMonitor.IsAlive)
            {
                try
                {
                    // Abort ends the thread even while it sleeps. Exceptions from it are ignored,
                    // and the reference is cleared either way.
                    trdMonitor.Abort();
                }
                catch (Exception)
                {
                }
                finally
                {
                    trdMonitor = null;
                }
            }
        }

    }
}
