using System;
using Recap.Controls.SimpleChart;

namespace Recap.Services
{
    public static class ComputationService
    {
        /// <summary>
        /// Converts a value from a world scale to a viewport scale. *****Doesn't handle inverted Y axis*****
        /// </summary>
        public static double ConvertWorldToViewport(double value, double wMin, double wMax, double vMin, double vMax)
        {
            // The result is clamped to vMin through vMax - 1, so it always lands on a pixel inside
            // the viewport; for example world 0..100 into viewport 0..200 maps 50 to 100.
            return 
                ((((vMax - vMin) / (wMax - wMin)) * (value - wMin)) + vMin)
                .Between(vMin, vMax - 1);
        }

        /// <summary>
        /// Returns the viewport X position for a world X value
        /// </summary>
        public static double ActualX(double value, DataRange world, DataRange viewport)
        {
            // Uses world.Max - 1 as the upper bound, so the last world value maps onto the last
            // viewport column.
            return ConvertWorldToViewport(value.Between(world.Min, world.Max), world.Min, world.Max - 1, viewport.Min, viewport.Max);
        }

        public static double ActualY(double value, DataRange world, DataRange viewport)
        {
            // Flips the result so larger world values move up the screen, where Y grows downward.
            return -(ConvertWorldToViewport(value.Between(world.Min, world.Max), world.Min, world.Max, viewport.Min, viewport.Max) - viewport.Max);
        }

        public static double InitialIndicatorPosition(double wMin, double interval)
        {
            // Rounds wMin up to the next multiple of interval; for example wMin 7 with interval 5
            // gives 10, and wMin 10 gives 10.
            return ((Math.Truncate(wMin / interval) + ((wMin % interval) > 0 ? 1 : 0)) * interval);
        }
    }
}
