using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace GamingCenter.CtrlLEDBar.Control
{
    /// <summary>A horizontal scroll bar that moves a scroll viewer and follows it.</summary>
    public class BindableScrollBar : ScrollBar
    {
        private ScrollViewer boundScrollViewer;

        public BindableScrollBar()
        {
            Orientation = Orientation.Horizontal;
            ValueChanged += (sender, e) => boundScrollViewer?.ScrollToHorizontalOffset(Value);
        }

        public ScrollViewer BoundScrollViewer
        {
            get { return boundScrollViewer; }
            set
            {
                if (boundScrollViewer != null)
                    boundScrollViewer.ScrollChanged -= OnScrollChanged;
                boundScrollViewer = value;
                if (boundScrollViewer != null)
                    boundScrollViewer.ScrollChanged += OnScrollChanged;
            }
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            Maximum = boundScrollViewer.ScrollableWidth;
            ViewportSize = boundScrollViewer.ViewportWidth;
            Value = boundScrollViewer.HorizontalOffset;
        }
    }
}
