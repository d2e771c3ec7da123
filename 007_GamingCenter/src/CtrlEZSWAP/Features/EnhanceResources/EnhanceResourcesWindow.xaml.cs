using System;
using System.ComponentModel;
using System.Windows;

namespace GamingCenter.CtrlEZSWAP.Features.EnhanceResources
{
    /// <summary>
    /// The notice that a profile's game runs with enhanced resources, with the choice not to use
    /// them again (NeverUseFunctionEvent, the sender being the profile name). It may be shown and
    /// hidden from any thread.
    /// </summary>
    public partial class EnhanceResourcesWindow : Window
    {
        private string profileName;

        public event EventHandler NeverUseFunctionEvent;

        public EnhanceResourcesWindow()
        {
            InitializeComponent();
        }

        public void ShowWindow(string profileName)
        {
            Dispatcher.Invoke(() =>
            {
                this.profileName = profileName;
                MessageText.Text = "Resources are enhanced for " + profileName + ".";
                Show();
            });
        }

        public void HideWindow()
        {
            Dispatcher.Invoke(Hide);
        }

        private void NeverUse_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            NeverUseFunctionEvent?.Invoke(profileName, EventArgs.Empty);
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
