// Stand-in for the Windows service control manager (System.ServiceProcess), which Mono does not
// implement. Its database is a folder (scm-standin under the temporary folder, or the one named by
// SCM_STANDIN_FOLDER): a service is installed there as <name>.service holding its program's path
// (written by hand, as sc.exe would: Mono's assembly installer does not run the installers); the
// service's state is in <name>.state. ServiceController starts the program (under mono, in the caller's
// environment), reads the state and asks for a stop; ServiceBase.Run in the service's process runs
// OnStart, reports Running, and runs OnStop when a stop is asked for. Only the members the suite
// calls are here.
namespace System.ServiceProcess
{
    using System.Collections;
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;

    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7,
    }

    public enum ServiceStartMode
    {
        Boot = 0,
        System = 1,
        Automatic = 2,
        Manual = 3,
        Disabled = 4,
    }

    public enum ServiceAccount
    {
        LocalService = 0,
        NetworkService = 1,
        LocalSystem = 2,
        User = 3,
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }

    static class Database
    {
        internal static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("SCM_STANDIN_FOLDER") ?? Path.Combine(Path.GetTempPath(), "scm-standin");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        internal static string ServiceFile(string name) => Path.Combine(Folder, name + ".service");

        internal static string StateFile(string name) => Path.Combine(Folder, name + ".state");

        internal static void WriteState(string name, ServiceControllerStatus status, int pid) =>
            File.WriteAllText(StateFile(name), status + " " + pid);

        /// <summary>The recorded state, or Stopped where the service's process is gone.</summary>
        internal static ServiceControllerStatus ReadState(string name, out int pid)
        {
            pid = 0;
            string[] state = File.Exists(StateFile(name)) ? File.ReadAllText(StateFile(name)).Split(' ') : new string[0];
            if (state.Length < 2 || !int.TryParse(state[1], out pid) || !Alive(pid))
                return ServiceControllerStatus.Stopped;
            return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), state[0]);
        }

        static bool Alive(int pid)
        {
            try
            {
                return !Process.GetProcessById(pid).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }

    public class ServiceController : Component
    {
        public ServiceController(string name) => ServiceName = name;

        public string ServiceName { get; }

        string Program
        {
            get
            {
                if (!File.Exists(Database.ServiceFile(ServiceName)))
                    throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
                return File.ReadAllText(Database.ServiceFile(ServiceName)).Trim();
            }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                _ = Program;
                return Database.ReadState(ServiceName, out _);
            }
        }

        public void Refresh()
        {
        }

        public void Start()
        {
            if (Status != ServiceControllerStatus.Stopped)
                throw new InvalidOperationException("Service " + ServiceName + " is already running.");
            var start = new ProcessStartInfo("mono", "\"" + Program + "\"") { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(Program) };
            Process process = Process.Start(start);
            Database.WriteState(ServiceName, ServiceControllerStatus.StartPending, process.Id);
        }

        public void Stop()
        {
            if (Database.ReadState(ServiceName, out int pid) != ServiceControllerStatus.Running)
                throw new InvalidOperationException("Service " + ServiceName + " is not running.");
            Database.WriteState(ServiceName, ServiceControllerStatus.StopPending, pid);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(50);
            }
        }
    }

    public class ServiceBase : Component
    {
        public string ServiceName { get; set; }

        protected virtual void OnStart(string[] args)
        {
        }

        protected virtual void OnStop()
        {
        }

        /// <summary>Asks the control manager to stop this service.</summary>
        public void Stop()
        {
            if (Database.ReadState(ServiceName, out int pid) == ServiceControllerStatus.Running)
                Database.WriteState(ServiceName, ServiceControllerStatus.StopPending, pid);
        }

        public static void Run(ServiceBase service) => Run(new[] { service });

        /// <summary>Runs the services in this process until a stop is asked for each.</summary>
        public static void Run(ServiceBase[] services)
        {
            int pid = Process.GetCurrentProcess().Id;
            string[] args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            foreach (ServiceBase service in services)
            {
                service.OnStart(args);
                Database.WriteState(service.ServiceName, ServiceControllerStatus.Running, pid);
            }
            foreach (ServiceBase service in services)
            {
                while (Database.ReadState(service.ServiceName, out _) == ServiceControllerStatus.Running)
                    Thread.Sleep(100);
                service.OnStop();
                Database.WriteState(service.ServiceName, ServiceControllerStatus.Stopped, pid);
            }
        }
    }

    public class ServiceProcessInstaller : ComponentInstaller
    {
        public ServiceAccount Account { get; set; }

        public override void CopyFromComponent(IComponent component)
        {
        }
    }

    public class ServiceInstaller : ComponentInstaller
    {
        public string Description { get; set; }

        public string DisplayName { get; set; }

        public string ServiceName { get; set; }

        public ServiceStartMode StartType { get; set; }

        public override void CopyFromComponent(IComponent component)
        {
        }
    }
}
