/*
 * Draws a 30×9 legend swatch: a rectangle filled with the fill colour and outlined in the styled
 * line colour.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ChartLib.Elements {
	internal class BoxImageFactory : ILegendImageFactory {

		public Image drawLegendImage(Color lineColor, Color fillColor, DashStyle style, int lineStrength) {
			Bitmap image = new Bitmap(30, 9);
			Graphics g = Graphics.FromImage(image);

			using (SolidBrush fillBrush = new SolidBrush(fillColor)) g.FillRectangle(fillBrush, 0, 0, image.Width, image.Height);

			Pen borderPen = new Pen(lineColor, lineStrength);
			borderPen.DashStyle = style;
			// A pen is centred on the rectangle edge, so insetting by half its width keeps the
			// border inside. For example, strength 2 gives offset 1 and a 28×7 rectangle.
			int offset = lineStrength / 2;
			g.DrawRectangle(borderPen, offset, offset, image.Width - lineStrength, image.Height - lineStrength);
			borderPen.Dispose();
			g.Dispose();

			return image;
		}
	}
}
