/*
 * Holds the visibility of three validation cues for the internet sharing form: a name hint, a
 * password hint and an error image. It raises PropertyChanged for each one so bound WPF elements
 * update. SetHintVisibility sets all three from two error flags, and each cue starts Collapsed, so
 * nothing shows until errors are reported.
 */
using System.ComponentModel;
using System.Windows;

namespace GamingCenter.CtrlInternetSharing
{
    public class HintModel : INotifyPropertyChanged
    {
        private Visibility errorImageVisibilty = Visibility.Collapsed;
        public Visibility ErrorImageVisibilty
        {
            get { return errorImageVisibilty; }
            set
            {
                errorImageVisibilty = value;
                // The string must match the property name exactly, misspelling included, or
                // bindings to it stop updating; the event fires even when the value is unchanged.
                OnPropertyChanged("ErrorImageVisibilty");
            }
        }

        private Visibility hintInvalidNameVisiblity = Visibility.Collapsed;
        public Visibility HintInvalidNameVisiblity
        {
            get { return hintInvalidNameVisiblity; }
            set
            {
                hintInvalidNameVisiblity = value;
                OnPropertyChanged("HintInvalidNameVisiblity");
            }
        }

        private Visibility hintInvalidPasswordVisiblity = Visibility.Collapsed;
        public Visibility HintInvalidPasswordVisiblity
        {
            get { return hintInvalidPasswordVisiblity; }
            set
            {
                hintInvalidPasswordVisiblity = value;
                OnPropertyChanged("HintInvalidPasswordVisiblity");
            }
        }

        public void SetHintVisibility(bool isSSIDError, bool isPasswordError)
        {
            if (isSSIDError)
                HintInvalidNameVisiblity = Visibility.Visible;
            else
                HintInvalidNameVisiblity = Visibility.Collapsed;

            if (isPasswordError)
                HintInvalidPasswordVisiblity = Visibility.Visible;
            else
                HintInvalidPasswordVisiblity = Visibility.Collapsed;

            // The image follows either error: for example (true, false) shows the name hint,
            // collapses the password hint and shows the image.
            if (isSSIDError || isPasswordError)
                ErrorImageVisibilty = Visibility.Visible;
            else
                ErrorImageVisibilty = Visibility.Collapsed;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
