/*
 * Wraps native inpout32 port reads and writes and guards them with a named, system-wide mutex.
 * AcquireMutex retries every 30 ms until it creates that mutex itself, which happens only when no
 * handle with the name is open in any thread or process. It stores the new Mutex in a static
 * dictionary keyed by the calling thread's id. ReleaseMutex on the same thread later releases and
 * disposes it, or with isForceRelease drops every stored mutex. Read and Write log native failures
 * and rethrow them, while IsInpOutDriverAvailable turns failures into false.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace OCFanKnobLibrary
{
    public class Inpout32Library
    {
        /// <summary>
        /// Holds one entry per thread id that currently holds the mutex. Additions, lookups and
        /// removals happen under a lock on the dictionary itself.
        /// </summary>
        private static System.Collections.Generic.Dictionary<uint, Mutex> mutexDictionary = new System.Collections.Generic.Dictionary<uint, Mutex>();
        private const string mutexName = "MSINEONLEDControllerRunningFlag";

        [DllImport("inpout32.dll", EntryPoint = "IsInpOutDriverOpen")]
        static extern uint IsInpOutDriverOpen();

        [DllImport("inpout32.dll", EntryPoint = "Out32")]
        static extern void Out32(short PortAddress, short Data);

        [DllImport("inpout32.dll", EntryPoint = "Inp32")]
        static extern short Inp32(short PortAddress);

        [DllImport("inpout32.dll", EntryPoint = "DlPortWritePortUshort")]
        static extern void DlPortWritePortUshort(
            short PortAddress,
            [MarshalAs(UnmanagedType.U2)] ushort Data);

        [DllImport("inpout32.dll", EntryPoint = "DlPortReadPortUshort")]
        static extern ushort DlPortReadPortUshort(short PortAddress);

        public static void AcquireMutex()
        {
            var createdNew = false;
            while (true)
            {
                try
                {
                    // The caller counts as owning the mutex only when createdNew is true. If the
                    // name already exists, the handle is disposed and the loop sleeps and tries
                    // again, so exclusivity rests on the holder keeping its handle open.
                    var mutex = new Mutex(true, mutexName, out createdNew);
                    if (createdNew)
                    {
                        var pid = Kernel32Lib.GetCurrentThreadId();
                        lock (mutexDictionary)
                        {
                            if (!mutexDictionary.ContainsKey(pid))
                            {
                                mutexDictionary.Add(pid, mutex);
                            }
                            else
                            {
                                mutexDictionary[pid] = mutex;
                            }
                        }
                        break;
                    }
                    else
                    {
                        mutex.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    // Errors while creating the mutex are logged, and the loop keeps retrying
                    // instead of throwing.
                    Log.WriteLine("Inpout32Library mutex.Acquire pid:" + Kernel32Lib.GetCurrentProcessId() + " tid:" + Kernel32Lib.GetCurrentThreadId() + " mutexDic:" + mutexDictionary.Count + " failed: " + ex.Message + "\n" + ex.StackTrace);
                }

                // 如果获取互斥量失败，进入下一次循环
                Thread.Sleep(30);
            }
        }

        public static void ReleaseMutex(bool isForceRelease = false)
        {
            if (isForceRelease)
            {
                // 释放全部互斥体
                lock (mutexDictionary)
                {
                    // ToList takes a snapshot, so entries can be removed inside the loop without
                    // breaking the enumeration. Each entry is removed even if releasing it throws.
                    foreach (var pid_mutex in mutexDictionary.ToList())
                    {
                        try
                        {
                            pid_mutex.Value.ReleaseMutex();
                            pid_mutex.Value.Dispose();
                        }
                        catch (Exception)
                        {
                        }

                        mutexDictionary.Remove(pid_mutex.Key);
                    }
                }
                return;
            }

            // Only the calling thread's entry is looked up, so this must run on the thread that
            // called AcquireMutex. Without an entry, nothing happens.
            var pid = Kernel32Lib.GetCurrentThreadId();
            Mutex mutex;
            lock (mutexDictionary)
            {
                mutexDictionary.TryGetValue(pid, out mutex);
            }
            if (mutex != null)
            {
                try
                {
                    mutex.ReleaseMutex();
                    // Disposing closes the handle. Once no handle to the name remains, the named
                    // mutex ceases to exist, and the next AcquireMutex can see createdNew as true.
                    mutex.Dispose();
                }
                catch (Exception ex)
                {
                    Log.WriteLine("Inpout32Library mutex.Release pid:" + Kernel32Lib.GetCurrentProcessId() + " tid:" + Kernel32Lib.GetCurrentThreadId() + " mutexDic:" + mutexDictionary.Count + " failed:" + ex.Message + "\n" + ex.StackTrace);
                }
                lock (mutexDictionary)
                {
                    mutexDictionary.Remove(pid);
                }
            }
        }

        /// <summary>
        /// 检查inpout32驱动是否可用
        /// </summary>
        /// <returns>true表示驱动可用，false表示不可用</returns>
        public static bool IsInpOutDriverAvailable()
        {
            bool isAvailable = false;
            try
            {
                // A nonzero result means the driver is open. An exception, for example when the
                // DLL cannot be loaded, is logged and reported as false.
                isAvailable = (IsInpOutDriverOpen() != 0);
            }
            catch (Exception ex)
            {
                Log.WriteLine($"Inpout32Library.IsInpOutDriverAvailable failed: {ex.Message} hres=0x{ex.HResult:X}");
                isAvailable = false;
            }
            return isAvailable;
        }

        /// <summary>
        /// 写入端口数据
        /// </summary>
        /// <param name="portAddress">端口地址</param>
        /// <param name="data">要写入的数据</param>
        /// <returns>true表示写入成功，false表示写入失败</returns>
        public static bool Write(short portAddress, short data)
        {
            bool isSuccess = false;
            try
            {
                // Out32 returns nothing, so success only means the call did not throw. Failures
                // are logged and rethrown to the caller.
                Out32(portAddress, data);
                isSuccess = true;
            }
            catch (Exception ex)
            {
                Log.WriteLine($"Inpout32Library.Write failed: {ex.Message} hres=0x{ex.HResult:X}");
                throw ex;
            }
            return isSuccess;
        }

        /// <summary>
        /// 读取端口数据
        /// </summary>
        /// <param name="portAddress">端口地址</param>
        /// <param name="data">读取到的数据</param>
        /// <returns>true表示读取成功，false表示读取失败</returns>
        public static bool Read(short portAddress, out short data)
        {
            bool isSuccess = false;
            data = 0;
            try
            {
                // data is set to zero before the call and again on failure, so the out parameter
                // has a value on every path, whether returning or rethrowing.
                data = Inp32(portAddress);
                isSuccess = true;
            }
            catch (Exception ex)
            {
                Log.WriteLine($"Inpout32Library.Read failed: {ex.Message} hres=0x{ex.HResult:X}");
                data = 0;
                throw ex;
            }
            return isSuccess;
        }
    }
}
