/*
 * Draws a vertical axis that sits left of its parent's origin, offset by minus its 20-pixel width.
 * update gets ticks from getTicks and then positions the inherited line and label arrays,
 * collapsing entries beyond the tick count. Labels are placed one by one, and each is kept only if
 * its span is free in a HitTestVector covering the scale's pixel range.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ReturnGraph.Scales;
using ReturnGraph.Helpers;
using System.Collections.Generic;

namespace ReturnGraph.DisplayComponents
{
    public class YAxis : Axis
    {
        public YAxis(Brush axisBrush)
            : base(axisBrush)
        {
            Width = 20;
            Canvas.SetLeft(this, -Width);

            scale = new LinearScale(LinearScale.ScaleType.Normal);
        }

        public override void update()
        {
            ticks = getTicks(GlobalConsts.GridYAxisMinWidth);
            updateTicks(ticks, 10);
            drawLabels(ticks, 15);
        }

        /// <summary>
        /// Does nothing while lines is null. Each line runs leftwards from the right edge by
        /// length, so update's length of 10 spans X 20 to 10.
        /// </summary>
        protected void updateTicks(List<Tick> ticks, int length)
        {
            if (lines == null)
                return;
            for (int i = 0; i < ticks.Count && i < lines.Length; i++)
            {
                // Adding 0.5 centres the line on a pixel row, so a one-pixel stroke is not blurred
                // across two rows.
                double ypos = ticks[i].pixPosition + 0.5;
                lines[i].X1 = Width;
                lines[i].X2 = Width - length;
                lines[i].Y1 = ypos;
                lines[i].Y2 = ypos;
                lines[i].Visibility = Visibility.Visible;
            }

            //disable unused lines
            for (int i = ticks.Count; i < lines.Length; i++)
            {
                lines[i].Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Every tick indexes lables directly, so lables must hold at least ticks.Count entries.
        /// Ticks with empty text collapse their label and reserve no space.
        /// </summary>
        protected void drawLabels(List<Tick> ticks, int xpos)
        {
            if (lables == null)
                return;

            Size availableSize = new Size(double.MaxValue, double.MaxValue);

            HitTestVector hittingPoints = new HitTestVector((int)(scale.pixelMin) - 1, (int)(scale.pixelMax) + 1);

            for (int i = 0; i < ticks.Count; i++)
            {
                if (ticks[i].lable != "")
                {
                    if ((String)lables[i].Content != ticks[i].lable)
                        lables[i].Content = ticks[i].lable;
                    lables[i].Visibility = Visibility.Visible;


                    double ypos = ticks[i].pixPosition;



                    // Measuring against an unbounded size gives the label's natural size, which is
                    // needed to centre and right-align it.
                    lables[i].Measure(availableSize);
                    lables[i].UpdateLayout();
                    Size labelSize = lables[i].DesiredSize;
                    double xSize = labelSize.Width;
                    double ySize = labelSize.Height;

                    // Each label reserves its height plus 3 pixels of margin on both sides; e.g. a
                    // 14-pixel label at 100 claims 90 to 110. A label that overlaps an earlier one
                    // is hidden.
                    if (!hittingPoints.TestAndAdd((int)(ypos - ySize / (2) - 3), (int)(ypos - ySize / 2 + ySize + 3)))
                    {
                        // Right-aligns the label xpos pixels in from the axis edge and centres it
                        // on the tick. A 30 by 14 label at ypos 100 gets left 20 - 30 - 15 = -25
                        // and top 93.
                        Canvas.SetLeft(lables[i], Width - xSize - xpos);
                        Canvas.SetTop(lables[i], (int)(ypos - ySize / 2));
                    }
                    else
                        lables[i].Visibility = Visibility.Collapsed;
                }
                else
                    lables[i].Visibility = Visibility.Collapsed;
            }

            for (int i = ticks.Count; i < lables.Length; i++)
            {
                lables[i].Visibility = Visibility.Collapsed;
            }
        }
    }
}
