using System;
using NAudio.CoreAudioApi;

namespace GamingCenter
{
    /// <summary>
    /// Level (0-100) and mute of the default speaker endpoint, and a callback on their change.
    /// </summary>
    public class Volume
    {
        readonly DataFlow flow;
        readonly MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
        MMDevice device;
        Action changed;

        public Volume() : this(DataFlow.Render) { }

        protected Volume(DataFlow flow)
        {
            this.flow = flow;
            UpdateDevice();
        }

        /// <summary>Binds to the current default endpoint, keeping the callback.</summary>
        public void UpdateDevice()
        {
            if (device != null)
                device.AudioEndpointVolume.OnVolumeNotification -= OnNotification;
            device = enumerator.GetDefaultAudioEndpoint(flow, Role.Multimedia);
            device.AudioEndpointVolume.OnVolumeNotification += OnNotification;
        }

        void OnNotification(AudioVolumeNotificationData data)
        {
            changed?.Invoke();
        }

        public void SetVolumeChangedCallback(Action callback) { changed = callback; }

        public void ClearVolumeChangedCallback() { changed = null; }

        public int GetVolumeValue()
        {
            return (int)Math.Round(device.AudioEndpointVolume.MasterVolumeLevelScalar * 100);
        }

        /// <summary>Negative values set 0.</summary>
        public void SetVolumeValue(int value)
        {
            device.AudioEndpointVolume.MasterVolumeLevelScalar = Math.Max(0, Math.Min(100, value)) / 100f;
        }

        public bool GetMuteState() { return device.AudioEndpointVolume.Mute; }

        public void SetMuteState(bool mute) { device.AudioEndpointVolume.Mute = mute; }

        public string GetDefaultDeviceID()
        {
            return enumerator.GetDefaultAudioEndpoint(flow, Role.Multimedia).ID;
        }

        public string GetDeviceID() { return device.ID; }
    }

    /// <summary>Level and mute of the default capture endpoint.</summary>
    public class Microphone : Volume
    {
        public Microphone() : base(DataFlow.Capture) { }
    }
}
