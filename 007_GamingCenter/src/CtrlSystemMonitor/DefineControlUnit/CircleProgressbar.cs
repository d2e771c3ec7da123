/*
 * Draws a progress ring as a WPF Shape: the Value dependency property is clamped to 0–99.999, and
 * any change triggers a re-render. DefiningGeometry turns Value into a single elliptical arc that
 * starts at the top and runs clockwise. The constructor sets the default stroke, fill and
 * thickness for every instance.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GamingCenter.CtrlSystemMonitor.DefineControlUnit
{
    internal class CircleProgressbar : Shape
    {
        /// <summary>
        /// AffectsRender makes each Value change redraw the arc, and the coerce callback clamps the
        /// value before it is stored.
        /// </summary>
        static FrameworkPropertyMetadata valueMetadata = new FrameworkPropertyMetadata(
            0.0,
            FrameworkPropertyMetadataOptions.AffectsRender,
            null,
            new CoerceValueCallback(CoerceValue)
            );

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double), typeof(CircleProgressbar), valueMetadata);

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// The upper bound stays below 100 because at 100 the end angle is 90 − 360 = −270, the
        /// same point as the start, so the arc would have no extent.
        /// </summary>
        private static object CoerceValue(DependencyObject depObj, object baseVal)
        {
            return System.Math.Max(System.Math.Min((double)baseVal, 99.999), 0);
        }

        static CircleProgressbar()
        {
            // The brush is frozen because one default instance is shared by every
            // CircleProgressbar.
            var col = new SolidColorBrush(Color.FromArgb(255, 6, 176, 37));
            col.Freeze();
            StrokeProperty.OverrideMetadata(typeof(CircleProgressbar), new FrameworkPropertyMetadata(col));
            FillProperty.OverrideMetadata(typeof(CircleProgressbar), new FrameworkPropertyMetadata(Brushes.Transparent));
            StrokeThicknessProperty.OverrideMetadata(typeof(CircleProgressbar), new FrameworkPropertyMetadata(10.0));
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                double startAngle = 90;
                // Angles are in degrees with 90 at the top. For example, Value 25 gives an end
                // angle of 0, which is the rightmost point, so the arc sweeps a quarter turn
                // clockwise.
                double endAngle = 90 - Value / 100 * 360;

                // Half the stroke spills outside the geometry, so removing one full thickness
                // keeps the drawn ring inside RenderSize; the result is floored at 0 for tiny
                // sizes.
                var w = System.Math.Max(0, RenderSize.Width - StrokeThickness);
                var h = System.Math.Max(0, RenderSize.Height - StrokeThickness);
                var xs = w / 2 * System.Math.Cos(startAngle * System.Math.PI / 180);
                var ys = h / 2 * System.Math.Sin(startAngle * System.Math.PI / 180);
                var xe = w / 2 * System.Math.Cos(endAngle * System.Math.PI / 180);
                var ye = h / 2 * System.Math.Sin(endAngle * System.Math.PI / 180);

                StreamGeometry geom = new StreamGeometry();
                using (var gc = geom.Open())
                {
                    // Y is subtracted because screen coordinates grow downward, so a positive sine
                    // moves the point up.
                    gc.BeginFigure(new Point(RenderSize.Width / 2 + xs, RenderSize.Height / 2 - ys), true, false);
                    gc.ArcTo(new Point(RenderSize.Width / 2 + xe, RenderSize.Height / 2 - ye),
                        new Size(w / 2, h / 2), 0, (startAngle - endAngle >180), SweepDirection.Clockwise, true, false);
                }
                return geom;
            }
        }
    }
}
