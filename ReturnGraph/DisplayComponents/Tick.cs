/*
 * Holds one axis tick: its data value, its on-screen pixel position and the label text drawn
 * there.
 */
namespace ReturnGraph.DisplayComponents
{
    public class Tick
    {
        public double value = 0;
        public double pixPosition = 0;
        public string lable = "";

        public Tick(double value, string lable, double pixPosition)
        {
            this.value = value;
            this.pixPosition = pixPosition;
            this.lable = lable;
        }
    }
}
