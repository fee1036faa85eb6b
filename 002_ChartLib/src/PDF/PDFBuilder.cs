using System;
using System.Collections.Generic;
using System.Drawing;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using ZedGraph;

namespace ChartLib.PDF {
	/// <summary>
	/// Adds one PDF page per graph pane. Each page takes the page size in effect when its pane is
	/// added. build saves and closes the document, so the builder cannot be used again after that.
	/// </summary>
	public class PDFBuilder {
		private string title;
		private string author;
		private float width = 1000;
		private float height = 1000;
		private PdfDocument document = new PdfDocument();

		public PDFBuilder(String title, String author) {
			this.title = title;
			this.author = author;
		}

		/// <summary>
		/// Applies only to panes added after this call. Pages already added keep their size.
		/// </summary>
		public void setPageSize(float width, float height) {
			this.width = width;
			this.height = height;
		}

		public void add(Elements.GenericBGSChartPanel graph) {
			drawGraphPane(graph.getGraphPane());
		}

		public void add(Elements.LineChartPanel graph) {
			drawGraphPane(graph.getGraphPane());
		}

		public void add(IEnumerable<Elements.LineChartPanel> graphs) {
			foreach (var graph in graphs) {
				drawGraphPane(graph.getGraphPane());
			}
		}

		public void add(IEnumerable<Elements.GenericBGSChartPanel> graphs) {
			foreach (var graph in graphs) {
				drawGraphPane(graph.getGraphPane());
			}
		}

		public void add(GraphPane graph) {
			drawGraphPane(graph);
		}

		public void add(IEnumerable<GraphPane> graphs) {
			foreach (var graph in graphs) {
				drawGraphPane(graph);
			}
		}

		/// <summary>
		/// Build pdf to specified location
		/// </summary>
		/// <param name="destination">File location to the output pdf</param>
		public void build(String destination) {
			document.Save(destination);
			document.Close();
		}

		private void drawGraphPane(GraphPane graph) {
			// The pane is rendered to a bitmap first, so each page holds a raster image and not
			// vector drawing.
			Image image = Elements.ImageExportPanel.getPlotAsImage(graph, width, height, 8f);
			PdfPage page = document.AddPage();
			page.Width = XUnit.FromPoint(width);
			page.Height = XUnit.FromPoint(height);
			XGraphics gfx = XGraphics.FromPdfPage(page);
			// The image is stretched over the whole page from the top-left corner.
			// PDFsharp's net48 build takes no System.Drawing image, so it gets the bitmap as PNG.
			var png = new System.IO.MemoryStream();
			image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
			png.Position = 0;
			gfx.DrawImage(XImage.FromStream(png), 0, 0, width, height);
			gfx.Dispose();
			image.Dispose();
			page.Close();
		}
	}
}
