/*
 * A Grid that holds one dragged shape along with its security type, amount and expiration date,
 * and places itself on a Canvas centred on a point. setDragDropElement fills it and marks it as
 * existing. remove empties it and resets strike. moveTo can be called again at any time to follow
 * the pointer.
 */
using System.Windows;
using System.Windows.Controls;
using NetQuotes;
using System.Collections.Generic;
using System;

namespace Calnedex
{
    class DragDropElement : Grid
    {
        public bool Exists { get; set; }
        public double strike;
        public SecurityType type;
        public int amount;
        public KeyValuePair<DateTime, int> expirationDate;
        Point location;
        Grid shape;

        public DragDropElement()
        {
            // A strike of -1 means no strike has been set, and remove restores this value.
            strike = -1;
            this.Exists = false;
        }

        public void setDragDropElement(SecurityType type, int amount, KeyValuePair<DateTime, int> expirationDate, Grid shape, Point location)
        {
            this.Children.Clear();
            this.type = type;
            this.amount = amount;
            this.expirationDate = expirationDate;
            this.shape = shape;
            this.Children.Add(shape);
            this.location = location;
            moveTo(location);
            this.Exists = true;
        }

        public void remove()
        {
            this.Children.Clear();
            strike = -1;
            this.Exists = false;
        }

        public void moveTo(Point p)
        {
            if (shape != null)
            {
                // Centres the element on p. For example, a shape 40 wide and 20 high at point
                // (100, 50) gets Left 80 and Top 40. These attached properties take effect only
                // when the parent is a Canvas.
                Canvas.SetTop(this, p.Y - shape.Height / 2);
                Canvas.SetLeft(this, p.X - shape.Width / 2);
            }
        }
    }
}
