using System;
using System.Drawing;

namespace EnvironmentVariables.Drawing
{
    /// <summary>
    /// Maps a value between Min and Max onto a colour of a gradient.
    /// </summary>
    public abstract class AColorGradientGenerator
    {
        /// <summary>
        /// Value range of the gradient; [0,1] unless a generator sets another.
        /// </summary>
        public double Min { get; protected set; } = 0;
        public double Max { get; protected set; } = 1;

        public abstract Color getColor(double value);
    }
}
