/*
 * Gates startup of the WPF application. OnStartup first reads the computer manufacturer through
 * WMI and shuts down with a message unless it starts with an accepted prefix. It then claims a
 * named mutex so that only one copy runs. A second copy signals the first copy's window and exits.
 * Only after both checks pass does it load the current mode name and initialise the language and
 * setting providers, then call base startup. IsShutdown lets other code see that startup was
 * aborted.
 */
using System;
using System.Threading;
using System.Windows;

namespace GamingCenter
{
  /// <summary>
  /// App.xaml 的互動邏輯
  /// </summary>
  public partial class App : Application
  {
    /// <summary>
    /// Created with initial ownership under the assembly name and kept in a static for the life of
    /// the process, so any later process opening the same name sees that it already exists.
    /// </summary>
    public static Mutex mutex;
    public static bool IsShutdown = false;
    protected override void OnStartup(StartupEventArgs e)
    {
      string info = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
      //=== only PELRAVEL products can run this application
      if (CheckBiosInfo() == false)
      {
        System.Windows.MessageBox.Show(info + " only can run on PELRAVEL products.");
        IsShutdown = true;
        this.Shutdown();
        return;
      }

      //=== Multi-process detect
      bool system;
      // The out flag is true only when this call created the mutex, so a false value means another
      // process already holds that name.
      mutex = new Mutex(true, info, out system);

      if (!system)
      {
        // Looks up the running instance's window by title and posts message 0x1290 to it without
        // waiting for a reply, then ends this process.
        Helper.Win32API.PostMessage(Helper.Win32API.FindWindow(null, "Gaming Center"), 0x1290, 0, 0);
        IsShutdown = true;
        this.Shutdown();
        return;
      }

      GetModeName();
      GamingCenter.MultiLanguage.LanguageProvider.Init();
      GamingCenter.MultiLanguage.SettingProvider.Init();
      base.OnStartup(e);
    }

    /// <summary>
    /// True when the current Windows identity is in the built-in Administrators role. Under UAC, a
    /// non-elevated token reports false even for an admin account.
    /// </summary>
    public static bool IsAdmin()
    {
      System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();
      System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(identity);
      return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
    }

    /// <summary>
    /// A null from GetBiosInfo (no row, or no readable property) counts as unsupported. Otherwise
    /// the upper-cased manufacturer is tested against the prefixes, ignoring case.
    /// </summary>
    bool CheckBiosInfo()
    {
      string biosInfo = GetBiosInfo();
      if (biosInfo == null)
        return false;

      string bios = biosInfo.ToUpperInvariant();
      return bios.StartsWith("SYVANO", true, null) || bios.StartsWith("SYVANO", true, null) || bios.StartsWith("PELRAVEL", true, null);
    }
    /// <summary>
    /// Enumerates CIM_ComputerSystem with a forward-only, immediately returning enumerator. It
    /// returns the Manufacturer of the first row whose value converts to a string; a null property
    /// throws on ToString, and that row is skipped. Returns null when no row succeeds.
    /// </summary>
    string GetBiosInfo()
    {
      System.Management.EnumerationOptions enumOpt = new System.Management.EnumerationOptions();
      enumOpt.ReturnImmediately = true;
      enumOpt.Rewindable = false;
      System.Management.ManagementObjectSearcher search = new System.Management.ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM CIM_ComputerSystem", enumOpt);
      foreach (System.Management.ManagementObject mgmtObj in search.Get())
      {
        try
        {
          return mgmtObj.GetPropertyValue("Manufacturer").ToString();
        }
        catch { }
      }
      return null;
    }

    void GetModeName()
    {
      AppSetting.GetCurrentModeName();
    }
  }
}
