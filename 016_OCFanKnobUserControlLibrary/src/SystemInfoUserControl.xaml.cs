using System.Windows.Controls;

namespace OCFanKnobUserControlLibrary
{
    /// <summary>
    /// The content of the System Information window: every reading of the status view.
    /// </summary>
    public partial class SystemInfoUserControl : UserControl
    {
        public SystemInfoUserControl()
        {
            InitializeComponent();
        }

        public void SetStatusViewItemsSource(StatusViewItemCollection items)
        {
            StatusItemsControl.ItemsSource = items;
        }
    }
}
