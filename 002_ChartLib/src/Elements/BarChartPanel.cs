/*
 * Draws data sets as bars on a ZedGraph pane, with text category labels on the X axis. Data added
 * through addData is kept in chartData, and every change runs refreshChart. refreshChart rebuilds
 * all bar curves through processDataSet and then rebuilds the value annotations through
 * createBarLabels. The Relative menu switch maps the bar type between Overlay and SortedOverlay,
 * or between Stack and PercentStack, and puts a prefix on the Y axis title; cluster bars have it
 * withdrawn. Fill colours come either from a colour generator palette per set or, when set, from
 * value-based grading colours, and the chart data can be written out as a tab-separated file.
 */
namespace ChartLib.Elements
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Printing;
    using System.IO;
    using System.Windows.Forms;
    using EnvironmentVariables;
    using GuiTemplates.Coloring;
    using ZedGraph;

    public class BarChartPanel : GenericTELVOTROChartPanel
    {

        /// <summary>
        /// Every set ever added, visible or not; refreshChart draws the visible ones and
        /// exportChartData writes all of them.
        /// </summary>
        protected List<DataSet> chartData = new List<DataSet>();

        /// <summary>
        /// Extra menu entries shown after the chart's own. setCustomMenuStripItems appends to this
        /// list, so clearCustomMenuStripItems must run first to replace them.
        /// </summary>
        private List<ToolStripItem> customMenuItems = new List<ToolStripItem>();

        private ColorGenerator colorGenerator = new ColorGenerator();
        /// <summary>
        /// Fill opacity from 0 to 1, turned into an alpha of 255 times this value and clamped to
        /// 0..255; 0.5 gives alpha 127.
        /// </summary>
        protected double opacity = 1.0;

        /// <summary>
        /// Longest X label shown before trimming; the MaxXLabelLength setter keeps it at least 1.
        /// </summary>
        private int maxXLabelLength = 8;
        public bool AllowRelative { get; set; } // allows or doesn't allow percentage usage

        private ToolStripMenuItem usePercentage;
        private ToolStripMenuItem annotateData = new ToolStripMenuItem("Annotate Data"); // new toolstipitem to add to menu
        private ToolStripMenuItem saveChartData = new ToolStripMenuItem("Save Chart Data");

        /// <summary>
        /// Y axis title without the "Relative " prefix, kept by setYLabel so the prefix can be
        /// added and removed again.
        /// </summary>
        private string originalYAxis = "";

        /// <summary>
        /// Grading colours with the opacity alpha already applied, one more than the boundaries;
        /// null means a plain fill per set.
        /// </summary>
        private Color[] gradientColors = null;

        /// <summary>
        /// Value limits between the grading colours, sorted ascending.
        /// </summary>
        private double[] gradientBoundaries = null;

        private bool annotationManuallyChecked = false; //true once manually interacted with 

        /// <summary>
        /// Untrimmed X labels of the last visible set drawn, shown in tool tips.
        /// </summary>
        private string[] fullXAxisLabels;

        /// <summary>
        /// Sets the bar type first, because both the Relative check state and setBarChartSettings
        /// read it, so a PercentStack or SortedOverlay start type leaves Relative checked.
        /// </summary>
        public BarChartPanel(double opacity = 1.0, BarType barType = BarType.Overlay, Color[] gradientColors = null, double[] gradientBoundaries = null, bool allowRelative = true, String chartKeyName = null) : base(chartKeyName)
        {
            BarSettings.Type = barType;

            usePercentage.Checked = BarSettings.Type == BarType.SortedOverlay || BarSettings.Type == BarType.PercentStack; // using sorted overlay as temp type for relative
            // The opacity comes first, as the grading colours take their alpha from it.
            this.opacity = opacity;
            setColorCoding(gradientColors, gradientBoundaries);

            this.AllowRelative = allowRelative;
            // Applies the Relative state to the bar type and Y title; for Cluster bars this also
            // turns AllowRelative off, whatever the allowRelative argument was.
            setBarChartSettings();
            AutoTrimXLabel = true;

        }

        /// <summary>
        /// Max(1,value)
        /// </summary>
        public int MaxXLabelLength
        {
            // A value of 0 or less turns trimming off but still stores 1; for example 0 stores 1
            // and sets AutoTrimXLabel to false.
            set
            {
                maxXLabelLength = Math.Max(1, value);
                AutoTrimXLabel = value > 0;
            }
        }

        public double Opacity
        {
            get
            {
                return opacity;
            }
            // Only read again by processDataSet for plain fills at the next refresh; grading
            // colours keep the alpha they got in setColorCoding.
            set
            {
                opacity = value;
            }
        }


        public ColorGenerator ColorGenerator
        {
            set
            {
                // Used for the palette at the next refreshChart.
                colorGenerator = value;
            }
        }


        public void refreshMe()
        {
            refreshChart();
        }

        /// <summary>
        /// Adds the untrimmed X label below the base tool tip, since the axis may only show a
        /// trimmed one; an index outside the label array adds nothing.
        /// </summary>
        protected override string getToolTipForSelectedPoint(ZedGraphControl graphControl, GraphPane graphPane, CurveItem curve, int dpIndexInCurve)
        {
            String t = base.getToolTipForSelectedPoint(graphControl, graphPane, curve, dpIndexInCurve);

            if (fullXAxisLabels != null && dpIndexInCurve >= 0 && dpIndexInCurve < fullXAxisLabels.Length)
            {
                t += "\n\n" + fullXAxisLabels[dpIndexInCurve];
            }
            return t;
        }

        /// <summary>
        /// Sets colorcoding. Must make sure gradientColors.Length == gradientBoundaries.Length + 1!
        /// </summary>
        /// <param name="gradientColors"></param>
        /// <param name="gradientBoundaries"></param>
        public void setColorCoding(Color[] gradientColors, double[] gradientBoundaries)
        {
            // Mismatched lengths or a null array leave the current colour coding unchanged.
            if (gradientColors != null && gradientBoundaries != null && gradientColors.Length == gradientBoundaries.Length + 1)
            {
                // Sorts the caller's array in place, and that same sorted array is the one kept.
                Array.Sort(gradientBoundaries);
                this.gradientColors = new Color[gradientColors.Length];
                // Opacity 0.4 gives (int)102.0 = 102; values above 1 clamp to 255 and values below
                // 0 clamp to 0.
                int alpha = Math.Max(Math.Min((int)(255.0 * opacity), 255), 0);

                for (int i = 0; i < gradientColors.Length; i++)
                {
                    this.gradientColors[i] = Color.FromArgb(alpha, gradientColors[i].R, gradientColors[i].G, gradientColors[i].B);
                }
                this.gradientBoundaries = gradientBoundaries;
            }
        }

        /// <summary>
        /// Uses a text X axis, so bars are placed by position and labelled from TextLabels. The
        /// Relative menu item is created and wired here, and the resize handler is attached.
        /// </summary>
        protected override void initGraphPane() //initialize graph pane customized for bar plots
        {
            base.initGraphPane();
            graphPane.XAxis.Type = AxisType.Text;
            graphPane.Legend.IsVisible = true;
            usePercentage = new ToolStripMenuItem("Relative");
            usePercentage.Click += new EventHandler(usePercentage_Click);
            Resize += new EventHandler(BarChartPanel_Resize);


        }

        /// <summary>
        /// A new size changes the scale, so the axis is reset and the annotations are built again
        /// at their new positions.
        /// </summary>
        private void BarChartPanel_Resize(object sender, EventArgs e)
        {
            resetAxis(false);
            createBarLabels();
        }

        /// <summary>
        /// Flips the Relative state, recomputes the bar type and Y title, then redraws.
        /// </summary>
        private void usePercentage_Click(object sender, EventArgs e)
        {
            setUsePercentage(!usePercentage.Checked);
            refreshChart();
        }



        /// <summary>
        /// Toggles the value annotations and redraws; refreshChart runs createBarLabels, which
        /// reads this check.
        /// </summary>
        private void AnnotateData_Click(object sender, EventArgs e)
        {


            annotateData.Checked = !annotateData.Checked;
            annotationManuallyChecked = true;
            refreshChart();
        }

        /// <summary>
        /// Setting this only changes the check; the annotations change at the next refresh or
        /// resize.
        /// </summary>
        public bool AnnotateData
        {
            get
            {
                return annotateData.Checked;
            }
            set
            {
                annotateData.Checked = value;
            }
        }

        /// <summary>
        /// Does not redraw; the new bar type shows after refreshChart or refreshMe.
        /// </summary>
        public void setUsePercentage(bool usePercentageValue = true)
        {
            usePercentage.Checked = usePercentageValue;
            setBarChartSettings();
        }

        private void setBarChartSettings()
        {

            // Cluster bars have no relative form, so for them the Relative option is withdrawn
            // instead.
            if (BarSettings.Type != BarType.Cluster)
            {
                // Stacked bars stay stacked: relative stacks become PercentStack.
                bool stacked = BarSettings.Type == BarType.Stack || BarSettings.Type == BarType.PercentStack;


                if (usePercentage.Checked)
                {
                    // For example, Stack with Relative on becomes PercentStack and a Y title of
                    // Counts becomes Relative Counts, while Overlay becomes SortedOverlay.
                    BarSettings.Type = stacked ? BarType.PercentStack : BarType.SortedOverlay;
                    graphPane.YAxis.Title.Text = "Relative " + originalYAxis;

                }
                else
                {
                    // Turning Relative off maps PercentStack back to Stack and SortedOverlay back
                    // to Overlay.
                    BarSettings.Type = stacked ? BarType.Stack : BarType.Overlay;
                    graphPane.YAxis.Title.Text = originalYAxis;
                }
                resetAxis(false);
            }
            else
            {
                AllowRelative = false;
            }
        }

        /// <summary>
        /// Keeps the plain label, so the Relative switch can put "Relative " in front of it.
        /// </summary>
        public override void setYLabel(string ylabel)
        {
            base.setYLabel(ylabel);
            originalYAxis = ylabel;
        }

        public ZedGraphControl getGraphControl() {
            return graphControl;
        }

        /// <summary>
        /// Rebuilds the whole chart from chartData. When called from another thread it re-runs
        /// itself on the control's thread through Invoke.
        /// </summary>
        protected virtual void refreshChart()
        {
            if(InvokeRequired)
            {
                Invoke(new Action(refreshChart));
                return;
            }
         
            // Bar curves and point labels are removed first so nothing is drawn twice; value
            // annotations are removed later by createBarLabels.
            graphPane.CurveList.Clear();
            graphPane.GraphObjList.RemoveAll((GraphObj o) => o is BarPointLabel);
            int i = 0;
            // One palette colour per stored set, visible or not, so a set keeps its colour when
            // another is hidden; a set's userColor overrides it.
            Color[] palette = colorGenerator.getColors(chartData.Count, 255);
            foreach (DataSet d in chartData)
            {
                processDataSet(d, d.userColor == null ? palette[i] : d.userColor.Value, d.dashStyle);
                i++;
            }

            // Custom curves are added after the data bars.
            graphPane.CurveList.AddRange(customCurveItems);
 
            // The control update comes before createBarLabels, so the annotations use the new
            // scale.
            GraphControl.Update();
            createBarLabels();
            // Keeps zero on the Y axis: a scale minimum of 5 becomes 0, while -3 stays.
            graphPane.YAxis.Scale.Min = Math.Min(0, graphPane.YAxis.Scale.Min);

            Invalidate();
            Refresh();

        }

        /// <summary>
        /// Adds one set as a bar curve; a hidden set adds nothing and leaves the labels as they
        /// were.
        /// </summary>
        protected virtual void processDataSet(DataSet d, Color barFillColor, DashStyle lineStyle = DashStyle.Solid)
        {
            if (d.visible) {
                double[] yValues = d.barPlotYValues;
                string[] point_Labels = d.pointLabels;
                string[] xValues = new string[d.barPlotXValues.Length];
                // The labels are copied, so trimming changes only what the axis shows, not the set
                // itself.
                Array.Copy(d.barPlotXValues, xValues, xValues.Length);


                // Each visible set overwrites the full labels, just as it later overwrites the
                // axis TextLabels, so the last visible set's labels are the ones used.
                fullXAxisLabels = new String[xValues.Length];
                Array.Copy(xValues, fullXAxisLabels, xValues.Length);

                if (AutoTrimXLabel)
                {
                    for (int i = 0; i < xValues.Length; i++)
                    {
                        if (xValues[i].Length > maxXLabelLength)
                        {
                            // Keeps the end of long labels: with a limit of 8, Temperature_Max
                            // becomes ...ture_Max.
                            xValues[i] = "..." + xValues[i].Substring(xValues[i].Length - maxXLabelLength);
                        }
                    }
                }


             

                // No X values are given, so bars sit at successive positions on the text axis; a
                // null label becomes an empty legend entry.
                var barItem = graphPane.AddBar(d.label != null ? d.label : "", null, yValues, barFillColor);
                // Updates the scale now, because the label offset below reads its MinorStep.
                graphControl.AxisChange();
                // Per-point labels are drawn only when enabled and when there is exactly one label
                // per value.
                if (showBarLabels && point_Labels != null && point_Labels.Length == yValues.Length)
                {
                    for (int i = 0; i < yValues.Length; i++)
                    {
                        // Each label sits a third of the Y minor step above its bar's top.
                        double textBoxOffset = graphPane.YAxis.Scale.MinorStep / 3.0;
                        TextObj text = new BarPointLabel(point_Labels[i], barItem.Points[i].X, barItem.Points[i].Y + textBoxOffset);

                        text.FontSpec.Border.IsVisible = false;
                        graphPane.GraphObjList.Add(text);
                    }
                }

                double[] cValues = new double[yValues.Length];
                // Each bar gets a ColorValue that picks a grading colour by its value.
                if (gradientColors != null)
                {
                    for (int i = 0; i < yValues.Length; i++)
                    {
                        barItem[i].ColorValue = 1;
                        // Walks the boundaries from highest to lowest, so the last match is the
                        // lowest boundary above the value. With boundaries 10 and 20 and three
                        // colours, 5 gives 0, 15 gives 0.5 and 25 keeps 1.
                        for (int j = gradientBoundaries.Length - 1; j >= 0; j--)
                        {
                            if (yValues[i] < gradientBoundaries[j])
                            {
                                barItem[i].ColorValue = ((float)j) / gradientBoundaries.Length;
                            }
                        }
                        cValues[i] = barItem[i].ColorValue;
                    }

                    // The fill maps ColorValue 0 to the first grading colour and 1 to the last.
                    Fill f = new Fill(gradientColors);
                    f.Type = FillType.GradientByColorValue;
                    f.SecondaryValueGradientColor = Color.Empty;
                    barItem.Bar.Fill = f;

                }
                else
                {
                    // Plain fill uses the curve's colour with the opacity alpha, cut to a third
                    // when the set isn't filled, so opacity 1 gives 255 or 85.
                    int alpha = Math.Max(Math.Min((int)(255.0 * opacity), 255), 0);
                    if (!d.fillArea) { alpha /= 3; }
                    Fill f = new Fill(Color.FromArgb(alpha, barItem.Color));
                    f.SecondaryValueGradientColor = Color.Empty;
                    barItem.Bar.Fill = f;

                }

                // A line width of 0 hides the border.
                barItem.Bar.Border.Style = lineStyle;
                barItem.Bar.Border.Width = d.lineWidth;
                barItem.Bar.Border.IsVisible = d.lineWidth > 0;
                graphPane.XAxis.Scale.TextLabels = xValues;
            }
        }

        /// <summary>
        /// Puts a rounded value label above each bar when Annotate Data is checked, after removing
        /// the previous ones, so it can run again after every refresh or resize.
        /// </summary>
        private void createBarLabels()
        {
            // clears any previously created annotations
            graphPane.GraphObjList.RemoveAll((GraphObj o) => o is BarAnnotation);

            // only adds annotations once pressed
            if (annotateData.Checked)
            {
                // The tallest bar over all bar curves sets the offset; maxY starts at 0, so a
                // chart of only negative bars gets no offset.
                double maxY = 0;
                double totalCurves = 0;
                foreach (CurveItem curve in graphPane.CurveList)
                {
                    if (curve is BarItem)
                    {
                        BarItem bI = (BarItem)curve;
                        for (int j = 0; j < bI.Points.Count; j++)
                        {
                            maxY = Math.Max(bI.Points[j].Y, maxY);
                        }
                        totalCurves += 1;
                    }
                }

                // Labels sit 5% of the tallest bar above each bar; all bars zero means no offset. A
                // percent-stacked bar is always 100 high.
                double offset = (graphPane.BarSettings.Type == BarType.PercentStack ? 100 : maxY) * 0.05;
         
                double currentGroup = 0;
                // Updates the cluster widths before GetBarWidth is read below.
                BarSettings.CalcClusterScaleWidth();

                // The ValueHandler gives bar centres within clusters and the tops of stacked
                // segments.
                ValueHandler valueHandler = new ValueHandler(graphPane, true);


                foreach (CurveItem curve in graphPane.CurveList)
                {



                    if (curve is BarItem)
                    {

                        BarItem bI = (BarItem)curve;


                        for (int i = 0; i < bI.Points.Count; i++)
                        {
                            PointPair tempP = bI.Points[i];
                            double x = tempP.X;
                            // In a cluster the bars of one category sit side by side, so the label
                            // goes to this curve's own bar centre; currentGroup is the curve's
                            // index among the bar curves.
                            if (graphPane.BarSettings.Type == BarType.Cluster)
                            {
                                x = valueHandler.BarCenterValue(curve, curve.GetBarWidth(graphPane), i, x, (int)currentGroup);


                            }
                            double y = tempP.Y;
                            double baseVal, lowVal, hiVal;
                            // A stacked segment sits on the ones below it, so its label goes
                            // above the segment's top.
                            if ((graphPane.BarSettings.Type == BarType.Stack || graphPane.BarSettings.Type == BarType.PercentStack)
                                && valueHandler.GetValues(curve, i, out baseVal, out lowVal, out hiVal))
                            {
                                y = hiVal;
                            }
                            // The text is the point's own value rounded to one decimal, even when
                            // it sits at a stacked top; for example 12.345 shows 12.3.
                            BarAnnotation barLabel = new BarAnnotation(Math.Round(tempP.Y, 1).ToFormattedString(), x, y + offset);
                            barLabel.FontSpec.Border.IsVisible = false;
                            graphPane.GraphObjList.Add(barLabel);

                        }
                        // Counts only bar curves, keeping cluster positions in step with the bar
                        // order.
                        currentGroup += 1;
                    }
                }

            }
        }

        public bool AutoTrimXLabel { get; set; }

        /// <summary>
        /// Call before setCustomMenuStripItems to replace the custom entries rather than add to
        /// them.
        /// </summary>
        public void clearCustomMenuStripItems()
        {
            customMenuItems.Clear();
        }

        /// <summary>
        /// Sets toolstripitems to the menu
        /// </summary>
        /// <param name="items"></param>
        public void setCustomMenuStripItems(IEnumerable<ToolStripItem> items)
        {
            // Null adds nothing; new items are appended after any earlier ones.
            if (items != null)
                customMenuItems.AddRange(items);
        }

        /// <summary>
        /// Builds the chart's own menu entries in this order: Save Chart Data, then Relative when
        /// allowed, then Annotate Data, then the custom items.
        /// </summary>
        protected override List<ToolStripItem> getDerivedPlotSpecificMenuItems()
        {
            List<ToolStripItem> itemList = new List<ToolStripItem>();
            itemList.Add(saveChartData); // appends chart data to menu enables user to save it as excel


            // The menu is built each time it is requested, so each handler is removed before it is
            // added, which leaves one handler per item.
            saveChartData.Click -= saveChartData_Click;
            saveChartData.Click += saveChartData_Click;

            annotateData.Click -= AnnotateData_Click;
            annotateData.Click += AnnotateData_Click;

            if (AllowRelative)
            {
                // Syncs the check with the bar type, which may have been changed through
                // BarSettings since the last setBarChartSettings.
                if (BarSettings.Type != BarType.Cluster)
                {
                    usePercentage.Checked = BarSettings.Type == BarType.SortedOverlay || BarSettings.Type == BarType.PercentStack;
                }
                itemList.Add(usePercentage);
            }
            itemList.Add(annotateData); // adds annotations to graph 


            itemList.AddRange(customMenuItems);
            return itemList;
        }
        

        /// <summary>
        /// Asks for a target file named after the chart title and writes the chart data there; the
        /// dialog is disposed whether or not the user confirms.
        /// </summary>
        private void saveChartData_Click(object sender, EventArgs e)
        {
            
            SaveFileDialog saveDialog = SmartFileDialog.getSaveFileDialog("BarChartData");
            saveDialog.Filter = "Tab separated xls File (*.xls)|*.xls";
            saveDialog.FileName = getTitle().toValidFileName() +".xls";
            if (saveDialog.ShowDialog(FindForm()) == DialogResult.OK)
            {
                exportChartData(saveDialog.FileName);
            }
            saveDialog.Dispose();
        }

        /// <summary>
        /// Writes chartData as tab-separated text: a header of XLabel and each set's label, then
        /// one row per index up to the longest set. Hidden sets are written too.
        /// </summary>
        public void exportChartData(string dest)
        {
            if (chartData != null)
            {
                // An existing file at dest is overwritten.
                using (StreamWriter writer = new StreamWriter(dest))
                {
                    int maxLength = 0;
                    string header = "XLabel";
                    foreach (var d in chartData)
                    {
                        maxLength = Math.Max(d.barPlotXValues.Length, maxLength);
                        header += "\t" + d.label;
                    }
                    writer.WriteLine(header);
                    for (int i = 0; i < maxLength; i++)
                    {

                        // The row's X label comes from the first set that is long enough to have
                        // this index.
                        string xValue = null; 
                        string yValues = "";
                        foreach (var d in chartData)
                        {
                            string y = "";
                            if (i < d.barPlotXValues.Length)
                            {
                                if (xValue == null)
                                    xValue = d.barPlotXValues[i];
                                y = d.barPlotYValues[i].ToString();
                            }
                            // A set shorter than the row gets an empty cell, so the columns stay
                            // aligned; with sets of 3 and 2 values, the third row ends in an empty
                            // cell.
                            yValues += "\t" + y;
                        }
                        writer.WriteLine(xValue + yValues);

                    }
                }
            }
        }

        /// <summary>
        /// Each add redraws at once; this overload redraws once for all of its sets.
        /// </summary>
        public void addData(IEnumerable<DataSet> data)
        {

            chartData.AddRange(data);
            refreshChart();
        }

        public void addData(DataSet data)
        {

            chartData.Add(data);
            refreshChart();
        }

        /// <summary>
        /// Returns the pane's own settings object, so a change made through it applies directly,
        /// without going through setBarChartSettings.
        /// </summary>
        public BarSettings BarSettings
        {
            get
            {
                return graphPane.BarSettings;
            }
        }

        /// <summary>
        /// Empties the data and the custom curves and removes every graph object, including
        /// annotations and any other text, then repaints.
        /// </summary>
        public void clear()
        {
            chartData.Clear();
            customCurveItems.Clear();
            if (graphPane != null)
            {
                graphPane.CurveList.Clear();
                graphPane.GraphObjList.Clear();

            }
            Refresh();
        }


       

        /// <summary>
        /// Turns on the per-point labels from each set's pointLabels at the next refresh.
        /// </summary>
        public bool showBarLabels { get; set; }

        /// <summary>
        /// Value annotation type, placed and centred in axis scale coordinates; createBarLabels
        /// removes only objects of this type.
        /// </summary>
        private class BarAnnotation : TextObj
        {
            public BarAnnotation(string text, double x, double y) : base(text, x, y, CoordType.AxisXYScale, AlignH.Center, AlignV.Center) { }
        }

        /// <summary>
        /// A data set's bar label, so a refresh can remove the old ones before adding them again.
        /// </summary>
        private class BarPointLabel : TextObj
        {
            public BarPointLabel(string text, double x, double y) : base(text, x, y) { }
        }

    }
}
