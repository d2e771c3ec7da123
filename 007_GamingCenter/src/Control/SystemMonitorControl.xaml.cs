/*
 * Hosts the system-monitor view and ties it to one updater object, whose model becomes the data
 * context. The IControl calls Select, Unselect and Close start, pause and close that updater. The
 * constructor binds first, then calls Init, then applies language-specific layout values.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GamingCenter.Control
{
    /// <summary>
    /// Interaction logic for SystemMonitorControl.xaml
    /// </summary>
    public partial class SystemMonitorControl : UserControl, Interface.IControl
    {
        private CtrlSystemMonitor.SystemMonitorUpdater SysInfoMngr = new CtrlSystemMonitor.SystemMonitorUpdater();

        public SystemMonitorControl()
        {
            InitializeComponent();

            // Bindings resolve against whatever SysInfoModel returns at this point, before Init
            // runs.
            this.DataContext = SysInfoMngr.SysInfoModel;

            SysInfoMngr.Init();
            UpdateUI_Init();
        }

        public void Select()
        {
            SysInfoMngr.Start();
        }

        public void Unselect()
        {
            SysInfoMngr.Pause();
        }

        public void Close()
        {
            SysInfoMngr.Close();
        }

        private void UpdateUI_Init()
        {
            UpdateUI_CultureSetting();
        }

        private void UpdateUI_CultureSetting()
        {
            // The lookup is skipped when the default language setting is in use.
            if (MultiLanguage.SettingProvider.IsDefaultSetting)
                return;

            // A conversion failure, such as a non-numeric setting string, is caught and ignored,
            // so construction still completes.
            try
            {
                string sValue;
                sValue = MultiLanguage.SettingProvider.FindString(MultiLanguage.SettingProvider.Setting.SettingDiskLoadingTopMargin);
                if (!sValue.Equals(string.Empty))
                {
                    double markTextMgn = Convert.ToDouble(sValue);
                }

            }
            catch (Exception)
            {
            }

        }
    }
}
