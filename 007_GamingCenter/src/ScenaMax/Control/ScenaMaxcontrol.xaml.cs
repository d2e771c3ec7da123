/*
 * Drives a WPF panel where the user picks a display scene, either in the main layout or in the
 * monitor layout, and passes each pick through ScenaMaxManager so it is applied and saved at once.
 * A radio-button Checked handler calls OnPreviewScene. That method records the scene in
 * MonitorManager, starts or stops the HDR timer, swaps the preview content, and then confirms
 * through OnPreviewConfirm, which reads the checked button back and saves. Refreshes that only
 * update the UI detach those handlers while they set buttons, so showing a stored scene does not
 * apply it again. The constructor builds the child views, Init must then load settings, start the
 * gamma timer and attach handlers, and Close stops the timers before the manager closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GamingCenter.Interface;

using MultiLanguage = GamingCenter.MultiLanguage;
using LEDBarLibrary;

namespace GamingCenter.ScenaMax.Control
{
    public partial class ScenaMaxControl : UserControl, IControl, IScenaMax
    {
        /// <summary>
        /// Ticks once a second to call ScenaMngr.AdjustGamma; started in InitTimers and stopped for
        /// good only in Close.
        /// </summary>
        private DispatcherTimer TimerDetectCurrent = new DispatcherTimer();
        /// <summary>
        /// Ticks once a second to call ScenaMngr.SetHDRGamma; InitTimers does not start it, so it
        /// runs only after StartDynamicHDRTimer, which the cinema scenes call.
        /// </summary>
        private DispatcherTimer TimerDynamicHdr = new DispatcherTimer();
        /// <summary>
        /// One manager instance, also handed to CustomControl, so the custom editor and this
        /// control act on the same scene state.
        /// </summary>
        private ScenaMaxManager ScenaMngr = new ScenaMaxManager();
        /// <summary>
        /// Holds which layout is active, main or monitor, and receives the scene chosen in each
        /// layout.
        /// </summary>
        private MonitorManager MonitorMngr = new MonitorManager();

        /// <summary>
        /// Single child views built in InitControls and moved between SceneContentPanel and
        /// SceneContentPanel_M by UpdateUIContent as the scene changes.
        /// </summary>
        private CustomSettingControl CustomControl;
        private MediaPlayControl MediaControl;
        private ShowImageControl ShowImgControl;

        public ScenaMaxControl()
        {
            InitializeComponent();
            // The child views exist from construction, but timers, settings and radio-button
            // handlers wait until Init.
            InitControls();
        }

        public void Init()
        {
            // SetupScene reads ScenaMaxEnable and CurrentScene, so the manager is initialized
            // before it. UpdateUI_Init then reloads CurrentScene from MonitorMngr and attaches the
            // radio handlers.
            ScenaMngr.Init();
            InitTimers();
            SetupScene();
            UpdateUI_Init();
        }

        /// <summary>
        /// The stored scene for the new layout is checked with the handlers detached and then
        /// passed to OnPreviewScene, which applies and saves.
        /// </summary>
        public void updateUI_Monitor(bool Enable)
        {
            // Enable selects the monitor layout; otherwise the main layout is selected.
            if (Enable)
                MonitorMngr.SetStatus(MonitorManager.ScenaMaxStatus.Monitor);
            else
                MonitorMngr.SetStatus(MonitorManager.ScenaMaxStatus.ScenaMax);

            ChangeLayout(MonitorMngr.GetStatus());

            // The reload runs after SetStatus, so it is made against the status just set.
            ScenaMngr.CurrentScene = MonitorMngr.LoadScenaMaxMode();
            // With the master switch off, only the layout changes and no scene is shown or
            // applied.
            if (ScenaMngr.ScenaMaxEnable == 1)
            {
                UpdateUI_Scene(ScenaMngr.CurrentScene);
                OnPreviewScene(ScenaMngr.CurrentScene);
            }
        }


        /// <summary>
        /// Exactly one of the two panels is visible, and Collapsed also takes the hidden one out of
        /// layout space.
        /// </summary>
        private void ChangeLayout(MonitorManager.ScenaMaxStatus status)
        {
            if (status == MonitorManager.ScenaMaxStatus.Monitor)
            {
                MainPanel.Visibility = Visibility.Collapsed;
                MonitorPanel.Visibility = Visibility.Visible;
            }
            else
            {
                MainPanel.Visibility = Visibility.Visible;
                MonitorPanel.Visibility = Visibility.Collapsed;
            }
        }

        private void UpdateUI_LayoutSetting()
        {
            string TextSize = MultiLanguage.SettingProvider.FindString(
                MultiLanguage.SettingProvider.Setting.ScenaMaxMonitorButtonTextSize);
            // An empty string from the settings provider leaves the XAML font sizes in place;
            // otherwise the size goes to all seven monitor-layout buttons.
            if (!TextSize.Equals(string.Empty))
            {
                double size = Convert.ToDouble(TextSize);
                RbtnFPS.FontSize = size;
                RbtnRTS.FontSize = size;
                RbtnCinema2.FontSize = size;
                RbtnEyeCare2.FontSize = size;
                RbtnUserdefine3.FontSize = size;
                RbtnUserdefine1.FontSize = size;
                RbtnUserdefine2.FontSize = size;
            }
        }

        public void Select()
        {
        }

        public void Unselect()
        {
        }

        public void Close()
        {
            // The timers stop first so that no tick calls into the manager after it closes; the
            // current scene is then applied once more before Close.
            CloseTimers();
            ScenaMngr.ApplyScene();
            ScenaMngr.Close();
        }

        #region Panel

        private void UpdateUI_Init()
        {
            // When the switch is off, assigning false raises no Unchecked event if the button is
            // already unchecked, so UpdateUI_OnOff(false) is called directly to dim the panels and
            // show the standard scene.
            if (ScenaMngr.ScenaMaxEnable == 1)
            {
                ScenaMaxEnableBtn.IsChecked = true;
            }
            else
            {
                ScenaMaxEnableBtn.IsChecked = false;
                UpdateUI_OnOff(false);
            }

            // The stored value is converted to an int and cast to ScenaMaxStatus, so it must match
            // one of that enum's numeric values.
            MonitorMngr.SetStatus((MonitorManager.ScenaMaxStatus)(Convert.ToInt32(LEDBarSetting.GetMonitorEnable())));

            // The handlers are detached while the stored scene's button is checked, so loading it
            // does not preview, apply and save it again. Detaching handlers that were never
            // attached, as on the first call, has no effect.
            RemoveRBtnCheckEvent();
            ScenaMngr.CurrentScene = MonitorMngr.LoadScenaMaxMode();
            ChangeLayout(MonitorMngr.GetStatus());
            UpdateUI_SelectScene(ScenaMngr.CurrentScene);

            // Each Add must follow a Remove; adding twice would run every handler twice per click.
            AddRBtnCheckEvent();

            UpdateUI_LayoutSetting();
        }

        /// <summary>
        /// Shows a scene without running its Checked handler and keeps the remove/add pair
        /// balanced.
        /// </summary>
        private void UpdateUI_Scene(ScenaMaxManager.SceneSelection scene)
        {
            RemoveRBtnCheckEvent();
            UpdateUI_SelectScene(scene);
            AddRBtnCheckEvent();
        }

        /// <summary>
        /// Checks the button that matches the scene, then swaps in its preview content. Callers
        /// that must not start a preview detach the handlers first, as UpdateUI_Scene does.
        /// </summary>
        private void UpdateUI_SelectScene(ScenaMaxManager.SceneSelection scene)
        {
            // A value outside these twelve cases checks no button, but UpdateUIContent still
            // empties both content panels.
            switch (scene)
            {
                case ScenaMaxManager.SceneSelection.STANDARD:
                    RbtnStandard.IsChecked = true;
                    break;
                case ScenaMaxManager.SceneSelection.CINEMA:
                    RbtnCinema.IsChecked = true;
                    break;
                case ScenaMaxManager.SceneSelection.GAMING:
                    RbtnGaming.IsChecked = true;
                    break;
                case ScenaMaxManager.SceneSelection.EYECARE:
                    RbtnEyeCare.IsChecked = true;
                    break;
                case ScenaMaxManager.SceneSelection.CUSTOM:
                    RbtnUserdefine.IsChecked = true;
                    break;

                case ScenaMaxManager.SceneSelection.RTS:
                    RbtnRTS.IsChecked = true;
                    break;
                case ScenaMaxManager.SceneSelection.FPS:
                    RbtnFPS.IsChecked = true;
                    break;
                case ScenaMaxManager.SceneSelection.CUSTOM2:
                    RbtnUserdefine1.IsChecked = true;
                    break;
                case ScenaMaxManager.SceneSelection.CUSTOM3:
                    RbtnUserdefine2.IsChecked = true;
                    break;
                case ScenaMaxManager.SceneSelection.CINEMA_M:
                    RbtnCinema2.IsChecked = true;
                    break;
                case ScenaMaxManager.SceneSelection.CUSTOM_M:
                    RbtnUserdefine3.IsChecked = true;
                    break;
                case ScenaMaxManager.SceneSelection.EYECARE_M:
                    RbtnEyeCare2.IsChecked = true;
                    break;

            }

            UpdateUIContent(scene);
        }

        private void UpdateUIContent(ScenaMaxManager.SceneSelection scene)
        {
            // Both panels are emptied first because each child view is a single instance and a WPF
            // element can have only one parent; adding one that the other panel still holds would
            // throw.
            SceneContentPanel.Children.Clear();
            SceneContentPanel_M.Children.Clear();
            // Media stops on every switch, even from cinema to cinema, and the cinema cases
            // restart it.
            MediaControl.Stop();

            // Main-layout scenes fill SceneContentPanel and monitor-layout scenes fill
            // SceneContentPanel_M; the two cinema cases pass false or true to ChangeLayout and
            // Play to match.
            switch (scene)
            {
                // STANDARD leaves both panels empty.
                case ScenaMaxManager.SceneSelection.STANDARD:
                    break;

                case ScenaMaxManager.SceneSelection.CINEMA:
                    SceneContentPanel.Children.Add(MediaControl);
                    MediaControl.ChangeLayout(false);
                    MediaControl.Play(false);
                    break;

                case ScenaMaxManager.SceneSelection.GAMING:
                    SceneContentPanel.Children.Add(ShowImgControl);
                    ShowImgControl.ChangeImage(ShowImageControl.ImageType.Gaming);
                    break;

                case ScenaMaxManager.SceneSelection.EYECARE:
                    SceneContentPanel.Children.Add(ShowImgControl);
                    ShowImgControl.ChangeImage(ShowImageControl.ImageType.Eyecare);
                    break;

                case ScenaMaxManager.SceneSelection.CUSTOM:
                    SceneContentPanel.Children.Add(CustomControl);
                    CustomControl.UpdateUISetting();
                    break;

                case ScenaMaxManager.SceneSelection.FPS:
                    SceneContentPanel_M.Children.Add(ShowImgControl);
                    ShowImgControl.ChangeImage(ShowImageControl.ImageType.FPS);
                    break;

                // RTS shows the image of type RPG.
                case ScenaMaxManager.SceneSelection.RTS:
                    SceneContentPanel_M.Children.Add(ShowImgControl);
                    ShowImgControl.ChangeImage(ShowImageControl.ImageType.RPG);
                    break;

                case ScenaMaxManager.SceneSelection.CUSTOM2:
                    SceneContentPanel_M.Children.Add(CustomControl);
                    CustomControl.UpdateUISetting();
                    break;

                case ScenaMaxManager.SceneSelection.CUSTOM3:
                    SceneContentPanel_M.Children.Add(CustomControl);
                    CustomControl.UpdateUISetting();
                    break;

                case ScenaMaxManager.SceneSelection.CINEMA_M:
                    SceneContentPanel_M.Children.Add(MediaControl);
                    MediaControl.ChangeLayout(true);
                    MediaControl.Play(true);
                    break;

                case ScenaMaxManager.SceneSelection.CUSTOM_M:
                    SceneContentPanel_M.Children.Add(CustomControl);
                    CustomControl.UpdateUISetting();
                    break;

                case ScenaMaxManager.SceneSelection.EYECARE_M:
                    SceneContentPanel_M.Children.Add(ShowImgControl);
                    ShowImgControl.ChangeImage(ShowImageControl.ImageType.EyecareM);
                    break;

            }
        }

        /// <summary>
        /// Assigns only when the value differs, so repeated Hidden calls from the confirm and
        /// cancel paths leave the panel alone.
        /// </summary>
        private void UpdateUI_SettingChanged(Visibility newVisible)
        {
            if (newVisible != SettingChangedPanel.Visibility)
                SettingChangedPanel.Visibility = newVisible;
        }

        #endregion

        #region Timer
        private void InitTimers()
        {
            TimerDetectCurrent.Interval = TimeSpan.FromMilliseconds(1000);
            TimerDetectCurrent.Tick += new EventHandler(timerDetectCurrent_Tick);
            // Only the gamma timer starts here. Calling InitTimers twice would attach each Tick
            // handler twice.
            TimerDetectCurrent.Start();

            TimerDynamicHdr.Interval = TimeSpan.FromMilliseconds(1000);
            // The HDR timer gets its handler now but waits for StartDynamicHDRTimer.
            TimerDynamicHdr.Tick += new EventHandler(timerDynamicHdr_Tick);
        }

        private void CloseTimers()
        {
            TimerDynamicHdr.Stop();
            TimerDetectCurrent.Stop();
        }

        private void timerDynamicHdr_Tick(object sender, EventArgs e)
        {
            // Stop before the work and Start after it, so the next tick comes a full interval
            // after the call returns, because Start begins a new interval.
            TimerDynamicHdr.Stop();
            ScenaMngr.SetHDRGamma();
            TimerDynamicHdr.Start();
        }

        private void timerDetectCurrent_Tick(object sender, EventArgs e)
        {
            TimerDetectCurrent.Stop();
            ScenaMngr.AdjustGamma();
            TimerDetectCurrent.Start();
        }

        /// <summary>
        /// Stops only when ScenaMngr.isHdrEnabled is true; when it is false, the timer keeps
        /// whatever state it had.
        /// </summary>
        private void StopDynamicHDRTimer()
        {
            if (ScenaMngr.isHdrEnabled == true)
            {
                TimerDynamicHdr.Stop();
            }
        }

        /// <summary>
        /// Starts only when ScenaMngr.isHdrEnabled is false; when it is true, the timer's state is
        /// left as it is.
        /// </summary>
        private void StartDynamicHDRTimer()
        {
            if (ScenaMngr.isHdrEnabled == false)
            {
                TimerDynamicHdr.Start();
            }
        }
        #endregion

        #region Event Func

        private void RbtnStandard_Checked_1(object sender, RoutedEventArgs e)
        {
            OnPreviewScene(ScenaMaxManager.SceneSelection.STANDARD);
        }

        private void RbtnCinema_Checked_1(object sender, RoutedEventArgs e)
        {
            OnPreviewScene(ScenaMaxManager.SceneSelection.CINEMA);
        }

        private void RbtnGaming_Checked_1(object sender, RoutedEventArgs e)
        {
            OnPreviewScene(ScenaMaxManager.SceneSelection.GAMING);
        }

        private void RbtnEyeCare_Checked_1(object sender, RoutedEventArgs e)
        {
            OnPreviewScene(ScenaMaxManager.SceneSelection.EYECARE);
        }

        private void RbtnUserdefine_Checked_1(object sender, RoutedEventArgs e)
        {
            OnPreviewScene(ScenaMaxManager.SceneSelection.CUSTOM);
        }

        private void BtnConfirm_Click_1(object sender, RoutedEventArgs e)
        {
            // Confirm sets the custom-setting name and then saves the scene read from the checked
            // radio button.
            ScenaMaxManager.LastSelectedCustomSetting = "useriso";
            OnPreviewConfirm();
        }

        private void BtnCancel_Click_1(object sender, RoutedEventArgs e)
        {
            OnPreviewCancel();
        }

        #endregion

        #region Event Func_M

        private void RbtnFPS_Checked_1(object sender, RoutedEventArgs e)
        {
            OnPreviewScene(ScenaMaxManager.SceneSelection.FPS);
        }

        private void RbtnRTS_Checked_1(object sender, RoutedEventArgs e)
        {
            OnPreviewScene(ScenaMaxManager.SceneSelection.RTS);
        }

        private void RbtnCinema2_Checked(object sender, RoutedEventArgs e)
        {
            OnPreviewScene(ScenaMaxManager.SceneSelection.CINEMA_M);
        }

        private void RbtnEyeCare2_Checked(object sender, RoutedEventArgs e)
        {
            OnPreviewScene(ScenaMaxManager.SceneSelection.EYECARE_M);
        }

        private void RbtnUserdefine3_Checked(object sender, RoutedEventArgs e)
        {
            // OnPreviewScene assigns the same name again for CUSTOM_M.
            ScenaMaxManager.LastSelectedCustomSetting = "useriso";
            OnPreviewScene(ScenaMaxManager.SceneSelection.CUSTOM_M);
        }

        #endregion

        #region Private Func

        private void OnPreviewCancel()
        {
            UpdateUI_SettingChanged(Visibility.Hidden);

            // Any preview is dropped by resetting it to STANDARD before the confirmed CurrentScene
            // is applied again.
            ScenaMngr.SetPreviewScene(ScenaMaxManager.SceneSelection.STANDARD);
            
            // SetupScene starts or stops the HDR timer for CurrentScene and applies it.
            SetupScene(); // apply changed

            // Only CUSTOM reloads its stored values, using the name in LastSelectedCustomSetting;
            // CUSTOM2, CUSTOM3 and CUSTOM_M are not reloaded here.
            if (ScenaMngr.CurrentScene == ScenaMaxManager.SceneSelection.CUSTOM)
                ScenaMngr.LoadCustomSetting(ScenaMaxManager.LastSelectedCustomSetting); //load last custom setting

            // The buttons are set with the handlers detached, so this refresh does not start
            // another preview.
            UpdateUI_Scene(ScenaMngr.CurrentScene);
        }

        private void OnPreviewConfirm()
        {
            UpdateUI_SettingChanged(Visibility.Hidden);
            // Commits the scene of the checked radio button, not a passed value, so callers must
            // check the right button first or accept GetSelectedScene's choice.
            ScenaMngr.SetScene(GetSelectedScene());
            // Once the scene is committed, the preview is cleared to STANDARD.
            ScenaMngr.SetPreviewScene(ScenaMaxManager.SceneSelection.STANDARD);

            // Any of the four custom scenes stores its custom values before the scene is applied
            // and the user settings are saved.
            if (ScenaMngr.CurrentScene == ScenaMaxManager.SceneSelection.CUSTOM ||
                ScenaMngr.CurrentScene == ScenaMaxManager.SceneSelection.CUSTOM2 || 
                ScenaMngr.CurrentScene == ScenaMaxManager.SceneSelection.CUSTOM3 || 
                ScenaMngr.CurrentScene == ScenaMaxManager.SceneSelection.CUSTOM_M)
                ScenaMngr.SaveCustomSetting();

            SetupScene();
            ScenaMngr.SaveUserSettings();
        }

        /// <summary>
        /// Same steps as the overload above, but commits the given scene whatever button is
        /// checked; Disable uses it to force STANDARD.
        /// </summary>
        private void OnPreviewConfirm(ScenaMaxManager.SceneSelection scene)
        {
            UpdateUI_SettingChanged(Visibility.Hidden);
            ScenaMngr.SetScene(scene);
            ScenaMngr.SetPreviewScene(ScenaMaxManager.SceneSelection.STANDARD);

            if (ScenaMngr.CurrentScene == ScenaMaxManager.SceneSelection.CUSTOM ||
                ScenaMngr.CurrentScene == ScenaMaxManager.SceneSelection.CUSTOM2 ||
                ScenaMngr.CurrentScene == ScenaMaxManager.SceneSelection.CUSTOM3 ||
                ScenaMngr.CurrentScene == ScenaMaxManager.SceneSelection.CUSTOM_M)
                ScenaMngr.SaveCustomSetting();

            SetupScene();
            ScenaMngr.SaveUserSettings();
        }

        /// <summary>
        /// Example: clicking RbtnCinema2 in the monitor layout sets preview CINEMA_M, records it
        /// with SetMonitorScene, asks to start the HDR timer, enables the cinema scene and shows
        /// MediaControl in SceneContentPanel_M. It then confirms, reading RbtnCinema2 back as
        /// CINEMA_M and saving.
        /// </summary>
        private void OnPreviewScene(ScenaMaxManager.SceneSelection scene)
        {
            ScenaMngr.SetPreviewScene(scene);

            // The scene is recorded under the layout currently shown.
            if (MonitorMngr.GetStatus() == MonitorManager.ScenaMaxStatus.Monitor)
                MonitorMngr.SetMonitorScene(scene);
            else
                MonitorMngr.SetScenaMaxScene(scene);

            // Only CINEMA and CINEMA_M ask for the HDR timer; every other scene asks to stop it.
            switch (scene)
            {
                case ScenaMaxManager.SceneSelection.STANDARD:
                    StopDynamicHDRTimer();
                    ScenaMngr.EnableStandardScene();
                    break;

                case ScenaMaxManager.SceneSelection.CINEMA:
                    StartDynamicHDRTimer();
                    ScenaMngr.EnableCinemaScene();
                    break;

                case ScenaMaxManager.SceneSelection.GAMING:
                    StopDynamicHDRTimer();
                    ScenaMngr.EnableGamingScene();
                    break;

                case ScenaMaxManager.SceneSelection.EYECARE:
                    StopDynamicHDRTimer();
                    ScenaMngr.EnableEyeCareScene();
                    break;

                // The custom cases set which stored custom set is in use, preview it and refresh
                // CustomControl's fields. CUSTOM and CUSTOM_M share one name.
                case ScenaMaxManager.SceneSelection.CUSTOM:
                    ScenaMaxManager.LastSelectedCustomSetting = "useriso";
                    StopDynamicHDRTimer();
                    ScenaMngr.PreviewCustomScene();
                    CustomControl.UpdateUISetting();
                    break;

                case ScenaMaxManager.SceneSelection.FPS:
                    StopDynamicHDRTimer();
                    ScenaMngr.EnableFPSScene();
                    break;

                case ScenaMaxManager.SceneSelection.RTS:
                    StopDynamicHDRTimer();
                    ScenaMngr.EnableRTSScene();
                    break;

                case ScenaMaxManager.SceneSelection.CUSTOM2:
                    ScenaMaxManager.LastSelectedCustomSetting = "useriso1";
                    StopDynamicHDRTimer();
                    ScenaMngr.PreviewCustomScene();
                    CustomControl.UpdateUISetting();
                    break;

                case ScenaMaxManager.SceneSelection.CUSTOM3:
                    ScenaMaxManager.LastSelectedCustomSetting = "useriso2";
                    StopDynamicHDRTimer();
                    ScenaMngr.PreviewCustomScene();
                    CustomControl.UpdateUISetting();
                    break;

                case ScenaMaxManager.SceneSelection.CINEMA_M:
                    StartDynamicHDRTimer();
                    ScenaMngr.EnableCinemaScene();
                    break;

                case ScenaMaxManager.SceneSelection.CUSTOM_M:
                    ScenaMaxManager.LastSelectedCustomSetting = "useriso";
                    StopDynamicHDRTimer();
                    ScenaMngr.PreviewCustomScene();
                    CustomControl.UpdateUISetting();
                    break;

                case ScenaMaxManager.SceneSelection.EYECARE_M:
                    StopDynamicHDRTimer();
                    ScenaMngr.EnableEyeCareScene();
                    break;
            }

            UpdateUIContent(scene);

            // Every preview ends in a confirm, so a click is applied and saved at once. The
            // confirm reads the checked radio button, not the scene argument.
            OnPreviewConfirm();
        }

        /// <summary>
        /// Raised by CustomControl when a custom value changes; the confirm saves the custom values
        /// when a custom scene is current.
        /// </summary>
        private void OnPreviewCustomSettingChanged()
        {
            OnPreviewConfirm();
        }

        #endregion

        #region Initial

        private void InitControls()
        {
            // CustomControl gets the shared ScenaMngr, so its edits act on the manager this
            // control applies and saves.
            CustomControl = new CustomSettingControl(ScenaMngr);
            CustomControl.OnSettingChanged += new CustomSettingControl.dlg_OnSettingChanged(OnPreviewCustomSettingChanged);

            MediaControl = new MediaPlayControl();

            ShowImgControl = new ShowImageControl(ShowImageControl.ImageType.None);
        }

        private void SetupScene()
        {
            // With the master switch off, the HDR timer is left as it is, but the scene is still
            // applied.
            if (ScenaMngr.ScenaMaxEnable == 1)
            {
                if (ScenaMngr.CurrentScene == ScenaMaxManager.SceneSelection.CINEMA ||
                    ScenaMngr.CurrentScene == ScenaMaxManager.SceneSelection.CINEMA_M)
                {
                    StartDynamicHDRTimer();
                }
                else
                {
                    StopDynamicHDRTimer();
                }
            }
            ScenaMngr.ApplyScene();
        }

        /// <summary>
        /// Returns the first checked button in this fixed order, testing main-layout buttons first.
        /// RbtnStandard yields STANDARD only outside the monitor layout; in monitor status the test
        /// falls through to the monitor buttons.
        /// </summary>
        private ScenaMaxManager.SceneSelection GetSelectedScene()
        {
            if (RbtnCinema.IsChecked == true)
            {
                return ScenaMaxManager.SceneSelection.CINEMA;
            }
            else if (RbtnGaming.IsChecked == true)
            {
                return ScenaMaxManager.SceneSelection.GAMING;
            }
            else if (RbtnUserdefine.IsChecked == true)
            {
                return ScenaMaxManager.SceneSelection.CUSTOM;
            }
            else if (RbtnEyeCare.IsChecked == true)
            {
                return ScenaMaxManager.SceneSelection.EYECARE;
            }
            else if (RbtnStandard.IsChecked == true &&
                MonitorMngr.GetStatus() != MonitorManager.ScenaMaxStatus.Monitor)
            {
                return ScenaMaxManager.SceneSelection.STANDARD;
            }
            else if (RbtnRTS.IsChecked == true)
            {
                return ScenaMaxManager.SceneSelection.RTS;
            }
            else if (RbtnFPS.IsChecked == true)
            {
                return ScenaMaxManager.SceneSelection.FPS;
            }
            else if (RbtnUserdefine1.IsChecked == true)
            {
                return ScenaMaxManager.SceneSelection.CUSTOM2;
            }
            else if (RbtnUserdefine2.IsChecked == true)
            {
                return ScenaMaxManager.SceneSelection.CUSTOM3;
            }
            else if (RbtnCinema2.IsChecked == true)
            {
                return ScenaMaxManager.SceneSelection.CINEMA_M;
            }
            else if (RbtnEyeCare2.IsChecked == true)
            {
                return ScenaMaxManager.SceneSelection.EYECARE_M;
            }
            else if (RbtnUserdefine3.IsChecked == true)
            {
                return ScenaMaxManager.SceneSelection.CUSTOM_M;
            }
            else //default.
            {
                // No checked button, or only RbtnStandard checked in monitor status, yields
                // STANDARD.
                return ScenaMaxManager.SceneSelection.STANDARD;
            }
        }

        /// <summary>
        /// Attaches all twelve Checked handlers; pairs with RemoveRBtnCheckEvent.
        /// </summary>
        private void AddRBtnCheckEvent()
        {
            RbtnStandard.Checked += RbtnStandard_Checked_1;
            RbtnCinema.Checked += RbtnCinema_Checked_1;
            RbtnGaming.Checked += RbtnGaming_Checked_1;
            RbtnEyeCare.Checked += RbtnEyeCare_Checked_1;
            RbtnUserdefine.Checked += RbtnUserdefine_Checked_1;

            RbtnFPS.Checked += RbtnFPS_Checked_1;
            RbtnRTS.Checked += RbtnRTS_Checked_1;
            RbtnUserdefine1.Checked += RbtnUserdefine1_Checked;
            RbtnUserdefine2.Checked += RbtnUserdefine2_Checked;
            RbtnUserdefine3.Checked += RbtnUserdefine3_Checked;
            RbtnEyeCare2.Checked += RbtnEyeCare2_Checked;
            RbtnCinema2.Checked += RbtnCinema2_Checked;
        }

        /// <summary>
        /// Detaching a handler that is not attached does nothing, so calling this before any Add
        /// has no effect.
        /// </summary>
        private void RemoveRBtnCheckEvent()
        {
            RbtnStandard.Checked -= RbtnStandard_Checked_1;
            RbtnCinema.Checked -= RbtnCinema_Checked_1;
            RbtnGaming.Checked -= RbtnGaming_Checked_1;
            RbtnEyeCare.Checked -= RbtnEyeCare_Checked_1;
            RbtnUserdefine.Checked -= RbtnUserdefine_Checked_1;

            RbtnFPS.Checked -= RbtnFPS_Checked_1;
            RbtnRTS.Checked -= RbtnRTS_Checked_1;
            RbtnUserdefine1.Checked -= RbtnUserdefine1_Checked;
            RbtnUserdefine2.Checked -= RbtnUserdefine2_Checked;
            RbtnUserdefine3.Checked -= RbtnUserdefine3_Checked;
            RbtnEyeCare2.Checked -= RbtnEyeCare2_Checked;
            RbtnCinema2.Checked -= RbtnCinema2_Checked;
        }
        #endregion

        #region IScenaMax

        /// <summary>
        /// Any mode but STANDARD turns the master switch on, previews the mode and then checks its
        /// button. STANDARD only turns the switch off and leaves the scene buttons as they are.
        /// </summary>
        public void SetVisualEffect(ScenaMaxManager.SceneSelection mode)
        {
            if (mode != ScenaMaxManager.SceneSelection.STANDARD)
            {
                ScenaMaxEnableBtn.IsChecked = true;
                OnPreviewScene(mode);
                // The handlers are attached here, so if the button's state changes, its Checked
                // handler previews the mode again and confirms it, now that GetSelectedScene reads
                // this button.
                UpdateUI_SelectScene(mode);
            }
            else
            {
                // Turning off relies on the button's Unchecked event running
                // ScenaMaxEnableBtn_Unchecked.
                ScenaMaxEnableBtn.IsChecked = false; 
            }
        }

        public void Disable()
        {
            OnPreviewScene(ScenaMaxManager.SceneSelection.STANDARD);
            // The explicit confirm stores STANDARD even while another scene button is still
            // checked.
            OnPreviewConfirm(ScenaMaxManager.SceneSelection.STANDARD);
            // The handlers are attached here, so checking RbtnStandard can run its preview once
            // more.
            UpdateUI_SelectScene(ScenaMaxManager.SceneSelection.STANDARD);
        }
        #endregion

        #region MasterSwitch

        private void ScenaMaxEnableBtn_Checked(object sender, RoutedEventArgs e)
        {
            UpdateUI_OnOff(true);
            // UpdateUI_OnOff sets ScenaMaxEnable first, so the save stores the new switch state.
            ScenaMngr.SaveUserSettings();
        }

        private void ScenaMaxEnableBtn_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateUI_OnOff(false);
            ScenaMngr.SaveUserSettings();
        }

        /// <summary>
        /// Turning on applies the confirmed scene again through OnPreviewCancel. Turning off dims
        /// both panels to 0.3 opacity and shows the standard scene; this method does not assign
        /// CurrentScene, so switching back on applies whatever it then holds.
        /// </summary>
        private void UpdateUI_OnOff(bool flag)
        {
            if (flag)
            {
                ScenaMngr.ScenaMaxEnable = 1;
                MainPanel.IsEnabled = true;
                MainPanel.Opacity = 1.0;
                MonitorPanel.IsEnabled = true;
                MonitorPanel.Opacity = 1.0;

                OnPreviewCancel();
            }
            else
            {
                ScenaMngr.ScenaMaxEnable = 0;
                MainPanel.IsEnabled = false;
                MainPanel.Opacity = 0.3;
                MonitorPanel.IsEnabled = false;
                MonitorPanel.Opacity = 0.3;

                // The HDR timer stops before the standard scene is shown.
                StopDynamicHDRTimer();
                ScenaMngr.EnableStandardScene();
            }

        }

        /// <summary>
        /// Turning the master switch on and checking RbtnFPS may each run their own handlers.
        /// </summary>
        private void hotkeyUtil_OnKeyC(object sender, EventArgs e)
        {
            ScenaMaxEnableBtn.IsChecked = true;
            RbtnFPS.IsChecked = true;
            // The explicit call makes FPS the applied scene even when the button was already
            // checked and raised no event.
            OnPreviewScene(ScenaMaxManager.SceneSelection.FPS);

        }
        private void hotkeyUtil_OnKeyX(object sender, EventArgs e)
        {

            ScenaMaxEnableBtn.IsChecked = true;
            RbtnRTS.IsChecked = true;
            OnPreviewScene(ScenaMaxManager.SceneSelection.RTS);

        }
        /// <summary>
        /// Same steps as the other hotkeys, for GAMING through RbtnGaming.
        /// </summary>
        private void hotkeyUtil_OnKeyZ(object sender, EventArgs e)
        {
            ScenaMaxEnableBtn.IsChecked = true;
            RbtnGaming.IsChecked = true;
            OnPreviewScene(ScenaMaxManager.SceneSelection.GAMING);
        }
        private void RbtnUserdefine2_Checked(object sender, RoutedEventArgs e)
        {
            // OnPreviewScene assigns LastSelectedCustomSetting again for CUSTOM3, so its value
            // replaces the one set here.
            ScenaMaxManager.LastSelectedCustomSetting = "useriso1";
            OnPreviewScene(ScenaMaxManager.SceneSelection.CUSTOM3);
        }

        private void RbtnUserdefine1_Checked(object sender, RoutedEventArgs e)
        {
            // OnPreviewScene assigns LastSelectedCustomSetting again for CUSTOM2, so its value
            // replaces the one set here.
            ScenaMaxManager.LastSelectedCustomSetting = "useriso2";
            OnPreviewScene(ScenaMaxManager.SceneSelection.CUSTOM2);
        }
        #endregion

    }
}
