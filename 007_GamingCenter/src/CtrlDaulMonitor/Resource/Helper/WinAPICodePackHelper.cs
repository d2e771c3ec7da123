/*
 * Turns a file path into a large preview image through the Windows API Code Pack shell thumbnail.
 */
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GamingCenter.CtrlDaulMonitor.Resource.Helper
{
    class WinAPICodePackHelper
    {
        public static ImageSource GetFilePreviewImage(string path)
        {
            // A null path yields an empty BitmapImage rather than null.
            if (path == null)
                return new System.Windows.Media.Imaging.BitmapImage();

            try
            {
                ShellFile shellFile = ShellFile.FromFilePath(path);
                return (shellFile as ShellObject).Thumbnail.ExtraLargeBitmapSource;
            }
            catch (Exception)
            {
                return null;
            }

        }
    }
}
