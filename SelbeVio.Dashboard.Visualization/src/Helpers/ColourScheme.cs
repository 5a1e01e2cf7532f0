/*
 * Builds hue-spread brush palettes and converts HSV and HSL colours to RGB. CreatePalette replaces
 * the three shared palettes with one brush per sensor id at a darker and a lighter value, plus one
 * per vertex id. Each brush comes from IdToSolidColourBrush, which spaces hues evenly and runs the
 * private HSVtoRGB with hue as a fraction of a turn. ColorFromHSL (with GetColorComponent) and
 * HsvToRgb (with Clamp) are separate public converters, taking hue as a fraction of a turn and in
 * degrees respectively. Until CreatePalette runs, the palettes are empty dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

using CoreColor = System.Windows.Media.Color;
using SelbeVio.Dashboard.Visualization.ViewModels;

namespace SelbeVio.Dashboard.Visualization.Helpers
{
    /// <summary>
    /// Class that facilitates a colour scheme
    /// </summary>
    public static class ColourScheme
    {
        /// <summary>
        /// Keyed by sensor id from 0 to the count given to CreatePalette minus 1; each call assigns
        /// new dictionaries, so references taken earlier keep the old brushes.
        /// </summary>
        public static Dictionary<int, SolidColorBrush> ColourPalette = new Dictionary<int, SolidColorBrush>();
        public static Dictionary<int, SolidColorBrush> LightColourPalette = new Dictionary<int, SolidColorBrush>();
        /// <summary>
        /// Keyed by vertex id from 0 to MAX_VERTICES - 1, with hues spread over that many steps
        /// whatever the sensor count.
        /// </summary>
        public static Dictionary<int, SolidColorBrush> VertexColourPalette = new Dictionary<int, SolidColorBrush>();

        private const double SATURATION = 0.5;
        private const double DARK_VALUE = 0.75;
        private const double LIGHT_VALUE = 0.9;

        /// <summary>
        /// Calculates a colour palette for each sensor and its light equivalent
        /// </summary>
        /// <param name="numSensors"></param>
        public static void CreatePalette(int numSensors)
        {
            ColourPalette = new Dictionary<int, SolidColorBrush>();
            LightColourPalette = new Dictionary<int, SolidColorBrush>();
            VertexColourPalette = new Dictionary<int, SolidColorBrush>();
            // A count of zero or less leaves both sensor palettes empty.
            for (int i = 0; i < numSensors; i++)
                ColourPalette.Add(i, IdToSolidColourBrush(i, numSensors, DARK_VALUE));

            for (int i = 0; i < numSensors; i++)
                LightColourPalette.Add(i, IdToSolidColourBrush(i, numSensors, LIGHT_VALUE));

            for (int i = 0; i < VisualizationViewModel.MAX_VERTICES; i++)
                VertexColourPalette.Add(i, IdToSolidColourBrush(i, VisualizationViewModel.MAX_VERTICES, DARK_VALUE));
        }

        private static SolidColorBrush IdToSolidColourBrush(int id, int numDivisions, double value)
        {
            int red, green, blue;
            // Hue is id / numDivisions, a fraction below 1 for ids below numDivisions. Example: id
            // 1 of 4 at the dark value gives hue 0.25, which HSVtoRGB turns into (143, 191, 95).
            HSVtoRGB(Convert.ToDouble(id) / Convert.ToDouble(numDivisions), SATURATION, value, out red, out green, out blue);
            return new SolidColorBrush(CoreColor.FromRgb((byte)red, (byte)green, (byte)blue));
        }

        public static System.Windows.Media.Color ColorFromHSL(double h, double s, double l)
        {
            double r = 0;
            double g = 0;
            double b = 0;

            // Lightness 0 gives black whatever the hue or saturation.
            if (l != 0)
            {
                if (s == 0)
                {
                    r = g = b = l;
                }
                else
                {
                    double temp2;
                    // temp2 becomes the largest channel and temp1 the smallest. Example: h 0, s 1,
                    // l 0.5 gives temp2 1 and temp1 0, so red gets 1 and green and blue 0, i.e.
                    // (255, 0, 0).
                    if (l < 0.5)
                    {
                        temp2 = l * (1.0 + s);
                    }
                    else
                    {
                        temp2 = l + s - (l * s);
                    }

                    double temp1 = 2.0 * l - temp2;

                    r = GetColorComponent(temp1, temp2, h + 1.0 / 3.0);
                    g = GetColorComponent(temp1, temp2, h);
                    b = GetColorComponent(temp1, temp2, h - 1.0 / 3.0);
                }
            }

            return System.Windows.Media.Color.FromRgb((byte)(255 * r), (byte)(255 * g), (byte)(255 * b));
        }

        private static double GetColorComponent(double temp1, double temp2, double temp3)
        {
            // Wraps by one turn at most, so results stay in range only for temp3 between -1 and 2.
            if (temp3 < 0.0)
                temp3 += 1.0;
            else if (temp3 > 1.0)
                temp3 -= 1.0;

            // Ramps from temp1 up to temp2 over the first sixth, holds temp2 until one half, falls
            // back to temp1 by two thirds, then stays there.
            if (temp3 < 1.0 / 6.0)
                return temp1 + (temp2 - temp1) * 6.0 * temp3;
            else if (temp3 < 0.5)
                return temp2;
            else if (temp3 < 2.0 / 3.0)
                return temp1 + ((temp2 - temp1) * ((2.0 / 3.0) - temp3) * 6.0);
            else
                return temp1;
        }



        // H: Degrees, S & V: Percent
        public static void HsvToRgb(double h, Double S, Double V, out int r, out int g, out int b)
        {
            Double H = h;
            while (H < 0) { H += 360; };
            while (H >= 360) { H -= 360; };
            Double R, G, B;
            if (V <= 0)
            { R = G = B = 0; }
            else if (S <= 0)
            {
                R = G = B = V;
            }
            else
            {
                // Example: h 90, S 1, V 1 gives hf 1.5, sector 1 and f 0.5, so pv 0, qv 0.5, tv
                // 0.5, and case 1 yields (127, 255, 0) after truncation.
                Double hf = H / 60.0;
                int i = (int)Math.Floor(hf);
                Double f = hf - i;
                Double pv = V * (1 - S);
                Double qv = V * (1 - S * f);
                Double tv = V * (1 - S * (1 - f));
                switch (i)
                {

                    // Red is the dominant color

                    case 0:
                        R = V;
                        G = tv;
                        B = pv;
                        break;

                    // Green is the dominant color

                    case 1:
                        R = qv;
                        G = V;
                        B = pv;
                        break;
                    case 2:
                        R = pv;
                        G = V;
                        B = tv;
                        break;

                    // Blue is the dominant color

                    case 3:
                        R = pv;
                        G = qv;
                        B = V;
                        break;
                    case 4:
                        R = tv;
                        G = pv;
                        B = V;
                        break;

                    // Red is the dominant color

                    case 5:
                        R = V;
                        G = pv;
                        B = qv;
                        break;

                    // Just in case we overshoot on our math by a little, we put these here. Since its a switch it won't slow us down at all to put these here.

                    case 6:
                        R = V;
                        G = tv;
                        B = pv;
                        break;
                    case -1:
                        R = V;
                        G = pv;
                        B = qv;
                        break;

                    default:
                        R = G = B = V;
                        break;
                }
            }
            // Clamping keeps each channel within 0 to 255 when S or V lie outside 0 to 1.
            r = Clamp((int)(R * 255.0));
            g = Clamp((int)(G * 255.0));
            b = Clamp((int)(B * 255.0));
        }

        public static int Clamp(int i)
        {
            if (i < 0) return 0;
            if (i > 255) return 255;
            return i;
        }


        /// <summary>
        /// Unlike HsvToRgb, truncates without clamping, so channels stay within 0 to 255 only for s
        /// and v within 0 to 1.
        /// </summary>
        static void HSVtoRGB(double h, double s, double v,
                     out int r, out int g, out int b)
        {
            double r1, g1, b1; // There will be a value assigned to these variables in every route through the following program, but C# doesn’t know that
            if (s == 0)                       // ie if colour is greyscale
            {
                r = (int)(v * 255);
                g = (int)(v * 255);
                b = (int)(v * 255);
                return;
            }


            // if we are working with colour

            h = h * 6.0;

            // Without this, hue exactly 1 would reach the default case with h - i = 0 and give (v,
            // v1, v), a magenta, instead of the red that hue 0 gives.
            if (h == 6.0)
                h = 0.0;

            int i = (int)(h);
            double v1 = v * (1.0 - s);
            // v1 is the smallest channel; as h - i goes from 0 to 1, v2 falls from v to v1 and v3
            // rises from v1 to v.
            double v2 = v * (1.0 - s * (h - i));
            double v3 = v * (1.0 - s * (1.0 - (h - i)));

            switch (i)
            {
                case 0:
                    r1 = v; g1 = v3; b1 = v1;
                    break;
                case 1:
                    r1 = v2; g1 = v; b1 = v1;
                    break;
                case 2:
                    r1 = v1; g1 = v; b1 = v3;
                    break;
                case 3:
                    r1 = v1; g1 = v2; b1 = v;
                    break;
                case 4:
                    r1 = v3; g1 = v1; b1 = v;
                    break;
                // Handles sector 5, the last sixth of the turn, running from magenta back to red.
                default:
                    r1 = v; g1 = v1; b1 = v2;
                    break;
            }

            r = (int)(r1 * 255);
            g = (int)(g1 * 255);
            b = (int)(b1 * 255);
        }
    }
}
