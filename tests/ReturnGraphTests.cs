/*
 * Tests three ReturnGraph helpers: a linear value-to-pixel scale, a saved drag state giving moved
 * and selection rectangles, and a vector reporting overlapping ranges.
 */
using System.Windows;
using ReturnGraph;
using ReturnGraph.Helpers;
using ReturnGraph.Scales;
using Xunit;

namespace Calnedex.Tests
{
    public class ReturnGraphTests
    {
        [Fact]
        public void LinearScaleBothWaysAndWithAnEmptyRange()
        {
            LinearScale scale = new LinearScale { valueMin = 0, valueMax = 100, pixelMin = 400, pixelMax = 0 };

            Assert.Equal(300, scale.convertValToPixel(25));
            Assert.Equal(25, scale.convertPixelToVal(300));
            // Slope is (0 - 400) / (100 - 0) = -4 pixels per unit, so 25 maps to 400 - 100 = 300.
            Assert.Equal(-4, scale.slope);

            // With an empty value range, 25 maps to pixelMin and 123 maps to valueMin.
            scale.valueMax = 0;
            Assert.Equal(400, scale.convertValToPixel(25));
            Assert.Equal(0, scale.convertPixelToVal(123));
        }

        [Fact]
        public void ViewerStateMovedAndSelectionRectangles()
        {
            ViewerState state = new ViewerState();
            state.saveLocation(new Point(50, 60), new Rect(10, 20, 100, 200));

            // The mouse delta (10, -20) is scaled per axis and subtracted: 10 - 10*0.5 = 5 and 20
            // + 20*2 = 60, with the size kept.
            Rect moved = state.getMovedRect(new Point(60, 40), 0.5, 2);
            Assert.Equal(new Rect(5, 60, 100, 200), moved);

            Rect selection = state.getSelectionRect(new Point(20, 100));
            Assert.Equal(new Rect(20, 60, 30, 40), selection);
        }

        [Fact]
        public void HitTestVectorOverlaps()
        {
            HitTestVector vector = new HitTestVector(0, 100);

            Assert.False(vector.TestAndAdd(10, 20));
            // Touching at 20 counts as overlap, and hits are not recorded, since 21-30 then
            // misses.
            Assert.True(vector.TestAndAdd(15, 30));
            Assert.True(vector.TestAndAdd(20, 25));
            Assert.False(vector.TestAndAdd(21, 30));
            // Ranges past the 0-100 span are still recorded, so 95-97 and later 0-0 hit.
            Assert.False(vector.TestAndAdd(90, 150));
            Assert.True(vector.TestAndAdd(95, 97));
            Assert.False(vector.TestAndAdd(-20, 5));
            Assert.True(vector.TestAndAdd(0, 0));
        }
    }
}
