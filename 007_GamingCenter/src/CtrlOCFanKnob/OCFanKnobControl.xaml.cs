/*
 * Hosts an OCFanKnobUserControl as this control's content and forwards its knob-mode changes to
 * subscribers of KnobModeChanged. When the knob controller cannot start, the constructor shows an
 * error and returns, leaving no content and knobUserControl null. Every public member checks for
 * null before using it. Two handlers on GamingCenterWindow's auto-update events share a captured
 * flag. The first sets it when an updated file path contains config.xml, and the second then
 * reloads the config on completion. When the inner control asks to be reloaded, it is detached and
 * replaced with a new instance.
 */
using OCFanKnobUserControlLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GamingCenter.Interface;
using AutoUpdateLibrary;

namespace GamingCenter.CtrlOCFanKnob
{
    /// <summary>
    /// Interaction logic for OCFanKnobControl.xaml
    /// </summary>
    public partial class OCFanKnobControl : UserControl, IControl
    {
        private OCFanKnobUserControl knobUserControl;

        public OCFanKnobControl()
        {
            // Returning early also skips InitializeComponent and the auto-update subscriptions, so
            // a failed startup leaves an empty control.
            if (!OCFanKnobUserControl.StartupOCFanKnobController())
            {
                MessageBox.Show("System Tuner related process did not ready!\r\n\r\n" +
                    "You should restart PC when finished GamingCenter installation or\r\n" +
                    "uninstall previous version of GamingCenter then re-install newest version again", "GamingCenter", 
                    MessageBoxButton.OK, MessageBoxImage.Hand);

                return;
            }

            // check config.xml has updated or not
            bool isConfigFileUpdated = false;

            // Both lambdas capture the same local isConfigFileUpdated. Only the handler attached
            // below reads it, and the flag is never cleared after it is set.
            GamingCenterWindow.AutoUpdate_OnFilesUpdateAvailable += (sender, e) =>
            {
                List<UpdateFile> list = sender as List<UpdateFile>;

                // check if config.xml has changed
                foreach (UpdateFile file in list)
                {
                    // The path is lowercased before matching, so for example a path ending in
                    // Config.XML also sets the flag.
                    if (file.LocalPath.ToLowerInvariant().Contains("config.xml"))
                    {
                        isConfigFileUpdated = true;
                    }
                }
            };

            // reload config file after finished updated
            GamingCenterWindow.AutoUpdate_OnFilesUpdateCompleted += (sender, e) =>
            {
                // The null check covers a completion event that arrives while no inner control is
                // loaded.
                if (isConfigFileUpdated && knobUserControl != null)
                {
                    // reload config file
                    knobUserControl.ReloadConfigFile();
                }
            };

            InitializeComponent();

            loadOCFanKnobUserControl();
        }

        private void loadOCFanKnobUserControl()
        {
            // Each call builds a new instance, replaces Content and subscribes to it. The previous
            // instance's handlers must already be removed, as the reload handler does.
            knobUserControl = new OCFanKnobUserControl();
            Content = knobUserControl;

            // register callback function
            knobUserControl.CpuKnobModeChanged += knobUserControl_CpuKnobModeChanged;

            // register callback function for reload OCFanKnobUserControl
            knobUserControl.ReloadUserControlRequired += knobUserControl_ReloadUserControlRequired;
        }

        public void Select()
        {
        }

        public void Unselect()
        {
        }

        public void Close()
        {
        }

        public bool IsCpuOCSupported
        {
            get
            {
                // Reports false while no inner control is loaded.
                return knobUserControl != null && knobUserControl.IsCpuOCSupported;
            }
        }

        public event RoutedEventHandler KnobModeChanged;

        public void SetKnobMode(string mode)
        {
            if (knobUserControl == null)
            {
                return;
            }

            knobUserControl.ApplyOCFanKnobMode(mode);
        }

        /// <summary>
        /// Passes the knob type to the inner control, defaulting to 0; does nothing when none is
        /// loaded.
        /// </summary>
        public void ReloadConfigFile(int lParamKnobType = 0)
        {
            if (knobUserControl == null)
            {
                return;
            }

            knobUserControl.ReloadConfigFile(lParamKnobType);
        }

        // callback
        private void knobUserControl_CpuKnobModeChanged(object sender, RoutedEventArgs e)
        {
            if (KnobModeChanged != null)
            {
                // Subscribers receive the string form of the original sender, not the sender
                // object itself.
                KnobModeChanged(sender.ToString(), e);
            }
        }

        // knobUserControl sent to reload the parent user control
        private void knobUserControl_ReloadUserControlRequired(object sender, RoutedEventArgs e)
        {
            // release the binding information
            if (knobUserControl != null)
            {
                // Unsubscribing stops the discarded instance from raising events here once a new
                // one replaces it.
                knobUserControl.CpuKnobModeChanged -= knobUserControl_CpuKnobModeChanged;
                knobUserControl.ReloadUserControlRequired -= knobUserControl_ReloadUserControlRequired;
            }

            // reload the user control
            Content = null;
            loadOCFanKnobUserControl();
        }
    }
}
