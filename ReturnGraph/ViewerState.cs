/*
 * Tracks the current mouse interaction mode and the press point and view rectangle saved when it
 * began. From those it derives a panned view rectangle or a normalised selection rectangle.
 */
using System.Windows;

namespace ReturnGraph
{
    public class ViewerState
    {
        public enum State { None, CanvasMove, ItemsMove, ItemsGroupSelection }

        public State state { get; set; }
        private Point location;
        private Rect viewRect;

        /// <summary>
        /// Call before the two getters; until then both saved values are default zeros.
        /// </summary>
        public void saveLocation(Point location, Rect viewRect)
        {
            this.location = location;
            this.viewRect = viewRect;
        }

        public Rect getMovedRect(Point newLocation, double xratio,double yratio)
        {
            // Shifts the saved view against the drag, scaled per axis. For a saved left of 10, a
            // drag from x 100 to 120 and an xratio of 0.5, the left becomes 10 - 20 * 0.5 = 0.
            Rect r = new Rect(viewRect.Left - (newLocation.X - location.X) * xratio, viewRect.Top - (newLocation.Y - location.Y)*yratio, viewRect.Width, viewRect.Height);
            
            return r;
        }

        public Rect getSelectionRect(Point newLocation)
        {
            Rect r = new Rect();

            double x1 = location.X;
            double x2 = newLocation.X;
            // Swapping keeps the width and height non-negative for a drag in any direction. A drag
            // from (50,80) to (20,30) gives X 20, Y 30, width 30 and height 50.
            if (x1 > x2)
                switchNumbers(ref x1, ref x2);

            double y1 = location.Y;
            double y2 = newLocation.Y;
            if (y1 > y2)
                switchNumbers(ref y1, ref y2);

            r.X = x1;
            r.Y = y1;
            r.Width = x2 - x1;
            r.Height = y2 - y1;
            return r;
        }

        private void switchNumbers(ref double d1,ref double d2)
        {
            double temp = d1;
            d1 = d2;
            d2 = temp;
        }
             
    }
}
