/*
 * Describes the service to the installer framework and offers a static Install that runs all
 * RunInstaller classes in the assembly to install or uninstall it. Install commits only after a
 * successful install and rolls back on failure. It reports failure as exit code 1.
 */
namespace XtuService
{
  using BravaRex.Common;
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Configuration.Install;
  using System.ServiceProcess;

  [RunInstaller(true)]
  public sealed class XtuServiceInstaller : ServiceInstaller
  {
    public XtuServiceInstaller()
    {
      Description = string.Empty;
      DisplayName = "Intel(R) Extreme Tuning Utility Service";
      // Must equal the ServiceName set in XtuService1 so the installed entry matches the running
      // service.
      ServiceName = "XTU3SERVICE";
      StartType = ServiceStartMode.Automatic;
    }

    public static void Install(bool undo, string[] args)
    {
      try
      {
        Console.WriteLine(undo ? "uninstalling" : "installing");
        using (AssemblyInstaller inst = new AssemblyInstaller(typeof(Program).Assembly, args))
        {
          IDictionary state = new Hashtable();
          inst.UseNewContext = true;
          try
          {
            if (undo)
              inst.Uninstall(state);
            else
            {
              inst.Install(state);
              inst.Commit(state);
            }
          }
          catch(Exception ex)
          {
            Console.Error.WriteLine(ex.ToString());
            try
            {
              // Rollback errors are swallowed so the original exception is what gets rethrown.
              inst.Rollback(state);
            }
            catch { }
            throw;
          }
        }
      }
      catch (Exception ex)
      {
        // The rethrown error ends here; it is not passed to the caller but sets a failing exit code.
        Console.Error.WriteLine(ex.Message);
        Environment.ExitCode = 1;
      }
    }
  }
}
