/*
 * Runs as the service entry point. With -i/-install or -u/-uninstall it registers or removes the
 * service through XtuServiceInstaller. Otherwise it checks through WMI that one of two named
 * drivers is running, then hands control to XtuService1 via ServiceBase.Run. Install and uninstall
 * outcomes reach the process exit code through Environment.ExitCode.
 */
namespace XtuService
{
  using BravaRex.Common;
  using System;
  using System.Management;
  using System.ServiceProcess;
  using System.Configuration.Install;

  public static class Program
  {
    public static int Main(string[] args)
    {
      bool install = false, uninstall = false;

      try
      {
        if (args != null)
        {
          foreach (string s in args)
          {
            // Flags are only recorded here, and the same args array is later passed whole to the
            // installer. Any other argument stops parsing and returns 0 without installing or
            // running.
            switch (s)
            {
              case "-i":
              case "-install":
                {
                  install = true;
                  break;
                }

              case "-u":
              case "-uninstall":
                {
                  uninstall = true;
                  break;
                }

              default:
                {
                  Console.Error.WriteLine("Argument not expected: " + s);
                  return 0;
                }
            }
          }
        }
        // Uninstall wins when both flags appear, so '-i -u' uninstalls.
        if (uninstall)
        {
          XtuServiceInstaller.Install(true, args);
        }
        else if (install)
        {
          XtuServiceInstaller.Install(false, args);
        }
        else
        {
          // Either driver is enough; the second is queried only if the first is absent or not
          // running.
          bool hasNecessaryDriver = isDriverInstalledAndRunning("XTUComponent")
                                 || isDriverInstalledAndRunning("iocbios2");

          if (!hasNecessaryDriver)
          {
            Console.Error.WriteLine("No XTU driver is installed or running. Exiting service...");
            return -1;
          }

          ServiceBase.Run(new XtuService1());
        }

        // A failed install or uninstall has set the exit code.
        return Environment.ExitCode;
      }
      catch (Exception ex)
      {
        Console.Error.WriteLine(ex.Message);
        return -1;
      }
    }

    private static bool isDriverInstalledAndRunning(string driverName)
    {
      var q = new SelectQuery("Win32_SystemDriver");
      // Backslashes and single quotes are escaped so the name fits inside the quoted WQL literal;
      // a null name becomes an empty string.
      string escapedName = (driverName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
      q.Condition = string.Format("Name = '{0}'", escapedName);

      using (var s = new ManagementObjectSearcher(q))
      {
        if (s.Get().Count == 0)
        {
          Console.Error.WriteLine("{0} driver not present", driverName);
          return false;
        }

        // Only the first matching driver decides the result, from its State property.
        foreach (var d in s.Get())
        {
          if (d["State"].ToString() != "Running")
          {
            Console.Error.WriteLine("{0} driver stopped/uninstalled", driverName);
            return false;
          }
          else
            return true;
        }
      }

      return false;
    }
  }
}
