/*
 * Draws a 28-pixel-wide line swatch: the styled line in the line colour, between two solid lines
 * in the fill colour.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ChartLib.Elements {
	internal class LineImageFactory : ILegendImageFactory {

		public Image drawLegendImage(Color lineColor, Color fillColor, DashStyle style, int lineStrength) {
			// For strength s the height is 3s+1. The fill lines sit at y=1 and y=2s+1, and the
			// styled line at s+1; for s=2 these are 7 pixels high, with fills at 1 and 5 and the
			// line at 3.
			Bitmap image = new Bitmap(28, lineStrength * 3 + 1);
			Graphics g = Graphics.FromImage(image);

			Pen fillPen = new Pen(fillColor, lineStrength);
			g.DrawLine(fillPen, new Point(0, 1), new Point(image.Width, 1));
			g.DrawLine(fillPen, new Point(0, lineStrength * 2 + 1), new Point(image.Width, lineStrength * 2 + 1));

			Pen linePen = new Pen(lineColor, lineStrength);
			linePen.DashStyle = style;
			g.DrawLine(linePen, new PointF(0, lineStrength + 1), new PointF(image.Width, lineStrength + 1));
			fillPen.Dispose();
			linePen.Dispose();
			g.Dispose();

			return image;
		}
	}
}
