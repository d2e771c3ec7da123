/*
 * Chooses a run mode from the command line. With no arguments it restarts elevated or, when
 * already admin, launches GamingCenter.exe from the base directory. With arguments, a mutex named
 * after the assembly picks one instance to host MainForm; later instances post their two numbers
 * to that window and exit.
 */
namespace WMIHookFnNotifier
{
    using System;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;

    internal static class Program
    {
        public static Mutex mutex;

        [STAThread]
        private static void Main(string[] args)
        {
            if ((args == null) || (args.Length == 0))
            {
                if (!ProcessHelper.IsAdmin())
                {
                    ProcessHelper.RestartElevated();
                }
                else
                {
                    LEDBarLibrary.MsgSender.LaunchWithArg(AppDomain.CurrentDomain.BaseDirectory + "GamingCenter.exe", "");
                }
            }
            else
            {
                bool createdNew;
                string mutexName = Assembly.GetExecutingAssembly().GetName().Name;

                // createdNew is false when another process already owns this name. The first owner
                // holds the mutex until MainForm closes it.
                mutex = new Mutex(true, mutexName, out createdNew);
                int type = int.MinValue;
                int value = int.MinValue;
                // Missing or non-numeric arguments come back as -1.
                type = TypeConverter.ParseArgument(args, 0);
                value = TypeConverter.ParseArgument(args, 1);
                if (!createdNew)
                {
                    LEDBarLibrary.MsgSender.PostMsgToWindow("WMIHookFnNotifier", (int)WMIHookFnLib.WndMsg.WM_SERVICE_CALL_EVENT, type, value);
                }
                else
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    MainForm form = new MainForm(type, value);
                    Application.Run(form);
                }
            }
        }
    }
}
