/*
 * Serializes LED access across processes through one named system mutex: Acquire spins every 10 ms
 * until it is the creator of that mutex, and Release gives it up and closes the handle.
 */
using System.Threading;

namespace LEDBarLibrary
{
    class LEDMutex
    {
        const string mutexName = "MSINEONLEDControllerRunningFlag";

        public static Mutex mutex;

        public static void Acquire()
        {
            while (true)
            {
                try
                {
                    bool created;
                    mutex = new Mutex(true, mutexName, out created);
                    // Succeeds only when no handle to the name is open anywhere, so another
                    // process merely holding it open keeps this loop waiting.
                    if (created)
                    {
                        break;
                    }
                    else
                    {
                        mutex.Dispose();
                    }
                }
                catch { }
                Thread.Sleep(10);
            }
        }     
        
        public static void Release()
        {
            if (mutex != null)
            {
                try
                {                    
                    mutex.ReleaseMutex();
                    mutex.Dispose();
                }
                catch { }
            }
        }
    }
}
