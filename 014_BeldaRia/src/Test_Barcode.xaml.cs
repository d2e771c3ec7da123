/*
 * A test panel that shows the BIOS barcode held in the application's Properties and converts the
 * source text to or from Base64. On OK it stores the entered data under dataToServer before hiding
 * itself.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace BeldaRia
{
    /// <summary>
    /// Test_Barcode.xaml 的交互逻辑
    /// </summary>
    public partial class Test_Barcode : UserControl
    {
        public Test_Barcode()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(Test_Barcode_Loaded);
        }

        private void Test_Barcode_Loaded(object sender, RoutedEventArgs e)
        {
            // Expects a barCode entry to have been placed in Application.Current.Properties before
            // the control loads.
            textBox_BIOSBarcode.Text = Application.Current.Properties["barCode"].ToString();
        }

        private void button_EncodeToBase64_Click(object sender, RoutedEventArgs e)
        {
            if (textBox_Source.Text != null)
            {
                // Encoding.Default is used in both directions, so decoding restores the text only
                // when the same encoding produced the bytes.
                textBox_Result.Text = Convert.ToBase64String(Encoding.Default.GetBytes(textBox_Source.Text));
            }
        }

        private void button_DecodeFromBase64_Click(object sender, RoutedEventArgs e)
        {
            if (textBox_Source.Text != null)
            {
                try
                {
                    // Input that is not valid Base64 raises FormatException, which is shown to the
                    // user in a message box instead of ending the application.
                    textBox_Result.Text = Encoding.Default.GetString(Convert.FromBase64String(textBox_Source.Text));
                }
                catch (FormatException ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void button_OK_Click(object sender, RoutedEventArgs e)
        {
            if (textBox_Data.Text == "" || textBox_Data.Text == null)
            {
                MessageBox.Show("Please enter the BIOS barCode or test Data to Server.");
                return;
            }
            // The value is shared through the application-wide Properties so that other code can
            // read it after the panel collapses.
            Application.Current.Properties["dataToServer"] = textBox_Data.Text;
            this.Visibility = Visibility.Collapsed;
        }

        private void button_Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }
    }
}
