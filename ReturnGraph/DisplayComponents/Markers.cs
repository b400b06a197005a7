/*
 * Shows up to 300 point markers on a fixed 2000 by 2000 canvas and highlights the one nearest a
 * position. createMarkers fills a pool of collapsed Marker children once. Assigning markersPoints
 * then runs updateMarkers, which moves the leading markers onto the points and collapses the rest.
 * hideMarkers, showMarkers and showSlowMarkers switch the whole canvas, and the last one fades it
 * in over one second.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Media.Animation;

namespace ReturnGraph.DisplayComponents
{
    public class Markers : Canvas
    {

        //Markers dps
        public static readonly DependencyProperty markersPointsProperty =
            DependencyProperty.Register(
            "markersPoints",
            typeof(List<Point>),
            typeof(Markers),
            new PropertyMetadata(OnMarkersPointsBehaviour));

        //Markers props
        public List<Point> markersPoints
        {
            get { return (List<Point>)GetValue(markersPointsProperty); }
            set { SetValue(markersPointsProperty, value); }
        }

        public List<Marker> items;
        private static void OnMarkersPointsBehaviour(object sender, DependencyPropertyChangedEventArgs e)
        {
            Markers obj = sender as Markers;
            obj.updateMarkers((List<Point>)e.NewValue);
        }

        public Markers()
        {
            Width = 2000;
            Height = 2000;
        }

        /// <summary>
        /// Must run before markersPoints is set, since items stays null until here; each marker
        /// reports its property changes to the given handler.
        /// </summary>
        public void createMarkers(SolidColorBrush markerBrush,PropertyChangedEventHandler OnDisplayItemChanged)
        {
            items = new List<Marker>();
            // Pool size caps the number of points: updateMarkers shows the first 300 points.
            for (int i = 0; i < 300; i++)
            {
                items.Add(new Marker(8, 5, markerBrush));
                items[i].Visibility = Visibility.Collapsed;
                items[i].PropertyChanged += OnDisplayItemChanged;
               
                Children.Add(items[i]);
            }
            // Raises this canvas above its siblings in the parent panel.
            SetZIndex(this, 9999);
        }
        /// <summary>
        /// Visible markers stay contiguous from index 0: with 5 points, markers 0 to 4 show and 5
        /// to 299 collapse, and points past the pool size are dropped.
        /// </summary>
        public void updateMarkers(List<Point> points)
        {
            if (points == null)
            {
                foreach (Marker item in items)
                {
                    item.Visibility = Visibility.Collapsed;
                }
                return;
            }

            //display needed items
            for (int i = 0; i < points.Count && i < items.Count; i++)
            {
                // Visibility and position are assigned only when they differ, so markers already
                // in place are not set again.
                if (items[i].Visibility != Visibility.Visible)
                    items[i].Visibility = Visibility.Visible;
                if (items[i].position != points[i])
                    items[i].position = points[i];
            }

            //hide not used
            for (int i = points.Count; i < items.Count; i++)
            {
                items[i].Visibility = Visibility.Collapsed;
            }
        }
        public void hideMarkers()
        {
            // Glows are cleared as well, so no marker is still highlighted when the canvas is
            // shown again.
            Opacity = 0;
            Visibility = Visibility.Collapsed;
            unglowAll();
        }
        public void showMarkers()
        {
            Opacity = 1;
            Visibility = Visibility.Visible;
        }
        public void showSlowMarkers()
        {
            Visibility = Visibility.Visible;
            Storyboard appearance = slowAppearance();
            appearance.Begin();
        }

        /// <summary>
        /// Only horizontal distance counts, and a tie keeps the earlier marker: for p.X 42 and
        /// markers at X 10, 40 and 45, the distances are 32, 2 and 3, so the second marker glows
        /// and the others unglow. Returns null when the first marker is collapsed.
        /// </summary>
        public Marker highLightClosesetMarker(Point p)
        {
            double minDist = Double.MaxValue;
            Marker closestMarker=null;
            int i = 0;
            // Stops at the first collapsed marker, which under updateMarkers follows the last
            // shown point.
            while (i < items.Count && items[i].Visibility == Visibility.Visible)
            {
                Marker m = items[i];
                double dist = Math.Abs(p.X - m.position.X);
                if (dist < minDist)
                {
                    closestMarker = m;
                    minDist = dist;
                }
                i++;
            }
            i = 0;
            while (i < items.Count && items[i].Visibility == Visibility.Visible)
            {
                if (items[i] != closestMarker)
                {
                    items[i].unglow();
                }
                
                i++;
            }
            if (closestMarker != null)
                closestMarker.glow();
            return closestMarker;
        }

        private void unglowAll()
        {
            foreach (var m in items)
            {
                m.unglow();
            }
        }

        /// <summary>
        /// The fade runs from 0.01 to 1, and HoldEnd keeps Opacity at 1 after the second is over.
        /// </summary>
        private Storyboard slowAppearance()
        {
            // Create the storyboard and apply it to this canvas.
            Storyboard storyboard = new Storyboard();

            // Opacity.
            DoubleAnimation opacityAnimation = new DoubleAnimation();
            opacityAnimation.BeginTime = TimeSpan.FromSeconds(0);
            opacityAnimation.Duration = TimeSpan.FromSeconds(1);
            opacityAnimation.FillBehavior = FillBehavior.HoldEnd;
            opacityAnimation.To = 1;
            opacityAnimation.From = 0.01;
            
            Storyboard.SetTarget(opacityAnimation, this);
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath("(Opacity)"));
            storyboard.Children.Add(opacityAnimation);

            return storyboard;
        }

    }
}
