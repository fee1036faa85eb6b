/*
 * Runs xUnit facts that build real WinForms chart panels, feed them data sets, and then check the
 * ZedGraph panes they produce: curve points, text, box and line objects, axis titles, bar settings
 * and exported files. Test controls are either passed through Own, so the per-test list holds them
 * until Dispose, or disposed by a using block. Shared helpers turn curves into arrays (Ys,
 * BinHeights, StackTotals) and make unique temp paths. DoubleComparer lets floating results match
 * within 1e-6. ChartTestEntry and ChartTestStackedPlottable supply inputs for the histogram master
 * and plotting-framework facts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ChartLib;
using ChartLib.Coloring;
using ChartLib.Elements;
using ChartLib.Elements.BoxPlot;
using ChartLib.Elements.Histograms;
using ChartLib.PDF;
using ChartLib.PlottingFramework;
using EnvironmentVariables;
using Telerik.WinControls.UI;
using Xunit;
using ZedGraph;

namespace Tests
{
    /// <summary>A data entry whose [HistogramValue] members HistogramMasterPanel finds.</summary>
    public class ChartTestEntry
    {
        /// <summary>
        /// The histogram master fact expects the titles in the order Score, Mass, which follows the
        /// last attribute arguments (0 for Score, 1 for Mass) rather than declaration order.
        /// </summary>
        [HistogramValue("Mass", "Da", "Group", 1)] public double mass;
        /// <summary>
        /// Carries SoftwareVersionType.DEV, and the master fact loads with ECM_Ultimate and expects
        /// no "Hidden" histogram, so this member must be left out.
        /// </summary>
        [HistogramValue("Hidden", "h", "Group", 2, SoftwareVersionType.DEV)] public double hidden = 1;
        /// <summary>
        /// Has no attribute, so it must not produce a histogram.
        /// </summary>
        public double notMarked = 5;
        /// <summary>
        /// The class value that the master fact groups by; the entries alternate "even" and "odd",
        /// giving 20 of each.
        /// </summary>
        private readonly string group;
        public ChartTestEntry(double mass, string group) { this.mass = mass; this.group = group; }
        /// <summary>
        /// An attribute on a method, not a field, must also be found; for mass 500 it yields 50.
        /// </summary>
        [HistogramValue("Score", "s", "Group", 0)] public double score() { return mass / 10; }
        public string Group() { return group; }
    }

    /// <summary>
    /// A stacked-bar plottable whose chart the plotting-framework fact inspects after a tree-node
    /// selection; that fact expects PercentStack bars from this setup.
    /// </summary>
    public class ChartTestStackedPlottable : AStackedBarChartPlottable
    {
        /// <summary>
        /// Every override does nothing: the fact only needs a concrete context to pass to the base
        /// constructor.
        /// </summary>
        public class Context : ASoftwareContext
        {
            public override void setSelectedNode(RadTreeNode selected, RadTreeNode lastSelected) { }
            public override void unselect() { }
            public override void Cleanup() { }
        }
        public ChartTestStackedPlottable() : base(true, "Stacked", "x", "y", new Context()) { }
        /// <summary>
        /// Exposes the protected chart so the fact can read its pane and bar settings.
        /// </summary>
        public BarChartPanel Chart { get { return chart; } }
        public override string getName() { return "Stacked"; }
        /// <summary>
        /// Two series over the categories "a" and the selected node's text. For node "b" each
        /// category sums to 4 (1 + 3 and 3 + 1), so as percentages each stack is 25 + 75 = 100.
        /// </summary>
        protected override void processData(RadTreeNode node)
        {
            chart.addData(new ChartLib.DataSet(new double[] { 1, 3 }, new[] { "a", node.Text }, "one", true));
            chart.addData(new ChartLib.DataSet(new double[] { 3, 1 }, new[] { "a", node.Text }, "two", true));
        }
    }

    public class ChartLibTests : IDisposable
    {
        /// <summary>
        /// Default x values for Line and, in some facts, also used as y values.
        /// </summary>
        static readonly double[] X = { 1, 2, 3, 4, 5 };
        /// <summary>
        /// Filled by Own and emptied by Dispose; xUnit makes a new instance for each fact, so the
        /// list only holds that fact's controls.
        /// </summary>
        private readonly List<Control> owned = new List<Control>();

        /// <summary>Controls are disposed after each test: Mono's X11 back buffers must not be left
        /// to the finalizer, which fails once the display is gone.</summary>
        T Own<T>(T control) where T : Control { owned.Add(control); return control; }

        /// <summary>
        /// Disposes in creation order once the fact has finished, whether it passed or failed.
        /// </summary>
        public void Dispose() { owned.ForEach(c => c.Dispose()); }

        /// <summary>
        /// When x is omitted the shared X (1..5) is used, so y must then have five values.
        /// </summary>
        static ChartLib.DataSet Line(double[] y, string label, double[] x = null)
        {
            return new ChartLib.DataSet(x ?? X, y, label, true, false);
        }

        /// <summary>
        /// Reads the Y of each point by index, from 0 to NPts - 1.
        /// </summary>
        static double[] Ys(CurveItem c) { return Enumerable.Range(0, c.NPts).Select(i => c[i].Y).ToArray(); }

        /// <summary>Bar heights per x index as ZedGraph stacks them, summed over all curves.</summary>
        static double[] StackTotals(GraphPane pane, int n)
        {
            // ValueHandler with stacking turned on gives, for each curve and point index, the base
            // and the low and high of the stacked segment. Summing hi - lo over all curves gives
            // the full bar height, e.g. 25 + 75 = 100 for a percent stack.
            var vh = new ValueHandler(pane, true);
            return Enumerable.Range(0, n).Select(i => pane.CurveList.Sum(c =>
            {
                double b, lo, hi;
                vh.GetValues(c, i, out b, out lo, out hi);
                return hi - lo;
            })).ToArray();
        }

        /// <summary>
        /// A new GUID in "N" form gives each call its own file name, so facts never share an output
        /// file.
        /// </summary>
        static string Temp(string ext) { return Path.Combine(Path.GetTempPath(), "chartlib_" + Guid.NewGuid().ToString("N") + ext); }

        [Fact]
        public void LineChart_DataSetsBecomeCurves()
        {
            var chart = Own(new LineChartPanel());
            // Two data sets give two curves, labelled in the order they were added.
            chart.addData(Line(new double[] { 3, 5, 4, 6, 8 }, "A"), Line(new double[] { 8, 9, 7, 10, 9 }, "B"));
            Assert.Equal(new[] { "A", "B" }, chart.GraphPane.CurveList.Select(c => c.Label.Text));
            Assert.Equal(new double[] { 8, 9, 7, 10, 9 }, Ys(chart.GraphPane.CurveList[1]));

            var step = Own(new StepChartPanel());
            step.addData(Line(new double[] { 5, 8 }, "s", new double[] { 1, 2 }));
            // A step chart with y 5 and 8 at x 1 and 2 is expected as five points 0, 5, 5, 8, 0:
            // the outline starts and ends at zero and holds each value across its step.
            Assert.Equal(new double[] { 0, 5, 5, 8, 0 }, Ys(step.GraphPane.CurveList[0]));

            var overlay = Own(new OverlayedLineChartPanel());
            overlay.addData(Line(X, "left"));
            overlay.addOverlayedData(Line(X, "right"));
            // Data added as overlayed is looked up by its label and must be plotted against the Y2
            // axis.
            Assert.True(overlay.GraphPane.CurveList["right"].IsY2Axis);

            var run = Own(new RunBasedLineChartPanel());
            run.addData(Line(X, "run"));
            // The run-based panel draws its points with Diamond symbols.
            Assert.Equal(SymbolType.Diamond, ((LineItem)run.GraphPane.CurveList[0]).Symbol.Type);

            // The regression over (0,1), (1,3), (2,5) is y = 2x + 1. Plotted from 0 to 10 with the
            // last argument 5, the last curve's x values are 0, 5 and 10, giving y 1, 11 and 21.
            var reg = Own(new GenericRegressionLinePlot(new TELVOTROStatistics.Stats.LinearRegression(new double[] { 0, 1, 2 }, new double[] { 1, 3, 5 }), 0, 10, 5));
            Assert.Equal(new double[] { 1, 11, 21 }, Ys(reg.GraphPane.CurveList.Last()), new DoubleComparer());
            // An empty range gives its one point instead of never advancing.
            var flat = Own(new GenericRegressionLinePlot(new TELVOTROStatistics.Stats.LinearRegression(new double[] { 0, 1, 2 }, new double[] { 1, 3, 5 }), 2, 2));
            Assert.Equal(new double[] { 5 }, Ys(flat.GraphPane.CurveList.Last()), new DoubleComparer());

            // After the control is flushed and rebuilt, the menu item and axis changes still work.
            int axisChanges = 0;
            // The flag is read before the rebuild so the click below can be shown to toggle it.
            bool shown = chart.ShowPointValues;
            chart.AxisChanged += (s, e) => axisChanges++;
            // The graph control must exist again after FlushForRebuild, and the menu item must
            // still be wired to the flag.
            chart.FlushForRebuild();
            Assert.NotNull(chart.GraphControl);
            chart.ShowPointValuesMenuItem.PerformClick();
            Assert.NotEqual(shown, chart.ShowPointValues);
            // The count restarts so that only the explicit AxisChange below counts; exactly one
            // event means one handler is attached after the rebuild.
            axisChanges = 0;
            chart.GraphPane.AxisChange();
            Assert.Equal(1, axisChanges);
        }

        [Fact]
        public void LineChart_OneDataPointBehavior()
        {
            // With AddExtremeNeutralPoints, the single point (3, 5) becomes (2, 0), (3, 5), (4,
            // 0): zero-valued points one unit to each side.
            var peak = Own(new LineChartPanel(OneDataPointBehavior.AddExtremeNeutralPoints));
            peak.addData(Line(new double[] { 5 }, "one", new double[] { 3 }));
            var c = peak.GraphPane.CurveList[0];
            Assert.Equal(new[] { 2.0, 3, 4 }, Enumerable.Range(0, c.NPts).Select(i => c[i].X));
            Assert.Equal(new[] { 0.0, 5, 0 }, Ys(c));

            // With ShowBar, a single point is drawn as a bar item instead of a line.
            var bar = Own(new LineChartPanel(OneDataPointBehavior.ShowBar));
            bar.addData(Line(new double[] { 5 }, "one", new double[] { 3 }));
            Assert.IsType<BarItem>(bar.GraphPane.CurveList[0]);
        }

        [Fact]
        public void LineChart_LogScaleDropsNonPositiveValues()
        {
            var chart = Own(new LineChartPanel());
            chart.setYLabel("Intensity");
            // Under log10, y values 1, 100 and 1000 become 0, 2 and 3, while 0 and -5 have no
            // logarithm and must be marked invalid rather than plotted.
            chart.addData(Line(new double[] { 1, 100, 0, 1000, -5 }, "A"));
            chart.setLogScale(true);
            var c = chart.GraphPane.CurveList[0];
            // Switching to log scale also wraps the axis title in "Log10 (...)".
            Assert.Equal("Log10 (Intensity)", chart.GraphPane.YAxis.Title.Text);
            Assert.Equal(new[] { 0.0, 2, 3 }, Enumerable.Range(0, 5).Where(i => !c[i].IsInvalid).Select(i => c[i].Y));
        }

        [Fact]
        public void LineChart_SelectionRangeAndPointLabels()
        {
            var chart = Own(new LineChartPanel());
            chart.addData(new ChartLib.DataSet(X, new double[] { 3, 5, 4, 6, 8 }, new[] { "a", "b", "c", "d", "e" }, "A", true, false));
            chart.AllowManualSelection(true);
            // The selection starts at x = 2 with width 2, covering x 2..4, whose y values are 5, 4
            // and 6; so the expected max is 6 and the min is 4.
            chart.setSelection(2, 2);
            chart.ShowSelection = true;
            float x, width;
            chart.getSelection(out x, out width);
            Assert.Equal(2f, x);
            Assert.Equal(2f, width);
            Assert.Equal(6, chart.getSelectionMaxY());
            Assert.Equal(4, chart.getSelectionMinY());
            // The visible selection is drawn as a box object at the same x and width.
            Assert.Contains(chart.GraphPane.GraphObjList, o => o is BoxObj && o.Location.X == 2 && o.Location.Width == 2);

            // Turning on point labels adds one text object per point, in point order, using the
            // data set's string labels.
            chart.ShowPointLabels = true;
            var labels = chart.GraphPane.GraphObjList.OfType<TextObj>().ToList();
            Assert.Equal(new[] { "a", "b", "c", "d", "e" }, labels.Select(t => t.Text));
            // Labels must be drawn above the chart fill to be seen.
            Assert.All(labels, t => Assert.Equal(ZOrder.E_BehindCurves, t.ZOrder));
        }

        [Fact]
        public void LineChart_ExportChartDataColumns()
        {
            var chart = Own(new LineChartPanel());
            chart.setXLabel("Day");
            chart.setYLabel("Temp");
            // B has only two points, so its columns end early in the export.
            chart.addData(Line(new double[] { 10, 20, 30 }, "A", new double[] { 1, 2, 3 }), Line(new double[] { 7, 8 }, "B", new double[] { 1, 2 }));
            string file = Temp(".xls");
            chart.exportChartData(file);
            var lines = File.ReadAllLines(file);
            File.Delete(file);
            // One x and one y column per data set, headed with the axis label, an underscore and
            // the set's label in brackets.
            Assert.Equal("(x)Day_[A]\t(y)Temp_[A]\t(x)Day_[B]\t(y)Temp_[B]", lines[0]);
            Assert.Equal("1\t10\t1\t7", lines[1]);
            // The row for x = 3 has empty cells for B, which has no third point, so it ends in two
            // tabs.
            Assert.Equal("3\t30\t\t", lines[3]);
        }

        [Fact]
        public void BarChart_ValuesAnnotationsAndExport()
        {
            var chart = Own(new BarChartPanel());
            chart.addData(new ChartLib.DataSet(new double[] { 4, 7 }, new[] { "alpha", "beta" }, "2023", true));
            chart.addData(new ChartLib.DataSet(new double[] { 5, 3 }, new[] { "alpha", "beta" }, "2024", true));
            chart.AnnotateData = true;
            chart.refreshMe();
            Assert.Equal(new double[] { 5, 3 }, Ys(chart.GraphPane.CurveList[1]));
            Assert.Equal(new[] { "alpha", "beta" }, chart.GraphPane.XAxis.Scale.TextLabels);
            // Annotations add one text per bar, series by series: 4 and 7 for "2023", then 5 and 3
            // for "2024".
            Assert.Equal(new[] { "4", "7", "5", "3" }, chart.GraphPane.GraphObjList.OfType<TextObj>().Select(t => t.Text));
            string file = Temp(".xls");
            chart.exportChartData(file);
            // The export puts categories in rows and series in columns, under an "XLabel" header
            // cell.
            Assert.Equal(new[] { "XLabel\t2023\t2024", "alpha\t4\t5", "beta\t7\t3" }, File.ReadAllLines(file));
            File.Delete(file);

            // Grading colours take the given opacity; bar labels are not added again on each refresh.
            var graded = Own(new BarChartPanel(0.5, BarType.Overlay, new[] { Color.Green, Color.Red }, new double[] { 5 }) { showBarLabels = true });
            graded.addData(new ChartLib.DataSet(new double[] { 4, 7 }, new[] { "alpha", "beta" }, "g", true, barLabels: new[] { "x", "y" }));
            graded.refreshMe();
            // Giving grading colours and thresholds switches the fill to a gradient by colour
            // value.
            Assert.Equal(FillType.GradientByColorValue, ((BarItem)graded.GraphPane.CurveList[0]).Bar.Fill.Type);
            // Opacity 0.5 of 255 is 127.5, and the alpha is expected to be 127.
            Assert.Equal(127, ((BarItem)graded.GraphPane.CurveList[0]).Bar.Fill.Color.A);
            // The bar labels "x" and "y" appear once, even though the data were added and then
            // refreshed again.
            Assert.Equal(new[] { "x", "y" }, graded.GraphPane.GraphObjList.OfType<TextObj>().Select(t => t.Text));

            var stacked = Own(new StackedBarChartPanel(0.5));
            // A two-dimensional array feeds the stacked panel; the totals for both indices are 6
            // (1 + 2 + 3 and 3 + 2 + 1).
            stacked.addData(new ChartLib.DataSet(new double[,] { { 1, 2, 3 }, { 3, 2, 1 } }, "st", true, true));
            stacked.refreshMe();
            Assert.Equal(BarType.Stack, stacked.BarSettings.Type);
            Assert.Equal(new double[] { 6, 6 }, StackTotals(stacked.GraphPane, 2));
            // The 0.5 opacity given to the stacked panel reaches every segment as alpha 127.
            Assert.All(stacked.GraphPane.CurveList, c => Assert.Equal(127, ((BarItem)c).Bar.Fill.Color.A));
        }

        [Fact]
        public void BarChart_RelativeStackSumsTo100()
        {
            var chart = Own(new BarChartPanel(1, BarType.PercentStack));
            chart.addData(new ChartLib.DataSet(new double[] { 1, 2 }, new[] { "a", "b" }, "one", true));
            chart.addData(new ChartLib.DataSet(new double[] { 3, 6 }, new[] { "a", "b" }, "two", true));
            Assert.Equal(BarType.PercentStack, chart.BarSettings.Type);
            // For "a" the values 1 and 3 become 25% and 75%; for "b" the values 2 and 6 do the
            // same; both stacks total 100.
            Assert.Equal(new double[] { 100, 100 }, StackTotals(chart.GraphPane, 2), new DoubleComparer());
            // Each label sits 5 above its stacked segment's top: 25% for "one", 100% for "two".
            chart.AnnotateData = true;
            chart.refreshMe();
            Assert.Equal(new double[] { 30, 30, 105, 105 }, chart.GraphPane.GraphObjList.OfType<TextObj>().Select(t => t.Location.Y), new DoubleComparer());
            chart.setYLabel("Users");
            // Turning percentages off must fall back to a plain stack.
            chart.setUsePercentage(false);
            Assert.Equal(BarType.Stack, chart.BarSettings.Type);
            chart.setUsePercentage(true);
            // Turning them back on prefixes the y title with "Relative".
            Assert.Equal("Relative Users", chart.GraphPane.YAxis.Title.Text);
        }

        [Fact]
        public void SimplePanels_DrawTheirData()
        {
            var line = Own(new SimpleLineChartPanel(regressionEnabled: true));
            // Each point goes in as its own one-point set on y = 2x + 1, so the regression runs
            // across sets.
            foreach (var x in X) line.addData(new SimpleDataSet(new[] { x }, new[] { 2 * x + 1 }, "p" + x));
            line.refreshChart();
            line.renderRegressionLine();
            // The regression line runs from x = 1 to x = 5, giving y 3 and 11, and an exact fit
            // reports an R-squared of 1.
            Assert.Equal(new double[] { 3, 11 }, Ys(line.GraphPane.CurveList.Last()), new DoubleComparer());
            Assert.Contains(line.GraphPane.GraphObjList.OfType<TextObj>(), t => t.Text == "R-squared: 1");
            // Medians 2 (version 1.2) and 4 (2.0) are scaled to the overall median 2.5.
            var versioned = new SimpleDataSet(X, new double[] { 1, 3, 2, 6 }, "v") { PipelineVersions = new[] { "1.2", "1.2", "2.0.1", "2.0.5" } };
            // Each value is multiplied by the overall median over its group's median: 1 × 2.5 / 2
            // = 1.25 and 6 × 2.5 / 4 = 3.75. Versions 2.0.1 and 2.0.5 fall into one group.
            Assert.Equal(new[] { 1.25, 3.75, 1.25, 3.75 }, versioned.VersionNormalizedYDataPoints, new DoubleComparer());

            // With log scale only y is logged, so the line spans the plotted x range.
            var logLine = Own(new SimpleLineChartPanel(regressionEnabled: true, useLogScale: true));
            foreach (var x in X) logLine.addData(new SimpleDataSet(new[] { x }, new[] { Math.Pow(10, x) }, "p" + x));
            logLine.renderRegressionLine();
            var logCurve = logLine.GraphPane.CurveList.Last();
            // The x values of the regression line are the data's own 1 and 5, not logged.
            Assert.Equal(new double[] { 1, 5 }, Enumerable.Range(0, 2).Select(i => logCurve[i].X), new DoubleComparer());

            // The frame follows the normalized values (up to 17.1) that are plotted, and a set of
            // only NaN values is drawn without error.
            var norm = Own(new SimpleLineChartPanel { UseVersionNormalization = true });
            // Group medians are 5 (1 and 9) and 10; the overall median of 1, 9, 10, 10 is 9.5. So
            // 9 becomes 9 × 9.5 / 5 = 17.1, the largest plotted value, and the frame must reach
            // above it.
            norm.addData(new SimpleDataSet(new double[] { 1, 2, 3, 4 }, new double[] { 1, 9, 10, 10 }, "n") { PipelineVersions = new[] { "1.0.0", "1.0.0", "2.0.0", "2.0.0" } });
            norm.refreshChart();
            Assert.True(norm.DefaultZoomLevel.MaxY > 17.1);
            norm.UseVersionNormalization = false;
            // An all-NaN set added after normalization is turned off must still give a second
            // curve.
            norm.addData(new SimpleDataSet(new double[] { 1, 2 }, new[] { double.NaN, double.NaN }, "nan"));
            norm.refreshChart();
            Assert.Equal(2, norm.GraphPane.CurveList.Count);

            var bar = Own(new SimpleBarChartPanel(0.5, BarType.Stack, new[] { Color.Green, Color.Red }, new double[] { 2 }));
            bar.addData(new SimpleDataSet(X, new double[] { 1, 1, 1, 1, 1 }, "a"));
            bar.addData(new SimpleDataSet(X, new double[] { 3, 1, 4, 9, 0 }, "b"));
            // Per x index, a + b is, e.g., 1 + 3 = 4, giving 25% and 75%; at the last index 1 + 0
            // gives 100% and 0%; every total is 100.
            bar.setUsePercentage(true);
            ((ToolStripMenuItem)typeof(SimpleBarChartPanel).GetField("annotateData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(bar)).Checked = true;
            bar.refreshChart();
            Assert.Equal(Enumerable.Repeat(100.0, 5), StackTotals(bar.GraphPane, 5), new DoubleComparer());
            Assert.Equal(FillType.GradientByColorValue, ((BarItem)bar.GraphPane.CurveList[0]).Bar.Fill.Type);
            // The upper series' labels sit 5 above the 100% stack tops.
            Assert.All(bar.GraphPane.GraphObjList.OfType<TextObj>().Skip(5), t => Assert.Equal(105, t.Location.Y, 6));
            bar.clear();
            bar.refreshChart();
            // After clear, a refresh must leave no curves.
            Assert.Empty(bar.GraphPane.CurveList);
            bar.addData(new SimpleDataSet(new double[] { 1, 2 }, new double[] { 1, 2 }, "short"));
            // Sets of different lengths (2 and 5) must both be drawn.
            bar.addData(new SimpleDataSet(X, X, "long"));
            bar.refreshChart();
            Assert.Equal(2, bar.GraphPane.CurveList.Count);

            var hist = Own(new SimpleHistogramPanel(false, false) { BinStrategy = new FixedBinStrategy(4) });
            hist.addData(new DataSet1D(new double[] { 9, 1, 2, 3, 4, 5, 6, 7, 8 }, "h", true, true));
            hist.refreshChart();
            // Four bins over 1..9 have width 2, giving counts 3, 2, 2, 2 as in the HistogramPanel
            // fact below.
            Assert.Equal(new double[] { 3, 2, 2, 2 }, BinHeights(hist.GraphPane.CurveList[0]));
            Assert.Empty(hist.GraphPane.GraphObjList);
            // A point in the last bin stays there; an empty set takes a color; one value gives bins of width 1.
            var gapped = Own(new SimpleHistogramPanel(false, false) { BinStrategy = new FixedBinStrategy(4) });
            gapped.addData(new DataSet1D(new double[] { 1, 9 }, "g", true, true));
            gapped.addData(new DataSet1D(new double[0], "e", true, true));
            gapped.refreshChart();
            // Point 12 is the first outline point of the fourth bin, so its X of 7 is that bin's
            // left edge.
            Assert.Equal(new double[] { 1, 0, 0, 1 }, BinHeights(gapped.GraphPane.CurveList[1]));
            Assert.Equal(7, gapped.GraphPane.CurveList[1][12].X);
            var single = Own(new SimpleHistogramPanel(false, true) { BinStrategy = new FixedBinStrategy(4) });
            single.addData(new DataSet1D(new double[] { 5, 5, 5 }, "s", true, true));
            single.refreshChart();
            // Three equal values still give a finite first bin, of height 1.
            Assert.Equal(1, BinHeights(single.GraphPane.CurveList[0])[0]);

            var box = Own(new SimpleBoxPlotPanel());
            box.addChartData(new SimpleBoxPlotDataEntry(1, new double[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 30 }, "a"));
            box.refreshChart();
            // The mean of 1..9 and 30 is 75 / 10 = 7.5, drawn as a one-point curve.
            Assert.Contains(box.GraphPane.CurveList, c => c.NPts == 1 && c[0].Y == 7.5);
            // Without data the chart is drawn empty.
            box.clear();
            box.ShowMean = false;
            // After clear, changing ShowMean redraws with no curves.
            Assert.Empty(box.GraphPane.CurveList);

            var run = Own(new SimpleRunBasedLineChartPanel());
            run.addData(new SimpleDataSet(X, X, "r"));
            run.refreshChart();
            // The simple run-based panel also marks points with Diamond symbols.
            Assert.Equal(SymbolType.Diamond, ((LineItem)run.GraphPane.CurveList[0]).Symbol.Type);
        }

        /// <summary>Each bin is drawn as four outline points; the second holds the bar height.</summary>
        static double[] BinHeights(CurveItem c) { return Enumerable.Range(0, c.NPts / 4).Select(i => c[i * 4 + 1].Y).ToArray(); }

        [Fact]
        public void Histogram_BinCountsAndDensity()
        {
            var hist = Own(new HistogramPanel(false, false) { BinStrategy = new FixedBinStrategy(4) });
            hist.addData(new DataSet1D(new double[] { 9, 1, 2, 3, 4, 5, 6, 7, 8 }, "h", true, true));
            // refreshChart returns the number of bins it drew.
            Assert.Equal(4, hist.refreshChart());
            // Bins of width 2 from 1, closed on the right: (1..3], (3..5], (5..7], (7..9].
            Assert.Equal(new double[] { 3, 2, 2, 2 }, BinHeights(hist.GraphPane.CurveList[0]));
            // The width is the range over the bin count: (9 - 1) / 4 = 2.
            Assert.Equal(2, hist.BinWidth);
            Assert.Empty(hist.GraphPane.GraphObjList);

            hist.Homogenize = true;
            hist.refreshChart();
            // Homogenized heights divide each count by n times the bin width: 3 / (9 × 2) = 3/18,
            // so the bar areas sum to 1.
            Assert.Equal(new[] { 3 / 18.0, 2 / 18.0, 2 / 18.0, 2 / 18.0 }, BinHeights(hist.GraphPane.CurveList[0]), new DoubleComparer());
            // A point that skips to the last bin is counted there, not in the bin before it.
            var gapped = Own(new HistogramPanel(false, false) { BinStrategy = new FixedBinStrategy(4) });
            gapped.addData(new DataSet1D(new double[] { 1, 9 }, "g", true, true));
            gapped.refreshChart();
            Assert.Equal(new double[] { 1, 0, 0, 1 }, BinHeights(gapped.GraphPane.CurveList[0]));
            Assert.Equal(7, gapped.GraphPane.CurveList[0][12].X);
            // One repeated value: bins of width 1, so a finite frequency.
            var single = Own(new HistogramPanel(false, true) { BinStrategy = new FixedBinStrategy(4) });
            single.addData(new DataSet1D(new double[] { 5, 5, 5 }, "s", true, true));
            single.refreshChart();
            Assert.Equal(1, BinHeights(single.GraphPane.CurveList[0])[0]);

            var density = Own(new DensityHistogram());
            density.addData(new DataSet1D(new double[] { 3, 1, 2 }, "d", true, true));
            density.refreshChart();
            var curve = density.GraphPane.CurveList[0];
            // The density curve's x values are the data sorted: 3, 1, 2 becomes 1, 2, 3.
            Assert.Equal(new double[] { 1, 2, 3 }, Enumerable.Range(0, curve.NPts).Select(i => curve[i].X));
            Assert.True(curve[1].Y > 0);
        }

        /// <summary>
        /// Subclassed only to check the protected density menu item before any data are added.
        /// </summary>
        class DensityHistogram : HistogramPanel
        {
            public DensityHistogram() { densityItem.Checked = true; }
        }

        [Fact]
        public void Histogram_SelectionBeforeInitSelectionPanel()
        {
            var hist = Own(new HistogramPanel());
            hist.addData(new DataSet1D(new double[] { 1, 2, 3 }, "h", true, true));
            hist.refreshChart();
            hist.setSelection(1, 1);
            hist.ShowSelection = true;
            // Before InitSelectionPanel the selection is drawn as a box object starting at x = 1.
            Assert.Contains(hist.GraphPane.GraphObjList, o => o is BoxObj && o.Location.X == 1);
            // After InitSelectionPanel the drag area is the plot area, top above bottom.
            hist.InitSelectionPanel();
            hist.setSelection(1, 1);
            var panel = hist.Controls.OfType<SelectionPanel>().Single();
            // Reads the private int bounds of the selection panel by field name.
            Func<string, int> bound = n => (int)typeof(SelectionPanel).GetField(n, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(panel);
            // minY must lie between the plot area's top and maxY.
            Assert.InRange(bound("minY"), (int)hist.GraphPane.Chart.Rect.Top, bound("maxY"));
        }

        [Fact]
        public void BinStrategies_OnKnownData()
        {
            double[] data = { 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            // ceil(log2 n) + 1; Doane adds log2(1 + |skewness| / sg1), 0 for symmetric data.
            Assert.Equal(8, new SturgesBinStrategy().getAppropriateBinNr(new double[100]));
            // For 9 values: log2 9 = 3.17, rounded up to 4, plus 1 gives 5.
            Assert.Equal(5, new SturgesBinStrategy().getAppropriateBinNr(data));
            // For Doane, 1 + 3.17 + 0 = 4.17, and the expected 4 shows this is not rounded up.
            Assert.Equal(4, new DoanesBinStrategy().getAppropriateBinNr(data));
            // IQR 4 (quartiles 3 and 7): width 2*4/9^(1/3) = 3.85 over a range of 8.
            Assert.Equal(3, new FreedmanDiaconisBinStrategy().getAppropriateBinNr(data));
            // Same range, width 4/9^(1/3) = 1.92.
            Assert.Equal(5, new OMBQuantileHistogramBinStrategy().getAppropriateBinNr(data));
            // An outlier (100) widens Freedman-Diaconis' range to 99, but OMB keeps the range
            // inside the fences (1..9): IQR 4.5, widths 4.18 and 2.09.
            double[] outlier = data.Concat(new double[] { 100 }).ToArray();
            // 99 / 4.18 = 23.7, rounded up to 24.
            Assert.Equal(24, new FreedmanDiaconisBinStrategy().getAppropriateBinNr(outlier));
            // 8 / 2.09 = 3.83, rounded up to 4.
            Assert.Equal(4, new OMBQuantileHistogramBinStrategy().getAppropriateBinNr(outlier));
            // A fixed strategy returns its given count whatever the data.
            Assert.Equal(7, new FixedBinStrategy(7).getAppropriateBinNr(data));
        }

        [Fact]
        public void HistogramMaster_FindsHistogramValueMembersAndSavesPdf()
        {
            // Forty entries with masses 500..539 and groups that alternate between even and odd.
            var entries = Enumerable.Range(0, 40).Select(i => (object)new ChartTestEntry(500 + i, i % 2 == 0 ? "even" : "odd")).ToList();
            var master = Own(new HistogramMasterPanel(entries, SoftwareVersionType.ECM_Ultimate));
            var built = new List<HistogramData>();
            // Each generated histogram's data is collected in order, so built[0] is Score and
            // built[1] is Mass.
            master.HistogramGenerated += (s, e) => built.Add(e.Data);
            master.loadData();
            Assert.Equal(new[] { "Score", "Mass" }, built.Select(d => d.Title));
            Assert.Equal(20, built[1].ClassValues["odd"].Count);
            Assert.Equal(new[] { "even", "odd" }, built[0].ClassValues.Keys.OrderBy(k => k));

            string pdf = Temp(".pdf");
            master.save(pdf);
            // Two histograms were built, and the saved PDF is expected to have two pages.
            Assert.Equal(2, PdfSharp.Pdf.IO.PdfReader.Open(pdf, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import).PageCount);
            File.Delete(pdf);

            // No entries: nothing to chart, and the load still finishes.
            var empty = Own(new HistogramMasterPanel(new List<object>(), SoftwareVersionType.ECM_Ultimate));
            empty.loadData();
            // A table layout is still added, holding no histogram panels.
            Assert.Contains(empty.Controls.OfType<TableLayoutPanel>(), t => t.Controls.OfType<HistogramPanel>().Count() == 0);
        }

        [Fact]
        public void BoxPlot_BoxStatistics()
        {
            var entry = new BoxPlotDataEntry(new double[] { 30, 1, 2, 3, 4, 5, 6, 7, 8, 9 }, "first");
            // Sorted, the data are 1..9 and 30. The box statistics are Q1 3, median 6, Q3 8 and
            // whiskers 1 and 9, so 30 falls outside the whiskers.
            Assert.Equal(new double[] { 3, 6, 8, 1, 9 }, new[] { entry.Q1(), entry.Median(), entry.Q3(), entry.getLowerWhiskers(), entry.getUpperWhiskers() });
            Assert.Equal(new double[] { 30 }, entry.getMaxValues());

            var chart = Own(new BoxPlotPanel());
            chart.addChartData(entry);
            chart.refreshChart();
            var box = chart.GraphPane.GraphObjList.OfType<BoxObj>().Single();
            // The box's top is at Q3 = 8 and its height is Q3 - Q1 = 5.
            Assert.Equal(8, box.Location.Y);
            Assert.Equal(5, box.Location.Height);
            // The box lies behind the mean marker curve, so the marker shows.
            Assert.Equal(ZOrder.E_BehindCurves, box.ZOrder);
            // The first curve holds the mean marker: (75) / 10 = 7.5.
            Assert.Equal(7.5, chart.GraphPane.CurveList[0][0].Y);
            // Values outside the whiskers are drawn as "o" text at their own y, here 30.
            Assert.Contains(chart.GraphPane.GraphObjList.OfType<TextObj>(), t => t.Text == "o" && t.Location.Y == 30);
        }

        [Fact]
        public void Volcano_CandidatesAndThresholdLines()
        {
            var chart = Own(new VolcanoPlotPanel(1, 0.01));
            chart.setData(new double[] { -3, -0.5, 2, 2.5, 0.1 }, new double[] { 0.001, 0.5, 0.0001, 0.3, 0.001 }, new[] { "a", "b", "c", "d", "e" });
            // With fold-change threshold 1 and p threshold 0.01, only a (-3, 0.001) and c (2,
            // 0.0001) pass both; b, d and e each fail one test.
            Assert.Equal(new double[] { -3, 2 }, Enumerable.Range(0, 2).Select(i => chart.GraphPane.CurveList["Candidates"][i].X));
            var lines = chart.GraphPane.GraphObjList.OfType<LineObj>().ToList();
            // The fold-change lines are vertical at ±1, placed in x scale units and y chart
            // fractions.
            Assert.Equal(new double[] { -1, 1 }, lines.Where(l => l.Location.CoordinateFrame == CoordType.XScaleYChartFraction).Select(l => l.Location.X));
            var pLine = lines.Single(l => l.Location.CoordinateFrame == CoordType.XChartFractionYScale);
            // The p line sits at -log10(0.01) = 2 in y scale units.
            Assert.Equal(2, pLine.Location.Y, 6);
            // Only candidates are labelled, each with two leading spaces.
            Assert.Equal(new[] { "  a", "  c" }, chart.GraphPane.GraphObjList.OfType<TextObj>().Select(t => t.Text));

            // A fold-change drag out to 2 reaches the subscriber once and sets the threshold.
            int calls = 0;
            chart.FilterChanged += (s, e) => calls++;
            // Reads the private selection panel so a drag can be simulated in pixels.
            var selection = (SelectionPanel)typeof(VolcanoPlotPanel).GetField("selectionPanel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(chart);
            selection.setSelection(new Rectangle(chart.getX(-2), 0, chart.getX(2) - chart.getX(-2), 0), true, AdjustmentMode.X_Axis);
            selection.confirm();
            Assert.Equal(1, calls);
            // Pixel rounding in getX can move the edge a little, so a range around 2 is accepted.
            Assert.InRange(chart.FoldChangeFilter, 1.9, 2.1);

            // The overlay shows the chart behind its box from the first setSelection on.
            selection.setSelection(new Rectangle(chart.getX(-2), 0, chart.getX(2) - chart.getX(-2), 0), true, AdjustmentMode.X_Axis);
            selection.Visible = true;
            using (var bmp = new Bitmap(selection.Width, selection.Height))
            {
                selection.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
                // The centre pixel must be fully opaque, meaning the chart is drawn behind the
                // box.
                Assert.Equal(255, bmp.GetPixel(bmp.Width / 2, bmp.Height / 2).A);
            }

            // Hovering a point past the end of a short label array shows the point's values.
            chart.setFilter(0.01, 1);
            // Two points but one label, so point 1 has no label of its own.
            chart.setData(new double[] { -3, 2 }, new double[] { 0.001, 0.0001 }, new[] { "a" });
            var header = typeof(VolcanoPlotPanel).GetMethod("getDataPointHoverHeader", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // Calls the private hover-header method for the unlabelled point; it must return the
            // curve's name.
            Assert.Equal("Candidates", header.Invoke(chart, new object[] { chart.GraphPane.CurveList["Candidates"], 1 }));
        }

        [Fact]
        public void ChartContainers_MasterLegendGradientFrame()
        {
            var a = Own(new LineChartPanel());
            a.addData(Line(X, "a"));
            var b = Own(new LineChartPanel());
            b.addData(Line(X, "b"));
            var master = Own(new MasterChartPanel(2));
            master.addData(a);
            master.addData(b);
            master.initialize();
            // The master pane holds the two child panes in the order they were added.
            Assert.Equal(new[] { a.GraphPane, b.GraphPane }, master.getGraphControl().MasterPane.PaneList);
            // The panes are stacked so that b's top is at or below a's bottom.
            Assert.True(b.GraphPane.Rect.Top >= a.GraphPane.Rect.Bottom);

            var legend = Own(a.GetCustomZedGraphLegend());
            // The first label sits inside the legend's first child control.
            var item = (RadLabel)legend.Controls[0].Controls[0];
            Assert.Equal("a", item.Text);
            // A line curve gets a line image: its styled line across the middle, the unfilled
            // line's fill rows empty.
            var image = (Bitmap)item.Image;
            // Column 15 at mid-height must have exactly the curve's line colour.
            Assert.Equal(((LineItem)a.GraphPane.CurveList[0]).Line.Color.ToArgb(), image.GetPixel(15, image.Height / 2).ToArgb());
            Assert.Equal(0, image.GetPixel(15, 1).A);
            // A refresh replaces the labels and disposes the old ones.
            a.refreshCustomLegend();
            Assert.True(item.IsDisposed);

            var gradient = Own(new ColorGradientLegendPanel(new ColorBlender(Color.Blue, Color.Red)) { Size = new Size(120, 40) });
            using (var bmp = new Bitmap(120, 40))
            {
                gradient.DrawToBitmap(bmp, new Rectangle(0, 0, 120, 40));
                Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(10, 10).ToArgb());
                // The left end of the blue-to-red gradient is pure blue, and near the right end
                // red dominates.
                Assert.True(bmp.GetPixel(108, 10).R > 200);
            }

            var frame = Own(ChartLib.Controller.ChartController.getInstance().buildLineChartFrame());
            frame.addData(Line(X, "f"));
            // Data given to the frame reach the line chart that is its first control.
            Assert.Equal(1, ((LineChartPanel)frame.Controls[0]).GraphPane.CurveList.Count);
            var page = Own(new LineChartTabPage("t", "x", "y"));
            // The tab page's first control is its Chart.
            Assert.Same(page.Chart, page.Controls[0]);
        }

        [Fact]
        public void Export_PngSizePdfPagesAndSizeLimit()
        {
            var chart = Own(new LineChartPanel());
            chart.addData(Line(X, "a"));
            string png = Temp(".png");
            ImageExportPanel.getPlotAsImage(chart.GraphPane, 640, 480).Save(png, System.Drawing.Imaging.ImageFormat.Png);
            // Image.FromFile keeps the file open until disposed, so the using block must end
            // before the delete.
            using (var img = Image.FromFile(png)) Assert.Equal(new Size(640, 480), img.Size);
            File.Delete(png);

            var pdf = new PDFBuilder("t", "me");
            pdf.setPageSize(400, 300);
            pdf.add(chart);
            pdf.add(new[] { chart.GraphPane });
            string file = Temp(".pdf");
            pdf.build(file);
            var doc = PdfSharp.Pdf.IO.PdfReader.Open(file, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import);
            // Each add call gives one page, whether it gets a panel or an array of panes.
            Assert.Equal(2, doc.PageCount);
            // The page width equals the width given to setPageSize, in points.
            Assert.Equal(400, doc.Pages[0].Width.Point);
            File.Delete(file);

            using (var panel = new ImageExportPanel(chart.GraphControl, "name"))
            {
                var width = (TextBox)typeof(ImageExportPanel).GetField("widthTextBox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(panel);
                width.Text = "1200";
                width.Text = "20000";
                width.Text = "0";
                // 1200 is accepted, while 20000 and 0 are rejected, so the text is left at 1200.
                Assert.Equal("1200", width.Text);
            }
        }

        [Fact]
        public void PlottingFramework_StackedPlottableInGuiPlottingPanel()
        {
            var plottable = new ChartTestStackedPlottable();
            var gui = Own(new GuiTemplates.GuiPlottingPanel(SoftwareVersionType.NONE, Orientation.Horizontal));
            gui.addNewContextDropDownMenu<RadTreeNode>("Charts").AddItem(plottable);
            // Selecting a node makes the plottable process it: its text "b" becomes the second
            // category, and the chart is placed in a parent.
            gui.setSelection(new RadTreeNode("b"));
            var chart = plottable.Chart;
            Assert.NotNull(chart.Parent);
            Assert.Equal("Stacked", chart.getTitle());
            Assert.Equal(new[] { "a", "b" }, chart.GraphPane.XAxis.Scale.TextLabels);
            // Relative stacked bars: every stack is scaled to 100 percent.
            Assert.Equal(BarType.PercentStack, chart.BarSettings.Type);
            // With 1 + 3 and 3 + 1, each stack becomes 25% + 75% = 100.
            Assert.Equal(new double[] { 100, 100 }, StackTotals(chart.GraphPane, 2), new DoubleComparer());
        }

        /// <summary>
        /// Compares doubles within 1e-6 for Assert.Equal on sequences.
        /// </summary>
        class DoubleComparer : IEqualityComparer<double>
        {
            public bool Equals(double a, double b) { return Math.Abs(a - b) < 1e-6; }
            /// <summary>
            /// A constant hash puts all values in one bucket, so near-equal values are never split
            /// by different hashes and Equals alone decides.
            /// </summary>
            public int GetHashCode(double d) { return 0; }
        }
    }
}
