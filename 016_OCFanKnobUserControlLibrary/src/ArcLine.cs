using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace OCFanKnobUserControlLibrary
{
    /// <summary>
    /// The frequency ring: an arc of the largest circle that fits, from the lower left (135°)
    /// clockwise over FillLineRatio of three quarters of a turn.
    /// </summary>
    public class ArcLine : Shape
    {
        public static readonly DependencyProperty FillLineRatioProperty = DependencyProperty.Register(
            nameof(FillLineRatio), typeof(double), typeof(ArcLine),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public ArcLine()
        {
            Stroke = Brushes.OrangeRed;
            StrokeThickness = 6;
        }

        public double FillLineRatio
        {
            get => (double)GetValue(FillLineRatioProperty);
            set => SetValue(FillLineRatioProperty, value);
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                double ratio = Math.Max(0, Math.Min(1, FillLineRatio));
                double radius = Math.Max(0, Math.Min(ActualWidth, ActualHeight) / 2 - StrokeThickness / 2);
                if (ratio == 0 || radius == 0)
                    return Geometry.Empty;
                var center = new Point(ActualWidth / 2, ActualHeight / 2);
                Point At(double degrees) => new Point(center.X + radius * Math.Cos(degrees * Math.PI / 180), center.Y + radius * Math.Sin(degrees * Math.PI / 180));
                double sweep = 270 * Math.Min(ratio, 0.9999);
                var figure = new PathFigure { StartPoint = At(135) };
                figure.Segments.Add(new ArcSegment(At(135 + sweep), new Size(radius, radius), 0, sweep > 180, SweepDirection.Clockwise, true));
                return new PathGeometry(new[] { figure });
            }
        }
    }
}
