/*
 * Hosts a ZedGraph box-plot chart. Callers add BoxPlotDataEntry objects, then refreshChart clears
 * the pane and redraws each entry as graph objects at x = 1, 2, 3 and so on, together with
 * optional outlier markers and a mean-marker curve. While drawing, processDataSet widens shared
 * min/max fields that refreshChart turns into the default zoom, and it returns a BoxPlotItem per
 * entry, kept in plotObjects by position. The mouse-move handler maps the cursor's x back to that
 * position to show a tooltip with the item's label, quartile annotation and comment. A log-scale
 * menu item and property switch all statistics to Log10 values on the next redraw.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GuiTemplates;
using ZedGraph;
using System.Linq;
using GuiTemplates.Coloring;
using System.Drawing;
using System.Drawing.Drawing2D;
using TELVOTROStatistics.Stats;

namespace ChartLib.Elements.BoxPlot
{
    public class BoxPlotPanel : GenericTELVOTROChartPanel
    {
        /// <summary>
        /// List order fixes the x position: the entry at index i is drawn centred at x = i + 1.
        /// </summary>
        protected List<BoxPlotDataEntry> chartData = new List<BoxPlotDataEntry>();

        private bool useLogScale;


        /// <summary>
        /// Rebuilt on every refreshChart in step with chartData; an invalid entry leaves a null
        /// slot.
        /// </summary>
        private BoxPlotItem[] plotObjects;
        protected ToolStripMenuItem useLogScaleItem = new ToolStripMenuItem("Use Log Scale");

        private List<ToolStripItem> customMenuItems = new List<ToolStripItem>();

        protected double opacity = 1;
        private ToolTip toolTip = new ToolTip();

        private bool allowComments = true;
        private bool showOutliers = true;
        private bool showMean = true;


        private int maxXAxisLabelLength = 14;

        /// <summary>
        /// Sentinels are reset at the start of each refreshChart so the first drawn entry sets the
        /// ranges.
        /// </summary>
        private double maxX = Double.MinValue;
        private double maxY = Double.MinValue;
        private double minX = Double.MaxValue;
        private double minY = Double.MaxValue;

        /// <summary>
        /// The log-scale item is placed in the custom menu list so it shows among the plot-specific
        /// menu items.
        /// </summary>
        public BoxPlotPanel(double opacity = 1, bool allowComments = true)
        {
            this.allowComments = allowComments;
            this.opacity = opacity;
            customMenuItems.Add(useLogScaleItem);
            AllowSetScaleToShowAll = false;
        }

        /// <summary>
        /// The text axis type makes the x axis use the labels set in refreshChart. Removing the
        /// click handler before adding it keeps repeated initialisation from attaching it twice, so
        /// one click toggles only once.
        /// </summary>
        protected override void initGraphPane()
        {
            base.initGraphPane();
            graphPane.XAxis.Type = AxisType.Text;
            graphPane.Title.Text = "";
            graphPane.Legend.IsVisible = false;
            setFontSize(12);
            useLogScaleItem.Click -= useLogScaleItem_Click;
            useLogScaleItem.Click += useLogScaleItem_Click;
            toolTip.InitialDelay = 100;
            setAllowScrollZooming(true);

            toolTip.ShowAlways = true;
            toolTip.UseAnimation = false;
            toolTip.UseFading = false;
        }

        /// <summary>
        /// Same remove-then-add pattern as the menu click, so the tooltip handler runs once per
        /// move.
        /// </summary>
        protected override void initializeGraphControl(ZedGraphControl graphControl)
        {
            base.initializeGraphControl(graphControl);
            this.graphControl.MouseMove -= BoxPlotPanel_MouseMove;
            this.graphControl.MouseMove += BoxPlotPanel_MouseMove;
        }

        /// <summary>
        /// Only hides or shows the menu item; the current log setting is left unchanged.
        /// </summary>
        public bool AllowDropLogTransform
        {
            set
            {
                useLogScaleItem.Visible = value;
            }
        }


        /// <summary>
        /// Index hovered on the previous move, used to avoid re-showing the tooltip while the
        /// cursor stays over one box.
        /// </summary>
        private int lastIndex = -1;

        /// <summary>
        /// The empty catch means any failure here, such as a null slot left by an invalid entry,
        /// just skips the tooltip for that move.
        /// </summary>
        private void BoxPlotPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (allowComments)
            {
                try
                {
                    //get the x,y positions of the current mouse position
                    double x = 0;
                    double y = 0;
                    if (chartData.Count > 0)
                    {

                        graphPane.ReverseTransform(e.Location, out x, out y);
                        // Boxes are centred at x = 1, 2 and so on, so subtracting 1 and rounding
                        // gives the list index: x = 2.3 rounds 1.3 to 1, the second entry.
                        // Positions beyond the last box fail the range check below.
                        int index = (int)Math.Round(x - 1);

                        if (plotObjects != null && index >= 0 && index < plotObjects.Length)
                        {
                            toolTip.ToolTipTitle = plotObjects[index].Label;
                            string toolTipString = getToolTipForIndex(index);
                            // The tooltip is shown again only when none is showing or the cursor
                            // has moved to another box. Each show lasts 2000 ms and sits 10 pixels
                            // below and right of the cursor.
                            if (string.IsNullOrEmpty(toolTip.GetToolTip(graphControl)) || index != lastIndex)
                            {



                                if (!string.IsNullOrEmpty(plotObjects[index].Comment))
                                {
                                    toolTipString += "\n" + plotObjects[index].Comment + " ";
                                }


                                toolTip.Show(toolTipString, graphControl, e.X + 10, e.Y + 10, 2000);
                            }
                        }


                        // Updated even when the cursor is outside every box, so returning to the
                        // same box shows the tooltip again.
                        lastIndex = index;

                    }
                }
                catch
                {

                }
            }


        }

        /// <summary>
        /// Returns the Q1/median/Q3/mean text built in processDataSet, or an empty string for an
        /// index outside the drawn items.
        /// </summary>
        public string getToolTipForIndex(int index)
        {
            if (index >= 0 && index < plotObjects.Length)
            {
                return plotObjects[index].Annotation;
            }
            return "";
        }

        public int MaxXAxisLabelLength
        {
            get
            {
                return maxXAxisLabelLength;
            }
            set
            {
                maxXAxisLabelLength = value;
            }
        }



        /// <summary>
        /// Flips the menu check and redraws at once, unlike the UseLogScale setter.
        /// </summary>
        private void useLogScaleItem_Click(object sender, EventArgs e)
        {
            this.useLogScaleItem.Checked = !this.useLogScaleItem.Checked;
            useLogScale = useLogScaleItem.Checked;
            refreshChart();
        }

        /// <summary>
        /// Replaces the plot-specific menu items and appends the log-scale item last; passing null
        /// leaves the list empty, log-scale item included.
        /// </summary>
        public void setCustomMenuStripItems(IEnumerable<ToolStripItem> items)
        {
            customMenuItems.Clear();
            if (items != null)
            {
                customMenuItems.AddRange(items);
                customMenuItems.Add(useLogScaleItem);
            }
        }

        protected override List<ToolStripItem> getDerivedPlotSpecificMenuItems()
        {
            return customMenuItems;
        }

        /// <summary>
        /// Setting either ShowOutliers or ShowMean redraws the whole chart at once.
        /// </summary>
        public bool ShowOutliers
        {
            get
            {
                return showOutliers;

            }
            set
            {
                showOutliers = value;
                refreshChart();
            }
        }

        public bool ShowMean
        {
            get
            {
                return showMean;
            }
            set
            {
                showMean = value;
                refreshChart();
            }
        }

        /// <summary>
        /// Adding data does not redraw; call refreshChart afterwards.
        /// </summary>
        public void addChartData(BoxPlotDataEntry entry)
        {
            chartData.Add(entry);
        }

        public void addChartData(IEnumerable<BoxPlotDataEntry> data)
        {
            chartData.AddRange(data);

        }

        /// <summary>
        /// Empties the data only; drawn objects stay on the pane until the next refreshChart.
        /// </summary>
        public void clear()
        {
            chartData.Clear();
        }

        /// <summary>
        /// Rebuilds everything from chartData on each call. It clears curves and graph objects,
        /// resets the range sentinels and draws every entry, then sets the axis labels and the
        /// default zoom.
        /// </summary>
        public virtual void refreshChart()
        {

            graphPane.CurveList.Clear();
            graphPane.GraphObjList.Clear();

            maxX = Double.MinValue;
            maxY = Double.MinValue;
            minX = Double.MaxValue;
            minY = Double.MaxValue;
            int count = 0;
            ColorGenerator gen = new ColorGenerator();
            gen.getColors(chartData.Count, 255);
            plotObjects = new BoxPlotItem[chartData.Count];

            List<string> labels = new List<string>();
            foreach (BoxPlotDataEntry entry in chartData)
            {
                // One label per entry, invalid ones included, so each label stays on the same
                // position as its box.
                string label = EnvironmentVariables.Util.TrimLabel(entry.Label, false, MaxXAxisLabelLength);
                labels.Add(label);

            }


            double[] meanX = new double[chartData.Count];
            double[] meanY = new double[chartData.Count];
            // A single NaN mean, from an invalid entry or one built from precomputed figures,
            // suppresses the mean markers for all entries.
            bool drawMeanLine = showMean;
            foreach (BoxPlotDataEntry dataSet in chartData)
            {
                plotObjects[count] = processDataSet(dataSet, count + 1);
                meanX[count] = count + 1;
                meanY[count] = dataSet.Mean(useLogScale);
                drawMeanLine = drawMeanLine && !double.IsNaN(meanY[count]);
                count++;
            }



            if (drawMeanLine)
            {
                var meanItem = graphPane.AddCurve("", meanX, meanY, GuiTemplates.TemplateColors.TELVOTRO_RED, SymbolType.Diamond);
                meanItem.Symbol.Size = 7.2f;
                // Only diamond markers are drawn, one at each box's centre; the line joining them
                // is hidden.
                meanItem.Line.IsVisible = false;
            }

            //don't let the box run to the edges of the plot
            double yRange = (maxY - minY);
            // Pads the whisker range by 10% on each side: whiskers spanning 2 to 12 give 1 to 13.
            // Math.Min then pulls the lower limit down to 0 whenever the padded minimum is
            // positive.
            double minYRange = minY - (yRange) * 0.1;
            double maxYRange = maxY + (yRange) * 0.1;

            DefaultZoomLevel = new ZoomSetting(minX, maxX, Math.Min(0, minYRange), maxYRange);
            // With an empty y label the axis title is left as it was; otherwise the log setting
            // decides whether the Log10 wrapper is added.
            if (useLogScale && !string.IsNullOrEmpty(yAxisLabel))
            {


                graphPane.YAxis.Title.Text = "Log10 (" + yAxisLabel + ")";

            }
            else if (!string.IsNullOrEmpty(yAxisLabel))
            {
                graphPane.YAxis.Title.Text = yAxisLabel;
            }

            graphPane.XAxis.Scale.FontSpec.Angle = 45;
            graphPane.XAxis.Scale.TextLabels = labels.ToArray();
            resetAxis(false);
        }


        public ZedGraphControl getGraphControl()
        {
            return this.graphControl;
        }

        /// <summary>
        /// Keeps the menu check in step but does not redraw; call refreshChart to apply the change.
        /// </summary>
        public bool UseLogScale
        {
            get
            {
                return useLogScale;
            }
            set
            {
                this.useLogScale = value;
                useLogScaleItem.Checked = value;
            }
        }
        public bool ShowTrendLine { get; set; }

        public string Title
        {
            get
            {
                return graphPane.Title.Text;
            }
            set
            {
                graphPane.Title.Text = value;
            }
        }

        /// <summary>
        /// Returns null for an invalid entry and draws nothing for it. For a given position index
        /// the box spans index - 0.4 to index + 0.4, and the x range is widened to index ± 0.6. The
        /// y range follows only the whiskers, skipping NaN or infinite ends, so outlier markers
        /// beyond them may lie outside the default zoom.
        /// </summary>
        internal BoxPlotItem processDataSet(BoxPlotDataEntry entry, int index)
        {
            //set the x scale to start at 1 for the first index
            if (!entry.IsValid)
            {
                return null;
            }
            double centerX = index - .4;
            minX = Math.Min(minX, index - .6);
            maxX = Math.Max(maxX, centerX + 1);

            double upperWhiskers = entry.getUpperWhiskers(UseLogScale);
            double lowerWhiskers = entry.getLowerWhiskers(UseLogScale);
            maxY = !double.IsNaN(upperWhiskers) && !double.IsInfinity(upperWhiskers) ? Math.Max(maxY, upperWhiskers) : maxY;
            minY = !double.IsNaN(lowerWhiskers) && !double.IsInfinity(lowerWhiskers) ? Math.Min(minY, lowerWhiskers) : minY;

            //create the line representing the median
            LineObj medianObj =
                new LineObj(entry.BoxBorderColor, centerX, entry.Median(UseLogScale), centerX + .8, entry.Median(UseLogScale));
            // The median runs from centerX to centerX + 0.8, the box's full width, drawn twice as
            // thick in the border colour.
            medianObj.Line.Width = 2;
            medianObj.IsClippedToChartRect = true;
            medianObj.ZOrder = ZOrder.D_BehindAxis;
            graphPane.GraphObjList.Add(medianObj);

            //create the box, with top left corner at centerX, Q3, and a width of .8, height of IQR
            BoxObj box = new BoxObj(centerX, entry.Q3(UseLogScale), .8, entry.Q3(UseLogScale) - entry.Q1(UseLogScale),
                entry.BoxBorderColor, entry.BoxFillColor);
            box.IsClippedToChartRect = true;
            // Behind the curves, so the mean markers show on top of the box.
            box.ZOrder = ZOrder.E_BehindCurves;
            graphPane.GraphObjList.Add(box);

            //create the dashed line from the lower whisker to the upper whisker
            LineObj lineObj = new LineObj(centerX + .4, entry.getLowerWhiskers(UseLogScale),
                centerX + .4, entry.getUpperWhiskers(UseLogScale));
            // centerX + 0.4 is the box's middle, where the whisker line, outlier markers and mean
            // markers all sit.
            lineObj.Line.Style = DashStyle.Dash;
            lineObj.IsClippedToChartRect = true;
            lineObj.ZOrder = ZOrder.D_BehindAxis;
            graphPane.GraphObjList.Add(lineObj);

            //create the line marking the end of the lower whisker, the smallest value
            //that lies within 1.5 times the interquartile range below Q1
            LineObj lowerWhiskerTopLine = new LineObj(centerX + .2, entry.getLowerWhiskers(UseLogScale),
                centerX + .6, entry.getLowerWhiskers(UseLogScale));
            lowerWhiskerTopLine.IsClippedToChartRect = true;
            lowerWhiskerTopLine.ZOrder = ZOrder.D_BehindAxis;
            graphPane.GraphObjList.Add(lowerWhiskerTopLine);

            //create the line marking the end of the upper whisker, the largest value
            //that lies within 1.5 times the interquartile range above Q3
            LineObj upperWhiskerTopLine = new LineObj(centerX + .2, entry.getUpperWhiskers(UseLogScale),
                centerX + .6, entry.getUpperWhiskers(UseLogScale));
            upperWhiskerTopLine.IsClippedToChartRect = true;
            upperWhiskerTopLine.ZOrder = ZOrder.D_BehindAxis;
            graphPane.GraphObjList.Add(upperWhiskerTopLine);


            //add any additional outliers that are outside the whisker bounds

            if (showOutliers)
            {
                // Log-scale outlier arrays are filtered against log-space fences, so the markers
                // shown can differ between scales.
                addExtremeValues(entry.getMaxValues(UseLogScale), centerX);
                addExtremeValues(entry.getMinValues(UseLogScale), centerX);
            }

            // Keeps the untrimmed label and the comment for the tooltip, while the axis shows the
            // trimmed label.
            BoxPlotItem plotObj = new BoxPlotItem(box, medianObj, lineObj,
                lowerWhiskerTopLine, upperWhiskerTopLine, entry.Label, entry.Comment);


            //add the annotation
            plotObj.Annotation += "Q1: \t" + EnvironmentVariables.Util.autoDoubleToString(entry.Q1(UseLogScale));
            // Values follow the current scale; in log scale the mean is the mean of the logs.
            // Lines are joined with newlines and tabs for the tooltip.
            plotObj.Annotation += "\nMedian:\t" + EnvironmentVariables.Util.autoDoubleToString(entry.Median(UseLogScale));
            plotObj.Annotation += "\nQ3: \t" + EnvironmentVariables.Util.autoDoubleToString(entry.Q3(UseLogScale));
            plotObj.Annotation += "\nMean: \t" + EnvironmentVariables.Util.autoDoubleToString(entry.Mean(UseLogScale));


            return plotObj;

        }

        /// <summary>
        /// Each value becomes an "o" glyph centred on the box, in a fixed-width font with border
        /// and fill hidden so only the letter shows; null or empty arrays add nothing.
        /// </summary>
        private void addExtremeValues(double[] values, double x)
        {
            if (values == null || values.Length == 0)
            {
                return;
            }
            for (int y = 0; y < values.Length; y++)
            {
                //create an object to represent the outlier value
                TextObj textObj = new TextObj("o", x + .4, values[y]);
                textObj.IsClippedToChartRect = true;
                textObj.FontSpec.Family = "Courier New";
                textObj.FontSpec.Border.IsVisible = false;
                textObj.FontSpec.Fill.IsVisible = false;
                graphPane.GraphObjList.Add(textObj);
            }
        }



    }

    /// <summary>
    /// Keeps references to one box's drawn objects along with its label, comment and tooltip
    /// annotation; the position properties read straight from the box's Location.
    /// </summary>
    class BoxPlotItem
    {
        private BoxObj box;
        private LineObj median;
        private LineObj IQRLine;
        private LineObj lowerWhiskers;
        private LineObj upperWhiskers;
        public readonly string Label = "";
        public readonly string Comment = "";

        public string Annotation = "";
        public BoxPlotItem(BoxObj box, LineObj median, LineObj IQRLine, LineObj lowerWhiskers, LineObj upperWhiskers, string label, string comment)
        {
            this.box = box;
            this.median = median;
            this.IQRLine = IQRLine;
            this.lowerWhiskers = lowerWhiskers;
            this.upperWhiskers = upperWhiskers;
            this.Label = label;
            this.Comment = comment;
        }

        public double X
        {
            get
            {
                return box.Location.X;
            }
        }

        public double Y
        {
            get
            {
                return box.Location.Y;
            }
        }

        public double Width
        {
            get
            {
                return box.Location.Width;
            }
        }
        public double Height
        {
            get
            {
                return box.Location.Height;
            }
        }

        public double Y1
        {
            get
            {
                return box.Location.Y1;
            }
        }

        public double Y2
        {
            get
            {
                return box.Location.Y2;
            }
        }


    }


}
