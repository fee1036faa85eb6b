using System;
using System.Drawing;

namespace GuiTemplates.Coloring
{
    /// <summary>
    /// Generates colours that are distinct from each other, for the series of a chart.
    /// </summary>
    public class ColorGenerator
    {
        /// <summary>
        /// Returns count colours with hues spread evenly around the colour wheel, starting at blue.
        /// </summary>
        /// <param name="count">number of colours</param>
        /// <param name="alpha">alpha of every colour (0-255)</param>
        public Color[] getColors(int count, int alpha = 255)
        {
            Color[] ret = new Color[Math.Max(0, count)];
            for (int i = 0; i < ret.Length; i++)
            {
                // every second colour is a little darker, so neighbours differ even for many colours
                ret[i] = fromHsv((205.0 + 360.0 * i / ret.Length) % 360.0, 0.7, i % 2 == 0 ? 0.85 : 0.65, alpha);
            }
            return ret;
        }

        private static Color fromHsv(double h, double s, double v, int alpha)
        {
            double c = v * s, x = c * (1 - Math.Abs((h / 60.0) % 2 - 1)), m = v - c;
            double r = 0, g = 0, b = 0;
            if (h < 60) { r = c; g = x; }
            else if (h < 120) { r = x; g = c; }
            else if (h < 180) { g = c; b = x; }
            else if (h < 240) { g = x; b = c; }
            else if (h < 300) { r = x; b = c; }
            else { r = c; b = x; }
            return Color.FromArgb(alpha, (int)((r + m) * 255), (int)((g + m) * 255), (int)((b + m) * 255));
        }
    }
}
