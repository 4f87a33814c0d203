/*
 * The lowest and highest values along a chart axis.
 */
namespace Recap.Controls.SimpleChart
{
    public class Axis
    {
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
    }
}
