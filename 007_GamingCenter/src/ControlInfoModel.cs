/*
 * Serves as the bindable item for one control button. Name, ControlImage, IsChecked and Visibility
 * raise PropertyChanged on every set, even when the value is unchanged. Type is fixed at
 * construction.
 */
using System.Windows;

namespace GamingCenter
{
  public class ControlInfoModel : System.ComponentModel.INotifyPropertyChanged
  {
    string name;
    public string Name
    {
      get { return name; }
      set
      {
        name = value;
        OnPropertyChanged("Name");
      }
    }
    string controlImage;
    public string ControlImage
    {
      get { return controlImage; }
      set
      {
        controlImage = value;
        OnPropertyChanged("ControlImage");
      }
    }
    public ControlInfo.ControlType Type { get; private set; }
    /// <summary>
    /// The setters here raise PropertyChanged, but no handler can be attached yet, so those raises
    /// do nothing.
    /// </summary>
    public ControlInfoModel(string name, ControlInfo.ControlType type, string controlImage)
    {
      this.Name = name;
      this.Type = type;
      this.ControlImage = controlImage;
    }
    bool isChecked;
    public bool IsChecked
    {
      get { return isChecked; }
      set
      {
        isChecked = value;
        OnPropertyChanged("IsChecked");
      }
    }
    /// <summary>
    /// Starts as Visible, the enum's zero value, until a caller collapses it.
    /// </summary>
    Visibility visibility;
    public Visibility Visibility
    {
      get { return visibility; }
      set
      {
        visibility = value;
        OnPropertyChanged("Visibility");
      }
    }

    #region INotifyPropertyChanged
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Checks for subscribers first, so raising the event with none attached does not throw.
    /// </summary>
    private void OnPropertyChanged(string propName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
      }
    }
    #endregion
  }
}
