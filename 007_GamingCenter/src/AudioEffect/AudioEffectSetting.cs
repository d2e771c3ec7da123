using GamingCenter.AudioEffect.APIs;

namespace GamingCenter.AudioEffect
{
    /// <summary>
    /// Setting audio effect
    /// </summary>
    public class AudioEffectSetting
    {
        public NahimicAPIs NAPIs;

        public AudioEffectSetting()
        {
            this.init();
        }

        private void init()
        {
            NAPIs = new NahimicAPIs();
        }

        /// <summary>
        /// Set Audio Effect by mode
        /// </summary>
        public void SetAudioEffect(string mode)
        {
            // This is a no-op unless NahimicAPIs reports support; the mode name is mapped by
            // GetModeType before it is applied.
            if (NahimicAPIs.isSupport)
            {
                NAPIs.SetProfile(NAPIs.GetModeType(mode));
            }
             
        }

        /// <summary>
        /// Set NahimicVR Profile
        /// </summary>
        public void SetNahimicVROnOff(bool vrOnOff)
        {
            // VR switching checks its own support flag, separate from isSupport.
            if (NahimicAPIs.isVRSupport)
            {
                NAPIs.NVRSetGlobalSetting(vrOnOff);
            }
        }

        /// <summary>
        /// Stop Nahimic Monitoring Notifier
        /// </summary>
        public void StopMonitoringNahimicNotifier()
        {
            if (NahimicAPIs.isSupport)
            {
                NAPIs.StopMonitoringNahimicNotifier();
            }
        }
    }
}
