/*
 * Code-behind for a user control that only loads its XAML layout and adds no behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace BeldaRia
{
    /// <summary>
    /// BSMIWarning_Item.xaml 的交互逻辑
    /// </summary>
    public partial class BSMIWarning_Item : UserControl
    {

        public BSMIWarning_Item()
        {
            InitializeComponent();
        }
    }
}
