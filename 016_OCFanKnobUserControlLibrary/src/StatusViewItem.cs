using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace OCFanKnobUserControlLibrary
{
    /// <summary>
    /// One reading of the status view: its name, value in its format, unit, and the maximum a bar
    /// of it reaches.
    /// </summary>
    public class StatusViewItem : INotifyPropertyChanged
    {
        double value, maximum = 100, size = double.NaN;
        Visibility visibility = Visibility.Visible;

        public StatusViewItem(string key, string name, string unit, string format)
        {
            Key = key;
            Name = name;
            Unit = unit;
            Format = format;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Key { get; }

        public string Name { get; }

        public string Unit { get; }

        public string Format { get; }

        public double Value
        {
            get => value;
            set { this.value = value; Changed(nameof(Value)); Changed(nameof(Text)); }
        }

        public double Maximum
        {
            get => maximum;
            set { maximum = value; Changed(nameof(Maximum)); }
        }

        public Visibility Visibility
        {
            get => visibility;
            set { visibility = value; Changed(nameof(Visibility)); }
        }

        /// <summary>The largest height and width of the item's picture; NaN for its own size.</summary>
        public double Size
        {
            get => size;
            set { size = value; Changed(nameof(Size)); }
        }

        public string Text => (Value.ToString(Format) + " " + Unit).Trim();

        void Changed(string property) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }

    /// <summary>
    /// The status view's readings by key; a key that is not there is passed over.
    /// </summary>
    public class StatusViewItemCollection : ObservableCollection<StatusViewItem>
    {
        StatusViewItem Find(string key) => this.FirstOrDefault(item => item.Key == key);

        public void SetItemStatusValue(string key, double value)
        {
            StatusViewItem item = Find(key);
            if (item != null)
                item.Value = value;
        }

        public void SetItemStatusValue(string key, double value, double maximum)
        {
            StatusViewItem item = Find(key);
            if (item != null)
            {
                item.Maximum = maximum;
                item.Value = value;
            }
        }

        public void SetItemVisibility(string key, Visibility visibility)
        {
            StatusViewItem item = Find(key);
            if (item != null)
                item.Visibility = visibility;
        }

        public void SetItemVisibility(string key, Visibility visibility, double size)
        {
            StatusViewItem item = Find(key);
            if (item != null)
            {
                item.Visibility = visibility;
                item.Size = size;
            }
        }
    }
}
