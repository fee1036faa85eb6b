/*
 * Stacks the graph panes of several chart panels in one ZedGraph control inside a scrolling
 * Telerik panel. A constructor sizes the control at numCharts rows, empties its master pane and
 * sets a one-column layout. addData only records a panel; initialize must then be called to add
 * each recorded panel's pane and lay them out. setChartAxis pushes one shared range to every
 * recorded panel. clear empties the master pane but keeps the recorded list.
 */
using System.Collections.Generic;
using System.Drawing;
using ZedGraph;
using Telerik.WinControls.UI;
using System.Windows.Forms;

namespace ChartLib.Elements
{
    public class MasterChartPanel : RadPanel
    {

        private MasterPane mp;
        private ZedGraphControl graphControl = new ZedGraphControl();

        private List<IChartPanel> chartPanelList = new List<IChartPanel>();

        public MasterChartPanel(int numCharts)
        {
            // Default row height in pixels: with 3 charts the graph control is 750 pixels tall.
            int height = 250;
            setMasterChartPanel(numCharts, height);
        }

        public ZedGraphControl getGraphControl() { return graphControl; }
        public MasterChartPanel(int numCharts, int height)
        {
            setMasterChartPanel(numCharts, height);
        }

        private void setMasterChartPanel(int numCharts, int height)
        {
            graphControl.Dock = DockStyle.Top;
            graphControl.Height = numCharts * height;
            graphControl.AutoScroll = true;

            // Zooming or panning one pane moves the same axis on every other pane.
            graphControl.IsSynchronizeXAxes = true;
            graphControl.IsSynchronizeYAxes = true;
            mp = graphControl.MasterPane;
            // A new control starts with one empty pane of its own; only the charts are stacked.
            mp.PaneList.Clear();
            mp.IsCommonScaleFactor = true;

            Controls.Add(graphControl);
            this.AutoScroll = true;

            using (Graphics g = CreateGraphics())
            {
                // The layout is fixed at numCharts rows in one column here; initialize lays the
                // panes it adds out into those rows.
                mp.SetLayout(g, numCharts, 1);
                mp.Draw(g);
                mp.AxisChange();
            }
        }

        public void addData(IChartPanel cp)
        {
            chartPanelList.Add(cp);
        }

        public void initialize()
        {

            // Panes are added in the order the panels were passed to addData.
            for (int i = 0; i < chartPanelList.Count; i++)
            {
                var panel = chartPanelList[i];

                GraphPane curPane = panel.getGraphPane();
                mp.Add(curPane);
            }
            using (Graphics g = CreateGraphics())
            {
                mp.DoLayout(g);
            }
            repaintMe();
        }

        /// <summary>
        /// Each array needs at least two entries: index 0 is the minimum and index 1 the maximum,
        /// applied alike to every panel.
        /// </summary>
        public void setChartAxis(double[] xRange, double[] yRange)
        {
            for (int i = 0; i < chartPanelList.Count; i++)
            {
                IChartPanel cp = chartPanelList[i];

                cp.setMinX(xRange[0]);
                cp.setMaxX(xRange[1]);
                cp.setMinY(yRange[0]);
                cp.setMaxY(yRange[1]);
            }

        }

        /// <summary>
        /// chartPanelList is left as it is, so a later initialize adds the same panels' panes
        /// again.
        /// </summary>
        public void clear()
        {
            mp.PaneList.Clear();
        }

        public void repaintMe()
        {
            graphControl.Invalidate();
            graphControl.AxisChange();
            Refresh();//use refresh or Details box will disappear.
        }

    }
}
