/*
 * Holds a minimum and maximum value as two public mutable fields.
 */
namespace ReturnGraph.Helpers
{
    public class MinMaxPair
    {
        public double min;
        public double max;

        public MinMaxPair(double min,double max)
        {
            this.min = min;
            this.max = max;
        }
    }
}
