using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace ReturnGraph
{
    /// <summary>
    /// The items under the cursor when the display is right clicked.
    /// </summary>
    public class RightMouseClickArgs : EventArgs
    {
        public ObservableCollection<DisplayItem> items;

        public RightMouseClickArgs(ObservableCollection<DisplayItem> items)
        {
            this.items = items;
        }
    }

    /// <summary>
    /// The mouse location on the display, in chart values.
    /// </summary>
    public class DisplayMouseMoveArgs : EventArgs
    {
        public Point location;

        public DisplayMouseMoveArgs(Point location)
        {
            this.location = location;
        }
    }
}
