/*
 * LineChartPanel variant that adds a Remove Diamonds menu toggle and rebuilds curves in its own
 * way. Unless the toggle is checked, every DataSet is drawn dotted with diamond markers instead of
 * its own dash style and symbol. refreshChart otherwise follows the base sequence of hide, clear,
 * colour, process, add the selection box, rescale and show. It also adds the base class's
 * customCurveItems after the data curves on every rebuild, and draws the selection box behind the
 * axis instead of behind the curves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZedGraph;
using CustomDataStructures;
using System.Drawing.Drawing2D;
using Telerik.WinControls;
using System.Drawing;
using GTS=GuiTemplates;
using Telerik.WinControls.UI;

namespace ChartLib.Elements
{
	public class RunBasedLineChartPanel : LineChartPanel
	{
		private ToolStripMenuItem removeDiamonds = new ToolStripMenuItem("Remove Diamonds");

		public RunBasedLineChartPanel(OneDataPointBehavior onedataPointBehavior = OneDataPointBehavior.ShowPoint, string chartKeyName = null) : base(onedataPointBehavior, chartKeyName) { }


        protected override List<ToolStripItem> getDerivedPlotSpecificMenuItems()
        {

            List<ToolStripItem> items = base.getDerivedPlotSpecificMenuItems();

            removeDiamonds.Click -= removeDiamonds_Click;
            removeDiamonds.Click += removeDiamonds_Click;
            items.Add(removeDiamonds);
            // The toggle is enabled only when at least one DataSet has more than one point.
            removeDiamonds.Enabled = this.chartData.Exists(x => x.dataPoints.GetLength(1) > 1);

            return items;
        }

        protected override void refreshChart()
        {

            if (this.InvokeRequired)
                this.Invoke(new Action(refreshChart));
            else
            {
                if (this.chartData.Count > 0)
                {
                    this.Visible = false;

                    graphPane.CurveList.Clear();
                    graphPane.GraphObjList.Clear();
                    this.GraphPane.GraphObjList.AddRange(this.graphElements);

                    int autoColorCount = 0;
                    foreach (DataSet data in this.chartData)
                        if (!data.userColor.HasValue)
                            autoColorCount++;

                    Color[] colorArray = this.colorGenerator.getColors(autoColorCount, 255);
                    int totalCurveIndex = 0;

                    this.graphPane.YAxis.Scale.MaxGrace = 0.1;
                    this.graphPane.YAxis.Scale.MinGrace = 0.1;


                    int colorGenCounter = 0;

                    List<CurveItem> newCurves = new List<CurveItem>();

                    foreach (DataSet data in this.chartData)
                    {
                        // A set without userColor takes the next generated colour in list order,
                        // before processing, so a set that fails still uses up its colour.
                        Color defaultColor=data.userColor.HasValue?data.userColor.Value:colorArray[colorGenCounter++];
                        try
                        {

                            DashStyle style = data.dashStyle;
                            SymbolType symbol = data.symbolType;

                            // The default, unchecked state forces the dotted diamond style;
                            // checking Remove Diamonds brings back each DataSet's own dash style
                            // and symbol.
                            if (!RemoveDiamonds)
                            {
                                style = DashStyle.Dot;
                                symbol = SymbolType.Diamond;
                            }

                            //draw the curve for the dataset:
                            CurveItem dataCurve = processDataSet(data, defaultColor, style, symbol,alphaChannel);

                            if (dataCurve != null)
                            {
                                // ZedGraph clips every curve to the chart rectangle itself.
                                newCurves.Add(dataCurve);

                                //for each curve, insert the data label:
                                this.processDataPointLabels(totalCurveIndex, defaultColor, data.pointLabels, dataCurve);
                            }
                            totalCurveIndex++;
                        }
                        catch (System.Exception)
                        {
                        }
                    }

                    this.graphPane.CurveList.AddRange(newCurves);

                    // Custom curves kept by the base class are added again on every rebuild, since
                    // the CurveList clear above removed them.
                    this.GraphPane.CurveList.AddRange(this.customCurveItems);

                    this.graphControl.IsEnableVPan = false;

                    //add in the selection graph:
                    if (this.ShowSelection)
                    {
                        this.selection.dataPoints[1, 0] = (float)this.graphPane.YAxis.Scale.Min;
                        this.selection.dataPoints[1, 1] = (float)this.graphPane.YAxis.Scale.Max;
                        this.selection.dataPoints[1, 2] = (float)this.graphPane.YAxis.Scale.Max;
                        this.selection.dataPoints[1, 3] = (float)this.graphPane.YAxis.Scale.Min;
                        this.selection.dataPoints[1, 4] = this.selection.dataPoints[1, 0];
                        this.graphPane.YAxis.Scale.MaxAuto = false;
                        this.graphPane.YAxis.Scale.MinAuto = false;

                        BoxObj selectionBox = new BoxObj(this.selection.dataPoints[0, 0], 0, this.selection.dataPoints[0, 2] - this.selection.dataPoints[0, 0], 1, GuiTemplates.TemplateColors.TELVOTRO_GREEN, Color.FromArgb(13, GuiTemplates.TemplateColors.TELVOTRO_GREEN));
                        selectionBox.Border.Style = DashStyle.Dash;
                        selectionBox.Location.CoordinateFrame = CoordType.XScaleYChartFraction;
                        selectionBox.IsClippedToChartRect = true;
                        // D_BehindAxis places the box further back than the base class's
                        // E_BehindCurves choice.
                        selectionBox.ZOrder = ZOrder.D_BehindAxis;
                        this.graphPane.GraphObjList.Add(selectionBox);

                    }

                    this.graphControl.AxisChange();
                    this.Invalidate();
                    this.Refresh();
                    setZoom(yMin: Math.Min(0, this.graphPane.YAxis.Scale.Min));

                    this.Visible = true;
                }

            }
        }

        /// <summary>
        /// Flips the check and stores it through RemoveDiamonds, whose setter rebuilds the chart.
        /// </summary>
        private void removeDiamonds_Click(object sender, EventArgs e)
        {
            (sender as ToolStripMenuItem).Checked = !(sender as ToolStripMenuItem).Checked;
            this.RemoveDiamonds = (sender as ToolStripMenuItem).Checked;
        }



        /// <summary>
        /// The state lives only in the menu item's Checked flag; setting it redraws every curve
        /// with the chosen style.
        /// </summary>
        public bool RemoveDiamonds
        {
            get { return this.removeDiamonds.Checked; }
            set { this.removeDiamonds.Checked = value; this.refreshChart(); }

        }

    }
}
