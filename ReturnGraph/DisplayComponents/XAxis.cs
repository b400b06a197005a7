/*
 * Horizontal chart axis that draws short tick marks and centred text labels under them. On
 * update() it gets the tick list from the base class, places tick lines and then places labels.
 * Both steps reuse the base class's lines and lables arrays and hide entries beyond the current
 * tick count. Labels that would overlap a label already placed are hidden, so crowded ticks keep
 * only the first labels that fit, from left to right.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media;
using ReturnGraph.Scales;
using ReturnGraph.Helpers;



namespace ReturnGraph.DisplayComponents
{
    public class XAxis : Axis
    {

        public XAxis(Brush axisBrush) : base(axisBrush)
        {
            Height = 20;

            // The X scale is a linear scale built with the positive-values type.
            scale = new LinearScale(LinearScale.ScaleType.PositiveValues);
        }



        public override void update()
        {
            // The result is stored in the shared ticks field, which ViewGrid also reads to place
            // its grid lines.
            ticks = getTicks(GlobalConsts.GridXAxisMinWidth);

            updateTicks(ticks, 10);
            drawLabels(ticks, 10);
        }

        protected void updateTicks(List<Tick> ticks, int length)
        {
            // Returns early if the base class's line pool does not exist.
            if (lines == null)
                return;

            // The loop stops at the shorter of the tick list and the line pool.
            for (int i = 0; i < ticks.Count && i < lines.Length; i++)
            {
                double xpos = ticks[i].pixPosition + 0.5;

                lines[i].X1 = xpos;
                lines[i].X2 = xpos;
                lines[i].Y1 = 0;
                lines[i].Y2 = length;

                lines[i].Visibility = Visibility.Visible;

            }
            for (int i = ticks.Count; i < lines.Length; i++)
                lines[i].Visibility = Visibility.Hidden;
        }

        protected void drawLabels(List<Tick> ticks, int ypos)
        {
            if (lables == null)
                return;

            // Unbounded size lets Measure report the label's natural width, which the label is
            // then centred on.
            Size availableSize = new Size(double.MaxValue, double.MaxValue);
            // The occupancy range covers the scale's pixel span plus one pixel on each side.
            HitTestVector hitV = new HitTestVector((int)scale.pixelMin - 1, (int)scale.pixelMax + 1);
            for (int i = 0; i < ticks.Count; i++)
            {
                if (ticks[i].lable != "")
                {
                    // Content is reassigned only when the text differs, so unchanged labels are
                    // not set again.
                    if ((string)lables[i].Content != ticks[i].lable)
                        lables[i].Content = ticks[i].lable;

                    double xpos = ticks[i].pixPosition;

                    lables[i].Visibility = Visibility.Visible;
                    
                    lables[i].Measure(availableSize);

                    lables[i].UpdateLayout();

                    Size desiredSize = lables[i].DesiredSize;
                    double width = desiredSize.Width;

                    double margin = 3;
                    // The overlap test uses a span 3 px narrower on each side, so neighbours may
                    // overlap slightly. For a tick at 100 with width 40 it tests 83 to 117 and
                    // places the label at left 80. If TestAndAdd returns true, the label is hidden
                    // instead.
                    if (!hitV.TestAndAdd((int)(xpos - width / 2 + margin),
                        (int)(xpos + width / 2 - margin)))
                    {
                        Canvas.SetLeft(lables[i], (int)(xpos - width / 2));
                        Canvas.SetTop(lables[i], ypos);
                    }
                    else
                        lables[i].Visibility = Visibility.Hidden;
                }
                else
                    lables[i].Visibility = Visibility.Hidden;
            }
            for (int i = ticks.Count; i < lables.Length; i++)
                lables[i].Visibility = Visibility.Hidden;

        }
    }
}
