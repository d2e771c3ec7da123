/*
 * Holds one theme entry, a display name and a preview image, for binding in a WPF view. Each
 * property setter stores the value and then raises PropertyChanged with the property's name, so
 * bound controls refresh. The constructor goes through the setters, but no handler can be attached
 * yet at that point, so no event reaches anyone then.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace GamingCenter.CtrlDaulMonitor.Info
{
    class ThemeInfo: INotifyPropertyChanged
    {
        string themeName;
        ImageSource themeImage;
        public string ThemeName
        {
            get {
                return this.themeName;
            }
            set {
                this.themeName = value;
                RaisePropertyChanged("ThemeName");
            }
        }
        public ImageSource ThemeImage
        {
            get
            {
                return this.themeImage;
            }
            set
            {
                this.themeImage = value;
                RaisePropertyChanged("ThemeImage");
            }
        }

        public ThemeInfo(string _name, ImageSource _image)
        {
            this.ThemeName = _name;
            this.ThemeImage = _image;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            // Without a subscriber the event field is null, so the check prevents a
            // NullReferenceException on every setter call made before binding.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
