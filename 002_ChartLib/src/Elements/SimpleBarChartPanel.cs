/*
 * Draws bar charts from a list of SimpleDataSet objects on a ZedGraph pane. Callers add data with
 * addData and then call refreshChart (or refreshMe), which rebuilds every bar, fill and optional
 * label from chartData on each call. Menu items toggle relative (percent-stacked) display and
 * value annotations; each toggle rewrites the bar settings and redraws. Another menu item writes
 * chartData out as tab-separated text. Bar fills come either from a per-value colour gradient set
 * by setColorCoding or from a solid series colour with the panel's opacity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZedGraph;
using System.Drawing;
using GuiTemplates.Coloring;
using EnvironmentVariables;
using GuiTemplates;
using CustomDataStructures;

namespace ChartLib.Elements
{
    public class SimpleBarChartPanel : AFramedChartPanel
    {
        /// <summary>
        /// Decides whether the Relative menu item is offered; setBarChartSettings forces it false
        /// for clustered bars, overriding whatever the constructor was given.
        /// </summary>
        public bool AllowRelative { get; set; }
        /// <summary>
        /// Data sets in drawing order; adding to it does not redraw, and refreshChart reads it
        /// afresh on every call.
        /// </summary>
        protected List<SimpleDataSet> chartData = new List<SimpleDataSet>();
        private ToolStripMenuItem usePercentage;
        private List<ToolStripItem> customMenuItems = new List<ToolStripItem>();
        private ColorGenerator colorGenerator = new ColorGenerator();
        /// <summary>
        /// Expected from 0 to 1; fill alpha is 255 times this, clamped to 0–255, so 0.5 gives 127
        /// and 1.5 gives 255.
        /// </summary>
        protected double opacity = 1.0;  
        /// <summary>
        /// Set only through setColorCoding, which keeps exactly one more colour than boundaries;
        /// while this is null, bars get solid fills instead.
        /// </summary>
        private Color[] gradientColors;
        private double[] gradientBoundaries;
        private int maxXLabelLength = 8;
        /// <summary>
        /// Created once and reused in every menu build; its Checked state is the switch that
        /// createBarLabels reads.
        /// </summary>
        private ToolStripMenuItem annotateData = new ToolStripMenuItem("Annotate Data"); 
        private ToolStripMenuItem saveChartData = new ToolStripMenuItem("Save Chart Data");
        /// <summary>
        /// Y title without the "Relative " prefix, so switching percent mode back and forth
        /// restores it and never stacks the prefix.
        /// </summary>
        private string originalYAxis = "";
        /// <summary>
        /// A separate subtype so createBarLabels can remove only its own value labels, leaving
        /// point labels as they are; positions are in axis units, centred on the point.
        /// </summary>
        private class BarAnnotation : TextObj
        {
            public BarAnnotation(string text, double x, double y) : base(text, x, y, CoordType.AxisXYScale, AlignH.Center, AlignV.Center) { }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="opacity">0 to 1</param>
        public SimpleBarChartPanel(double opacity = 1.0, BarType barType = BarType.Stack, Color[] gradientColors = null, double[] gradientBoundaries = null, bool allowRelative = true, string chartKeyName = null) : base(chartKeyName)
        {
            // usePercentage is created in initGraphPane, so that must already have run when the
            // next line reads it.
            BarSettings.Type = barType;
            usePercentage.Checked = BarSettings.Type == BarType.PercentStack;
            AllowRelative = allowRelative;
            // Turns any type other than Cluster into Stack or PercentStack, and for Cluster
            // switches AllowRelative off again.
            setBarChartSettings();
            this.opacity = opacity;
            // After the opacity is set, as the grading colours take their alpha from it.
            setColorCoding(gradientColors, gradientBoundaries);
            AutoTrimXLabel = true;  
        }

        public int MaxXLabelLength
        {
            set
            {
                // Stored length never drops below 1, but trimming is only enabled for positive
                // values: 0 stores 1 and turns AutoTrimXLabel off.
                maxXLabelLength = Math.Max(1, value);
                AutoTrimXLabel = value > 0;
            }
        }

        /// <summary>
        /// Changing this later only affects solid fills at the next refresh; gradient colours keep
        /// the alpha they got when setColorCoding ran.
        /// </summary>
        public new double Opacity
        {
            get { return opacity; }
            set { opacity = value; }
        }
        /// <summary>
        /// A replacement generator takes effect at the next refreshChart, which asks it for one
        /// colour per data set.
        /// </summary>
        public ColorGenerator ColorGenerator
        {
            set { colorGenerator = value; }
        }

        public void refreshMe()
        {
            refreshChart();
        }

        public void setColorCoding(Color[] gradientColors, double[] gradientBoundaries)
        {
            // Null or mismatched arrays are ignored without error, so any earlier colour coding
            // stays in place; for example, 3 colours need exactly 2 boundaries.
            if (gradientColors != null && gradientBoundaries != null && gradientColors.Length == gradientBoundaries.Length + 1)
            {
                // Sorts the caller's array in place and then keeps that same array, so later
                // changes the caller makes to it change the boundaries too.
                Array.Sort(gradientBoundaries);
                this.gradientColors = new Color[gradientColors.Length];
                int alpha = Math.Max(Math.Min((int)(255 * opacity), 255), 0);
                for (int i = 0; i < gradientColors.Length; i++)
                {
                    this.gradientColors[i] = Color.FromArgb(alpha, gradientColors[i].R, gradientColors[i].G, gradientColors[i].B);
                }
                this.gradientBoundaries = gradientBoundaries;
            }
        }

        protected override void initGraphPane()
        {
            base.initGraphPane();
            graphPane.Legend.IsVisible = true;
            // The Relative item is made here rather than in a field initialiser, and the
            // constructor already reads it.
            usePercentage = new ToolStripMenuItem("Relative");
            usePercentage.Click += usePercentage_Click;
        }

        private void usePercentage_Click(object sender, EventArgs e)
        {
            setUsePercentage(!usePercentage.Checked);
            refreshChart();
            // Resets the axis so the scale fits the new value range, such as 0–100 in percent
            // mode.
            addEventTagsLegend();
        }
        
        /// <summary>
        /// Only changes settings and the Y title; the caller must refresh to see the bars change.
        /// </summary>
        public void setUsePercentage(Boolean usePercentageValue = true)
        {
            usePercentage.Checked = usePercentageValue;
            setBarChartSettings();
        }
        private void setBarChartSettings()
        {
            // Clustered bars keep their type and cannot be shown as relative; every other type is
            // replaced by Stack or PercentStack.
            if (BarSettings.Type != BarType.Cluster)
            {
                if (usePercentage.Checked)
                {
                    BarSettings.Type = BarType.PercentStack;
                    graphPane.YAxis.Title.Text = "Relative " + originalYAxis;
                }
                else
                {
                    BarSettings.Type = BarType.Stack;
                    graphPane.YAxis.Title.Text = originalYAxis;
                }
            }
            else
            {
                AllowRelative = false;
            }
        }

        public override void setYLabel(string ylabel)
        {
            base.setYLabel(ylabel);
            this.originalYAxis = ylabel;
        }

        public ZedGraphControl getGraphControl()
        {
            return this.graphControl;
        }

        public override void refreshChart()
        {
            // Controls must be used on the thread that created them, so calls from other threads
            // are passed to that thread and re-enter here.
            if (InvokeRequired)
            {
                Invoke(new Action(refreshChart));
                return;
            }
            // Clear the existing data
            graphPane.CurveList.Clear();
            // Text labels and annotations are cleared too, because each data set and
            // createBarLabels add theirs again below.
            graphPane.GraphObjList.Clear();
            if (chartData.Count == 0)
            {
                // Nothing to plot, e.g. after clear(): the emptied pane is just redrawn.
                resetAxis(false);
                return;
            }
            int dataSetIndex = 0;
            // One generated colour per data set, taken by position; a set with userColor uses that
            // instead, but still uses up its slot.
            var colors = colorGenerator.getColors(chartData.Count);
            double? overalMinX = double.MaxValue;
            double? overalMaxX = double.MinValue;
            double? overalMaxY = double.MinValue;
            // Totals are sized from the longest data set, so no set overruns the array.
            double[] totals = new double[chartData.Max(d => d.XDataPoints.Count())]; 
            // The first set alone decides the layout: with more than one X value, every set is
            // drawn as bars at its X positions; otherwise each set becomes a single bar.
            if (chartData[0].XDataPoints.Count() > 1)
            {
                foreach (SimpleDataSet d in chartData)
                {
                    var validX = d.XDataPoints.Where(x => !double.IsNaN(x)).ToArray();
                    overalMinX = Math.Min(overalMinX.Value, validX.Min()); 
                    overalMaxX = Math.Max(overalMaxX.Value, validX.Max());
                    for (int i = 0; i < d.XDataPoints.Length; i++)
                    {
                        totals[i] += double.IsNaN(d.YDataPoints[i]) ? 0 : d.YDataPoints[i]; 
                    }
                    processDataSet(d, d.userColor.HasValue ? d.userColor.Value : colors[dataSetIndex], d.dashStyle);
                    dataSetIndex++;
                }
                overalMaxY = Math.Max(overalMaxY.Value, totals.Max()); 
            } else // these are point-bar charts, presented one at a time with the same X Values... 
            {
                foreach (SimpleDataSet d in chartData)
                {
                    for (int i = 0; i < d.XDataPoints.Length; i++)
                    {
                        totals[i] += double.IsNaN(d.YDataPoints[i]) ? 0 : d.YDataPoints[i];
                    }
                    // Only the first Y value and the first point label of each set are used in
                    // this layout.
                    processSingleRunDataSet(d.label, d.YDataPoints[0], d.userColor.HasValue ? d.userColor.Value : colors[dataSetIndex], System.Drawing.Drawing2D.DashStyle.Solid, d.pointLabels != null && d.pointLabels.Length > 0 ? d.pointLabels[0] : null);
                    dataSetIndex++;
                }
                overalMinX = null;
                overalMaxX = null;
                overalMaxY = totals.Max();
            }
            // Labels are made after all bars exist, since they need the tallest bar and the
            // stacking of every series.
            createBarLabels(); 

            resetAxis(false);
        }

        private void createBarLabels()
        {
            graphPane.GraphObjList.RemoveAll(o => o is BarAnnotation);
            if (annotateData.Checked)
            {
                // Starts at 0, so if every bar is negative the offset is 0 and labels sit on the
                // bars.
                var maxY = 0.0; 
                // find the overal max Y.. 
                double setCount = 0; 
                foreach (var b in graphPane.CurveList)
                {
                    if (b is BarItem)
                    {
                        var bt = (BarItem)b;
                        for (var i = 0; i < bt.Points.Count; i++)
                            maxY = Math.Max(bt.Points[i].Y, maxY);
                        setCount++;
                    }
                }
                // Labels sit 5% of the tallest bar above each bar. Example: max 200 gives an
                // offset of 10 axis units. A percent-stacked bar is always 100 high.
                var labelHeight = (BarSettings.Type == BarType.PercentStack ? 100 : maxY) * 0.05;
                var currentGroup = 0.0;
                // Cluster widths are worked out first so the bar geometry used for the cluster
                // positions is current.
                BarSettings.CalcClusterScaleWidth();
                var minBarGap = BarSettings.MinBarGap;
                var groupWidth = BarSettings.ClusterScaleWidth;
                ValueHandler valueHandler = new ValueHandler(graphPane, true);
                foreach (var b in graphPane.CurveList)
                {
                    if (b is BarItem)
                    {
                        var bt = (BarItem)b;
                        for (var i = 0; i < bt.Points.Count; i++)
                        {
                            var p = bt.Points[i];
                            var x = p.X;
                            if (BarSettings.Type == BarType.Cluster)
                            {
                                // In clustered mode each series is offset within its group;
                                // currentGroup counts finished BarItems and serves as the
                                // cluster index here.
                                x = valueHandler.BarCenterValue(bt, bt.GetBarWidth(graphPane), i, x, (int)currentGroup);
                            }
                            var y = p.Y;
                            double baseVal, lowVal, hiVal;
                            // A stacked segment sits on the ones below it, so its label goes above
                            // the segment's top.
                            if ((BarSettings.Type == BarType.Stack || BarSettings.Type == BarType.PercentStack)
                                && valueHandler.GetValues(bt, i, out baseVal, out lowVal, out hiVal))
                                y = hiVal;
                            // The text is always the raw point value rounded to one decimal, even
                            // in percent mode, where the position is a percentage.
                            var valueText = Math.Round(p.Y, 1).ToFormattedString();
                            var annotation = new BarAnnotation(valueText, x, y + labelHeight);
                            annotation.FontSpec.Border.IsVisible = false;
                            graphPane.GraphObjList.Add(annotation);
                        } // for each bar end
                        currentGroup++;
                    }
                }
            }
        }

        /// <summary>
        /// Adds one bar series for the set at its own X values, optional text labels above each
        /// bar, then the fill and border style.
        /// </summary>
        protected virtual void processDataSet(SimpleDataSet d, Color barFillColor, System.Drawing.Drawing2D.DashStyle lineStyle = System.Drawing.Drawing2D.DashStyle.Solid)
        {
            double[] yDataPoints = d.YDataPoints;
            double[] xData = d.XDataPoints;
            string[] pointLabels = d.pointLabels;  

            // A null label becomes an empty legend name.
            BarItem bar = graphPane.AddBar(d.label != null ? d.label : "", xData, yDataPoints, barFillColor);
            // Scales are recalculated before labels are placed, so the minor step read below
            // reflects this series' data.
            graphControl.AxisChange();
            // Add text labels at each point
            if (showBarLabels && pointLabels != null && pointLabels.Length == yDataPoints.Length)
            {
                for (int i = 0; i < yDataPoints.Length; i++)
                {
                    // Each label sits a third of the Y minor step above its bar: a minor step of 6
                    // gives a gap of 2. Labels appear only when there is exactly one per Y value.
                    double gap = getGraphPane().YAxis.Scale.MinorStep / 3.0;  
                    TextObj text = new TextObj(pointLabels[i], bar.Points[i].X, bar.Points[i].Y + gap);
                    text.FontSpec.Border.IsVisible = false;
                    getGraphPane().GraphObjList.Add(text);
                }
            }
            assignGradientColorsDynamically(bar, yDataPoints);
            bar.Bar.Border.Style = lineStyle;
        }

        /// <summary>
        /// Also switched by MaxXLabelLength, which turns it off for 0 or less.
        /// </summary>
        public bool AutoTrimXLabel { get; set; }

        public void clearCustomMenuStripItems()
        {
            // Custom items stay in every menu build until cleared; setCustomMenuStripItems appends
            // to them rather than replacing them.
            this.customMenuItems.Clear();
        }

        public void setCustomMenuStripItems(IEnumerable<ToolStripItem> items)
        {
            if (items != null)
                this.customMenuItems.AddRange(items);
        }

        protected override List<ToolStripItem> getDerivedPlotSpecificMenuItems()
        {
            List<ToolStripItem> items = new List<ToolStripItem>();
            items.Add(saveChartData);
            // Removing before adding keeps one handler per item, however often the menu is
            // rebuilt.
            saveChartData.Click -= saveChartData_Click;
            saveChartData.Click += saveChartData_Click;
            annotateData.Click -= AnnotateData_Click;
            annotateData.Click += AnnotateData_Click;
            if (AllowRelative)
            {
                // Brings the checkbox back in line with the bar type, which may have been changed
                // directly through BarSettings.
                if (BarSettings.Type == BarType.Stack || BarSettings.Type == BarType.PercentStack)
                    usePercentage.Checked = BarSettings.Type == BarType.PercentStack;
                items.Add(usePercentage);
            }
            items.Add(annotateData);
            // Menu order: save, Relative (if allowed), annotate, then the custom items.
            items.AddRange(customMenuItems);
            return items;
        }

        private void AnnotateData_Click(object sender, EventArgs e)
        {
            annotateData.Checked = !annotateData.Checked;
            this.refreshChart();
        }

        private void saveChartData_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog1 = SmartFileDialog.getSaveFileDialog("BarChartData");
            // The file is written as plain tab-separated text despite the .xls extension.
            saveFileDialog1.Filter = "Tab separated xls File (*.xls)|*.xls";
            saveFileDialog1.FileName = FileUtil.toValidFileName(this.getTitle()) + ".xls";
            if (saveFileDialog1.ShowDialog(FindForm()) == DialogResult.OK)
            {
                exportChartData(saveFileDialog1.FileName);
            }
            // Disposed whether or not the user confirmed.
            saveFileDialog1.Dispose();
        }

        public void exportChartData(string dest)
        {
            if (chartData != null)
            {
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(dest))
                {
                    int dataPoints = 0;
                    // Header row: the X axis label, then each set's label, separated by tabs.
                    string output = xAxisLabel;
                    foreach (var d in chartData)
                    {
                        dataPoints = Math.Max(d.XDataPoints.Length, dataPoints);
                        output += "\t" + d.label;
                    }
                    sw.WriteLine(output);
                    // One row per index up to the longest set.
                    for (int i = 0; i < dataPoints; i++)
                    {
                        string outputRow = null; 
                        string yValues = "";
                        foreach (var d in chartData)
                        {
                            string yValue = "";
                            if (i < d.XDataPoints.Length)
                            {
                                // The X cell comes from the first set that has this index, so
                                // shorter sets never leave the row without an X value.
                                if (outputRow == null)
                                {
                                    // On a date axis the double is converted through XDate so the
                                    // cell shows a date instead of a raw number.
                                    if (graphPane.XAxis.Type == AxisType.Date)
                                    {
                                        ZedGraph.XDate xValue = new ZedGraph.XDate(d.XDataPoints[i]);
                                        outputRow = xValue.ToString();
                                    }
                                    else
                                        outputRow = d.XDataPoints[i].ToString();
                                }
                                yValue = d.YDataPoints[i].ToString();
                            }
                            // A set too short for this row still writes a tab with an empty cell:
                            // with A of length 2 and B of length 1, the second row is X, A's
                            // value, then an empty cell.
                            yValues += "\t" + yValue;
                        }
                        sw.WriteLine(outputRow + yValues);
                    }
                }
            }
        }

        public void addData(IEnumerable<SimpleDataSet> data)
        {
            // Appends without redrawing; call refreshChart afterwards.
            this.chartData.AddRange(data);
        }
        public void addData(SimpleDataSet data)
        {
            this.chartData.Add(data);
        }

        public bool showBarLabels { get; set; }

        public BarSettings BarSettings
        {
            // Returned straight from the pane, so changes made through it apply at the next draw.
            get { return graphPane.BarSettings; }
        }

        // Clears the chart
        public void clear()
        {
            this.chartData.Clear();
            if (this.graphPane != null)
            {
                this.graphPane.CurveList.Clear();
                this.graphPane.GraphObjList.Clear();
            }
            // Only repaints the control; unlike the empty case in refreshChart, the axes are not
            // reset.
            this.Refresh();
        }

        private void assignGradientColorsDynamically(BarItem myCurve, double[] dataPoints)
        {
            var colorVals = new double[dataPoints.Length];
            if (gradientColors != null)
            {
                for (int j = 0; j < dataPoints.Length; j++)
                {
                    // Values at or above every boundary keep 1, the top of the gradient.
                    myCurve[j].ColorValue = 1;
                    // Walking from the highest boundary down, each boundary the value is below
                    // overwrites the result, so the lowest such boundary wins. With boundaries
                    // [10, 20], 5 gives 0, 15 gives 0.5 and 25 keeps 1.
                    for (int i = gradientBoundaries.Length - 1; i >= 0; i--)
                    {
                        if (dataPoints[j] < gradientBoundaries[i])
                            myCurve[j].ColorValue = (float)i / gradientBoundaries.Length;
                    }
                    colorVals[j] = myCurve[j].ColorValue;
                }
                // Each bar is coloured by where its ColorValue falls along the gradient built from
                // gradientColors.
                var fill0 = new Fill(gradientColors);
                fill0.Type = FillType.GradientByColorValue;
                fill0.SecondaryValueGradientColor = Color.Empty;
                myCurve.Bar.Fill = fill0;
            }
            else
            {
                // Solid fill in the series colour, with the alpha worked out from opacity at draw
                // time.
                int alpha = Math.Max(Math.Min((int)(255 * opacity), 255), 0); 
                var fill = new Fill(Color.FromArgb(alpha, myCurve.Color));
                fill.SecondaryValueGradientColor = Color.Empty;
                myCurve.Bar.Fill = fill;
            }
        }


        /// <summary>  
        /// Allows more derived versions of this method to process other types of datasets (like stacked barcharts or status charts). 
        /// Should be overridden to process new types. 
        /// </summary>
        protected virtual void processSingleRunDataSet(string label, double y, Color barFillColor, System.Drawing.Drawing2D.DashStyle lineStyle = System.Drawing.Drawing2D.DashStyle.Solid, string barLabel = null)
        {
            // With no X array, ZedGraph places the single bar by its index.
            BarItem curSet = graphPane.AddBar(label, null, new double[] { y }, barFillColor);

            if (showBarLabels && barLabel != null)
            {
                double gap = getGraphPane().YAxis.Scale.MinorStep / 3.0;
                TextObj text = new TextObj(barLabel, curSet.Points[0].X, y + gap);
                text.FontSpec.Border.IsVisible = false;
                getGraphPane().GraphObjList.Add(text);
            }
            assignGradientColorsDynamically(curSet, new double[] { y });
            // The title is set to each set's label, so with several single-bar sets the last one
            // drawn is the one shown.
            setTitle(label);
            graphControl.AxisChange();
        }

        public void addEventTagsLegend()
        {
            // Clears the stored zoom so resetAxis fits the axes to the data just drawn.
            DefaultZoomLevel = null; 
            resetAxis(false);
        }
    }
}
