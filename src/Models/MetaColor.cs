/*
 * Represents a color as alpha, hue, saturation and lightness, each clamped to 0 to 1, and converts
 * it back to a WPF Color or brush. Values come from a Color or an HTML color string and can be
 * copied with a new alpha. MetaColorRange builds a list stepped linearly in all four channels
 * between two end colors.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Recap.Models
{
    public class MetaColor
    {
        # region Fields

        private double _a;
        private double _h;
        private double _s;
        private double _l;

        # endregion

        # region Constructors

        public MetaColor()
        {
            // The default is opaque black: alpha 1, lightness 0.
            _a = 1.0;
            _h = _s = _l = 0.0;
        }
        public MetaColor(Color c)
        {
            A = c.A / 255.0;
            H = c.GetHue() / 360.0;
            S = c.GetSaturation();
            L = c.GetBrightness();
        }
        public MetaColor(string hexColor)
        {
            // FromHtml yields a System.Drawing.Color, whose GetHue is in degrees (0 to 360) and
            // whose saturation and brightness are already 0 to 1; dividing the hue by 360 fits it
            // to the clamped range.
            var c = System.Drawing.ColorTranslator.FromHtml(hexColor);

            A = c.A / 255.0;
            H = c.GetHue() / 360.0;
            S = c.GetSaturation();
            L = c.GetBrightness();
        }

        # endregion

        # region Properties

        /// <summary>
        /// Every setter clamps, so input such as 1.2 or -0.1 is stored as 1 or 0 rather than
        /// rejected.
        /// </summary>
        public double A {                        // Alpha:        0 to 1
            get { return _a; }
            set { _a = value > 1.0 ? 1.0 : value < 0.0 ? 0.0 : value; }
        }
        public double H {                        // Hue:          0 to 1
            get { return _h; }
            set { _h = value > 1.0 ? 1.0 : value < 0.0 ? 0.0 : value; }
        }
        public double S {                        // Saturation:   0 to 1
            get { return _s; }
            set { _s = value > 1.0 ? 1.0 : value < 0.0 ? 0.0 : value; }
        }
        public double L {                        // Brightness:   0 to 1
            get { return _l; }
            set { _l = value > 1.0 ? 1.0 : value < 0.0 ? 0.0 : value; }
        }

        # endregion

        public Color ToColor()
        {
            double red;
            double green;
            double blue;

            // Zero lightness is black whatever the hue or saturation; zero saturation is a gray
            // with every channel equal to L, so L = 1 gives white.
            if (_l == 0.0)
            {
                blue    = 0.0;
                green   = 0.0;
                red     = 0.0;
            }
            else if (_s == 0.0)
            {
                blue    = _l;
                green   = _l;
                red     = _l;
            }
            else
            {
                var temp2 = _l <= 0.5 ? _l * (1.0 + _s) : _l + _s - _l * _s;
                var temp1 = 2.0 * _l - temp2;

                // Red, green and blue read the hue shifted by +1/3, 0 and -1/3, landing in -1/3 to
                // 4/3, so one wrap by 1 suffices. Example: H 0, S 1, L 0.5 gives temp2 1 and temp1
                // 0; red at 1/3 takes 1, green at 0 takes 0, blue wrapped to 2/3 takes 0: pure
                // red.
                var t3 = new[] { _h + (1.0 / 3.0), _h, _h - (1.0 / 3.0) };
                var clr = new double[3];
                for (var i = 0; i < 3; i++)
                {
                    if (t3[i] < 0.0) t3[i] += 1.0;
                    if (t3[i] > 1.0) t3[i] -= 1.0;

                    if ((6.0 * t3[i]) < 1.0) clr[i] = temp1 + (temp2 - temp1) * t3[i] * 6.0;
                    else if ((2.0 * t3[i]) < 1.0) clr[i] = temp2;
                    else if ((3.0 * t3[i]) < 2.0) clr[i] = temp1 + (temp2 - temp1) * ((2.0 / 3.0) - t3[i]) * 6.0;
                    else clr[i] = temp1;
                }

                red     = clr[0];
                green   = clr[1];
                blue    = clr[2];
            }

            // The byte casts truncate, so 0.5 becomes 127, not 128.
            return Color.FromArgb(a: (byte)(255.0 * _a),
                                  r: (byte)(255.0 * red),
                                  g: (byte)(255.0 * green),
                                  b: (byte)(255.0 * blue));
        }
        public Brush ToBrush()
        {
            return new SolidColorBrush(ToColor());
        }
        public MetaColor WithTransparency(double alpha)
        {
            // Hue, saturation and lightness are copied straight into the fields, already in range;
            // only the new alpha goes through the clamping setter.
            return new MetaColor { A = alpha, _h = _h, _s = _s, _l = _l };
        }

        public override string ToString()
        {
            return this.ToBrush().ToString();
        }
    }

    public class MetaColorRange : List<MetaColor>
    {
        # region Constructors

        public MetaColorRange(MetaColor From, MetaColor To, int Increments)
        {
            // With 5 increments there are 4 steps, so the entries sit at 0, 1/4, 1/2, 3/4 and 1 of
            // the way to To. A count below 2 divides by 1.
            var steps = Increments < 2 ? 1 : Increments - 1;

            var aStep = (To.A - From.A) / steps;
            var hStep = (To.H - From.H) / steps;
            var sStep = (To.S - From.S) / steps;
            var lStep = (To.L - From.L) / steps;

            // Increments of 0 or less give an empty list and 1 gives just From. Hue moves in a
            // straight line, so 0.9 to 0.1 passes through 0.5 rather than wrapping past 0.
            for (var i = 0; i < Increments; i++)
                this.Add(new MetaColor
                {
                    A = From.A + (aStep * i),
                    H = From.H + (hStep * i),
                    S = From.S + (sStep * i),
                    L = From.L + (lStep * i),
                });
        }

        # endregion
    }
}
