/*
 * Computes a default zoom window that frames the plotted data with margins, and applies it.
 * Derived panels pass their data extents to framePlot and implement refreshChart.
 */
using System;
using System.Linq;

namespace ChartLib.Elements {
	public abstract class AFramedChartPanel : GenericBGSChartPanel {
		public AFramedChartPanel(string chartKeyName = null) : base(chartKeyName) { }

		protected void framePlot(double? maxX, double? minX, double? maxY, double? minY, double xBuffer = 0) {
			double? xMax;
			double? xMin;
			if (maxX != null && minX != null) {
				// XDate counts in days, so the subtraction gives one minute; the range is at least
				// that. Each side gets 10% of the range plus xBuffer; for example, a range of 100
				// gives deltaX 1, so the window widens by 10 on each side.
				double deltaX = Math.Max(maxX.Value - minX.Value, new ZedGraph.XDate(0, 0, 0, 0, 1, 0) - new ZedGraph.XDate(0, 0, 0, 0, 0, 0)) * .01;
				xMin = minX - 10 * deltaX - xBuffer;
				xMax = maxX + 10 * deltaX + xBuffer;
			} else {
				xMin = null;
				xMax = null;
			}

			double? yMin;
			double? yMax;
			// Either bound being null leaves that axis unset in the zoom setting.
			if (maxY != null && minY != null) {
				double deltaY = maxY.Value - minY.Value;
				yMin = Math.Abs(minY.Value) < 1e-06 ? 0 : minY.Value - deltaY * .1;
				yMax = maxY + deltaY * .1;
			} else {
				yMin = null;
				yMax = null;
			}

			// The Y window always includes zero. For example, minY 5 and maxY 25 give yMin 3,
			// which becomes 0, and yMax 27, which becomes 29.7.
			if (yMin != null) {
				yMin = Math.Min(0, yMin.Value);
				yMax *= 1.1; //find max and pad so legend can be seen when not expanded
			}

			this.DefaultZoomLevel = new ZoomSetting(xMin, xMax, yMin, yMax);
			setZoom(this.DefaultZoomLevel);
		}

		/// <summary>
		/// Refresh underlying data representation to be displayed on graph.
		/// </summary>
		public abstract void refreshChart();

	}
}
