/*
 * A minimum and a maximum value of chart data.
 */
namespace Recap.Controls.SimpleChart
{
    public class DataRange
    {
        public double Min { get; set; }
        public double Max { get; set; }
    }
}
