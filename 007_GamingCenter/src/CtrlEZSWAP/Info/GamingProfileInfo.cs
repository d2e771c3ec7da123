using System.ComponentModel;
using GamingCenter.CtrlDaulMonitor.Info;

namespace GamingCenter.CtrlEZSWAP.Info
{
    /// <summary>An EZ Profile entry: its settings and switches as saved in GamingProfile.xml.</summary>
    public class GamingProfileInfo : INotifyPropertyChanged
    {
        private bool isEnhanceResourceOn;
        private bool isSeparator;

        public GamingProfileInfo(UserSettingInfo settingInfo, bool isOpenMode, bool isEnhanceResourceOn, bool isCustomProfile)
        {
            SettingInfo = settingInfo;
            IsOpenMode = isOpenMode;
            this.isEnhanceResourceOn = isEnhanceResourceOn;
            IsCustomProfile = isCustomProfile;
        }

        public UserSettingInfo SettingInfo { get; set; }
        public bool IsOpenMode { get; set; }
        public bool IsCustomProfile { get; set; }

        public bool IsEnhanceResourceOn
        {
            get { return isEnhanceResourceOn; }
            set { isEnhanceResourceOn = value; RaisePropertyChanged("IsEnhanceResourceOn"); }
        }

        /// <summary>The line between supported games and the user's own in the profile list.</summary>
        public bool IsSeparator
        {
            get { return isSeparator; }
            set { isSeparator = value; RaisePropertyChanged("IsSeparator"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
