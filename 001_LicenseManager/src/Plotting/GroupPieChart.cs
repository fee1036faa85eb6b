/*
 * Draws a pie chart with one slice per child of the parent panel's selected tree node, each slice
 * sized by the number of usage entries the panel gathers for that child. Children whose share
 * falls at or below 0.5% of the rows passed in are pooled into a single Other slice. getPanel
 * rebuilds the series and refills pointNodeRelation, and chart_SelectedPointChanged reads that map
 * so that clicking a slice selects its tree node. The same panel and chart are reused on every
 * call.
 */
using GuiTemplates;
using LicenseManager.Perspectives;
using System;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using System.Collections.Generic;
using System.Linq;
using Telerik.Charting;

namespace LicenseManager.Plotting
{
    public partial class GroupPieChart : PlottingSelectionItem
    {
        /// <summary>
        /// Supplies SelectedNode and GatherUsageInfo, which decide which children get slices and
        /// how large they are.
        /// </summary>
        private UsageStatisticsPanel parentPanel;
        private RadPanel panel = new RadPanel();
        private RadChartView chart = new RadChartView();
        /// <summary>
        /// Maps each drawn slice to its tree node; the Other slice maps to null. It is cleared and
        /// refilled on each rebuild.
        /// </summary>
        private Dictionary<PieDataPoint, UsageStatisticsPanel.LicenseInfoTreeNode> pointNodeRelation = new Dictionary<PieDataPoint, UsageStatisticsPanel.LicenseInfoTreeNode>();

        public GroupPieChart(UsageStatisticsPanel parentPanel)
        {
            chart.Dock = DockStyle.Fill;
            panel.Padding = new Padding(-1);
            this.parentPanel = parentPanel;

            chart.AreaType = ChartAreaType.Pie;
            SmartLabelsController smartLabelsController = new SmartLabelsController();
            chart.Controllers.Add(smartLabelsController);
            chart.LabelFormatting += new ChartViewLabelFormattingEventHandler(chart_LabelFormatting);
            ChartSelectionController selectionController = new ChartSelectionController();
            selectionController.SelectionMode = ChartSelectionMode.SingleDataPoint;
            chart.Controllers.Add(selectionController);
            ChartTooltipController toolTipController = new ChartTooltipController();
            toolTipController.DataPointTooltipTextNeeded += new DataPointTooltipTextNeededEventHandler(toolTipController_DataPointTooltipTextNeeded);
            chart.Controllers.Add(toolTipController);
            chart.SelectedPointChanged += new ChartViewSelectedChangedEventHandler(chart_SelectedPointChanged);

            chart.ShowToolTip = true;
            chart.ShowItemToolTips = true;
            smartLabelsController.Strategy.DistanceToLabel = 1;

            panel.Controls.Add(chart);
            chart.SizeChanged += new EventHandler(chart_SizeChanged);
        }

        private void chart_LabelFormatting(object sender, ChartViewLabelFormattingEventArgs e)
        {
            // Labels stand on white, so the lines drawn to them do not run through the text.
            e.LabelElement.BackColor = System.Drawing.Color.White;
        }

        private void toolTipController_DataPointTooltipTextNeeded(object sender, DataPointTooltipTextNeededEventArgs e)
        {
            // The tooltip repeats the slice label, which already carries the entry count.
            e.Text = e.DataPoint.Label.ToString();
        }

        private void chart_SelectedPointChanged(object sender, ChartViewSelectedPointChangedEventArgs e)
        {
            if (e.NewSelectedPoint != null && e.NewSelectedPoint is PieDataPoint)
            {
                PieDataPoint selectedPoint = (PieDataPoint)e.NewSelectedPoint;

                // Slices with no entry, or the Other slice with its null node, leave the tree
                // untouched.
                if (pointNodeRelation.ContainsKey(selectedPoint) && pointNodeRelation[selectedPoint] != null)
                {
                    pointNodeRelation[selectedPoint].EnsureVisible();
                    pointNodeRelation[selectedPoint].Selected = true;
                    // Setting SelectedNode as well as Selected makes the tree view's own selection
                    // follow the chart.
                    pointNodeRelation[selectedPoint].TreeView.SelectedNode = pointNodeRelation[selectedPoint];
                }
            }
        }

        private void chart_SizeChanged(object sender, EventArgs e)
        {
            // Forces a full redraw after a resize so the pie and its label lines are laid out for
            // the new size.
            chart.View.PerformRefresh(chart.View, true);
        }

        /// <summary>
        /// Returns (label, entry count, node) tuples. The data argument is only the base for the
        /// threshold; the counts come from GatherUsageInfo on each child's own Data.
        /// </summary>
        private List<Tuple<string, double, UsageStatisticsPanel.LicenseInfoTreeNode>> getChartData(UsageStatisticsPanel.UsageDatagridItem[] data)
        {
            List<Tuple<string, double, UsageStatisticsPanel.LicenseInfoTreeNode>> chartData = new List<Tuple<string, double, UsageStatisticsPanel.LicenseInfoTreeNode>>();
            //Define minimum percentage for more info in a pie slice
            double minPercentage = 0.005d;
            //Calculate other value
            Tuple<string, double, UsageStatisticsPanel.LicenseInfoTreeNode> other = new Tuple<string, double, UsageStatisticsPanel.LicenseInfoTreeNode>("Other", 0d, null);
            // Counts pooled children; the Other label is rebuilt each time, ending as e.g. "3
            // Entries with < 0.5% of Total Usage".
            int otherCount = 0;

            //Get Data
            if (parentPanel.SelectedNode != null && parentPanel.SelectedNode is UsageStatisticsPanel.LicenseInfoTreeNode && parentPanel.SelectedNode.Nodes.Count > 0 && parentPanel.SelectedNode.Nodes[0] is UsageStatisticsPanel.LicenseInfoTreeNode)
            {
                // This runs only when the selected node and its first child are
                // LicenseInfoTreeNodes; otherwise only the empty Other entry is returned.
                foreach (UsageStatisticsPanel.LicenseInfoTreeNode n in ((UsageStatisticsPanel.LicenseInfoTreeNode)parentPanel.SelectedNode).Nodes)
                {
                    if (n.Data.Length > 0)
                    {
                        UsageStatisticsPanel.UsageDatagridItem[] filteredData = parentPanel.GatherUsageInfo(n.Data);

                        // Example: with 1000 input rows the limit is 5, so a child with 6 entries
                        // gets its own slice and one with 5 goes to Other. Children with no
                        // gathered entries are dropped entirely.
                        if (filteredData.Length > 0 && filteredData.Length > data.Length * minPercentage)
                            chartData.Add(new Tuple<string, double, UsageStatisticsPanel.LicenseInfoTreeNode>(n.Text, filteredData.Length, n));
                        else if (filteredData.Length > 0)
                        {
                            otherCount++;
                            other = new Tuple<string, double, UsageStatisticsPanel.LicenseInfoTreeNode>(otherCount + " Entries with < " + minPercentage * 100d + "% of Total Usage", other.Item2 + filteredData.Length, null);
                        }
                    }
                }
            }

            // Other is always appended, even at zero; getPanel drops it when it is empty.
            chartData.Add(other);

            return chartData;
        }

        /// <summary>
        /// A non-empty UsageDatagridItem array rebuilds the pie; anything else clears it. Returns
        /// the shared panel, or null after an exception, which is only written to the console.
        /// </summary>
        public override RadPanel getPanel(object selectedObject)
        {
            try
            {
                if (selectedObject is UsageStatisticsPanel.UsageDatagridItem[] && ((UsageStatisticsPanel.UsageDatagridItem[])selectedObject).Length != 0)
                {
                    //Clear Relational Dictionary
                    pointNodeRelation.Clear();
                    UsageStatisticsPanel.UsageDatagridItem[] data = ((UsageStatisticsPanel.UsageDatagridItem[])selectedObject);
                    PieSeries pie = new PieSeries();
                    pie.LabelMode = PieLabelModes.Horizontal;
                    pie.ShowLabels = true;
                    pie.DrawLinesToLabels = true;
                    pie.SyncLinesToLabelsColor = true;

                    // Largest slices come first; Other takes the place its total earns.
                    foreach (Tuple<string, double, UsageStatisticsPanel.LicenseInfoTreeNode> d in getChartData(data).OrderByDescending(x => x.Item2).ToList())
                    {
                        if (d.Item2 > 0)
                        {
                            PieDataPoint point = new PieDataPoint(d.Item2, d.Item1);
                            pointNodeRelation[point] = d.Item3;
                            // Produces e.g. "Sales [42]  |"; Name mirrors the label.
                            point.Label = d.Item1 + " [" + d.Item2.ToString() + "]  |";
                            point.Name = point.Label.ToString();
                            pie.DataPoints.Add(point);
                        }
                    }

                    // With no points the previous series stays on screen, but because the map was
                    // already cleared, clicking its slices selects nothing.
                    if (pie.DataPoints.Count > 0)
                    {
                        // Clearing first keeps exactly one pie series in the chart.
                        chart.Series.Clear();
                        chart.Series.Add(pie);
                        chart.View.PerformRefresh(chart.View, true);
                    }
                }
                else
                    chart.Series.Clear();

                return panel;
            }
            catch (Exception ex)
            {
                Console.Write(ex);
            }

            return null;
        }

        public override String getName()
        {
            return "Group Pie Chart";
        }
    }
}
