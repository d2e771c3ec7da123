/*
 * Shows one utility shortcut as a clickable icon with a close button. Clicking the icon starts the
 * file on a background task. Clicking close raises OnClose with this control so the owner can
 * remove it.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace GamingCenter.Utility.Control
{
    /// <summary>
    /// IconControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class IconControl : UserControl
    {
        IconControlViewModel IconInfo;

        #region Event
        public delegate void dlg_OnClose(IconControl target);
        public event dlg_OnClose OnClose;
        #endregion

        /// <summary>
        /// Empty string, not null, when no view model exists.
        /// </summary>
        public string FilePath { get { return (IconInfo != null) ? IconInfo.FilePath : String.Empty; } }

        public IconControl(string filepath)
        {
            InitializeComponent();

            IconInfo = new IconControlViewModel(filepath);
            this.DataContext = IconInfo;
        }

        #region Event
        private void BtnIcon_Click_1(object sender, RoutedEventArgs e)
        {

            // Runs off the UI thread so the click handler returns at once.
            Task.Factory.StartNew(() =>
            {
                Launch(IconInfo.FilePath);
            });
        }

        private void BtnClose_Click_1(object sender, RoutedEventArgs e)
        {
            NotifyCloseEvent();
            // Marks the click handled so it doesn't keep bubbling to parent elements.
            e.Handled = true;
        }
        #endregion

        #region private method
        private void Launch(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
                return;

            // Sets the process-wide current directory to the file's folder before launching. The
            // change stays in effect for the whole application afterwards.
            System.IO.Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(filePath));

            ProcessHelper.Launch(filePath);
        }


        private void NotifyCloseEvent()
        {
            if (OnClose != null)
                OnClose(this);
        }
        #endregion
    }
}
