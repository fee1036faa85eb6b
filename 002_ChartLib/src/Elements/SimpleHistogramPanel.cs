/*
 * Draws one or more one-dimensional data sets as a ZedGraph histogram in a Windows Forms panel,
 * with an optional selection box along the x axis. Data sets are gathered in chartData.
 * refreshChart bins every set over one shared value range, using a bucket count taken from the bin
 * strategy and the minimum bin number. processDataSet then turns each set's bins into a filled
 * step curve, either narrow side-by-side bars (shifted) or full-width overlapping bars, scaled to
 * a density or left as raw counts. The selection features work only after InitSelectionPanel has
 * created the overlay SelectionPanel. A drag on that overlay is converted back to axis values,
 * stored in the five-point selection rectangle, raised as SelectionChanged and redrawn.
 */
using ChartLib.Elements.Histograms;
using GuiTemplates;
using GuiTemplates.Coloring;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using ZedGraph;

namespace ChartLib.Elements {
    /// <summary>
    /// Copy and simplification of <see cref="HistogramPanel"/>
    /// </summary>
    public class SimpleHistogramPanel : AFramedChartPanel {

        #region Fields

        /// <summary>
        /// When true, each bin is split into one narrow bar per data set; when false, every set
        /// draws full-width bars over the same bin. The constructor always overwrites this value.
        /// </summary>
        private bool shifted = true;
        /// <summary>
        /// When true, bar heights are divided by the set's total count and the bin width, so a
        /// set's bar areas add up to 1; when false, heights are raw counts.
        /// </summary>
        private bool homogenize = true;

        protected List<DataSet1D> chartData = new List<DataSet1D>();
        /// <summary>
        /// Lower bound on the bucket count; refreshChart uses the larger of this and the strategy's
        /// largest recommendation.
        /// </summary>
        private int minBinNumber;
        private AHistogramBinStrategy binStrategy = new OMBQuantileHistogramBinStrategy();
        /// <summary>
        /// Extra context-menu entries, listed after the shifted toggle by
        /// getDerivedPlotSpecificMenuItems.
        /// </summary>
        private List<ToolStripItem> customMenuItems = new List<ToolStripItem>();

        protected ToolStripMenuItem shiftedItem = new ToolStripMenuItem();
        public ColorGenerator colorGenerator = new ColorGenerator();

        /// <summary>
        /// Closed rectangle in data coordinates: row 0 holds x and row 1 holds y for five corners,
        /// the fifth repeating the first. setSelection, getSelection, the mouse handler and
        /// refreshChart all read or write these points.
        /// </summary>
        protected DataSet selection = new DataSet(new double[5], new double[5], "", true, true, TemplateColors.TELVOTRO_GREEN, DashStyle.Solid, null, 7.2f, SymbolType.None);
        /// <summary>
        /// Shared by every instance; when set, refreshChart writes the bucket count into the
        /// chart's upper left corner.
        /// </summary>
        public static bool SHOW_NR_OF_BUCKETS_IN_PLOT = false;

        #endregion

        #region Get-/Setters

        public AHistogramBinStrategy BinStrategy {
            get { return binStrategy; }
            set { binStrategy = value; }
        }

        public int MinimumNrOfBins {
            set { minBinNumber = value; }
            get { return minBinNumber; }
        }

        /// <summary>
        /// Setting this redraws the whole chart through refreshChart, but only once a graph pane
        /// exists.
        /// </summary>
        public bool ShowSelection {
            set {
                if (selection != null) {
                    selection.visible = value;
                    if (graphPane != null) refreshChart();
                }
            }
            get {
                return selection != null && selection.visible;
            }
        }

        #endregion

        #region Selection Subsystem

        public event ChartSelectionChangedEventHandler SelectionChanged;
        private SelectionPanel selectionPanel;
        protected bool allowManualSelection;
        /// <summary>
        /// Must run before setSelection or the hover behaviour are used, since both dereference
        /// selectionPanel. The unsubscribe before each subscribe keeps the selection and resize
        /// handlers from being attached twice. Assigning ShowSelection here also triggers a full
        /// refreshChart.
        /// </summary>
        public void InitSelectionPanel() {
            allowManualSelection = true;
            selectionPanel = new SelectionPanel();
            selectionPanel.Visible = false;
            selectionPanel.Dock = DockStyle.Fill;

            graphControl.MouseMove += LineChartPanel_MouseMove;

            ShowSelection = false;
            base.Controls.Add(selectionPanel);
            selectionPanel.BringToFront();
            selectionPanel.SelectionChanged -= selectionPanel_SelectionChanged;
            selectionPanel.SelectionChanged += selectionPanel_SelectionChanged;
            Resize -= LineChartPanel_Resize;
            Resize += LineChartPanel_Resize;
        }

        /// <summary>
        /// Only the left and right pixel edges of the dragged rectangle matter; each is mapped back
        /// to an x-axis value, and the y result is discarded.
        /// </summary>
        private void selectionPanel_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            Rectangle selection = e.selection;
            double from, to, dont_care;
            graphPane.ReverseTransform(new PointF(selection.X, selection.Y), out from, out dont_care);
            graphPane.ReverseTransform(new PointF(selection.X + selection.Width, selection.Y), out to, out dont_care);

            setSelection((float)from, (float)(to - from));
            OnSelectionChanged(new ChartSelectionChangedEventArgs(from, to));
            refreshChart();
        }

        /// <summary>
        /// AxisChange runs first so that the Y scale limits copied into the rectangle are current.
        /// The rectangle spans the full current Y range: x, x, x+width, x+width, x, paired with
        /// Ymin, Ymax, Ymax, Ymin, Ymin. Y auto-scaling is then switched off so the box and axis
        /// stay in step. Finally the overlay is bounded to the plot area in pixels.
        /// </summary>
        public virtual void setSelection(float x, float width) {
            graphControl.AxisChange();
            this.selection.dataPoints[0, 0] = x;
            this.selection.dataPoints[0, 1] = x;
            this.selection.dataPoints[0, 2] = x + width;
            this.selection.dataPoints[0, 3] = x + width;
            this.selection.dataPoints[0, 4] = this.selection.dataPoints[0, 0];

            this.selection.dataPoints[1, 0] = (float)graphPane.YAxis.Scale.Min;
            this.selection.dataPoints[1, 1] = (float)graphPane.YAxis.Scale.Max;
            this.selection.dataPoints[1, 2] = (float)graphPane.YAxis.Scale.Max;
            this.selection.dataPoints[1, 3] = (float)graphPane.YAxis.Scale.Min;
            this.selection.dataPoints[1, 4] = this.selection.dataPoints[1, 0];

            graphPane.YAxis.Scale.MaxAuto = false;
            graphPane.YAxis.Scale.MinAuto = false;

            PointF minP = graphPane.GeneralTransform(graphPane.XAxis.Scale.Min, graphPane.Y2Axis.Scale.Min, CoordType.AxisXY2Scale);
            PointF maxP = graphPane.GeneralTransform(graphPane.XAxis.Scale.Max, graphPane.Y2Axis.Scale.Max, CoordType.AxisXY2Scale);
            selectionPanel.setBoundries((int)minP.X, (int)maxP.Y - 1, (int)maxP.X, (int)minP.Y - 1);
        }

        protected virtual void OnSelectionChanged(ChartSelectionChangedEventArgs e) {
            if (SelectionChanged != null)
                SelectionChanged.Invoke(this, e);
        }

        /// <summary>
        /// Reacts only while no mouse button is held. The pointer counts as on an edge within 7
        /// pixels either side of the selection's left or right x. The vertical test relies on pixel
        /// y growing downwards: xLeft.Y is the bottom of the plot (Y min) and xRight.Y is the top
        /// (Y max). If the overlay is still hidden, adjust then shows it over the current
        /// selection.
        /// </summary>
        private void LineChartPanel_MouseMove(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.None && allowManualSelection && ShowSelection) {
                PointF xLeft = graphPane.GeneralTransform(selection.dataPoints[0, 0], graphPane.YAxis.Scale.Min, CoordType.AxisXYScale);
                PointF xRight = graphPane.GeneralTransform(selection.dataPoints[0, 2], graphPane.YAxis.Scale.Max, CoordType.AxisXYScale);
                if ((e.X >= xLeft.X - 7 && e.X <= xLeft.X + 7) || (e.X >= xRight.X - 7 && e.X <= xRight.X + 7)) {
                    if (e.Y <= xLeft.Y && e.Y >= xRight.Y && !selectionPanel.Visible) {
                        adjust(selection.dataPoints[0, 0], selection.dataPoints[0, 2]);
                    }
                }
            }
        }

        /// <summary>
        /// Width is the right edge (corner 2) minus the left edge (corner 0).
        /// </summary>
        public void getSelection(out float x, out float width) {
            x = (float)selection.dataPoints[0, 0];
            width = (float)selection.dataPoints[0, 2] - x;
        }

        /// <summary>
        /// Refreshes the overlay bounds before placing the selection, so the pixel positions match
        /// the current plot area. The rectangle has height 0 because AdjustmentMode.X_Axis
        /// restricts it to horizontal extent.
        /// </summary>
        private void adjust(double x1, double x2) {
            int pixel_x1 = getX(x1);
            int pixel_x2 = getX(x2);
            LineChartPanel_Resize(this, null);
            selectionPanel.setSelection(new Rectangle(pixel_x1, 0, pixel_x2 - pixel_x1, 0), false, AdjustmentMode.X_Axis);
            selectionPanel.Visible = true;
        }

        /// <summary>
        /// Maps against the primary Y axis; the y argument 0 does not change the returned x.
        /// </summary>
        public int getX(double x) {
            return (int)graphPane.GeneralTransform(x, 0, CoordType.AxisXYScale).X;
        }

        /// <summary>
        /// Maps against the Y2 axis, unlike getX, which uses the primary Y axis.
        /// </summary>
        public int getY(double y) {
            return (int)graphPane.GeneralTransform(0, y, CoordType.AxisXY2Scale).Y;
        }

        /// <summary>
        /// Keeps the overlay limited to the plot rectangle: minP is the pixel of the lower left
        /// axis corner and maxP the upper right, so maxP.Y is the top and minP.Y the bottom.
        /// </summary>
        public void LineChartPanel_Resize(object sender, EventArgs e) {
            PointF minP = graphPane.GeneralTransform(graphPane.XAxis.Scale.Min, graphPane.Y2Axis.Scale.Min, CoordType.AxisXY2Scale);
            PointF maxP = graphPane.GeneralTransform(graphPane.XAxis.Scale.Max, graphPane.Y2Axis.Scale.Max, CoordType.AxisXY2Scale);
            selectionPanel.setBoundries((int)minP.X, (int)maxP.Y - 1, (int)maxP.X, (int)minP.Y - 1);
        }

        #endregion

        /// <summary>
        /// A zero zoom step fraction turns off wheel zooming steps. The Y label is chosen from
        /// homogenize once here.
        /// </summary>
        public SimpleHistogramPanel(bool shifted = false, bool homogenize = true) : base(null) {
            this.shifted = shifted;
            this.homogenize = homogenize;
            // The selection box stays hidden until ShowSelection turns it on.
            selection.visible = false;
            setFontSize(12);
            graphControl.ZoomStepFraction = 0;
            shiftedItem.Text = "Use Shifted Bins";
            shiftedItem.Click += shiftedItem_Click;
            setYLabel(this.homogenize ? "Frequency" : "Counts");
        }

        public bool Homogenize {
            get { return homogenize; }
            set { homogenize = value; }
        }

        public ColorGenerator ColorGenerator {
            set { colorGenerator = value; }
        }

        public event HistogramBuiltHandler HistogramBuilt;
        public event HistogramBuiltHandler HistogramBuilding;

        #region rendering

        /// <summary>
        /// Flipping the mode rebuilds every curve and then resets the axes to the new default zoom.
        /// </summary>
        private void shiftedItem_Click(object sender, EventArgs e) {
            this.shifted = !this.shifted;
            shiftedItem.Checked = this.shifted;
            refreshChart();
            resetAxis(false);
        }

        /// <summary>
        /// Syncs the check mark with the current mode each time the menu is built, because shifted
        /// can also be set from the constructor.
        /// </summary>
        protected override List<ToolStripItem> getDerivedPlotSpecificMenuItems() {
            List<ToolStripItem> returnList = new List<ToolStripItem>();
            shiftedItem.Checked = this.shifted;
            returnList.Add(shiftedItem);
            returnList.AddRange(customMenuItems);
            return returnList;
        }

        /// <summary>
        /// Replaces earlier custom items; null leaves the list empty.
        /// </summary>
        public void setCustomMenuStripItems(IEnumerable<ToolStripItem> items) {
            customMenuItems.Clear();
            if (items != null)
                customMenuItems.AddRange(items);
        }

        public object Root { get; set; }

        public object GroupKey { get; set; }

        #endregion

        public override GraphPane getGraphPane() {
            return this.graphPane;
        }

        public ZedGraphControl getGraphControl() {
            return this.graphControl;
        }

        protected override void initGraphPane() {
            base.initGraphPane();
            this.graphPane.IsFontsScaled = false;
        }

        /// <summary>
        /// Adds a dataset to the histogram
        /// </summary>
        /// <param name="data">A set of data points</param>
        public void addData(DataSet1D data) {
            chartData.Add(data);
        }

        /// <summary>
        /// Adds an array of data sets to the histogram
        /// </summary>
        /// <param name="data">A set of data points</param>
        public void addData(DataSet1D[] data) {
            chartData.AddRange(data);
        }

        /// <summary>
        /// Exceptions during cleanup are swallowed, so a failure in an earlier step also skips
        /// base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing) {
            try {
                this.chartData.Clear();
                this.graphPane.CurveList.Clear();
                this.graphControl.Dispose();
                base.Dispose(disposing);
            } catch { }
        }

        /// <summary>
        /// Rebuilds all curves and graph objects from chartData. The first pass visits only
        /// non-empty sets to find the shared min and max, the largest recommended bin count and
        /// each set's color. Chosen colors are written back into userColor, so later refreshes keep
        /// them. With no data, min stays above max, which the width rule below handles.
        /// </summary>
        public override void refreshChart() {

            this.graphPane.CurveList.Clear();
            //find number of bins of data with most bins
            int maxBins = 0;
            double max = double.MinValue;
            double min = double.MaxValue;
            List<double> data = new List<double>();

            Color[] autoColors = colorGenerator.getColors(chartData.Count(), 255);

            int autoColorCounter = 0;
            foreach (DataSet1D set in chartData.Where(x => x.dataPoints.Length > 0)) {
                data.AddRange(set.dataPoints);

                maxBins = Math.Max(maxBins, binStrategy.getAppropriateBinNr(set.dataPoints));
                max = Math.Max(max, set.dataPoints.Max());
                min = Math.Min(min, set.dataPoints.Min());
                Color autoColor = set.userColor.HasValue ? set.userColor.Value : autoColors[autoColorCounter++];

                set.userColor = autoColor;
            }

            // For example, data from 0 to 10 with 5 buckets gives stepWidth 2; with two data sets
            // in shifted mode each bar is 1 wide.
            int nrOfBuckets = Math.Max(this.minBinNumber, maxBins);
            // Data of a single value has no range, so its bins get a width of 1.
            double stepWidth = max > min ? (max - min) / (nrOfBuckets) : 1;
            double drawingWidth = shifted ? stepWidth / chartData.Count : stepWidth;

            this.graphPane.GraphObjList.Clear();
            if (SHOW_NR_OF_BUCKETS_IN_PLOT)
                addTextItem("Nr of Buckets: " + nrOfBuckets, 0.025, 0.075, CoordType.ChartFraction, Color.Gray, 11, true, AlignH.Left, AlignV.Center);
            // Counts from 1 and goes up once per data set; because sets are visited in reverse,
            // the last set gets the leftmost sub-bar in each bin.
            int drawingPosition = 1;

            // Fires before any curve is added for this refresh, while HistogramBuilt fires after
            // all of them.
            if (HistogramBuilding != null)
                HistogramBuilding.Invoke(this, new HistogramBuiltEventArgs(graphPane, chartData, homogenize));
            //group bins
            for (int i = chartData.Count - 1; i >= 0; i--) {
                DataSet1D dataset = chartData[i];
                double[,] bins = new double[2, nrOfBuckets];
                int counter = 0; //the sum of bins in the specified bin range
                int binPosition = 1; //the position of the bin that is currently filling (used for the end of data storage)
                // In shifted mode this is the centre of this set's sub-bar in the first bin: with
                // min 0, drawingWidth 1 and drawingPosition 2 it is 1.5, and processDataSet draws
                // the bar from 1 to 2.
                double stepCounter = (min + (drawingWidth * drawingPosition - drawingWidth / 2)); //the starting position of the current bin
                // Unshifted bars are drawn from their left edge, so the first bin starts exactly
                // at min.
                if (!shifted)
                    stepCounter = min; //set first bin position to starting position

                // The bin index only moves forward, so the counts are only right when dataPoints
                // is in ascending order. A value that falls exactly on a border goes into the
                // lower bin: with min 0 and stepWidth 2, 2.0 lands in the first bin and 2.1 in the
                // second. The last bin's border is max + 1, so the largest value always fits.
                for (int j = 0; j < dataset.dataPoints.Length; j++) {
                    // the upper border of the bin filling currently
                    double upperBinBorder = binPosition == bins.GetLength(1) ? max + 1 : min + binPosition * stepWidth;

                    // Skipping past bins that no point reaches stores them with a count of 0, and
                    // the bar position still advances by one stepWidth per bin.
                    while (dataset.dataPoints[j] > upperBinBorder) {
                        //finish current bin
                        bins[0, binPosition - 1] = stepCounter; //drawing position of bin
                        bins[1, binPosition - 1] = counter;
                        counter = 0;
                        binPosition++;
                        upperBinBorder = min + binPosition * stepWidth;
                        //enormously important to make results comparable to OMB results, OMB results tend to favor lower values
                        if (binPosition == bins.GetLength(1)) {
                            upperBinBorder = max + 1;
                        }
                        //move stepCounter to next bin start
                        stepCounter += stepWidth;
                    }

                    if (dataset.dataPoints[j] <= upperBinBorder)
                        counter++;
                }
                // Stores the bin that was filling when the data ran out; bins after it keep their
                // zero defaults.
                if (binPosition <= bins.GetLength(1)) {
                    bins[0, binPosition - 1] = stepCounter;
                    bins[1, binPosition - 1] = counter;
                }

                // Empty data sets took no color above, so they take the next unused one here.
                Color binSetLineColor = dataset.userColor ?? autoColors[autoColorCounter++];
                // Overlapping bars get a lower alpha (160) than side-by-side ones (200), so
                // stacked sets remain visible through each other.
                processDataSet(bins, drawingWidth, stepWidth, dataset.label, binSetLineColor, dataset.dashStyle, shifted ? 200 : 160);
                drawingPosition += 1;
            }

            // Re-fits the box's y corners to the current scale. The drawn box uses x in data units
            // and y as a fraction of the chart from 0 to 1, so it always spans the full plot
            // height. It sits behind the curves with a dashed border and a faint fill.
            if (ShowSelection) {
                selection.dataPoints[1, 0] = (float)graphPane.YAxis.Scale.Min;
                selection.dataPoints[1, 1] = (float)graphPane.YAxis.Scale.Max;
                selection.dataPoints[1, 2] = (float)graphPane.YAxis.Scale.Max;
                selection.dataPoints[1, 3] = (float)graphPane.YAxis.Scale.Min;
                selection.dataPoints[1, 4] = this.selection.dataPoints[1, 0];
                graphPane.YAxis.Scale.MaxAuto = false;
                graphPane.YAxis.Scale.MinAuto = false;
                BoxObj selectionBox = new BoxObj(selection.dataPoints[0, 0], 0, selection.dataPoints[0, 2] - selection.dataPoints[0, 0], 1, TemplateColors.TELVOTRO_GREEN, Color.FromArgb(13, TemplateColors.TELVOTRO_GREEN));
                selectionBox.Border.Style = DashStyle.Dash;
                selectionBox.Location.CoordinateFrame = CoordType.XScaleYChartFraction;
                selectionBox.IsClippedToChartRect = true;
                selectionBox.ZOrder = ZOrder.E_BehindCurves;
                graphPane.GraphObjList.Add(selectionBox);
            }

            // The default zoom leaves one bin width of margin on each side of the data range; with
            // no data there is none.
            DefaultZoomLevel = data.Count > 0 ? new ZoomSetting(min - stepWidth, max + stepWidth) : null;
            if (HistogramBuilt != null)
                HistogramBuilt.Invoke(this, new HistogramBuiltEventArgs(graphPane, chartData, homogenize));
            renderEventTags();
            resetAxis(false);
        }

        /// <summary>
        /// Gathers the inline labels of every data set into one local list.
        /// </summary>
        private void renderEventTags() {
            List<string> allTags = new List<string>();
            foreach (DataSet1D x in this.chartData) {
                if (x.inlineLabels != null) {
                    allTags.AddRange(x.inlineLabels);
                }
            }
        }

        /// <summary>
        /// Draws the distribution of one bin set
        /// </summary>
        /// <param name="data">The data points</param>
        /// <param name="drawingWidth">Width of one bar</param>
        /// <param name="stepWidth">Width of one bin</param>
        /// <param name="label">Data set label</param>
        /// <param name="lineColor">The color to be used for drawing the line of one bar</param>
        /// <param name="lineStyle">The style of the border line</param>
        /// <param name="alpha">The transparency of the enclosed color</param>
        protected virtual void processDataSet(double[,] data, double drawingWidth, double stepWidth, string label, Color lineColor, DashStyle lineStyle = DashStyle.Solid, int alpha = 200) {

            // Each bar adds four points, base, top, top, base, so the line drops back to zero
            // between bars. The fill under the line then forms the bars.
            PointPairList l = new PointPairList();

            double total = 0;
            for (int i = 0; i < data.GetLength(1); i++) total += data[1, i];
            for (int i = 0; i < data.GetLength(1); i++) {
                // With homogenize, a bin of 3 out of 10 points and stepWidth 2 gives a height of 3
                // / 10 / 2 = 0.15.
                double y = homogenize ? data[1, i] / total / stepWidth : data[1, i];
                // Shifted positions are bar centres, so the bar extends half a drawingWidth to
                // each side. Unshifted positions are left edges.
                if (shifted) {
                    l.Add(data[0, i] - (drawingWidth / 2), 0);
                    l.Add(data[0, i] - (drawingWidth / 2), y);
                    l.Add(data[0, i] + (drawingWidth / 2), y);
                    l.Add(data[0, i] + (drawingWidth / 2), 0);
                } else {
                    l.Add(data[0, i], 0);
                    l.Add(data[0, i], y);
                    l.Add(data[0, i] + drawingWidth, y);
                    l.Add(data[0, i] + drawingWidth, 0);
                }
            }
            // The outline is always black; the set's color is used only for the fill, with the
            // given alpha.
            LineItem curve = this.graphPane.AddCurve(label, l, System.Drawing.Color.Black, SymbolType.None);
            curve.Line.IsAntiAlias = false;
            curve.Line.Style = lineStyle;
            curve.Color = Color.Black;
            curve.Symbol.Fill = new Fill(lineColor);
            curve.Line.Fill = new Fill(Color.FromArgb(alpha, lineColor));
        }

        /// <summary>
        /// Removes the data and curves, but leaves graph objects such as the selection box until
        /// the next refreshChart.
        /// </summary>
        public void clear() {
            this.chartData.Clear();
            this.graphPane.CurveList.Clear();
            repaintMe();
        }

        /// <summary>
        /// Control.Refresh invalidates the control and redraws it right away.
        /// </summary>
        public void repaintMe() {
            Refresh();
        }

    }
}
