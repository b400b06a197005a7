/*
 * Shared chart settings and brushes held as static fields: axis spacing and sizes, label size,
 * zoom step, marker size, and the fill brushes for transparency, glow and each security type. The
 * brush instances are shared by every item that uses them.
 */
using System.Windows.Media;

namespace ReturnGraph
{
    static class GlobalConsts
    {
        public static double GridXAxisMinWidth = 50;
        public static double GridYAxisMinWidth = 50;

        public static int AxisLableSize = 12;

        public static double XAxisHeight = 30;
        public static double YAxisWidth = 60;
        public static double zoomStep = 0.1;

        //marker size
        public static double SecurityElementWidth = 16;
        public static double SecurityElementHeight = 16;

      

        //the "Standard" brushes
        public static SolidColorBrush TransparantBrush = new SolidColorBrush(Color.FromArgb(0,0,0,0));
        public static SolidColorBrush glowBrush = new SolidColorBrush(Colors.Yellow);

        public static SolidColorBrush CallBrush = new SolidColorBrush(Colors.Blue);
        public static SolidColorBrush PutBrush = new SolidColorBrush(Colors.Red);
        public static SolidColorBrush StockBrush = new SolidColorBrush(Colors.Green);
    }
}
