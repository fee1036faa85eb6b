using System.Windows.Forms;
using Telerik.WinControls.UI;
using ZedGraph;

namespace ChartLib.Elements {
	public abstract class AChartPanel : RadPanel, IChartPanel {

		/// <summary>
		/// Initializes a new instance of the <see cref="AChartPanel"/> class.
		/// </summary>
		protected AChartPanel() {
		}

		/// <summary>
		/// Gets the graph pane.
		/// </summary>
		public abstract GraphPane getGraphPane();

		/// <summary>
		/// These do nothing by default. Subclasses that support axis limits override them.
		/// </summary>
		public virtual void setMaxX(double max) { }

		public virtual void setMaxY(double max) { }

		public virtual void setMinX(double min) { }

        public virtual void setMinY(double min) { }
    }
}
