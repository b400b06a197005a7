using System.Collections.Generic;

namespace ReturnGraph.Helpers
{
    /// <summary>
    /// Pixel spans taken along an axis between min and max, so that labels do not overlap.
    /// </summary>
    public class HitTestVector
    {
        private int min;
        private int max;
        private List<MinMaxPair> taken = new List<MinMaxPair>();

        public HitTestVector(int min, int max)
        {
            this.min = min;
            this.max = max;
        }

        /// <summary>
        /// True when the span from..to overlaps a span already taken; otherwise the span is taken
        /// and false returned. A span reaching past min or max is cut at them.
        /// </summary>
        public bool TestAndAdd(int from, int to)
        {
            double start = System.Math.Max(System.Math.Min(from, to), min);
            double end = System.Math.Min(System.Math.Max(from, to), max);

            foreach (MinMaxPair span in taken)
            {
                if (start <= span.max && end >= span.min)
                {
                    return true;
                }
            }

            taken.Add(new MinMaxPair(start, end));
            return false;
        }
    }
}
