/*
 * Code-behind for an introduction panel that collapses when LEDBarSetting.GetMonitorEnable returns
 * true, checked at construction and on each UpdateUI_DeviceChange call. The close button also
 * collapses it, and the version label stays hidden.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using LEDBarLibrary;

namespace GamingCenter.CtrlIntroduction.Control
{
    /// <summary>
    /// ScenaMaxIntro.xaml 的互動邏輯
    /// </summary>
    public partial class ScenaMaxIntro : UserControl
    {
        public ScenaMaxIntro()
        {
            InitializeComponent();
            UpdateUI_DeviceChange();
            VersionLabel.Visibility = System.Windows.Visibility.Hidden;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {            
            this.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// This only ever hides the control: a false result leaves the current Visibility as it is,
        /// so it never reshows a panel that was closed earlier.
        /// </summary>
        public void UpdateUI_DeviceChange()
        {
            bool en = LEDBarSetting.GetMonitorEnable();

            if (en)
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
    }
}
