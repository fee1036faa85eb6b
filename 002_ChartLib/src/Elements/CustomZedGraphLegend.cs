/*
 * A legend panel that lays out one labelled swatch per named ZedGraph curve in a left-to-right
 * flow panel, and frames it with a black rectangle. Set accepts a CurveList, curve items or ready
 * legend items. Each step converts down to ALegendItem[] and then rebuilds the labels. Bars get
 * box swatches and lines get line swatches. Resizing the flow panel resizes this panel and
 * recomputes the frame width used when painting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZedGraph;
using Telerik.WinControls.UI;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

#pragma warning disable 1591

namespace ChartLib.Elements {
	public class CustomZedGraphLegend : RadPanel {

		/// <summary>
		/// Holds one entry's label and drawing style. Subclasses choose the swatch shape by
		/// supplying drawLegendItem.
		/// </summary>
		public abstract class ALegendItem {
			protected string label;
			protected Color lineColor;
			protected Color fillColor;
			protected DashStyle style;
			protected int lineStrength;

			public abstract Image drawLegendItem();

			public ALegendItem(string label, Color lineColor, Color fillColor, DashStyle style, int lineStrength) {
				this.label = label;
				this.lineColor = lineColor;
				this.fillColor = fillColor;
				this.style = style;
				this.lineStrength = lineStrength;
			}

			public string Label { get { return label; } }
			public Color LineColor { get { return lineColor; } }
			public Color FillColor { get { return fillColor; } }
			public DashStyle Style { get { return style; } }
			public int LineStrength { get { return lineStrength; } }

			/// <summary>
			/// Each call draws a new image and label, which the legend disposes when replaced.
			/// </summary>
			public RadLabel getLegendGuiElement() {
				RadLabel label = new RadLabel();
				label.Text = this.label;
				label.Image = drawLegendItem();
				label.TextImageRelation = TextImageRelation.ImageBeforeText;
				label.Padding = new Padding(0);
				label.TextAlignment = ContentAlignment.MiddleLeft;
				label.ImageAlignment = ContentAlignment.MiddleLeft;
				label.Margin = new Padding(2, 0, 1, 2);
				label.LabelElement.LabelText.Margin = new Padding(1, 0, 0, 0);
				label.LabelElement.LabelImage.Margin = new Padding(0, 2, 6, 0);
				return label;
			}
		}

		public class LineLegendItem : ALegendItem {
			public LineLegendItem(String label, Color lineColor, Color fillColor, DashStyle style, int lineStrength)
				: base(label, lineColor, fillColor, style, lineStrength) {
			}

			/// <summary>
			/// Shared by every line item, since the factory holds no state.
			/// </summary>
			private static ILegendImageFactory imageFactory = new LineImageFactory();

			public override Image drawLegendItem() {
				return imageFactory.drawLegendImage(this.lineColor, this.fillColor, this.style, this.lineStrength);
			}
		}

		public class BoxLegendItem : ALegendItem {
			public BoxLegendItem(String label, Color lineColor, Color fillColor, DashStyle style, int lineStrength)
				: base(label, lineColor, fillColor, style, lineStrength) {
			}

			private static ILegendImageFactory imageFactory = new BoxImageFactory();

			public override Image drawLegendItem() {
				return imageFactory.drawLegendImage(this.lineColor, this.fillColor, this.style, this.lineStrength);
			}
		}



		/// <summary>
		/// Kept after each Set, but not read elsewhere in this class.
		/// </summary>
		private ALegendItem[] currentLegendItems = null;
		/// <summary>
		/// Right edge of the rightmost label, which gives the painted frame its width. Set zeroes
		/// it, and the next resize recomputes it.
		/// </summary>
		private int maxX;
		private FlowLayoutPanel flowPanel = new FlowLayoutPanel();
		private ILegendImageFactory imageFactory = new LineImageFactory();
		/// <summary>
		/// Applies no layout. Only the Font constructor docks, styles and attaches the flow panel.
		/// </summary>
		public CustomZedGraphLegend() {
		}

		public CustomZedGraphLegend(Font font) : this() {
			this.Font = font;

			this.Dock = DockStyle.Top;
			this.BackColor = Color.White;
			this.Padding = new Padding(1);
			this.PanelElement.PanelBorder.Width = 0;

			flowPanel.FlowDirection = FlowDirection.LeftToRight;
			flowPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			flowPanel.AutoSize = true;
			flowPanel.Dock = DockStyle.Top;
			flowPanel.Padding = new Padding(1);

			flowPanel.Resize += new EventHandler(flowPanel_Resize);
			flowPanel.Paint += new PaintEventHandler(flowPanel_Paint);
			this.Controls.Add(flowPanel);
		}

		private void flowPanel_Paint(object sender, PaintEventArgs e) {
			// The height is reduced by 3 so the bottom edge stays visible inside the panel.
			e.Graphics.DrawRectangle(new Pen(Color.Black, 1), new Rectangle(0, 0, maxX, flowPanel.Height - 3));
		}

		private void flowPanel_Resize(object sender, EventArgs e) {
			// This panel follows the auto-sized flow panel, plus its own padding.
			this.Size = new Size(flowPanel.Size.Width + Padding.Left + Padding.Right, flowPanel.Size.Height + Padding.Top + Padding.Bottom);
			maxX = 0;
			foreach (Control c in flowPanel.Controls) {
				maxX = Math.Max(maxX, c.Left + c.Width);
			}
		}


		public void Set(CurveList curveList) {
			List<CurveItem> curves = new List<CurveItem>();
			foreach (CurveItem ci in curveList) {
				curves.Add(ci);
			}
			Set(curves.ToArray());
		}

		public void Set(CurveItem[] data) {
			List<ALegendItem> legendItems = new List<ALegendItem>();
			foreach (var curveItem in data) {
				// Curves with no label text get no entry. Curve types other than bars and lines
				// are dropped too. Widths are truncated to int.
				if (curveItem == null || String.IsNullOrEmpty(curveItem.Label.Text)) { continue; }
				if (curveItem is BarItem) {
					BarItem barItem = (BarItem)curveItem;
					legendItems.Add(new BoxLegendItem(barItem.Label.Text, barItem.Bar.Border.Color, barItem.Bar.Fill.Color, barItem.Bar.Border.Style, (int)barItem.Bar.Border.Width));
				} else if (curveItem is LineItem) {
					LineItem lineItem = (LineItem)curveItem;
					// An unfilled line gets a transparent fill, so only its styled line shows.
					legendItems.Add(new LineLegendItem(lineItem.Label.Text, lineItem.Line.Color, lineItem.Line.Fill.IsVisible ? lineItem.Line.Fill.Color : Color.Transparent, lineItem.Line.Style, (int)lineItem.Line.Width));
				}
			}

			Set(legendItems.ToArray());
		}

		public void Set(ALegendItem[] items) {
			// Replaces all existing entries instead of appending to them; the old labels and their
			// images are disposed.
			foreach (RadLabel old in flowPanel.Controls.OfType<RadLabel>().ToArray()) {
				Image image = old.Image;
				old.Dispose();
				image?.Dispose();
			}
			flowPanel.Controls.Clear();
			maxX = 0;
			for (int i = 0; i < items.Length; i++) {
				RadLabel label = items[i].getLegendGuiElement();
				// Labels take the font given to the legend, not their default.
				label.Font = this.Font;

				flowPanel.Controls.Add(label);
			}
			currentLegendItems = items;
		}

	}


}
