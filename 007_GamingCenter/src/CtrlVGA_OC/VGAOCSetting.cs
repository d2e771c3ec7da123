/*
 * Holds the executable paths of the shortcut applications, and the static checks and launchers
 * that the VGA control and CheckSupport share. The paths are computed once when the class is
 * initialized. CheckXSplitExist can rewrite XSplitPath, so the path later launched depends on an
 * earlier check having run. Each launcher tests for the file again and starts nothing when it is
 * missing.
 */
using GamingCenter.Helper;
using System;
using System.IO;

namespace GamingCenter.CtrlVGA_OC
{
    class VGAOCSetting
    {
        /// <summary>
        /// %ProgramW6432% is the 64-bit Program Files folder. If the variable is undefined,
        /// ExpandEnvironmentVariables returns the text unchanged, and the paths built from it will
        /// not exist.
        /// </summary>
        private static string programFiles = Environment.ExpandEnvironmentVariables("%ProgramW6432%");
        private static string programFilesX86 = Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%");
        public static string XSplitPath = programFiles + @"\SplitmediaLabs\XSplit Gamecaster\XSplit.Gamecaster.exe";
        /// <summary>
        /// Fallback XSplit location under the x86 Program Files folder, used only by
        /// CheckXSplitExist.
        /// </summary>
        public static string XSplit64Path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\SplitmediaLabs\XSplit Gamecaster\XSplit.Gamecaster.exe";
        public static string DragonEyePath = programFiles + @"\PELRAVEL\DragonEye\DragonEye.exe";
        public static string LANManagerPath = @"C:\PELRAVEL\PELRAVEL Gaming Lan Manager\PELRAVEL_Gaming_Lan_Manager.exe";
        /// <summary>
        /// APPFolder is joined without a separator, so it must end in a backslash for this path to
        /// be valid.
        /// </summary>
        public static string MouseMasterPath = AppSetting.APPFolder + @"MouseMaster.exe";
        public static string GamingHotkeyPath = AppSetting.APPFolder + @"GamingHotkey.exe";
        public static string BurnRecoveryPath = @"C:\Windows\RE_DRIVE\BurnRecovery\BurnRecovery.exe";

        private static IntPtr currentWindow = IntPtr.Zero;

        public static bool CheckXSplitExist()
        {
            if (File.Exists(XSplitPath))
            {
                return true;
            }
            else if (File.Exists(XSplit64Path))
            {
                // Overwrites the shared path, so later launches use the fallback. After this, both
                // branches test the same file.
                XSplitPath = XSplit64Path;
                return true;
            }
            return false;
        }

        public static bool CheckDragonEyeExist()
        {
            if (File.Exists(DragonEyePath))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Always returns false; no file is checked.
        /// </summary>
        public static bool CheckGamingAppExist()
        {
            return false;
        }

        public static bool CheckLANManagerExist()
        {
            if (File.Exists(LANManagerPath))
            {
                return true;
            }
            return false;
        }

        public static bool CheckMouseMasterExist()
        {
            if (File.Exists(MouseMasterPath))
            {
                // As a side effect of a successful check, C:\AIO is created if it is absent. The
                // same happens for GamingHotkey.
                if (!Directory.Exists(@"C:\AIO"))
                    Directory.CreateDirectory(@"C:\AIO");
                return true;
            }
            return false;
        }

        public static bool CheckGamingHotkeyExist()
        {
            if (File.Exists(GamingHotkeyPath))
            {
                if (!Directory.Exists(@"C:\AIO"))
                    Directory.CreateDirectory(@"C:\AIO");
                return true;
            }
            return false;
        }

        public static bool CheckBurnRecoveryExist()
        {
            if (File.Exists(BurnRecoveryPath))
            {
                return true;
            }
            return false;
        }

        public static void LaunchApp(string path)
        {
            // A missing file is ignored silently; the caller gets no error.
            if (File.Exists(path))
            {
                ProcessHelper.Launch(path);
            }
        }

        public static void LaunchApp(string path, string argstr)
        {
            if (File.Exists(path))
            {
                ProcessHelper.LaunchWithArg(path, argstr);
            }
        }

        public static void SetWindowOnTop(string name)
        {
            // Finds the window by title alone and brings it to the top of the Z order. NOMOVE and
            // NOSIZE keep its position and size, and SHOWWINDOW shows it.
            Win32API.SetWindowPos((int)Win32API.FindWindow(null, name), Win32API.HWND_TOP, 0, 0, 0, 0, Win32API.SWP_NOMOVE | Win32API.SWP_NOSIZE | Win32API.SWP_SHOWWINDOW);
        }
    }
}
