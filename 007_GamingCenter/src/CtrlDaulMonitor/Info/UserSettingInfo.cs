/*
 * Carries one saved set of user choices: mode name, scene, mute flag, volume, audio effect, theme,
 * OC mode, LED mode and NahimicVR, stored as strings, a bool and an int. Only ModeName raises
 * PropertyChanged. The other members are auto-properties, so a bound view refreshes only when the
 * name changes.
 */
using System.ComponentModel;

namespace GamingCenter.CtrlDaulMonitor.Info
{
    public class UserSettingInfo : INotifyPropertyChanged
    {
        private string modeName;
        public string ModeName
        {
            get
            {
                return this.modeName;
            }
            set
            {
                this.modeName = value;
                RaisePropertyChanged("ModeName");
            }
        }
        public string Scene { get; set; }
        public bool VolumeMute { get; set; }
        /// <summary>
        /// No range is enforced here, so any int passed to the constructor or setter is stored as
        /// given.
        /// </summary>
        public int Volume { get; set; }
        public string AudioEffect { get; set; }
        public string Theme { get; set; }
        public string OCMode { get; set; }
        public string LEDMode { get; set; }
        public string NahimicVR { get; set; }
        public UserSettingInfo(string name, string scene, bool volMute, int volume, string audio, string theme, string ocMode, string ledMode, string nahimicVR)
        {
            this.ModeName = name;
            this.Scene = scene;
            this.VolumeMute = volMute;
            this.Volume = volume;
            this.AudioEffect = audio;
            this.Theme = theme;
            this.OCMode = ocMode;
            this.LEDMode = ledMode;
            this.NahimicVR = nahimicVR;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            // With no subscriber the event field is null, so the check prevents a
            // NullReferenceException when the constructor sets ModeName.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
