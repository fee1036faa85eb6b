/*
 * A ZedGraph line chart panel that keeps a list of data sets, draws them as curves and can write
 * them out as tab-separated text. Data arrives through addData into chartData, and refreshChart
 * rebuilds the pane's curve list from it. refreshChart picks colors, collects the x and y ranges
 * and hands them to framePlot, while processDataSet turns each set into a curve whose y values may
 * be version-normalized and then log10-scaled. The context menu is assembled by
 * getDerivedPlotSpecificMenuItems, and its log and normalization items keep their setting in their
 * own check state, so toggling one just redraws. With regression enabled, addData stores each
 * set's first point, renderRegressionLine fits a Theil-Sen line through those points, and clear
 * resets them with the data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using EnvironmentVariables;
using TELVOTROStatistics.Stats;
using CustomDataStructures;
using GuiTemplates.Coloring;
using ZedGraph;

namespace ChartLib.Elements
{
    /// <summary>
    /// Panel whose curves are rebuilt from chartData on each refresh, so the data list and the two
    /// display settings, not the pane, decide what is drawn.
    /// </summary>
    public class SimpleLineChartPanel : AFramedChartPanel
    {
        #region variables
        /// <summary>
        /// Emptied together with the pane's graph objects by ClearGraphObjectList.
        /// </summary>
        protected List<GraphObj> graphElements;

        /// <summary>
        /// Shown after a separator at the end of the context menu; setCustomMenuStripItems replaces
        /// its contents.
        /// </summary>
        private readonly List<ToolStripItem> customMenuItems = new List<ToolStripItem>();
        /// <summary>
        /// One entry per curve in add order; the index decides the curve's color slot and its
        /// column pair in the export.
        /// </summary>
        protected List<SimpleDataSet> chartData;
        private readonly List<String> eventLabels = new List<string>();

        /// <summary>
        /// Asked for one color per data set without a user color on every refresh.
        /// </summary>
        protected ColorGenerator colorGenerator = new ColorGenerator();
        private EventTagDataSet tagData;

        // menu items
        private readonly ToolStripMenuItem showPointLabelsMenu = new ToolStripMenuItem("Show Point Labels");

        private readonly ToolStripMenuItem useLogScaleItem = new ToolStripMenuItem("Use Log Scale");

        private readonly ToolStripMenuItem useVersionNormalizationItem =
            new ToolStripMenuItem("Normalize Across Software Versions");

        /// <summary>
        /// RegressionEnabled is fixed by the constructor, logToggle decides whether the log item is
        /// offered, and useLogScale mirrors that item's check state.
        /// </summary>
        private bool RegressionEnabled, logToggle, useLogScale;

        private readonly ToolStripMenuItem saveChartData = new ToolStripMenuItem("Save Chart Data");
        /// <summary>
        /// With regression on, one entry per added data set holding the x and y of its first point.
        /// </summary>
        private List<double> regressedXs = new List<double>(), regressedYs = new List<double>();

        /// <summary>
        /// Chooses how a data set with a single point is drawn: as a bar or as a diamond symbol.
        /// </summary>
        private readonly OneDataPointBehavior oneDataPointBehavior;

        #endregion

       

        #region settings

        /// <summary>
        /// With the defaults, single points show as diamonds, no regression is kept and the y axis
        /// stays linear.
        /// </summary>
        public SimpleLineChartPanel(OneDataPointBehavior oneDataPointBehavior = OneDataPointBehavior.ShowPoint,
            string chartKeyName = null,
            bool regressionEnabled = false, bool useLogScale = false, bool logToggle = false) : base(chartKeyName)
        {
            this.oneDataPointBehavior = oneDataPointBehavior;
            graphElements = new List<GraphObj>();
            chartData = new List<SimpleDataSet>();
            setFontSize(12);
            RegressionEnabled = regressionEnabled;
            if (RegressionEnabled)
            {
                // draw a (fake) x-Axis
                graphPane.XAxis.Title.IsVisible = true;
                graphPane.XAxis.IsVisible = true;
            }

            this.useLogScale = useLogScale;
            this.logToggle = logToggle;
            // The log item is checked to match the starting setting before it is put among the
            // custom menu items.
            if (logToggle)
            {
                useLogScaleItem.Checked = this.useLogScale;
                customMenuItems.Add(useLogScaleItem);
            }
        }
        /// <summary>
        /// The setting lives only in the menu item's check state, so assigning it also updates the
        /// menu, and the next refresh uses the normalized y values.
        /// </summary>
        public virtual bool UseVersionNormalization { get { return useVersionNormalizationItem.Checked; } set { useVersionNormalizationItem.Checked = value; } }
        /// <summary>
        /// The setter keeps the field and the menu check in step but neither relabels nor redraws;
        /// call setYLabel and refreshChart afterwards.
        /// </summary>
        public bool UseLogScale
        {
            get { return useLogScale; }
            set
            {
                useLogScale = value;
                useLogScaleItem.Checked = value;
            }
        }
        public bool AllowLogScale { get { return logToggle; } set { logToggle = value; if (logToggle) customMenuItems.Add(useLogScaleItem); } }

        public bool AllowVersionNormalization { get; set; }

        public ZedGraphControl getGraphControl()
        {
            return graphControl;
        }

        /// <summary>
        /// Given null, the custom list stays empty and the log item is not added back even with
        /// logToggle set; otherwise the log item follows the given items.
        /// </summary>
        public void setCustomMenuStripItems(IEnumerable<ToolStripMenuItem> items)
        {
            customMenuItems.Clear();
            if (items != null)
            {
                customMenuItems.AddRange(items);
                if (logToggle)
                {
                    useLogScaleItem.Checked = useLogScale;
                    customMenuItems.Add(useLogScaleItem);
                }
            }
        }

        /// <summary>
        /// Suggests a file name built from the chart title, writes only when the user confirms, and
        /// disposes the dialog afterwards.
        /// </summary>
        private void saveChartData_Click(object sender, EventArgs e)
        {
            var sfd = SmartFileDialog.getSaveFileDialog("LineChartData");
            sfd.Filter = "Tab separated xls File (*.xls)|*.xls";
            sfd.FileName = FileUtil.toValidFileName(getTitle()) + ".xls";

            if (sfd.ShowDialog(FindForm()) == DialogResult.OK) exportChartData(sfd.FileName);

            sfd.Dispose();
        }

        /// <summary>
        /// Builds a table with an x and a y column per data set, where row j holds the j-th point
        /// of every set. With sets of 3 and 2 points the table has 4 columns and 3 rows, and the
        /// last row's third and fourth cells stay null, which are written as empty text.
        /// </summary>
        public void exportChartData(String dest)
        {
            if (chartData != null)
            {
                string[] header = new string[chartData.Count * 2];
                var rows = new List<string[]>();


                for (int i = 0; i < chartData.Count; i++)
                {
                    var cds = chartData[i];
                    // A set labelled A under an x title of Time gets the header "(x)Time_[A]"; an
                    // unlabelled set's header ends in the underscore.
                    header[i * 2] = "(x)" + graphPane.XAxis.Title.Text + "_" +
                                    (cds.label != null ? "[" + cds.label + "]" : "");
                    header[i * 2 + 1] = "(y)" + graphPane.YAxis.Title.Text + "_" +
                                        (cds.label != null ? "[" + cds.label + "]" : "");

                    for (int j = 0; j < cds.XDataPoints.Length; j++)
                    {
                        // Rows are added only when a set longer than all earlier ones is reached.
                        if (j >= rows.Count) rows.Add(new string[header.Length]);
                        var row = rows[j];
                        int col = i * 2;
                        // The x value is read as an XDate number; when it is not a valid date the
                        // cell holds NaN text, unless a custom x scale formats the raw value.
                        XDate xdt = new XDate(cds.XDataPoints[j]);
                        var xstr = xdt.IsValidDate ? xdt.ToString() : Double.NaN.ToString();
                        var val = cds.YDataPoints[j];
                        // The exported y goes through the same steps as the plotted one:
                        // normalization first, then log10.
                        if (UseVersionNormalization) val = cds.VersionNormalizedYDataPoints[j];
                        val = UseLogScale ? Math.Log10(val) : val;

                        row[col++] = customXAxisScale != null
                            ? customXAxisScale.getScaleValue(cds.XDataPoints[j], false)
                            : xstr;
                        row[col] = customYAxisScale != null
                            ? customYAxisScale.getScaleValue(val, false)
                            : val.ToString();
                    }
                }
                // An IOException from opening or writing the file reaches the caller, and the file
                // is closed either way.
                var sw = new System.IO.StreamWriter(dest);
                try
                {
                    // The header row comes first, then the data rows, each joined with tabs.
                    foreach (var s in new[] { header }.Concat(rows))
                    {
                        String line = "";
                        String delim = "";
                        foreach (String word in s)
                        {
                            line += delim + word;
                            delim = "\t";
                        }
                        sw.WriteLine(line);
                        sw.Flush();
                    }
                }
                finally
                {
                    sw.Close();
                }
            }
        }

        /// <summary>
        /// Each handler is removed before it is added, so building the menu again leaves one
        /// handler per item. The order is log item if allowed, save item, normalization item if
        /// allowed, then a separator and the custom items.
        /// </summary>
        protected override List<ToolStripItem> getDerivedPlotSpecificMenuItems()
        {
            var res = new List<ToolStripItem>();

            saveChartData.Click -= saveChartData_Click;
            saveChartData.Click += saveChartData_Click;
            useLogScaleItem.Click -= useLogScaleItem_Click;
            useLogScaleItem.Click += useLogScaleItem_Click;
            useVersionNormalizationItem.Click -= useVersionNormalizationItem_Click;
            useVersionNormalizationItem.Click += useVersionNormalizationItem_Click;
            
            if (AllowLogScale)
            {
                res.Add(useLogScaleItem);
            }
            res.Add(saveChartData);
            if (AllowVersionNormalization)
            {
                res.Add( useVersionNormalizationItem);
            }

            if (customMenuItems != null && customMenuItems.Count > 0)
            {
                res.Add( new ToolStripSeparator());
                res.AddRange( customMenuItems);
            }

            return res;
        }

        /// <summary>
        /// The check state is flipped and copied into useLogScale before setYLabel, which reads it
        /// to add or drop the log10 prefix from the stored unprefixed label.
        /// </summary>
        protected virtual void useLogScaleItem_Click(object sender, EventArgs e)
        {
            useLogScaleItem.Checked = !useLogScaleItem.Checked;
            useLogScale = useLogScaleItem.Checked;

            setYLabel(yAxisLabel);

            refreshChart();
            resetAxis();
        }
        /// <summary>
        /// The check state is the setting itself, so the redraw that follows picks up the change.
        /// </summary>
        protected virtual void useVersionNormalizationItem_Click(object sender, EventArgs e)
        {
            useVersionNormalizationItem.Checked = !useVersionNormalizationItem.Checked;


            refreshChart();
            resetAxis();
        }
        #endregion

        #region data

        /// <summary>
        /// With regression on, y is logged at add time using the log setting current then, like the
        /// plotted points; toggling the log scale later does not recompute regressedYs. A data set
        /// with no points throws here.
        /// </summary>
        public void addData(SimpleDataSet dataSet)
        {
            // Nothing is redrawn here; callers call refreshChart to show the new set.
            chartData.Add(dataSet);
            if (RegressionEnabled)
            {
                regressedXs.Add(dataSet.XDataPoints[0]);
                regressedYs.Add(UseLogScale ? Math.Log10(dataSet.YDataPoints[0]) : dataSet.YDataPoints[0]);
            }
        }

        #endregion

        #region painting

        public override void refreshChart()
        {
            // When called off the UI thread, the call is repeated on it and the else branch runs
            // there.
            if (InvokeRequired)
            {
                Invoke(new Action(refreshChart));
            }
            else
            {
                // With no data sets the pane is left as it was.
                if (chartData.Count > 0)
                {
                    // Only the first set is checked. For a single-point plot the x range stays
                    // null, no framing is done and the panel is just repainted.
                    bool singlePointPlot = chartData[0].XDataPoints.Count() == 1;
                    // The x range starts at the extreme opposite ends, so the first set's values
                    // replace them.
                    double? minX = singlePointPlot ? null : new Double?(double.MaxValue);
                    double? maxX = singlePointPlot ? null : new Double?(double.MinValue);
                    double minY = double.MaxValue, maxY = double.MinValue;

                    // The panel is hidden while the curve and object lists are rebuilt and shown
                    // again at the end.
                    Visible = false;
                    graphPane.CurveList.Clear();
                    graphPane.GraphObjList.Clear();


                    int autoGenNum = 0;
                    foreach (var ds in chartData)
                    {
                        // NaN values are left out of the min and max, and a set whose values are
                        // all NaN adds nothing to them. Like the curves, they are normalized when
                        // version normalization is on.
                        var yvals = (from y in (UseVersionNormalization ? ds.VersionNormalizedYDataPoints : ds.YDataPoints) where !double.IsNaN(y) select y).ToArray();
                        // Counts the sets that need a generated color, so the generator is asked
                        // for exactly that many.
                        autoGenNum += ds.userColor == null ? 1 : 0;
                        // DefaultIfEmpty gives Min and Max a value when a set has no y values
                        // left; those fallbacks leave the running min and max unchanged.
                        minY = Math.Min(minY, yvals.DefaultIfEmpty(double.MaxValue).Min());
                        maxY = Math.Max(maxY, yvals.DefaultIfEmpty(double.MinValue).Max());
                        if (!singlePointPlot)
                        {
                            var xvals = (from x in ds.XDataPoints where !double.IsNaN(x) select x).ToArray();
                            minX = Math.Min(minX.Value, xvals.Min());
                            maxX = Math.Max(maxX.Value, xvals.Max());
                        }
                    }

                    // Generated colors are handed out in set order to the sets without a user
                    // color.
                    var colors = colorGenerator.getColors(autoGenNum);
                    int nextColor = 0;
                    for (int i = 0; i < chartData.Count; i++)
                    {
                        Color curveColor;
                        if (chartData[i].userColor != null)
                        {
                            curveColor = chartData[i].userColor.Value;
                        }
                        else
                        {
                            // For sets with a user color, none and none, autoGenNum is 2, and the
                            // second and third sets take colors[0] and colors[1].
                            curveColor = colors[nextColor++];
                        }
                        DashStyle dashStyle = getDashStyle(chartData[i]);
                        var symbolType = getSymbolType(chartData[i]);

                        CurveItem curve = processDataSet(chartData[i], curveColor, dashStyle, symbolType);

                        graphPane.CurveList.Add(curve);
                    }
                    
                    if (singlePointPlot)
                    {
                        Refresh();
                    }
                    else
                    {
                        // The min and max y are not yet logged, so they are logged here to match
                        // the plotted points. Without any y value the y range is left out.
                        framePlot(maxX, minX,
                            maxY < minY ? null : UseLogScale ? Math.Log10(maxY) : new Double?(maxY),
                            maxY < minY ? null : UseLogScale ? Math.Log10(minY) : new Double?(minY));
                    }

                    Visible = true;
                }
            }
        }

        /// <summary>
        /// Fits the stored first points of all sets and draws the fitted line in black across the
        /// smallest to the largest stored x, with its R-squared as text near the chart's right
        /// edge. The plot is then framed to the stored x and y ranges.
        /// </summary>
        public void renderRegressionLine()
        {
            var xs = regressedXs.ToArray();
            var ys = regressedYs.ToArray();

            // One stored point or none gives no line.
            if (xs.Length < 2) return;

            var arr = xs.To2DArray(ys);
            // Row 0 holds the x values after sorting, so its first and last columns are the line's
            // two end x values.
            arr = arr.Sort2D(0);

            TheilSenRegression theilSenRegression = new TheilSenRegression(xs,
                ys);
            var cur = new LineItem("", new double[] { arr[0, 0], arr[0, arr.GetLength(1) - 1] },
                new double[]
                {
                    theilSenRegression.predict(arr[0, 0]),
                    theilSenRegression.predict(arr[0, arr.GetLength(1) - 1])
                }, Color.Black, SymbolType.None);
            cur.Line.Width = 2;
            graphPane.CurveList.Add(cur);
            addTextItem("R-squared: " + theilSenRegression.getRSquared().ToString("0.#####"), 0.95, 0.05,
                CoordType.ChartFraction, Color.Black, 12, alignH: AlignH.Right, alignV: AlignV.Center);

            framePlot(xs.Max(), xs.Min(), ys.Max(), ys.Min());
        }

        /// <summary>
        /// Overridable hook; by default each set's own dash style is used.
        /// </summary>
        protected virtual DashStyle getDashStyle(SimpleDataSet ds)
        {
            return ds.dashStyle;
        }

        /// <summary>
        /// Overridable hook; by default each set's own symbol type is used.
        /// </summary>
        protected virtual SymbolType getSymbolType(SimpleDataSet ds)
        {
            return ds.symbolType;
        }

        /// <summary>
        /// Each y is taken normalized or raw, then log10-scaled when the log scale is on, so a y of
        /// 100 is plotted at 2.
        /// </summary>
        protected virtual CurveItem processDataSet(SimpleDataSet ds, Color lineColor, DashStyle lineStyle = DashStyle.Solid,
            SymbolType symbolType = SymbolType.None, int alpha = 25)
        {
            CurveItem curve = null;
            var points = new PointPairList();
            for (int j = 0; j < ds.XDataPoints.Length; j++)
            {
                double val = UseVersionNormalization ? ds.VersionNormalizedYDataPoints[j] : ds.YDataPoints[j];
                points.Add(ds.XDataPoints[j], UseLogScale ? Math.Log10(val) : val);
            }
            // Each call sets the normalization item's enabled state, so after a refresh it
            // reflects the last set drawn.
            if (points.Count == 1)
            {
                useVersionNormalizationItem.Enabled = false;
                curve =
                    getOneDataPointCurve(points[0].X, points[0].Y, ds.label, lineColor);
            }
            else
            {
                useVersionNormalizationItem.Enabled = true;
                var line =
                    new LineItem(ds.label, points, lineColor, symbolType)
                    {
                        Symbol = {IsAntiAlias = true}
                    }; //Makes it pretty
                line.Symbol.Border.IsVisible = true;
                line.Symbol.Size = 8.0f;
                line.Symbol.Fill = new Fill(lineColor);
                line.Line.Style = lineStyle;
                line.Line.Width = 2;
                curve = line;
            }
            return curve;
        }

        /// <summary>
        /// Draws the single point with the color's alpha set to 204 of 255. It returns null when
        /// the behavior is neither ShowBar nor ShowPoint.
        /// </summary>
        private CurveItem getOneDataPointCurve(double x, double y, String label, Color lineColor)
        {
            CurveItem curve = null;
            if (oneDataPointBehavior == OneDataPointBehavior.ShowBar)
            {
                lineColor = Color.FromArgb(204, lineColor);
                var bar = new BarItem(label, new[] {x}, new[] {y}, lineColor);
                var fill = new Fill(lineColor)
                {
                    SecondaryValueGradientColor = Color.Empty
                };
                bar.Bar.Fill = fill;
                curve = bar;
            }
            else if (oneDataPointBehavior == OneDataPointBehavior.ShowPoint)
            {
                lineColor = Color.FromArgb(204, lineColor);
                var line = new LineItem(label, new[] {x}, new[] {y}, lineColor, SymbolType.Diamond)
                {
                    Symbol = {Fill = new Fill(lineColor)}
                };
                curve = line;
            }

            return curve;
        }


        #endregion

        #region cleanup

        /// <summary>
        /// Drops the data, curves, graph objects and regression points without redrawing; the menu
        /// settings are kept.
        /// </summary>
        public void clear()
        {
            chartData.Clear();
            graphPane.CurveList.Clear();
            ClearGraphObjectList();
            regressedXs = new List<double>();
            regressedYs = new List<double>();
        }

        public void ClearGraphObjectList()
        {
            graphPane.GraphObjList.Clear();
            graphElements.Clear();
        }

        #endregion

        /// <summary>
        /// Rebuilds the curves from the data, then forces the control to repaint.
        /// </summary>
        public void repaintMe()
        {
            refreshChart();
            Refresh();
        }

        /// <summary>
        /// With the log scale on, a label of Count is shown as "log10(Count)". The unprefixed text
        /// is kept so that toggling the scale again does not nest the prefix.
        /// </summary>
        public override void setYLabel(string ylabel)
        {
            string label = ylabel;
            if (UseLogScale) {
                label = "log10(" + label + ")";
            }
            base.setYLabel(label);
            yAxisLabel = ylabel; // Set back the original value, not the modified value with extra stuff in it.
        }
    }
}
