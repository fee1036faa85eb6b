/*
 * Box-plot chart panel: callers add valid entries, and each refreshChart rebuilds the ZedGraph
 * pane from them. For each entry, processDataSet adds graph objects (hidden box and median
 * objects, a dashed whisker line, whisker ticks and outlier marks) and returns a BoxPlotItem whose
 * annotation serves as tooltip text. refreshChart then draws a grey band between the Q3 and Q1
 * points, a black median line and, when every entry has a mean, red mean diamonds. The extent
 * fields are shared by both methods, reset at each refresh and finally passed to framePlot. The
 * log flag, set through the property or the optional menu item, decides whether values are taken
 * in log10.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using ChartLib.Elements;
using EnvironmentVariables;
using GuiTemplates;
using GuiTemplates.Coloring;
using ZedGraph;

namespace ChartLib.Elements.BoxPlot
{
    public class SimpleBoxPlotPanel : AFramedChartPanel
    {
        protected List<SimpleBoxPlotDataEntry> chartData = new List<SimpleBoxPlotDataEntry>();
        /// <summary>
        /// This item is in the plot menu only while the log toggle is allowed, and its check mark
        /// mirrors useLogScale.
        /// </summary>
        protected ToolStripMenuItem useLogScaleItem = new ToolStripMenuItem("Use Log Scale");
        private bool useLogScale;
        /// <summary>
        /// Holds one item per entry in insertion order; each refreshChart rebuilds it, and
        /// getToolTipForIndex reads from it.
        /// </summary>
        private BoxPlotItem[] plotObjects;

        private List<ToolStripItem> customMenuItems = new List<ToolStripItem>();
        protected double opacity = 1;

        private ToolTip toolTip = new ToolTip();
        private bool allowComments = true;
        private bool showOutliers = true;
        private bool showMean = true;
        private int maxXAxisLabelLength = 14;

        private bool logToggle = true;

        /// <summary>
        /// Running data extents start at the opposite extremes, so the first value seen sets each
        /// of them.
        /// </summary>
        private double maxX = double.MinValue;
        private double maxY = double.MinValue;
        private double minX = double.MaxValue;
        private double minY = double.MaxValue;

        /// <summary>
        /// Stores the options; the log item enters the menu here only when logToggle is true.
        /// </summary>
        public SimpleBoxPlotPanel(double opacity = 1, bool allowComments = true, bool logScale = false, bool logToggle= false)
            :base(null)
        {
            this.allowComments = allowComments;
            this.opacity = opacity;
            this.useLogScale = logScale;
            this.logToggle = logToggle;

            if (logToggle)
            {
                this.useLogScaleItem.Checked = this.useLogScale;
                customMenuItems.Add(this.useLogScaleItem);
            }
        }

        protected override void initGraphPane()
        {
            base.initGraphPane();

            graphPane.Title.Text = "";
            
            graphPane.Legend.IsVisible = false;

            this.setFontSize(12);

            // Detaching before attaching keeps a single handler even if initGraphPane runs more
            // than once, so one click toggles exactly once.
            this.useLogScaleItem.Click -= useLogScaleItem_Click;
            this.useLogScaleItem.Click += useLogScaleItem_Click;

            toolTip.InitialDelay = 100;

            setAllowScrollZooming(true);
            toolTip.ShowAlways = true;

            toolTip.UseAnimation = false;
            toolTip.UseFading = false;
        }

        public string getToolTipForIndex(int index)
        {
            // Indexes follow the order in which entries were added, not their x order; an
            // out-of-range index gives an empty string.
            if (index >= 0 && index < plotObjects.Length)
                return this.plotObjects[index].Annotation;
            return "";
        }

        public int MaxXAxisLabelLength
        {
            get
            {
                return this.maxXAxisLabelLength;
            }
            set
            {
                this.maxXAxisLabelLength = value;
            }
        }
        /// <summary>
        /// Flips the check mark, copies it to the flag and redraws in the new scale.
        /// </summary>
        private void useLogScaleItem_Click(object sender, EventArgs e)
        {
            this.useLogScaleItem.Checked = !this.useLogScaleItem.Checked;
            this.useLogScale = useLogScaleItem.Checked;
            refreshChart();
        }

        public void setCustomMenuStripItems(IEnumerable<ToolStripItem> items)
        {
            // The list is replaced; with null items it stays empty and the log item is left out
            // even when the toggle is allowed.
            customMenuItems.Clear();
            
            if (items != null)
            {
                customMenuItems.AddRange(items);

                if (logToggle)
                {
                    this.useLogScaleItem.Checked = this.useLogScale;
                    customMenuItems.Add(this.useLogScaleItem);
                }
                
            }
        }

        protected override List<ToolStripItem> getDerivedPlotSpecificMenuItems()
        {
            return this.customMenuItems;
        }

        public bool ShowOutliers
        {
            get
            {
                return this.showOutliers;
            }
            set
            {
                this.showOutliers = value;
                refreshChart();
            }
        }

        public bool ShowMean
        {
            get
            {
                return this.showMean;
            }
            set
            {
                this.showMean = value;
                refreshChart();
            }
        }

        /// <summary>
        /// Invalid entries are dropped silently, and nothing is redrawn until refreshChart runs.
        /// </summary>
        public void addChartData(SimpleBoxPlotDataEntry entry)
        {
            if (entry.IsValid)
                chartData.Add(entry);
        }

        public void clear()
        {
            // Leaves the drawn chart as it is; refreshChart must follow to update it.
            this.chartData.Clear();
        }

        public override void refreshChart()
        {
            // Curves and graph objects are both cleared, because each refresh adds all of them
            // again.
            graphPane.CurveList.Clear();

            graphPane.GraphObjList.Clear();


            // The extents are reset because processDataSet and the loops below only ever widen
            // them.
            maxX = double.MinValue;
            maxY = double.MinValue;

            minX = double.MaxValue;
            minY = double.MaxValue;


            int counter = 0;
            new ColorGenerator().getColors(chartData.Count, 255);

            this.plotObjects = new BoxPlotItem[chartData.Count];

            double[] means = new double[chartData.Count];
            double[] x = new double[chartData.Count];

            bool showMeanInTotal = this.showMean;

            var sorted = chartData.OrderBy(entry => entry.x).ToList();
            int resultCount = sorted.Count();
            List<double> positions = sorted.Select(entry => entry.x).ToList();
            double gap;

            if (positions.Count > 0)
            {
                // Span of the x positions; one hundredth of it becomes the whisker tick width.
                // Example: x from 1 to 11 gives a gap of 10 and ticks 0.1 wide, while a single
                // entry gives a gap of 0 and zero-length ticks.
                gap = positions.Max() - positions.Min();
            }
            else
            {
                gap = 0;
            }


            double[] xVal, medVals;

            foreach (var valueSet in chartData)
            {
                plotObjects[counter] = processDataSet(valueSet, gap/100.0);

                x[counter] = valueSet.x;
                means[counter] = valueSet.Mean(this.useLogScale);

                // One entry with a NaN mean, such as one built from summary statistics, hides the
                // mean markers of all entries.
                showMeanInTotal = showMeanInTotal && !double.IsNaN(means[counter]);
                
                counter++;
            }


            // xVal and bandYVals hold a closed polygon: the first half runs left to right along
            // Q3, and the second half runs back right to left along Q1.
            xVal = new double[2 * resultCount];
            double[] bandYVals = new double[2 * resultCount];
            medVals = new double[resultCount];

            // Min and Max of an empty sequence throw, so without entries the cleared chart is
            // redrawn empty here.
            if (resultCount == 0) { this.Refresh(); return; }
            double min_val = sorted.Min(d => d.Min(this.UseLogScale));
            double max_val = sorted.Max(d => d.Max(this.UseLogScale));

            for (int c = 0; c < resultCount; ++c)
            {
                xVal[c] = sorted[c].x;
                this.minX = Math.Min(xVal[c], this.minX);
             
                this.maxX = Math.Max(xVal[c], this.maxX);
               
                bandYVals[c] = sorted[c].Q3(this.UseLogScale);

                this.minY = Math.Min(sorted[c].Q1(this.UseLogScale), minY);

                this.maxY = Math.Max(sorted[c].Q3(this.UseLogScale), this.maxY);
                medVals[c] = sorted[c].Median(this.UseLogScale);
            }


            // Example with x = 1, 2, 3: xVal becomes [1, 2, 3, 3, 2, 1], and the y values are the
            // Q3 of x = 1, 2 and 3 followed by the Q1 of x = 3, 2 and 1.
            for (int c = resultCount - 1; c >= 0; --c)
            {
                xVal[resultCount + c] = sorted[resultCount-1-c].x;
                bandYVals[resultCount+  c] = sorted[resultCount - 1 - c].Q1(this.UseLogScale);
            }

            var polyObj = addPolynom(xVal, bandYVals, CoordType.AxisXYScale,  TemplateColors.TELVOTRO_GREY, TemplateColors.TELVOTRO_GREY, DashStyle.Solid);
            // F_BehindGrid puts the band behind the grid and behind the E_BehindCurves objects
            // such as the ticks and the outlier marks.
            polyObj.ZOrder = ZOrder.F_BehindGrid;

            double lineBuffer = (maxX - minX)*0.1;

            // A transparent zero-width curve runs from 10% left of the first x to 10% right of the
            // last and spans the smallest Min to the largest Max; it draws nothing but adds those
            // points as curve data. For x from 1 to 11 it reaches 0 and 12.
            graphPane.AddCurve("", new double[] { minX - lineBuffer, maxX + lineBuffer }, new double[] { min_val, max_val }, Color.Transparent).Line.Width = 0;

            // Uses the sorted first half of xVal, so the median line joins the boxes from left to
            // right.
            LineItem medCurve = graphPane.AddCurve("", xVal.Take(resultCount).ToArray(), medVals, Color.Black, SymbolType.None);
            medCurve.Line.IsVisible = true;
            medCurve.Line.Style = DashStyle.Solid;
            medCurve.Line.Width = 1;

            if (showMeanInTotal)
            {
                // x and means are in insertion order, which is harmless here because the diamonds
                // are not connected.
                LineItem meanCurve = graphPane.AddCurve("", x, means, TemplateColors.TELVOTRO_RED, SymbolType.Diamond);
                meanCurve.Symbol.Size = 7.2f;
                meanCurve.Line.IsVisible = false;
            }

            // An empty axis label leaves the current axis title as it is.
            if (useLogScale && !string.IsNullOrEmpty(yAxisLabel))
            {
                this.graphPane.YAxis.Title.Text = "Log10 (" + yAxisLabel + ")";
            }
            else if (!string.IsNullOrEmpty(yAxisLabel))
            {
                this.graphPane.YAxis.Title.Text = yAxisLabel;
            }

            framePlot(maxX, minX, maxY, minY, 0);
        }


        /// <summary>
        /// Gets the graph control.
        /// </summary>
        /// <returns></returns>
        public ZedGraphControl getGraphControl()
        {
            return this.graphControl;
        }

        /// <summary>
        /// Enabling adds the log item once, however often it is set; disabling removes it.
        /// </summary>
        public bool AllowLogToggle
        {
            get
            {
                return this.logToggle;
            }
            set
            {
                this.logToggle = value;
                customMenuItems.Remove(this.useLogScaleItem);
                if (this.logToggle)
                {
                    customMenuItems.Add(this.useLogScaleItem);
                }
            }
        }

        public bool UseLogScale
        {
            get
            {
                return this.useLogScale;
            }
            set
            {
                this.useLogScale = value;
                this.useLogScaleItem.Checked = value;
            }
        }

        public bool ShowTrendLine
        {
            get;
            set;
        }

        public string Title
        {
            get
            {
                return this.graphPane.Title.Text;
            }
            set
            {
                this.graphPane.Title.Text = value;
            }
        }

        /// <summary>
        /// Returns null for an invalid entry; addChartData keeps those out, so refreshChart gets an
        /// item for every entry. width is the whisker tick width; the box width is fixed at 0.8
        /// axis units.
        /// </summary>
        internal BoxPlotItem processDataSet(SimpleBoxPlotDataEntry entry, double width)
        {
          if(entry.IsValid){
            double xVal = entry.x;
          
            this.minX = Math.Min(this.minX, xVal);
            this.maxX = Math.Max(this.maxX, xVal);

            var upperWhisker = entry.getUpperWhiskers(this.UseLogScale);
            var lowerWhisker = entry.getLowerWhiskers(this.UseLogScale);
            // Only finite whisker values widen the y extent.
            this.maxY = !double.IsNaN(upperWhisker) && !double.IsInfinity(upperWhisker) ? Math.Max(this.maxY, upperWhisker) : this.maxY;
            this.minY = !double.IsNaN(lowerWhisker) && !double.IsInfinity(lowerWhisker) ? Math.Min(this.minY, lowerWhisker): this.minY;


            LineObj medianObj = new LineObj(entry.BoxBorderColor, xVal, entry.Median(this.UseLogScale), xVal + 0.8, entry.Median(this.UseLogScale));
            medianObj.Line.Width = 2;
            medianObj.IsClippedToChartRect = true;
            medianObj.ZOrder = ZOrder.E_BehindCurves;
            // The box and median objects are added hidden; the band and the median curve from
            // refreshChart show the quartiles and median, while these objects still go into the
            // BoxPlotItem.
            medianObj.IsVisible = false;
            this.graphPane.GraphObjList.Add(medianObj);

            // The box spans x to x + 0.8 rather than being centered on x, with its top at Q3 and a
            // height of Q3 - Q1.
            BoxObj boxObj = new BoxObj(xVal, (entry.Q3(this.UseLogScale)), 0.8, (entry.Q3(this.UseLogScale) - entry.Q1(this.UseLogScale)), entry.BoxBorderColor, entry.BoxFillColor);
            boxObj.IsClippedToChartRect = true;
            boxObj.ZOrder = ZOrder.E_BehindCurves;
            boxObj.IsVisible = false;
           this.graphPane.GraphObjList.Add(boxObj);

            LineObj lineBetweenTickMarks = new LineObj(xVal, entry.getLowerWhiskers(this.UseLogScale), xVal, entry.getUpperWhiskers(this.UseLogScale));
            lineBetweenTickMarks.Line.Style = DashStyle.Dash;
            lineBetweenTickMarks.IsClippedToChartRect = true;
            lineBetweenTickMarks.ZOrder = ZOrder.F_BehindGrid;
           this.graphPane.GraphObjList.Add(lineBetweenTickMarks);

            // The ticks are centered on x, with half the width on each side.
            LineObj lowerTickMark = new LineObj((xVal - 0.5 * width), entry.getLowerWhiskers(this.UseLogScale), (xVal + 0.5 * width), entry.getLowerWhiskers(this.UseLogScale));
            lowerTickMark.IsClippedToChartRect = true;
            lowerTickMark.ZOrder = ZOrder.E_BehindCurves;
           this.graphPane.GraphObjList.Add(lowerTickMark);

            LineObj upperTickMark = new LineObj((xVal - 0.5 * width), entry.getUpperWhiskers(this.UseLogScale), (xVal + 0.5 * width), entry.getUpperWhiskers(this.UseLogScale));
            upperTickMark.IsClippedToChartRect = true;
            upperTickMark.ZOrder = ZOrder.E_BehindCurves;
           this.graphPane.GraphObjList.Add(upperTickMark);


             if(this.showOutliers){
                 // In log mode these arrays already hold logs; in linear mode they may be null,
                 // and addExtremeValues then adds nothing.
                 this.addExtremeValues(entry.getMaxValues(this.UseLogScale), xVal);
                 this.addExtremeValues(entry.getMinValues(this.UseLogScale), xVal);
             }

             var item = new BoxPlotItem(boxObj, medianObj, lineBetweenTickMarks, lowerTickMark, upperTickMark, entry.Label, entry.Comment);

             // The quartile lines are appended to the annotation BoxPlotItem starts with, in the
             // scale currently plotted.
             item.Annotation = item.Annotation + "Q1: \t" + Util.autoDoubleToString(entry.Q1(this.UseLogScale));
             item.Annotation = item.Annotation + "\nMedian:\t" + Util.autoDoubleToString(entry.Median(this.UseLogScale));

             item.Annotation = item.Annotation + "\nQ3: \t" + Util.autoDoubleToString(entry.Q3(this.UseLogScale));
             item.Annotation = item.Annotation + "\nMean: \t" + Util.autoDoubleToString(entry.Mean(this.UseLogScale));

            return item;
          }
            return null;
        }

        private void addExtremeValues(double[] values, double x)
        {
            if (values != null && values.Length > 0)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // Each outlier is drawn as an "o" text mark at (x, value).
                    TextObj text = new TextObj("o", x, values[i]);

                    text.ZOrder = ZOrder.E_BehindCurves;
                    text.IsClippedToChartRect = true;
                    text.FontSpec.Family = "Courier New";
                    text.FontSpec.Border.IsVisible = false;
                    text.FontSpec.Fill.IsVisible = false;

                    this.graphPane.GraphObjList.Add(text);
                }
            }
        }
    }
}
