/*
 * Wraps the speaker and microphone devices for the Fn settings UI: it caches the last known volume
 * and microphone levels, turns negative levels into mute, and forwards each device's callback to a
 * single delegate. A DeviceMonitor watches for speaker device changes, and its notification makes
 * the volume object refresh its device before the outer device-changed callback runs. It also
 * tracks which WMI hook functions are available and whether the webcam, wireless and touch status
 * replies have arrived, polling for those replies on a background task. The static WMI methods and
 * the HDD LED methods pass requests on to GlobalEventSender, MsgSender and LEDBarSetting.
 */
using System;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.Windows.Input;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using WMIHookFnLib;
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Security;
using AutoUpdateLibrary;
using LEDBarLibrary;

namespace GamingCenter
{
    public class FnSettingManager
    {
        /// <summary>
        /// False until Init is called; the constructor leaves it false even though it has already
        /// created the devices.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Null when the speaker device could not be created; the volume methods then return -1 or
        /// false instead of throwing.
        /// </summary>
        Volume mVol = null;
        /// <summary>
        /// Null when creation failed or after a failed mic call, which sets it back to null; later
        /// calls then return -1 until InitDevices creates a new one.
        /// </summary>
        Microphone mMic = null;

        //In MIC/Volume Device could changed. used to record the current Volume, Micrphone value need manually.
        private int curVolume = -1, curMicrophone = -1;

        /// <summary>
        /// SpeakerDevMonitor is a field initializer, so it exists before InitDevices hands it the
        /// volume device; the monitor is initialized here but only starts watching after Start.
        /// </summary>
        public FnSettingManager()
        {
            IsInitialized = false;
            InitDevices();

            SpeakerDevMonitor.OnDeviceChanged += OnVolumeDeviceChanged;
            SpeakerDevMonitor.Init();
        }

        public void Init()
        {
            IsInitialized = true;
        }

        public void Start()
        {
            SpeakerDevMonitor.Start();
        }

        public void Pause()
        {
            SpeakerDevMonitor.Pause();
        }

        public void Close()
        {
            if (mVol != null)
            {
                mVol.ClearVolumeChangedCallback();
            }

            if (mMic != null)
            {
                mMic.ClearVolumeChangedCallback();
            }

            ClearVolumeDeviceChangedCallback();

            SpeakerDevMonitor.Close();
        }

        public void InitDevices()
        {
            // Each device has its own try, so a failing speaker does not stop the microphone from
            // being created. A device that already exists is kept, so calling this again only
            // retries the missing ones.
            try
            {
                if (mVol == null)
                {
                    mVol = new Volume();
                    mVol.SetVolumeChangedCallback(NotifyVolumeChanged);
                    // Lets the monitor track the same volume object that NotifyVolumeDeviceChanged
                    // later refreshes.
                    SpeakerDevMonitor.SetDevice(mVol);
                }
            }
            catch (Exception ex)
            {
            }

            try
            {
                if (mMic == null)
                {
                    mMic = new Microphone();
                    mMic.SetVolumeChangedCallback(NotifyMicValueChanged);
                }
            }
            catch (Exception ex)
            {
            }
        }

        public void RequestDevStatusAsync()
        {
            // Runs on a background task so the waits do not block the caller.
            Task.Factory.StartNew(() =>
            {
                // Waits 6 seconds before the first request.
                Thread.Sleep(1000 * 6);
                // Runs two rounds; each round asks only for statuses whose reply flag is still
                // false, waiting 3 seconds after a webcam or wireless request and 3 more at the
                // end of the round. Worst case with no replies: 6 + 2 × (3 + 3 + 3) = 24 seconds
                // and two requests per type.
                for (int i = 0; i < 2; i++)
                {

                    if (!IsWebcamStatusUpdated)
                    {
                        RequestWebcamStatus();
                        Thread.Sleep(1000 * 3);
                    }
                    if (!IsWirelessStatusUpdated)
                    {
                        RequestWirelessStatus();
                        Thread.Sleep(1000 * 3);
                    }
                    if (!IsTouchStatusUpdated)
                    {
                        RequestTouchStatus();
                    }
                    Thread.Sleep(1000 * 3);
                }
            });
        }

        /// <summary>
        /// Marks a reply as received so RequestDevStatusAsync stops asking for that type; other
        /// types are ignored.
        /// </summary>
        public void DevStatusUpdated(WMIHookFnType type)
        {
            switch (type)
            {
                case WMIHookFnType.Wireless:
                    IsWirelessStatusUpdated = true;
                    break;

                case WMIHookFnType.Webcam:
                    IsWebcamStatusUpdated = true;
                    break;

                case WMIHookFnType.Touch:
                    IsTouchStatusUpdated = true;
                    break;
            }
        }

        /// <summary>
        /// True for exactly the three types that RequestDevStatusAsync polls.
        /// </summary>
        public static bool IsDevStatusRequired(WMIHookFnType type)
        {
            if (type == WMIHookFnType.Webcam || type == WMIHookFnType.Wireless || type == WMIHookFnType.Touch)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #region Feature Available/Unavailable
        /// <summary>
        /// These availability flags only ever become true, through SetFnAvailable; nothing in this
        /// class sets them back to false.
        /// </summary>
        private bool IsWebcamAvailable = false;
        private bool IsWirelessAvailable = false;
        private bool IsTouchAvailable = false;
        private bool IsSuperChargerAvailable = false;
        private bool IsSilentFanAvailable = false;
        private bool IsEarphoneSwitchAvailable = false;
        /// <summary>
        /// Reply flags, set by DevStatusUpdated and read by the polling task.
        /// </summary>
        private bool IsWebcamStatusUpdated = false;
        private bool IsWirelessStatusUpdated = false;
        private bool IsTouchStatusUpdated = false;

        /// <summary>
        /// Types without a case, such as Light, report false.
        /// </summary>
        public bool IsFnAvailable(WMIHookFnType type)
        {
            switch (type)
            {
                case WMIHookFnType.Wireless:
                    return IsWirelessAvailable;

                case WMIHookFnType.Webcam:
                    return IsWebcamAvailable;

                case WMIHookFnType.Charger:
                    return IsSuperChargerAvailable;

                case WMIHookFnType.Touch:
                    return IsTouchAvailable;

                case WMIHookFnType.Earphone:
                    return IsEarphoneSwitchAvailable;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Any value of 0 or more marks the type as available; the value itself is not stored, and
        /// negative values leave the flag unchanged. Example: SetFnAvailable(Touch, 0) makes
        /// IsFnAvailable(Touch) true, while -1 has no effect.
        /// </summary>
        public void SetFnAvailable(WMIHookFnType type, int value)
        {
            if (value < 0) return;

            switch (type)
            {
                case WMIHookFnType.Wireless:
                    IsWirelessAvailable = true;
                    break;

                case WMIHookFnType.Webcam:
                    IsWebcamAvailable = true;
                    break;

                case WMIHookFnType.Charger:
                    IsSuperChargerAvailable = true;
                    break;

                case WMIHookFnType.Touch:
                    IsTouchAvailable = true;
                    break;

                case WMIHookFnType.Earphone:
                    IsEarphoneSwitchAvailable = true;
                    break;
            }
        }

        #endregion

        #region Volume Controller

        #region Volume Value
        /// <summary>
        /// Reflects only whether a speaker device object exists.
        /// </summary>
        public bool IsVolumeAvailable()
        {
            if (mVol == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Reads the device into curVolume. When the device is muted the absolute value is stored,
        /// so a reading of -30 becomes 30; an unmuted reading is stored as read. Does nothing if no
        /// device exists.
        /// </summary>
        public void UpdateVolume()
        {
            if (mVol != null)
            {
                int new_vol = mVol.GetVolumeValue();
                if (mVol.GetMuteState())
                {
                    new_vol = Math.Abs(new_vol);
                }

                this.curVolume = new_vol;
            }
        }

        /// <summary>
        /// Return 0: Mute; 1: Unmute; -1: error
        /// </summary>
        /// <returns></returns>
        public int GetVolumeMuteState()
        {
            // Reads the device on every call instead of using curVolume.
            if (mVol == null)
            {
                return -1;
            }
            else
            {
                if (mVol.GetMuteState())
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// input false to UnMute, True to Mute
        /// return -1: fails; 1: success;
        /// </summary>
        /// <param name="isMute"></param>
        /// <returns></returns>
        public int SetVolumeMuteState(bool isMute)
        {
            if (mVol == null)
            {
                return -1;
            }
            else
            {
                // Reports 1 whenever a device exists; the outcome of SetMuteState is not checked.
                mVol.SetMuteState(isMute);
                return 1;
            }
        }

        /// <summary>
        /// 0 - 100,if < 0: mute
        /// </summary>
        /// <param name="newValue"></param>
        /// <returns></returns>
        public int SetVolume(int newValue)
        {
            // Returns -1 without touching curVolume when no device exists.
            if (mVol == null)
            {
                return -1;
            }

            // Cached before the device calls, so GetVolume returns the requested value.
            this.curVolume = newValue;

            // A negative value means mute: it is still passed to the device, then mute is set and
            // 0 is returned. Example: SetVolume(-20) stores -20, mutes and returns 0;
            // SetVolume(50) on a muted device unmutes first, sets 50 and returns 1.
            if (this.curVolume < 0)
            {
                mVol.SetVolumeValue(this.curVolume);
                mVol.SetMuteState(true);
                return 0;
            }
            else
            {
                if (mVol.GetMuteState())
                {
                    mVol.SetMuteState(false);
                }
                // Values above 100 are passed on as given; nothing here clamps them.
                mVol.SetVolumeValue(this.curVolume);

                return 1;
            }
        }

        /// <summary>
        /// Returns the cached value, which is -1 until UpdateVolume or SetVolume has run; it does
        /// not query the device.
        /// </summary>
        public int GetVolume()
        {
            return this.curVolume;
        }
        #endregion

        #region Volume Value Changed Event
        public delegate void dlg_VolChanged();

        /// <summary>
        /// Holds a single delegate; each SetVolumeChangedCallback call replaces the previous one
        /// instead of adding to it.
        /// </summary>
        private dlg_VolChanged OnVolChanged;

        /// <summary>
        /// Set the volume changed callback Delegate
        /// </summary>
        /// <param name="dlgVolChanged"></param>
        public void SetVolumeChangedCallback(dlg_VolChanged dlgVolChanged)
        {
            OnVolChanged = dlgVolChanged;
        }

        /// <summary>
        /// Clear the volume changed callback Delegate
        /// </summary>
        public void ClearVolumeChangedCallback()
        {
            OnVolChanged = null;
        }

        /// <summary>
        /// Do not use it directly. It's only used to notify the delegate host.
        /// </summary>
        private void NotifyVolumeChanged()
        {
            // Registered with the Volume object in InitDevices, so device changes reach the host
            // only while a delegate is set.
            if (OnVolChanged != null)
            {
                OnVolChanged();
            }
        }
        #endregion
        #endregion


        #region For Audio Device Status
        public delegate void dlg_DevChanged();

        /// <summary>
        /// A single delegate, replaced by each SetVolumeDeviceChangedCallback call and cleared by
        /// Close.
        /// </summary>
        private dlg_DevChanged OnDeviceChanged;

        /// <summary>
        /// Set the Audio Device changed callback Delegate
        /// </summary>
        /// <param name="dlgDevChanged"></param>
        public void SetVolumeDeviceChangedCallback(dlg_DevChanged dlgDevChanged)
        {
            OnDeviceChanged = dlgDevChanged;
        }

        /// <summary>
        /// Clear the Audio Device changed callback Delegate
        /// </summary>
        private void ClearVolumeDeviceChangedCallback()
        {
            OnDeviceChanged = null;
        }

        /// <summary>
        /// Do not use it directly. It's only used to notify the delegate host.
        /// </summary>
        private void NotifyVolumeDeviceChanged()
        {
            // The volume object is refreshed before the host callback runs, so the host reads the
            // updated device.
            if (mVol != null)
            {
                mVol.UpdateDevice();
            }

            if (OnDeviceChanged != null)
            {
                OnDeviceChanged();
            }
        }

        /// <summary>
        /// Subscribed to SpeakerDevMonitor.OnDeviceChanged in the constructor.
        /// </summary>
        private void OnVolumeDeviceChanged()
        {
            NotifyVolumeDeviceChanged();
        }



        /// <summary>
        /// A field initializer, so it is created before the constructor body runs.
        /// </summary>
        private DeviceMonitor SpeakerDevMonitor = new DeviceMonitor();

        #endregion

        #region Mic Change Controller

        #region Mic Value
        public bool IsMicAvailable()
        {
            if (mMic == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Update the current microphone value.
        /// </summary>
        public void UpdateMicrophone()
        {
            // Follows the same rule as UpdateVolume: a muted reading is stored as its absolute
            // value.
            if (mMic != null)
            {
                int new_mic = mMic.GetVolumeValue();
                if (mMic.GetMuteState())
                {
                    new_mic = Math.Abs(new_mic);
                }

                this.curMicrophone = new_mic;
            }
        }

        /// <summary>
        /// Return 0: Mute; 1: Unmute; -1: error
        /// </summary>
        /// <returns></returns>
        public int GetMicMuteState()
        {
            if (mMic == null)
            {
                return -1;
            }
            else
            {
                if (mMic.GetMuteState())
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// input false to UnMute, True to Mute
        /// return -1: fails; 1: success;
        /// </summary>
        /// <param name="isMute"></param>
        /// <returns></returns>
        public int SetMicMuteState(bool isMute)
        {
            if (mMic == null)
            {
                return -1;
            }
            else
            {
                // A failure drops the microphone object, so IsMicAvailable becomes false and later
                // mic calls return -1 until InitDevices creates it again.
                try
                {
                    mMic.SetMuteState(isMute);
                }
                catch (Exception ex)
                {
                    mMic = null;
                    return -1;
                }
                return 1;
            }
        }

        /// <summary>
        /// Set mircophone, input the value, 0 - 100, if < 0, the mic will mute
        /// </summary>
        /// <param name="newMic"></param>
        /// <returns></returns>
        public int SetMicrophone(int newMic)
        {
            if (mMic == null)
            {
                return -1;
            }
            // Stored before the device calls, so GetMicrophone returns the requested value even
            // when the call below fails.
            this.curMicrophone = newMic;
            try
            {
                // Follows the same rule as SetVolume: a negative value mutes and returns 0;
                // otherwise it unmutes if needed, sets the value and returns 1.
                if (this.curMicrophone < 0)
                {
                    mMic.SetVolumeValue(this.curMicrophone);
                    mMic.SetMuteState(true);
                    return 0;
                }
                else
                {
                    if (mMic.GetMuteState())
                    {
                        mMic.SetMuteState(false);
                    }
                    mMic.SetVolumeValue(this.curMicrophone);

                    return 1;
                }
            }
            catch (Exception ex)
            {
                // On any device error the microphone is discarded and -1 is returned.
                mMic = null;
                return -1;
            }
        }

        /// <summary>
        /// The cached value, which is -1 until UpdateMicrophone runs or a SetMicrophone call finds
        /// a device.
        /// </summary>
        public int GetMicrophone()
        {
            return this.curMicrophone;
        }
        #endregion

        #region Value Changed Event
        /// <summary>
        /// Uses the same delegate type as the volume callback; InitDevices registers
        /// NotifyMicValueChanged with the Microphone object so it reaches this delegate.
        /// </summary>
        private dlg_VolChanged OnMicValueChanged;

        /// <summary>
        /// Set the MicValue changed callback Delegate
        /// </summary>
        /// <param name="dlgMicChanged"></param>
        public void SetMicValueChangedCallback(dlg_VolChanged dlgMicChanged)
        {
            OnMicValueChanged = dlgMicChanged;
        }

        /// <summary>
        /// Clear the MicValue changed callback Delegate
        /// </summary>
        public void ClearMicValueChangedCallback()
        {
            OnMicValueChanged = null;
        }

        /// <summary>
        /// Do not use it directly. It's only used to notify the delegate host.
        /// </summary>
        private void NotifyMicValueChanged()
        {
            if (OnMicValueChanged != null)
            {
                OnMicValueChanged();
            }
        }
        #endregion
        #endregion
        #region HDD LED
        /// <summary>
        /// Reports false when the query throws.
        /// </summary>
        public bool CheckHDDLEDSupported()
        {
            try
            {
                return LEDBarSetting.GetHDDLEDSupported();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reports true when the query throws, whereas CheckHDDLEDSupported falls back to false.
        /// </summary>
        public bool CheckHDDLEDEnabled()
        {
            try
            {
                return LEDBarSetting.GetHDDLEDEnabled();
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Sends the same message id with 1 to enable or 0 to disable; send failures are ignored,
        /// so the caller gets no result.
        /// </summary>
        public void SetHDDLEDEnabled(bool IsEnabled)
        {
            try
            {
                if (IsEnabled)
                {
                    MsgSender.Send(1196, 1);
                }
                else
                {
                    MsgSender.Send(1196, 0);
                }
            }
            catch
            {

            }
        }
        #endregion


        #region WMI Hook Function
        /// <summary>
        /// Passes the requested on/off state to the matching GlobalEventSender call; types without
        /// a case are ignored.
        /// </summary>
        public static void FnSwitchStatus(WMIHookFnType type, bool deviceStatus)
        {
            switch (type)
            {
                case WMIHookFnType.Charger:
                    FnSettingManager.SwitchCharger(deviceStatus);
                    break;

                case WMIHookFnType.Light:
                    FnSettingManager.SwitchLightSensor(deviceStatus);
                    break;

                case WMIHookFnType.Webcam:
                    FnSettingManager.SwitchWebcam(deviceStatus);
                    break;

                case WMIHookFnType.Wireless:
                    FnSettingManager.SwitchWireless(deviceStatus);
                    break;

                case WMIHookFnType.Touch:
                    FnSettingManager.SwitchTouch(deviceStatus);
                    break;

                case WMIHookFnType.Earphone:
                    FnSettingManager.SwitchEarphone(deviceStatus);
                    break;
            }
        }

        public static void SwitchCharger(bool deviceStatus)
        {
            GlobalEventSender.SwitchCharger(deviceStatus);
        }

        public static void SwitchLightSensor(bool deviceStatus)
        {
            GlobalEventSender.SwitchLightSensor(deviceStatus);
        }

        public static void SwitchWebcam(bool deviceStatus)
        {
            GlobalEventSender.SwitchWebcam(deviceStatus);
        }

        public static void SwitchWireless(bool deviceStatus)
        {
            GlobalEventSender.SwitchWireless(deviceStatus);
        }

        public static void SwitchTouch(bool deviceStatus)
        {
            GlobalEventSender.SwitchTouch(deviceStatus);
        }

        public static void SwitchEarphone(bool deviceStatus)
        {
            GlobalEventSender.SwitchEarphone(deviceStatus);
        }

        /// <summary>
        /// Used by RequestDevStatusAsync, which repeats it only until DevStatusUpdated marks the
        /// webcam reply as received.
        /// </summary>
        public static void RequestWebcamStatus()
        {
            GlobalEventSender.GetWebcamStatus();
        }

        public static void RequestWirelessStatus()
        {
            GlobalEventSender.GetWirelessStatus();
        }

        public static void RequestTouchStatus()
        {
            GlobalEventSender.GetTouchStatus();
        }

        /// <summary>
        /// Sends all three requests at once, with no delays and no check of the reply flags, unlike
        /// RequestDevStatusAsync.
        /// </summary>
        public static void RequestDevStatus()
        {

            RequestWebcamStatus();
            RequestWirelessStatus();
            RequestTouchStatus();
        }  

        #endregion

    }
}
