/*
 * Checks that a two-step MetaColorRange from a default MetaColor to one with L 1.0 yields L values
 * 0.0 and then 1.0.
 */
using System.Linq;
using Recap.Models;
using Xunit;

namespace Recap.Tests
{
    public class MetaColorRangeTests
    {
        [Fact]
        public void StepsEvenlyFromTheFirstColourToTheLast()
        {
            var black = new MetaColor();
            var white = new MetaColor {L = 1.0};

            Assert.Equal(new[] {0.0, 1.0}, new MetaColorRange(black, white, 2).Select(c => c.L));
        }
    }
}
