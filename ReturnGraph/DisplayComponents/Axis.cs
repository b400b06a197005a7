/*
 * Draws an axis as a WPF control, using a fixed pool of tick lines and labels on an inner canvas,
 * and works out tick positions from a LinearScale. The constructor builds every line and label
 * hidden, along with an empty Path. The virtual update method, empty here, runs whenever the size
 * changes or physicalRect is set. getTicks picks a 1, 2 or 5 step with calcTickStepSize and aligns
 * it with calcFirstTick. It then walks the scale's value range and maps each tick to a pixel.
 * Assigning ticks raises PropertyChanged so listeners can redraw.
 */
using ReturnGraph.Scales;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ReturnGraph.DisplayComponents
{
    public class Axis : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Size of the preallocated pool, with one line and one label per slot, all created in the
        /// constructor.
        /// </summary>
        protected const int MAX_TICKS = 100;

        protected Canvas innerCanvas;
        protected Line[] lines;
        protected Label[] lables;

        private Brush axisBrush;

        private Rect physicalRect_;
        private List<Tick> ticks_;

        /// <summary>
        /// getTicks reads this without a null check, so it must be assigned before ticks are
        /// computed.
        /// </summary>
        public LinearScale scale { get; set; }
        public Rect logicRect { get; set; }
        public Rect physicalRect
        {
            get
            {
                return physicalRect_;
            }
            set
            {
                physicalRect_ = value;
                // Every assignment triggers update, even when the new rect equals the old one.
                update();
            }
        }
        public List<Tick> ticks
        {
            get
            {
                return ticks_;
            }
            protected set
            {
                ticks_ = value;
                OnPropertyChanged("ticks");
            }
        }

        public Axis(Brush axisBrush)
        {
            this.axisBrush = axisBrush;

            innerCanvas = new Canvas();
            Content = innerCanvas;

            Path p = new Path();
            GeometryGroup gg = new GeometryGroup();
            p.Data = gg;
            // Children added later draw on top, so this Path sits beneath every label and line.
            innerCanvas.Children.Add(p);

            lines = new Line[MAX_TICKS];
            lables = new Label[MAX_TICKS];

            for (int i = 0; i < MAX_TICKS; ++i)
            {
                lables[i] = new Label();
                lables[i].FontSize = GlobalConsts.AxisLableSize;
                lables[i].Foreground = axisBrush;
                lables[i].Visibility = Visibility.Hidden;

                innerCanvas.Children.Add(lables[i]);

                lines[i] = new Line();
                lines[i].Stroke = axisBrush;
                lines[i].StrokeThickness = 1 * GeneralHelpers.Crisp.dpiFactor;
                lines[i].Visibility = Visibility.Hidden;

                innerCanvas.Children.Add(lines[i]);
            }

            SizeChanged += new SizeChangedEventHandler(Axis_SizeChanged);
        }

        void Axis_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            update();
        }

        /// <summary>
        /// Example: tempStep 7.4 gives mag 0 and MSD (int)(7.9)=7, which is promoted to 10, so the
        /// step is 10. A tempStep of 0.034 gives magPow 0.01 and MSD 3, promoted to 5, so the step
        /// is 0.05.
        /// </summary>
        protected double calcTickStepSize(double range, double targetSteps)
        {
            double tempStep = range / targetSteps;

            // get the magnitude of the step size
            double mag = Math.Floor(Math.Log10(tempStep));
            double magPow = Math.Pow(10, mag);

            // calculate most significant digit of the new step size
            double magMsd = (int)(tempStep / magPow + 0.5);

            // promote the MSD to either 1, 2, or 5
            if (magMsd > 5.0)
                magMsd = 10.0;
            else if (magMsd > 2.0)
                magMsd = 5.0;
            else if (magMsd > 1.0)
                magMsd = 2.0;

            return magMsd * magPow;
        }

        protected double calcFirstTick(double min, double step)
        {
            // Returns the smallest multiple of step at or above min. The 1e-08 tolerance stops
            // float noise such as 20.0000000001 with step 10 from jumping to 30.
            return Math.Ceiling(min / step - 1e-08) * step;
        }

        protected List<Tick> getTicks(double minGap)
        {
            double range = Math.Abs(scale.valueMax - scale.valueMin);
            // The value width of GridXAxisMinWidth pixels, so range / lineGap is how many
            // minimum-width gaps fit, and that count becomes the target step count.
            double lineGap = Math.Abs(scale.convertPixelToVal(GlobalConsts.GridXAxisMinWidth) - scale.convertPixelToVal(0));

            double tickStep = calcTickStepSize(range, (range / lineGap));

            double firstTick = calcFirstTick(scale.valueMax, tickStep);
            List<Tick> tempTicks = new List<Tick>();

            // Ascending scale: starts one step below the aligned tick at or above valueMax and
            // walks down. Strict bounds drop ticks at the ends, so min 0, max 37, step 10 yields
            // 30, 20, 10 and excludes 0.
            if (scale.valueMax > scale.valueMin)
            {
                double tempTick = firstTick - tickStep;
                while (tempTick >= scale.valueMin)
                {
                    if (tempTick > scale.valueMin && tempTick < scale.valueMax)
                    {
                        double roundedTick = Math.Round(tempTick, 6);

                        //the gridline 0 was not getting displayed correctly
                        //which was stopping the axis lable 0 being displayed.
                        //This was caused by floating point precision
                        //so this is the easiest/most consistant way to fix it
                        //we round the value and use this as the string
                        //so after the float imprecission the string will correctly be 0
                        tempTicks.Add(new Tick(roundedTick, roundedTick.ToString(), scale.convertValToPixel(tempTick)));
                    }

                    tempTick -= tickStep;
                }
            }
            else
            {
                // Inverted scale, where valueMax is not above valueMin: walks upward from the
                // aligned tick toward valueMin, and labels go through getTickerLable.
                double tempTick = firstTick;
                while (tempTick <= scale.valueMin)
                {
                    if (tempTick < scale.valueMin && tempTick > scale.valueMax)
                    {
                        double roundedTick = Math.Round(tempTick, 6);
                        tempTicks.Add(new Tick(roundedTick, getTickerLable(roundedTick), scale.convertValToPixel(tempTick)));
                    }

                    tempTick += tickStep;
                }
            }

            return tempTicks;
        }
        /// <summary>
        /// Examples: 12500 gives "12.5e3", 0.005 gives "5e-3", and 0.05 stays at order 0 and prints
        /// "0.05". The zero check keeps the multiply loop from running forever, since 0*1000 is
        /// always below 10.
        /// </summary>
        private string getTickerLable(double value)
        {
            double absValue = value;
            const double factor = 1000;
            const int startOrderOfMag = 3;
            int orderOfMag = 0;
            // we count by factors of 3, so the exponent matches
            // a standard SI order like: K, M, G, T etc
            if(absValue!=0)
            {
                while (Math.Abs(absValue) / factor >= 1)
                {
                    orderOfMag += startOrderOfMag;
                    absValue /= factor;
                }
                // Scales small values up until multiplying by 1000 would reach 10, leaving a
                // mantissa of at least 0.01.
                while (Math.Abs(absValue) * factor < 10)
                {
                    orderOfMag -= startOrderOfMag;
                    absValue *= factor;
                }
            }
            string numberStr = "";
            if(orderOfMag!=0)
            {
                numberStr = string.Format("{0:0.##}e{1}", absValue, orderOfMag);
            }
            else
            {
                numberStr = string.Format("{0:g}", value);
            }
            return numberStr;
        }

        //needed to be overridden by derived
        public virtual void update() { }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
