using System.Linq;
using System.Windows.Media;
using ScenaMax;

namespace LEDBar
{
    /// <summary>
    /// Helpers for comparing WPF colours by hue, saturation and brightness.
    /// </summary>
    internal static class ColorExtensions
    {
        /// <summary>
        /// Calculate the squared distance between two colours in HSB colour space.
        /// </summary>
        /// <param name="source">The source colour from which to calculate the distance.</param>
        /// <param name="target">The target colour from which to calculate the distance.</param>
        public static double Distance(this Color source, Color target)
        {
            // Resolve colours to the System.Drawing.Color structure so we can get at the HSB values.
            System.Drawing.Color drawingSource = source.ToDrawingColour();
            System.Drawing.Color drawingTarget = target.ToDrawingColour();

            double h1 = drawingSource.GetHue();
            double s1 = drawingSource.GetSaturation();
            double b1 = drawingSource.GetBrightness();
            double h2 = drawingTarget.GetHue();
            double s2 = drawingTarget.GetSaturation();
            double b2 = drawingTarget.GetBrightness();



            // Hue is in degrees (0-360) while saturation and brightness are in 0..1, so hue
            // differences dominate the sum.
            var dH = System.Math.Abs(h1 - h2);
            if (dH > 180) dH = 360 - dH;
            var dS = s1 - s2;
            var dB = b1 - b2;

            return (dH * dH) + (dS * dS) + (dB * dB);
        }

        
        /// <summary>
        /// Returns a <see cref="System.Drawing.Color"/> structure that is the same as the current <see cref="Color"/> structure.
        /// </summary>
        /// <remarks>
        /// Useful when needing to get at the HSB values of the colour.</remarks>
        /// <returns>The Color cast to System.Drawing.Color.</returns>
        public static System.Drawing.Color ToDrawingColour(this Color source)
        {
            // Alpha is dropped, so the result is always opaque.
            return System.Drawing.Color.FromArgb(source.R, source.G, source.B);
        }
        
    }
}
