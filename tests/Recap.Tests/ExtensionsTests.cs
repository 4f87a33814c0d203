/*
 * Tests the extension methods: byte sizes formatted with units and rounding, clamping with
 * Between, Interleave of a list's halves, and the mapping from refresh seconds to
 * EventDistributorFrequency. The constructor pins the culture so that formatted numbers match the
 * expected strings.
 */
using System.Globalization;
using System.Threading;
using Xunit;

namespace Recap.Tests
{
    public class ExtensionsTests
    {
        /// <summary>
        /// ToPrettySize puts this character between number and unit, so the expected strings swap
        /// their plain spaces for it.
        /// </summary>
        private const char ThinSpace = (char) 8198;

        public ExtensionsTests()
        {
            // The invariant culture makes the decimal separator a dot, as in "1.5 MB".
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// 5242880 is 5 × 1024 × 1024, so it is 5 MB in binary units, while 1500000 in decimal
        /// units with one place is 1.5 MB.
        /// </summary>
        [Theory]
        [InlineData(512ul, 0, true, "512 B")]
        [InlineData(5242880ul, 0, true, "5 MB")]
        [InlineData(1500000ul, 1, false, "1.5 MB")]
        // 1048575 is 1023.999 KB, which rounds into the next unit.
        [InlineData(1048575ul, 0, true, "1 MB")]
        // MaxDigits keeps three digits in all for two or more decimal places.
        [InlineData(123456ul, 2, false, "123 KB")]
        [InlineData(12345ul, 2, false, "12.3 KB")]
        [InlineData(1234ul, 2, false, "1.23 KB")]
        public void ToPrettySize_PicksTheUnitAndRounds(ulong value, int decimalPlaces, bool isBinary, string expected)
        {
            Assert.Equal(expected.Replace(' ', ThinSpace), value.ToPrettySize(decimalPlaces, isBinary));
        }

        [Fact]
        public void Between_ClampsAndPassesNaN()
        {
            Assert.Equal(2, 1.Between(2, 5));
            Assert.Equal(3, 3.Between(2, 5));
            Assert.Equal(5, 9.Between(2, 5));
            Assert.Equal(-1.0, (-4.0).Between(-1, 1));
            Assert.Equal(1.0, 4.0.Between(-1, 1));
            // The int and double overloads both clamp into the inclusive range, and NaN comes back
            // as NaN rather than being clamped.
            Assert.True(double.IsNaN(double.NaN.Between(0, 1)));
        }

        [Fact]
        public void Interleave_PairsTheHalves()
        {
            // Items of the first half alternate with those of the second: a,b and c,d give
            // a,c,b,d.
            Assert.Equal(new[] {"a", "c", "b", "d"}, new[] {"a", "b", "c", "d"}.Interleave());
            // With an odd count the middle item is skipped.
            Assert.Equal(new[] {"a", "d", "b", "e"}, new[] {"a", "b", "c", "d", "e"}.Interleave());
            // A single item is the middle one, so it is skipped and nothing is left.
            Assert.Empty(new[] {"a"}.Interleave());
        }

        /// <summary>
        /// A count of seconds not in the list, such as 10, falls to _60s.
        /// </summary>
        [Theory]
        [InlineData(1, EventDistributorFrequency._1s)]
        [InlineData(5, EventDistributorFrequency._5s)]
        [InlineData(15, EventDistributorFrequency._15s)]
        [InlineData(30, EventDistributorFrequency._30s)]
        [InlineData(60, EventDistributorFrequency._60s)]
        [InlineData(10, EventDistributorFrequency._60s)]
        public void ToEventDistributorFrequency_MapsEachInterval(int seconds, EventDistributorFrequency expected)
        {
            Assert.Equal(expected, seconds.ToEventDistributorFrequency());
        }
    }
}
