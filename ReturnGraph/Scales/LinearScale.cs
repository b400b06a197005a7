/*
 * Maps values linearly onto a pixel range and back. Whenever any of the four range ends is set,
 * slope and its inverse are recalculated so they stay in step.
 */
using System.Text;using System.Windows;
using System.Windows.Controls;
namespace ReturnGraph.Scales
{
    public class LinearScale
    {
        private double valueMax_;
        private double valueMin_;
        private double pixelMax_;
        private double pixelMin_;
        ScaleType type;
        public enum ScaleType { 
            Normal, 
            PositiveValues
        };

        public double valueMax
        {
            get { return valueMax_; }
            set { valueMax_ = value; recalcSlope(); }
        }
        public double valueMin
        {
            get { return valueMin_; }
            set { valueMin_ = value; recalcSlope(); }
        }
        public double pixelMax
        {
            get { return pixelMax_; }
            set { pixelMax_ = value; recalcSlope(); }
        }
        public double pixelMin
        {
            get { return pixelMin_; }
            set { pixelMin_ = value; recalcSlope(); }
        }
        public double slope { get; private set; }
        public double invSlope { get; private set; }

        public LinearScale()
        {
        }

        public LinearScale(ScaleType type)
        {
            this.type = type;
        }

        /// <summary>
        /// With values 0–100 on pixels 0–500, the slope is 5, so 20 maps to 100. Swapping the pixel
        /// ends gives a negative slope for a downward screen axis.
        /// </summary>
        public double convertValToPixel(double val)
        {
            double pix = slope * (val - valueMin_) + pixelMin_;

            return pix;
        }

        public double convertPixelToVal(double pix)
        {
            double val = invSlope * (pix - pixelMin_) + valueMin_; 

            return val;
        }

        /// <summary>
        /// Equal value ends would divide by zero, so slope and invSlope become 0. Every value then
        /// maps to pixelMin, and every pixel maps to valueMin.
        /// </summary>
        private void recalcSlope()
        {
            if (valueMax_ != valueMin_)
            {
                slope = (pixelMax_ - pixelMin_) / (valueMax_ - valueMin_);
                invSlope = 1 / slope;
            }
            else
            {
                slope = 0;
                invSlope = 0;
            }
        }
    }
}
