/*
 * Holds the event data that HistogramPanel passes to HistogramBuilding and HistogramBuilt, and a
 * tab page that hosts a HistogramPanel. A page either builds its own chart with a title and axis
 * labels, or takes a chart shared with other pages, which LinkSharedChart moves onto this page.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using ZedGraph;

namespace ChartLib.Elements
{
    [System.Serializable]
    public class HistogramBuiltEventArgs : System.EventArgs
    {
        public readonly GraphPane GraphPane;
        /// <summary>
        /// The panel's own data list, not a copy, so changes to it show in the chart at its next
        /// refresh.
        /// </summary>
        public readonly List<DataSet1D> Data;
        public readonly bool Normalized;

        public HistogramBuiltEventArgs(GraphPane graphPane, List<DataSet1D> data, bool normalized)
        {
            this.GraphPane = graphPane;
            this.Data = data;
            this.Normalized = normalized;
        }
    }

    public class HistogramTabPanel : RadPageViewPage
    {

        private object datasource; // keeps stats of selected variables to be compared against others
        /// <summary>
        /// Own chart with shifted bars off and densities on; the shared-chart constructor replaces
        /// it.
        /// </summary>
        public readonly HistogramPanel Chart = new HistogramPanel(false, true);

        public HistogramTabPanel(string title, string xLabel, string yLabel)
        {
            Chart.setXLabel(xLabel);
            Chart.setYLabel(yLabel);
            Chart.setTitle(title);
            Chart.Dock = DockStyle.Fill;
            Controls.Add(Chart);
        }

        public object DataSouce
        {
            get
            {
                return datasource;
            }
            set
            {
                datasource = value;
            }
        }

        /// <summary>
        /// Does not add the shared chart to this page; LinkSharedChart must run before the chart
        /// shows here.
        /// </summary>
        public HistogramTabPanel(HistogramPanel sharedChart)
        {
            Chart = sharedChart;
            Chart.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Takes the shared chart from any other parent and adds it here, since a control has only
        /// one parent; if it is already here, nothing changes.
        /// </summary>
        public void LinkSharedChart()
        {
            if (Chart.Parent != null && Chart.Parent != this)
            {
                Chart.Parent.Controls.Remove(Chart);
            }
            if (Chart.Parent == null)
            {
                Controls.Add(Chart);
            }
        }
    }
}
