/*
 * Adds a checkable Remove Diamonds menu item to the simple line chart. While the item is
 * unchecked, every set is drawn dotted with diamond markers. Once it is checked, each set's own
 * dash style and symbol are used. Toggling the item sets RemoveDiamonds, which rebuilds the chart.
 */
using System;
using System.Windows.Forms;
using ZedGraph;
using System.Linq;
using System.Collections.Generic;

namespace ChartLib.Elements
{
    public class SimpleRunBasedLineChartPanel : SimpleLineChartPanel
    {
        ToolStripMenuItem removeDiamonds = new ToolStripMenuItem("Remove Diamonds");

        public SimpleRunBasedLineChartPanel(OneDataPointBehavior onedataPointBehavior = OneDataPointBehavior.ShowPoint, String chartKeyName = null)
            : base(onedataPointBehavior, chartKeyName)
        {

        }

        protected override List<ToolStripItem> getDerivedPlotSpecificMenuItems()
        {
            var derivedPlotItems = base.getDerivedPlotSpecificMenuItems();
            // Unsubscribing before subscribing keeps a single Click handler however often this
            // method runs.
            removeDiamonds.Click -= removeDiamonds_Click;
            removeDiamonds.Click += removeDiamonds_Click;
            derivedPlotItems.Add(removeDiamonds);
            // The item is enabled only when at least one set has more than one x point.
            removeDiamonds.Enabled = chartData.Exists(x => x.XDataPoints.Count() > 1);
            return derivedPlotItems;
        }

        protected override System.Drawing.Drawing2D.DashStyle getDashStyle(SimpleDataSet ds)
        {
            if (RemoveDiamonds == false)
                return System.Drawing.Drawing2D.DashStyle.Dot;
            return ds.dashStyle;
        }

        protected override SymbolType getSymbolType(SimpleDataSet ds)
        {
            if (RemoveDiamonds == false)
                return SymbolType.Diamond;
            return ds.symbolType;
        }

        void removeDiamonds_Click(object sender, EventArgs e)
        {
            ((ToolStripMenuItem)sender).Checked = !((ToolStripMenuItem)sender).Checked;
            RemoveDiamonds = ((ToolStripMenuItem)sender).Checked;
        }


        /// <summary>
        /// Reads and writes the menu item's check state; every set, even to the same value,
        /// rebuilds the chart.
        /// </summary>
        public bool RemoveDiamonds
        {
            get { return removeDiamonds.Checked; }
            set
            {
                removeDiamonds.Checked = value;
                refreshChart();
            }
        }
    }
}
