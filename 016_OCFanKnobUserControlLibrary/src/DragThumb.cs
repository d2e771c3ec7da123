using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace OCFanKnobUserControlLibrary
{
    /// <summary>
    /// A point of the fan curve editor. CenterPoint is in curve units (°C across, duty per cent up)
    /// and places the thumb in its parent panel, whose size gives the scale. A thumb draws the line
    /// to the thumb it is linked to, and while dragged the help lines to both axes.
    /// </summary>
    public class DragThumb : Thumb
    {
        const double ThumbSize = 12;
        static readonly Pen LinkPen = new Pen(Brushes.OrangeRed, 2);
        static readonly Pen HelpPen = new Pen(Brushes.Gray, 1) { DashStyle = DashStyles.Dash };
        Point centerPoint;
        DragThumb next, previous;
        bool helpLines;

        public DragThumb(Style style, Point center, bool isDraggable, bool isStatusThumb = false, bool isCriticalThumb = false)
        {
            if (style != null)
                Style = style;
            Width = Height = ThumbSize;
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Top;
            IsDraggable = isDraggable;
            IsStatusThumb = isStatusThumb;
            IsCriticalThumb = isCriticalThumb;
            ToolTip = new ToolTip();
            CenterPoint = center;
            Loaded += (sender, e) =>
            {
                if (Parent is FrameworkElement panel)
                    panel.SizeChanged += (s, a) => Place();
                Place();
            };
        }

        public bool IsDraggable { get; }

        public bool IsStatusThumb { get; }

        public bool IsCriticalThumb { get; }

        /// <summary>Pixels for one unit across and up.</summary>
        public double UIScaleX => Parent is FrameworkElement panel ? panel.ActualWidth / 100 : 1;

        public double UIScaleY => Parent is FrameworkElement panel ? panel.ActualHeight / 100 : 1;

        public Point CenterPoint
        {
            get => centerPoint;
            set
            {
                centerPoint = value;
                ((ToolTip)ToolTip).Content = string.Format("{0:0} °C, {1:0} %", value.X, value.Y);
                Place();
                previous?.InvalidateVisual();
            }
        }

        public void LinkTo(DragThumb thumb)
        {
            next = thumb;
            thumb.previous = this;
            InvalidateVisual();
        }

        public void HelpLineVisible(Visibility visibility)
        {
            helpLines = visibility == Visibility.Visible;
            InvalidateVisual();
        }

        Point Pixels(Point p) => new Point(p.X * UIScaleX, (100 - p.Y) * UIScaleY);

        void Place()
        {
            Point at = Pixels(centerPoint);
            Margin = new Thickness(at.X - ThumbSize / 2, at.Y - ThumbSize / 2, 0, 0);
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            var center = new Point(ThumbSize / 2, ThumbSize / 2);
            Point own = Pixels(centerPoint);
            if (next != null)
            {
                Point other = Pixels(next.CenterPoint);
                drawingContext.DrawLine(LinkPen, center, new Point(center.X + other.X - own.X, center.Y + other.Y - own.Y));
            }
            if (helpLines)
            {
                drawingContext.DrawLine(HelpPen, center, new Point(center.X - own.X, center.Y));
                drawingContext.DrawLine(HelpPen, center, new Point(center.X, center.Y + 100 * UIScaleY - own.Y));
            }
        }
    }
}
