using System;
using System.Drawing;

namespace EnvironmentVariables
{
    /// <summary>
    /// Colour helpers for drawing.
    /// </summary>
    public static class ImageUtil
    {
        /// <summary>
        /// Linear mix of two colours: amountOfSecond 0 gives first, 1 gives second (clamped to
        /// [0,1]); the result has the given alpha.
        /// </summary>
        public static Color colorBlend(Color first, Color second, double amountOfSecond, int alpha)
        {
            double b = Math.Min(1, Math.Max(0, amountOfSecond)), a = 1 - b;
            return Color.FromArgb(alpha, (int)Math.Round(first.R * a + second.R * b), (int)Math.Round(first.G * a + second.G * b), (int)Math.Round(first.B * a + second.B * b));
        }
    }
}
