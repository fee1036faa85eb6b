/*
 * An 800 x 600 window, centred on screen, that hosts one LineChartPanel placed 10 px from its
 * top-left corner and forwards data, title, axis label and axis maximum calls to it. The form
 * keeps the panel placed and sized on every resize, and also runs the panel's own resize handler
 * so its selection bounds follow.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace ChartLib.Elements
{
    public class LineChartFrame : Form
    {
		private LineChartPanel chartPanel;

		public LineChartFrame()
		{
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Size = new Size(800, 600);

			chartPanel = new LineChartPanel(OneDataPointBehavior.ShowPoint);
			chartPanel.Location = new System.Drawing.Point(this.ClientRectangle.Left+10, this.ClientRectangle.Top+10);
			chartPanel.Size = new System.Drawing.Size(this.ClientRectangle.Width - 10, this.ClientRectangle.Height - 10);

			
			
			this.Controls.Add(chartPanel);
			// The panel's handler recomputes its selection boundaries from the axes; hooking it to
			// Load as well as Resize runs it once when the frame first shows.
			this.Load += chartPanel.LineChartPanel_Resize;
			this.Resize += chartPanel.LineChartPanel_Resize;
			this.Resize += LineChartFrame_Resize;

			
		}

		public void LineChartFrame_Resize(object sender, EventArgs args)
		{

			chartPanel.Location = new System.Drawing.Point(this.ClientRectangle.Left + 10, this.ClientRectangle.Top + 10);
			chartPanel.Size = new System.Drawing.Size(this.ClientRectangle.Width - 10, this.ClientRectangle.Height - 10);
		}

		/// <summary>
		/// Wraps the single DataSet in a one-element array for the panel's params overload.
		/// </summary>
		public void addData(DataSet data)
		{
			chartPanel.addData(new DataSet[]{data});
		}

		public void addData(DataSet[] data)
		{
			chartPanel.addData(data);
		}

		public void setTitle(String title)
		{
			chartPanel.setTitle(title);
		}

		public void setXLabel(String xlabel)
		{
			chartPanel.setXLabel(xlabel);
		}

		public void setYLabel(String ylabel)
		{
			chartPanel.setYLabel(ylabel);
		}

		public void setMaxX(double max)
		{
			chartPanel.setMaxX(max);
		}

		public void setMaxY(double max)
		{
			chartPanel.setMaxY(max);
		}
    }
}
