using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace GamingCenter.Theme
{
    /// <summary>The Windows desktop theme.</summary>
    public class ThemeManager
    {
        const string ThemesKey = @"Software\Microsoft\Windows\CurrentVersion\Themes";

        /// <summary>Applies a .theme file, as opening it in the shell does.</summary>
        public void ChnageDesktopTheme(string themePath)
        {
            if (File.Exists(themePath))
                Process.Start(new ProcessStartInfo(themePath) { UseShellExecute = true });
        }

        /// <summary>The name of the current theme (its file name without extension), or "".</summary>
        public string GetTheme()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ThemesKey))
                return Path.GetFileNameWithoutExtension(key?.GetValue("CurrentTheme") as string ?? "");
        }
    }
}
