using System;
using System.Windows;
using System.Windows.Media;

namespace GeneralHelpers
{
    /// <summary>
    /// Keeps lines and borders on whole device pixels.
    /// </summary>
    public static class Crisp
    {
        /// <summary>
        /// The size of one device pixel in WPF units: 1 at 96 dpi, 0.8 at 120 dpi.
        /// </summary>
        public static double dpiFactor = 1;

        /// <summary>
        /// Reads the screen's dpi. It asks the desktop, so it works before any window is shown.
        /// </summary>
        public static void updateDpiFactor()
        {
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                dpiFactor = 96.0 / g.DpiX;
            }
        }

        /// <summary>
        /// The nearest multiple of dpiFactor. A value that already is one comes back unchanged, so
        /// rounding twice gives the same value.
        /// </summary>
        public static double roundToDpi(double value)
        {
            double rounded = Math.Round(value / dpiFactor) * dpiFactor;
            return Math.Abs(rounded - value) < 1e-9 ? value : rounded;
        }

        /// <summary>
        /// Pixel-snapped, aliased drawing for the element.
        /// </summary>
        public static void setElementCrisp(UIElement element)
        {
            element.SnapsToDevicePixels = true;
            RenderOptions.SetEdgeMode(element, EdgeMode.Aliased);
        }
    }
}
