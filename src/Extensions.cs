/*
 * Extension helpers. ToPrettySize turns a byte count into a short string with a KB to PB unit, in
 * 1024- or 1000-based steps, with MaxDigits trimming the digits shown. Between and NotBelow clamp
 * numbers. The colour methods read hue, saturation and brightness from a WPF Color. Interleave
 * reorders a sequence, and ToEventDistributorFrequency maps a count of seconds to a frequency
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Recap
{
    public static class Extensions
    {
        private static readonly char thinSpace = Convert.ToChar(8198);
        /// <summary>
        /// Index i in both scales and in _scaleLabel names the same unit, so the three arrays must
        /// keep the same length and order.
        /// </summary>
        private static readonly ulong[] _binaryScale = {1024UL, 1048576UL, 1073741824UL, 1099511627776UL, 1125899906842624UL};
        private static readonly ulong[] _decimalScale = {1000UL, 1000000UL, 1000000000UL, 1000000000000UL, 1000000000000000UL};
        private static readonly string[] _scaleLabel = {"KB", "MB", "GB", "TB", "PB"};

        /// <summary>
        /// The int, uint and long overloads widen to ulong and share one implementation.
        /// </summary>
        public static string ToPrettySize(this int value, int decimalPlaces = 0, bool isBinary = true)
        {
            return ((ulong) value).ToPrettySize(decimalPlaces, isBinary);
        }

        public static string ToPrettySize(this uint value, int decimalPlaces = 0, bool isBinary = true)
        {
            return ((ulong) value).ToPrettySize(decimalPlaces, isBinary);
        }

        public static string ToPrettySize(this long value, int decimalPlaces = 0, bool isBinary = true)
        {
            return ((ulong) value).ToPrettySize(decimalPlaces, isBinary);
        }

        /// <summary>
        /// Picks the largest unit not above the value; below the smallest step the divider stays 1
        /// and the label B. If rounding reaches a full next step it moves one unit up, e.g. binary
        /// 1,048,500 bytes: /1024 rounds to 1024, so it recomputes with 1048576 and gives 1 MB.
        /// Between keeps the index at PB.
        /// </summary>
        public static string ToPrettySize(this ulong value, int decimalPlaces = 0, bool isBinary = true)
        {
            ulong divider = 1;
            string label = "B";
            ulong[] scale = isBinary ? _binaryScale : _decimalScale;
            int selectedIndex = scale.Length - 1;
            while (selectedIndex >= 0)
            {
                if (value >= scale[selectedIndex])
                {
                    divider = scale[selectedIndex];
                    label = _scaleLabel[selectedIndex];
                    break;
                }
                selectedIndex--;
            }
            double final = MaxDigits(Math.Round((double) value/divider, decimalPlaces), decimalPlaces);
            if (final >= scale[0])
            {
                selectedIndex = Between(selectedIndex + 1, 0, scale.Length - 1);
                divider = scale[selectedIndex];
                label = _scaleLabel[selectedIndex];
                final = MaxDigits(Math.Round((double) value/divider, decimalPlaces), decimalPlaces);
            }
            return string.Format("{0}{1}{2}", final, thinSpace, label);
        }

        /// <summary>
        /// Acts only when more than one decimal place is asked for, keeping about max digits: with
        /// decimalPlaces 2, 123.45 becomes 123 and 12.345 becomes 12.3, while values under 10 keep
        /// both places.
        /// </summary>
        public static double MaxDigits(this double value, int decimalPlaces = 0, int max = 3)
        {
            double final = value;
            if (decimalPlaces > 1)
            {
                if (value >= 100)
                {
                    final = Math.Round(value, decimalPlaces - max + 1);
                }
                else if (value >= 10)
                {
                    final = Math.Round(value, decimalPlaces - max + 2);
                }
            }
            return final;
        }

        /// <summary>
        /// Inclusive clamp; if min exceeds max, values at or above min return max and the rest
        /// return min.
        /// </summary>
        public static int Between(this int value, int min, int max)
        {
            if (value >= min)
            {
                if (value <= max)
                {
                    return value;
                }
                return max;
            }
            return min;
        }

        public static long Between(this long value, long min, long max)
        {
            if (value >= min)
            {
                if (value <= max)
                {
                    return value;
                }
                return max;
            }
            return min;
        }

        public static ulong Between(this ulong value, ulong min, ulong max)
        {
            if (value >= min)
            {
                if (value <= max)
                {
                    return value;
                }
                return max;
            }
            return min;
        }

        /// <summary>
        /// Negated comparisons let NaN fail both tests, so it comes back unchanged.
        /// </summary>
        public static double Between(this double value, double min, double max)
        {
            if (!(value < min))
            {
                if (!(value > max))
                {
                    return value;
                }
                return max;
            }
            return min;
        }

        public static byte NotBelow(this int value, byte min)
        {
            if (value >= min)
            {
                return (byte) value;
            }
            return min;
        }

        /// <summary>
        /// Copies the channels into a System.Drawing.Color to reuse its HSB math: hue in degrees
        /// from 0 up to 360, brightness and saturation from 0 to 1.
        /// </summary>
        public static float GetHue(this Color c)
        {
            return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B).GetHue();
        }

        public static float GetBrightness(this Color c)
        {
            return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B).GetBrightness();
        }

        public static float GetSaturation(this Color c)
        {
            return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B).GetSaturation();
        }

        /// <summary>
        /// Buffers the whole sequence, then pairs each first-half item with the one half a list
        /// later, e.g. A,B,C,D yields A,C,B,D.
        /// </summary>
        public static IEnumerable<T> Interleave<T>(this IEnumerable<T> source)
        {
            var items = source.ToList();
            var half = items.Count/2;
            var odd = items.Count%2;
            for (var x = 0; x < half; x++)
            {
                yield return items[x];
                yield return items[x + half + odd];
            }
        }

        /// <summary>
        /// Only 1, 5, 15 and 30 have their own values; anything else, such as 0 or 10, becomes
        /// _60s.
        /// </summary>
        public static EventDistributorFrequency ToEventDistributorFrequency(this int value)
        {
            if (value == 1)
            {
                return EventDistributorFrequency._1s;
            }
            else if (value == 5)
            {
                return EventDistributorFrequency._5s;
            }
            else if (value == 15)
            {
                return EventDistributorFrequency._15s;
            }
            else if (value == 30)
            {
                return EventDistributorFrequency._30s;
            }
            return EventDistributorFrequency._60s;
        }
    }
}
