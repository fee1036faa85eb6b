/*
 * A RadPageViewPage holding a LineChartPanel that fills the page. The chart is either created here
 * with a title and axis labels, or shared by several pages and moved onto this page by
 * LinkSharedChart.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace ChartLib.Elements
{
	public class LineChartTabPage : RadPageViewPage
	{
		public readonly LineChartPanel Chart = new LineChartPanel(OneDataPointBehavior.ShowPoint);
		private object datasource;

		public LineChartTabPage(string title, string xLabel, string yLabel)
		{
			Chart.setXLabel(xLabel);
			Chart.setYLabel(yLabel);
			Chart.setTitle(title);
			Chart.Dock = DockStyle.Fill;
			this.Controls.Add(Chart);

		}

		public object DataSouce
		{
			get { return datasource; }
			set { datasource = value; }
		}

		public LineChartTabPage(LineChartPanel sharedChart)
		{
			Chart = sharedChart;
			Chart.Dock = DockStyle.Fill;
		}

		/// <summary>
		/// A control can have only one parent, so the shared chart is taken off any other page
		/// first and then added here if it has no parent.
		/// </summary>
		public void LinkSharedChart()
		{
			//make sure it isn't currently linked to another tab page
			
			if (Chart.Parent != null && Chart.Parent != this)
			{
				Chart.Parent.Controls.Remove(Chart);
			}

			if (Chart.Parent == null)
				this.Controls.Add(Chart);
		}

	}
}
