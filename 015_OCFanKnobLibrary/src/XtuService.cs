using System;
using System.ServiceProcess;

namespace OCFanKnobLibrary
{
    /// <summary>
    /// The CPU tuning service (XTU3SERVICE): its state, start and stop.
    /// </summary>
    public static class XtuService
    {
        public const string ServiceName = "XTU3SERVICE";

        public static XtuServiceStatus ServiceStatus
        {
            get
            {
                try
                {
                    using (var service = new ServiceController(ServiceName))
                        return ToStatus(service.Status);
                }
                catch (InvalidOperationException)
                {
                    return XtuServiceStatus.NotExists;
                }
                catch (Exception ex)
                {
                    Log.WriteLine("XtuService.ServiceStatus failed: " + ex.Message);
                    return XtuServiceStatus.Exception;
                }
            }
        }

        static XtuServiceStatus ToStatus(ServiceControllerStatus status)
        {
            switch (status)
            {
                case ServiceControllerStatus.Running: return XtuServiceStatus.Running;
                case ServiceControllerStatus.Stopped: return XtuServiceStatus.Stopped;
                default: return XtuServiceStatus.WaitPending;
            }
        }

        public static XtuServiceStatus StartXtuService(int timeoutMilliseconds) =>
            Change(service => service.Start(), ServiceControllerStatus.Running, timeoutMilliseconds);

        public static XtuServiceStatus StopXtuService(int timeoutMilliseconds) =>
            Change(service => service.Stop(), ServiceControllerStatus.Stopped, timeoutMilliseconds);

        static XtuServiceStatus Change(Action<ServiceController> change, ServiceControllerStatus target, int timeoutMilliseconds)
        {
            try
            {
                using (var service = new ServiceController(ServiceName))
                {
                    if (service.Status != target)
                    {
                        change(service);
                        service.WaitForStatus(target, TimeSpan.FromMilliseconds(timeoutMilliseconds));
                    }
                    return ToStatus(service.Status);
                }
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                return XtuServiceStatus.WaitPending;
            }
            catch (InvalidOperationException ex)
            {
                Log.WriteLine("XtuService change to " + target + " failed: " + ex.Message);
                return ServiceStatus;
            }
            catch (Exception ex)
            {
                Log.WriteLine("XtuService change to " + target + " failed: " + ex.Message);
                return XtuServiceStatus.Exception;
            }
        }
    }
}
