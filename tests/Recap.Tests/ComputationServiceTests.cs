/*
 * Tests ComputationService's mapping from world values to viewport pixels, using a world range of
 * 0 to 100 and a viewport of 0 to 200, so each world unit spans two pixels. It also tests the
 * rounding of the first indicator position.
 */
using Recap.Controls.SimpleChart;
using Recap.Services;
using Xunit;

namespace Recap.Tests
{
    public class ComputationServiceTests
    {
        private static readonly DataRange World = new DataRange {Min = 0, Max = 100};
        private static readonly DataRange Viewport = new DataRange {Min = 0, Max = 200};

        [Fact]
        public void ConvertWorldToViewport_ScalesAndClampsIntoTheViewport()
        {
            Assert.Equal(100, ComputationService.ConvertWorldToViewport(50, 0, 100, 0, 200));
            // 150 scales to 300, past the viewport, and clamps to 199, one below Max. -10 clamps
            // to 0.
            Assert.Equal(199, ComputationService.ConvertWorldToViewport(150, 0, 100, 0, 200));
            Assert.Equal(0, ComputationService.ConvertWorldToViewport(-10, 0, 100, 0, 200));
        }

        [Fact]
        public void ActualX_PutsTheLastWorldValueOnTheLastColumn()
        {
            Assert.Equal(0, ComputationService.ActualX(0, World, Viewport));
            // World value 99, the last whole value below Max, lands on column 199, the last one.
            Assert.Equal(199, ComputationService.ActualX(99, World, Viewport));
        }

        [Fact]
        public void ActualY_FlipsSoLargerValuesGoUp()
        {
            Assert.Equal(200, ComputationService.ActualY(0, World, Viewport));
            Assert.Equal(100, ComputationService.ActualY(50, World, Viewport));
            // Y is inverted: 0 maps to 200 and 50 to 100, while 100 maps to 1, not 0.
            Assert.Equal(1, ComputationService.ActualY(100, World, Viewport));
        }

        [Fact]
        public void InitialIndicatorPosition_RoundsUpToTheInterval()
        {
            // 7 rounds up to the next multiple of 5, which is 10, and 10, already a multiple,
            // stays 10.
            Assert.Equal(10, ComputationService.InitialIndicatorPosition(7, 5));
            Assert.Equal(10, ComputationService.InitialIndicatorPosition(10, 5));
        }
    }
}
