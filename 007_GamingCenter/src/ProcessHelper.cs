/*
 * Starts external programs for the app. It can relaunch itself elevated, open a file by path with
 * or without arguments, start one hidden and return a duplicated process handle, or register a DLL
 * through regsvr32. The launchers swallow exceptions, so the only failure signal is the
 * IntPtr.Zero returned for the hidden start; RegistyDll lets exceptions through. On 64-bit
 * Windows, Launch runs the file through a hidden cmd.exe with WOW64 file redirection disabled for
 * the calling thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace GamingCenter
{
  class ProcessHelper
  {
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool DuplicateHandle(IntPtr hSourceProcessHandle, IntPtr hSourceHandle, IntPtr hTargetProcessHandle, out IntPtr lpTargetHandle, uint dwDesiredAccess, bool bInheritHandle, uint dwOptions);
    [DllImport("kernel32.dll")]
    private static extern IntPtr GetCurrentProcess();
    /// <summary>
    /// Makes DuplicateHandle give the copy the source handle's access rights, which is why the
    /// desired-access argument is 0.
    /// </summary>
    private const uint DUPLICATE_SAME_ACCESS = 0x00000002;

    /// <summary>
    /// Starts this executable again through the shell "runas" verb, which brings up the elevation
    /// prompt. Only the bare file name is passed, and it is resolved against the current directory.
    /// A declined prompt throws and is ignored. The current process keeps running.
    /// </summary>
    public static void RestartElevated()
    {
      var psi = new ProcessStartInfo();

      psi.UseShellExecute = true;
      psi.CreateNoWindow = true;
      psi.WorkingDirectory = System.Environment.CurrentDirectory;
      psi.FileName = System.IO.Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
      psi.Verb = "runas";

      try
      {
        Process.Start(psi);
      }
      catch { }
    }

    /// <summary>
    /// On 32-bit Windows the path is opened through the shell. Disposing the Process right after
    /// Start releases only this side's object; the launched program keeps running.
    /// </summary>
    public static void Launch(string filepath)
    {
      try
      {
        if (System.Environment.Is64BitOperatingSystem == true)
          LaunchFromCMD(filepath);
        else
        {
          using (Process p = new Process())
          {
            p.StartInfo.FileName = filepath;
            p.StartInfo.UseShellExecute = true;
            p.StartInfo.RedirectStandardOutput = false;
            p.StartInfo.RedirectStandardInput = false;
            p.Start();
          }
        }

      }
      catch (System.Exception)
      {
      }
    }

    /// <summary>
    /// Example: C:\Tools\a.exe gives root "C:\" and cmdRoot "C:". The commands go to the root,
    /// switch to drive C:, cd into the folder and run the quoted file name. A relative path has no
    /// root and returns without launching. Nothing is launched when redirection cannot be disabled.
    /// </summary>
    static void LaunchFromCMD(string filepath)
    {
      string fileDirectory = Path.GetDirectoryName(filepath);
      string fileName = Path.GetFileName(filepath);
      string fileRoot = Path.GetPathRoot(filepath);

      IntPtr ptr = IntPtr.Zero;
      string cmdRoot = fileRoot.Replace("\\", "");
      if (string.IsNullOrEmpty(cmdRoot) == true)
        return;
      //=== To make sure command "cd \" can work on x64 machine, we must disable WOW64 file redirection
      if (Wow64DisableWow64FsRedirection(ref ptr))
      {
        using (var p = new Process())
        {
          p.StartInfo.FileName = "cmd.exe";
          p.StartInfo.CreateNoWindow = true;
          p.StartInfo.UseShellExecute = false;
          p.StartInfo.RedirectStandardOutput = true;
          p.StartInfo.RedirectStandardInput = true;
          p.Start();

          p.StandardInput.WriteLine(@"cd\");
          p.StandardInput.WriteLine(cmdRoot);
          p.StandardInput.WriteLine("cd \"" + fileDirectory + "\"");
          p.StandardInput.WriteLine("\"" + fileName + "\"");
          p.StandardInput.WriteLine("exit");

          // Blocks the calling thread until cmd has processed "exit", and the streams are closed
          // only after that.
          p.WaitForExit();
          p.StandardInput.Close();
          p.StandardOutput.Close();

          // Restores redirection for this thread from the value saved by the disable call.
          Wow64RevertWow64FsRedirection(ptr);
        }
      }
    }

    public static void LaunchWithArg(string filepath, string argStr)
    {
      try
      {
        using (Process p = new Process())
        {
          p.StartInfo.FileName = filepath;
          p.StartInfo.UseShellExecute = true;
          p.StartInfo.RedirectStandardOutput = false;
          p.StartInfo.RedirectStandardInput = false;
          p.StartInfo.Arguments = argStr;
          p.Start();
        }
      }
      catch (System.Exception)
      {
      }
    }

    /// <summary>
    /// Returns a duplicate of the process handle, because the handle owned by the Process is closed
    /// when the using block disposes it. The duplicate stays valid until the caller closes it. Zero
    /// means the start or the duplication failed.
    /// </summary>
    public static IntPtr LaunchWithArgForOC(string filepath, string argStr)
    {
      try
      {
        using (Process p = new Process())
        {
          p.StartInfo.FileName = filepath;
          p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
          p.StartInfo.UseShellExecute = true;
          p.StartInfo.RedirectStandardOutput = false;
          p.StartInfo.RedirectStandardInput = false;
          p.StartInfo.Arguments = argStr;
          p.Start();
          IntPtr dup;
          if (!DuplicateHandle(GetCurrentProcess(), p.Handle, GetCurrentProcess(), out dup, 0, false, DUPLICATE_SAME_ACCESS))
            return IntPtr.Zero;
          return dup;
        }
      }
      catch (System.Exception)
      {
        return IntPtr.Zero;
      }
    }

    /// <summary>
    /// Registers the DLL in AppSetting.APPFolder silently, through regsvr32 in a hidden cmd.exe,
    /// and blocks until cmd exits. The result of regsvr32 is not read.
    /// </summary>
    public static void RegistyDll()
    {
      using (var p = new Process())
      {
        p.StartInfo.FileName = "cmd.exe";
        p.StartInfo.CreateNoWindow = true;
        p.StartInfo.UseShellExecute = false;
        p.StartInfo.RedirectStandardOutput = true;
        p.StartInfo.RedirectStandardInput = true;
        p.Start();

        p.StandardInput.WriteLine("regsvr32 /s \"" + AppSetting.APPFolder + "\\NAHIMICV2NSControl.dll\"");
        p.StandardInput.WriteLine("exit");

        p.WaitForExit();
        p.StandardInput.Close();
        p.StandardOutput.Close();
      }
    }
  }
}
