/*
 * Provides the "add new utility" tile and the icon loading for utility entries. AddControl shows a
 * localized label, and on click it opens a file picker limited to .exe and .lnk files, rooted at
 * the all-users Start Menu Programs folder. The chosen path goes out through OnAdded.
 * ImageProvider turns a path into an ImageSource: shortcuts use their target's icon, executables
 * use icon 0, and other files go through FileToIconConverter. Each path falls back to the shell's
 * associated icon when conversion fails.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace GamingCenter.Utility.Control
{
    /// <summary>
    /// Interaction logic for AddControl.xaml
    /// </summary>
    public partial class AddControl : UserControl
    {
        /// <summary>
        /// Has no change notification, so the value must be final before DataContext is set, or the
        /// binding won't see it.
        /// </summary>
        public string DisplayStr { get { return displayStr; } set { displayStr = value; } }
        private string displayStr = "Add new utility";

        public AddControl()
        {
            InitializeComponent();

            // Replaces the default text with the localized string before DataContext is assigned
            // below.
            displayStr = MultiLanguage.LanguageProvider.FindString(MultiLanguage.LanguageProvider.ResourceType.UtilityAdd);
            this.DataContext = this;
        }

        private void BtnAdd_Click_1(object sender, RoutedEventArgs e)
        {
            string startPath = Environment.GetEnvironmentVariable("ProgramData") + @"\Microsoft\Windows\Start Menu\Programs";

            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.InitialDirectory = startPath;
            openFileDialog.Filter = "(.exe, .lnk)|*.exe;*.lnk";
            openFileDialog.Multiselect = false;
            // Keeps a shortcut as the .lnk path itself instead of its target, so the shortcut is
            // what gets reported and stored.
            openFileDialog.DereferenceLinks = false;

            if (openFileDialog.ShowDialog() == true)
            {
                // Nothing is raised when the dialog is cancelled.
                NotifyAddedEvent(openFileDialog.FileName);
            }
        }

        #region Event
        public delegate void dlg_OnAdded(string filepath);
        public event dlg_OnAdded OnAdded;

        private void NotifyAddedEvent(string filepath)
        {
            if (OnAdded != null)
                OnAdded(filepath);
        }
        #endregion
    }

    class ImageProvider
    {
        const string LINK_EXT = ".lnk";
        const string EXE_EXT = ".exe";

        /// <summary>
        /// One static lock serializes every icon lookup across threads.
        /// </summary>
        private static object lockObj = new object();
        public static ImageSource GetImage(string filePath)
        {
            lock (lockObj)
            {
                if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
                    return null;

                // Lower-casing lets ".EXE" or ".Lnk" take the same branch.
                switch (System.IO.Path.GetExtension(filePath).ToLowerInvariant())
                {
                    case LINK_EXT:
                        return GetImageSource(ExtractShortCutIcon(filePath), filePath);
                    case EXE_EXT:
                        return GetImageSource(ExtractIcon(filePath), filePath);
                    default:
                        return GetImageSource(filePath);
                }
            }
        }
        private static ImageSource GetImageSource(string filepath)
        {
            ImageSource src = null;

            FileToIconConverter iconCvt = new FileToIconConverter();

            // Asks for the jumbo size. When the converter reports it only had a small image, the
            // associated icon is used instead.
            src = iconCvt.addToDic(filepath, FileToIconConverter.IconSize.jumbo);

            if (iconCvt.IssmallSize == true)
            {
                return GetImageSource(System.Drawing.Icon.ExtractAssociatedIcon(filepath), filepath);
            }
            else
            {
                return src;
            }
        }


        private static ImageSource GetImageSource(System.Drawing.Icon icon, string filepath)
        {
            ImageSource src = null;
            try
            {
                // A null icon throws here on its Handle, which routes to the associated-icon
                // fallback as well. If that also fails, null is returned.
                src = ConvertToImageSource(icon);
            }
            catch
            {
                try
                {
                    src = ConvertToImageSource(System.Drawing.Icon.ExtractAssociatedIcon(filepath));
                }
                catch
                {
                }
            }
            return src;
        }

        private static ImageSource ConvertToImageSource(System.Drawing.Icon icon)
        {
            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                icon.Handle,
                Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
        }

        private static System.Drawing.Icon ExtractShortCutIcon(string filepath)
        {
            string tarpath = string.Empty;
            try
            {
                IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                // Reads the shortcut's target through the Windows Script Host object. If that
                // throws, the shortcut path itself is used.
                tarpath = ((IWshRuntimeLibrary.IWshShortcut)(shell.CreateShortcut(filepath))).TargetPath;
            }
            catch
            {
                tarpath = filepath;
            }

            // A shortcut with an empty or missing target yields no icon.
            if (string.IsNullOrEmpty(tarpath) || !System.IO.File.Exists(tarpath))
                return null;

            return ExtractIcon(tarpath);
        }
        private static System.Drawing.Icon ExtractIcon(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
                return null;

            System.Drawing.Icon icon = null;
            try
            {
                using (IconExtractor extractor = new IconExtractor(filePath))
                {
                    // Takes icon index 0 and returns the result of SplitIcon on it. If this
                    // throws, the associated icon is tried, and null remains if that fails too.
                    icon = IconExtractor.SplitIcon(extractor.GetIcon(0));
                }
            }
            catch
            {
                try
                {
                    icon = System.Drawing.Icon.ExtractAssociatedIcon(filePath);
                }
                catch
                {
                }
            }

            return icon;
        }
    }

}
