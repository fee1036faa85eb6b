using System.Drawing;
using System.Drawing.Drawing2D;

namespace ChartLib.Elements
{
    /// <summary>
    /// Builds small preview images for legend entries from a line colour, fill colour, dash style
    /// and line strength.
    /// </summary>
    internal interface ILegendImageFactory
    {
        /// <summary>
        /// Creates a legend image
        /// </summary>
        /// <param name="lineColor">can be Color.Transparent indicating that no line should be drawn</param>
        /// <param name="fillColor">can be Color.Transparent</param>
        /// <param name="style">the dashing style, e.g. Solid line, force dot, etc. </param>
        /// <param name="lineStrength">thin,medium, bold (0,1,2)</param>
        /// <returns></returns>
        Image drawLegendImage(Color lineColor, Color fillColor, DashStyle style, int lineStrength);
    }

}
