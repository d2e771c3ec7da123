/*
 * Keeps a hidden window alive that passes (type, value) pairs to one ServiceEventNotifier: the
 * first pair comes from the constructor, and later ones arrive as message 0x499 carrying the pair
 * in WParam and LParam. Closing the form closes the notifier and Program's mutex.
 */
namespace WMIHookFnNotifier
{
    using System;
    using System.Windows.Forms;

    public class MainForm : Form
    {
        private System.ComponentModel.IContainer components;
        private ServiceEventNotifier SrvEventNotifier = new ServiceEventNotifier();

        public MainForm(int type, int value)
        {
            this.InitializeComponent();
            this.SrvEventNotifier.Execute(type, value);
        }

        protected override void DefWndProc(ref Message m)
        {
            int msg = m.Msg;
            // This message is handled here without reaching the default procedure. Any exception,
            // such as an overflow when a parameter exceeds int range, is dropped so the message
            // loop keeps running.
            if (msg == 0x499)
            {
                try
                {
                    int type = m.WParam.ToInt32();
                    int value = m.LParam.ToInt32();
                    SrvEventNotifier.Execute(type, value);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                base.DefWndProc(ref m);
            }
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                SrvEventNotifier.Close();
                if (Program.mutex != null)
                {
                    Program.mutex.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void SetVisibleCore(bool value)
        {
            // The first show creates the handle but stays hidden, so Application.Run yields a
            // window that can receive messages but never appears.
            if (!base.IsHandleCreated)
            {
                this.CreateHandle();
                value = false;
            }
            base.SetVisibleCore(value);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(0, 0);
            this.ForeColor = System.Drawing.Color.Transparent;
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "MainForm";
            base.ShowInTaskbar = false;
            this.Text = "WMIHookFnNotifier";
            base.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            base.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.ResumeLayout(false);
        }
    }
}
