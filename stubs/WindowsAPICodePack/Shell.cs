// Stand-in for the shell part of the Windows API Code Pack: a file's shell item and its thumbnail,
// as 007's WinAPICodePackHelper calls them. The thumbnail is the file's own picture when it is one,
// else its associated icon.
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public abstract class ShellObject
    {
        protected ShellObject(string path) { Path = path; }

        public string Path { get; }

        public ShellThumbnail Thumbnail => new ShellThumbnail(Path);
    }

    public class ShellFile : ShellObject
    {
        ShellFile(string path) : base(path) { }

        public static ShellFile FromFilePath(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException(path);
            return new ShellFile(path);
        }
    }

    public class ShellThumbnail
    {
        readonly string path;

        internal ShellThumbnail(string path) { this.path = path; }

        /// <summary>The thumbnail at 256 pixels.</summary>
        public BitmapSource ExtraLargeBitmapSource
        {
            get
            {
                try
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.UriSource = new Uri(System.IO.Path.GetFullPath(path));
                    image.DecodePixelWidth = 256;
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.EndInit();
                    return image;
                }
                catch (NotSupportedException)
                {
                    using (Icon icon = Icon.ExtractAssociatedIcon(path))
                        return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
            }
        }
    }
}
