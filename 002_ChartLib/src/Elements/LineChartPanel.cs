/*
 * Line chart panel built on GenericTELVOTROChartPanel. It uses the base class's graphPane and
 * graphControl and keeps its own list of DataSets plus extra graph objects, from which
 * refreshChart rebuilds every curve whenever data, log scale, point labels or the selection
 * change. processDataSet turns each visible DataSet into a LineItem, or a BarItem for a one-point
 * series, plus optional error bars; log scale replaces y with log10(y). An optional x-range
 * selection is kept as a five-point rectangle, drawn as a dashed box, and edited through a
 * SelectionPanel overlay that appears when the mouse hovers near a selection edge. Clicks on data
 * points are matched within 10 pixels, and menu items for point labels, log scale and
 * tab-separated export are added to the base menu.
 */
using TELVOTROStatistics.Stats;
using CustomDataStructures;
using EnvironmentVariables;
using GuiTemplates.Coloring;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using ZedGraph;

namespace ChartLib.Elements {

        public class LineChartPanel : GenericTELVOTROChartPanel {
                /// <summary>
                /// Copied into each new panel's clipping flag in the constructor, so changing it
                /// affects only panels created later.
                /// </summary>
                public static bool DEFAULTAREAANDLINECLIPPNIG = true;

                /// <summary>
                /// The source for every rebuild: refreshChart recreates all curves from this list
                /// in order, and generated colours are handed out in that order.
                /// </summary>
                protected List<DataSet> chartData = new List<DataSet>();

                /// <summary>
                /// Objects added through the add*Item overrides or addGraphObject. refreshChart
                /// clears the pane's GraphObjList and adds these back, so an object placed straight
                /// on the pane without being listed here disappears on the next refresh.
                /// </summary>
                protected List<GraphObj> graphElements = new List<GraphObj>();

                /// <summary>
                /// Raised whenever a data point was clicked in the graph control
                /// </summary>
                public event EventHandler<Tuple<CurveItem,int>> DataPointClicked;
                /// <summary>
                /// Gates both the click event and the hand cursor on mouse-over.
                /// </summary>
                private bool allowDataPointClick = false;

                private List<ToolStripItem> customMenuItems = new List<ToolStripItem>();

                /// <summary>
                /// Overlay that lets the user drag the selection edges; it fills the panel, is
                /// hidden until adjust shows it, and reports changes to
                /// selectionPanel_SelectionChanged.
                /// </summary>
                private SelectionPanel selectionPanel = new SelectionPanel();
                /// <summary>
                /// The selection as a closed rectangle: row 0 holds x and row 1 holds y for five
                /// points, where points 0 to 3 are corners and point 4 repeats point 0. Only x at
                /// indices 0 and 2 is read as the range start and end.
                /// </summary>
                protected DataSet selection = new DataSet(new double[5], new double[5], "", true, true, GuiTemplates.TemplateColors.TELVOTRO_GREEN, DashStyle.Solid, null, 7.2f, SymbolType.None);

                protected ColorGenerator colorGenerator = new ColorGenerator();
                /// <summary>
                /// Alpha out of 255 for the area fill under lines whose DataSet has fillArea set;
                /// it is passed into processDataSet on each refresh.
                /// </summary>
                protected int alphaChannel = 25;

                private ToolStripMenuItem showPointLabelsMenu = new ToolStripMenuItem("Show Point Labels");
                protected ToolStripMenuItem useLogScaleItem = new ToolStripMenuItem("Use Log Scale");

                private ToolStripMenuItem saveChartData = new ToolStripMenuItem("Save Chart Data");
                protected bool allowManualSelection;
                public event ChartSelectionChangedEventHandler SelectionChanged;
                private OneDataPointBehavior oneDataPointBehavior;
                /// <summary>
                /// A distance in pixels, since it is compared with distances between screen points
                /// produced by GeneralTransform.
                /// </summary>
                private static readonly float CLICKINGDISTANCE = 10f;
                private bool _useAreaAndLineClipping;

                protected virtual void OnSelectionChanged(ChartSelectionChangedEventArgs e) {
                        if (SelectionChanged != null) {
                                SelectionChanged(this, e);
                        }
                }

                /// <summary>
                /// Detaches the handlers this class attached to the selection panel and the graph
                /// control and disposes the menu items, before the base Dispose runs.
                /// </summary>
                public void Dispose() {
                        this.showPointLabelsMenu.Dispose();
                        this.useLogScaleItem.Dispose();
                        this.saveChartData.Dispose();
                        this.Resize -= this.LineChartPanel_Resize;
                        this.selectionPanel.SelectionChanged -= new SelectionChangedEventHandler(this.selectionPanel_SelectionChanged);
                        if (this._graphControl != null) {
                                this._graphControl.MouseMove -= new MouseEventHandler(this.LineChartPanel_MouseMove);
                                this._graphControl.MouseClick -= new MouseEventHandler(this.GraphControl_MouseClick);
                        }
                        base.Dispose();
                }

                public bool AllowDataPointClick {
                        get { return this.allowDataPointClick; }
                        set { this.allowDataPointClick = value; }
                }

                public ZedGraphControl getGraphControl() {
                        return (this.graphControl);
                }

                public ColorGenerator ColorGenerator {
                        set {
                                this.colorGenerator = value;
                        }
                }

                public void setGraphControl(ZedGraphControl graphControl) {
                        this.graphControl = graphControl;
                }

                /// <summary>
                /// Sets the font size to 12 and copies the static clipping default into this
                /// instance.
                /// </summary>
                public LineChartPanel(OneDataPointBehavior onedataPointBehavior = OneDataPointBehavior.ShowPoint, string chartKeyName = null)
                        : base(chartKeyName) {
                        this.oneDataPointBehavior = onedataPointBehavior;
                        this.setFontSize(12);
                        this._useAreaAndLineClipping = DEFAULTAREAANDLINECLIPPNIG;
                }

                public bool UseAreaAndLineClipping {
                        get { return _useAreaAndLineClipping; }
                        set { _useAreaAndLineClipping = value; }
                }

                public void setAlphaChannel(int n) {
                        this.alphaChannel = n;
                }

                /// <summary>
                /// Replaces the custom items with the non-null entries of items; passing null
                /// clears them.
                /// </summary>
                public void setCustomMenuStripItems(IEnumerable<ToolStripItem> items) {
                        this.customMenuItems.Clear();
                        if (items != null) {
                                this.customMenuItems.AddRange(
                                        (from x in items where x != null select x)
                                        );
                        }
                }

                public List<ToolStripItem> getCustomMenuStripItems() {
                        return (this.customMenuItems);
                }

                /// <summary>
                /// Handlers are removed before being added, so calling this each time the menu is
                /// built never subscribes them twice. Items come in this order: point labels, log
                /// scale (only if AllowLogScale), save data, then a separator and the custom items
                /// if there are any. Show Point Labels is enabled only when at least one DataSet
                /// has pointLabels.
                /// </summary>
                protected override List<ToolStripItem> getDerivedPlotSpecificMenuItems() {
                        List<ToolStripItem> menuItems = new List<ToolStripItem>();
                        this.showPointLabelsMenu.Click -= new EventHandler(this.showPointLabelsMenu_Click);
                        this.showPointLabelsMenu.Click += new EventHandler(this.showPointLabelsMenu_Click);

                        this.saveChartData.Click -= this.saveChartData_Click;
                        this.saveChartData.Click += this.saveChartData_Click;

                        this.useLogScaleItem.Click -= this.useLogScaleItem_Click;
                        this.useLogScaleItem.Click += this.useLogScaleItem_Click;

                        menuItems.Add(this.showPointLabelsMenu);
                        if (this.AllowLogScale) {
                                menuItems.Add(this.useLogScaleItem);
                        }
                        menuItems.Add(this.saveChartData);
                        if (this.customMenuItems != null && this.customMenuItems.Count > 0) {
                                menuItems.Add(new ToolStripSeparator());
                                menuItems.AddRange(this.customMenuItems);
                        }
                        bool haveLabels = false;
                        foreach (DataSet ds in chartData) {
                                if (ds.pointLabels != null) {
                                        haveLabels = true;
                                        break;
                                }
                        }
                        this.showPointLabelsMenu.Enabled = haveLabels;
                        return (menuItems);
                }

                /// <summary>
                /// Flips the log-scale flag, then re-applies the stored y label so the Log10 prefix
                /// is added or removed, rebuilds the curves with the new y values, and finally
                /// resets the axes so they fit those values.
                /// </summary>
                protected virtual void useLogScaleItem_Click(object sender, EventArgs e) {
                        this.useLogScaleItem.Checked = !this.useLogScaleItem.Checked;
                        this.setYLabel(this.yAxisLabel);
                        this.refreshChart();
                        this.resetAxis(false);
                }

                public bool AllowLogScale { get; set; }

                /// <summary>
                /// Shows the label with a Log10 prefix while log scale is on, but keeps the
                /// undecorated text in yAxisLabel, so toggling never nests prefixes: "Count" is
                /// shown as "Log10 (Count)" while yAxisLabel stays "Count".
                /// </summary>
                public override void setYLabel(string ylabel) {
                        string newYLabel = ylabel;
                        if (this.UseLogScale) {
                                newYLabel = "Log10 (" + newYLabel + ")";
                        }
                        base.setYLabel(newYLabel);
                        this.yAxisLabel = ylabel;
                }

                /// <summary>
                /// This method turns straight lines into sticks for bar charts etc.
                /// </summary>
                /// <param name="x">Values to represent x-axis</param>
                /// <param name="y">Values to represent y-axis</param>
                /// <param name="xOut">New array with values for x-axis (3 times size of x, plus one) </param>
                /// <param name="yOut">New array with values for y-axis (3 times size of y, plus one) </param>
                public static void ToSticks(double[] x, double[] y, out double[] xOut, out double[] yOut) {
                        // Each input point produces three outputs at its x: (x, 0), (x, y), (x,
                        // 0), which draws a vertical stick from the baseline. For x = {2}, y =
                        // {5}, n = 4 and the result is xOut {2, 2, 2, 0}, yOut {0, 5, 0, 0}; the
                        // extra last slot is left at 0. Values pass through float, so precision
                        // beyond float is lost.
                        int n = x.Length * 3 + 1;
                        xOut = new double[n];
                        yOut = new double[n];
                        int c = 0;
                        for (int i = 0, len = x.Length; i < len; i++) {
                                xOut[c] = (float)x[i];
                                yOut[c++] = 0;

                                xOut[c] = (float)x[i];
                                yOut[c++] = (float)y[i];

                                xOut[c] = (float)x[i];
                                yOut[c++] = 0;
                        }
                }

                /// <summary>
                /// Flips the menu check and stores it through ShowPointLabels, whose setter
                /// rebuilds the chart.
                /// </summary>
                private void showPointLabelsMenu_Click(object sender, EventArgs e) {
                        ((ToolStripMenuItem)sender).Checked = !((ToolStripMenuItem)sender).Checked;
                        this.ShowPointLabels = ((ToolStripMenuItem)sender).Checked;
                }

                private void saveChartData_Click(object sender, EventArgs e) {
                        SaveFileDialog saveFileDialog = SmartFileDialog.getSaveFileDialog("LineChartData");
                        saveFileDialog.Filter = "Tab separated xls File (*.xls)|*.xls";
                        // The file name comes from the chart title made file-safe plus ".xls";
                        // exportChartData writes tab-separated text.
                        saveFileDialog.FileName = FileUtil.toValidFileName(getTitle()) + ".xls";
                        if (saveFileDialog.ShowDialog(FindForm()) == System.Windows.Forms.DialogResult.OK) {
                                this.exportChartData(saveFileDialog.FileName);
                        }
                        saveFileDialog.Dispose();
                }

                /// <summary>
                /// The state lives only in the menu item's Checked flag; setting it rebuilds the
                /// chart so labels appear or vanish.
                /// </summary>
                public bool ShowPointLabels {
                        get { return (this.showPointLabelsMenu.Checked); }
                        set {
                                this.showPointLabelsMenu.Checked = value;
                                this.refreshChart();
                        }
                }

                /// <summary>
                /// Skips sets with no points and writes two columns per remaining set, with headers
                /// "(x)&lt;x title&gt;_[label]" and "(y)&lt;y title&gt;_[label]". Row k holds point
                /// k of every set, so shorter sets leave null cells that are written as empty text.
                /// For sets with 3 and 2 points there are 4 columns and 3 data rows, and the third
                /// row ends in two empty cells. Values go through the custom axis scale's
                /// getScaleValue when one is set.
                /// </summary>
                public void exportChartData(string dest) {
                        if (this.chartData != null) {
                                List<DataSet> dss = chartData.Where(x => x.dataPoints.GetLength(1) > 0).ToList();
                                string[] headLines = new string[dss.Count * 2];
                                List<string[]> rows = new List<string[]>();
                                for (int i = 0; i < dss.Count; i++) {
                                        DataSet ds = dss[i];
                                        headLines[i * 2] = "(x)" + graphPane.XAxis.Title.Text + "_" + (ds.label != null ? "[" + ds.label + "]" : "");
                                        headLines[i * 2 + 1] = "(y)" + graphPane.YAxis.Title.Text + "_" + (ds.label != null ? "[" + ds.label + "]" : "");
                                        for (int k = 0; k < ds.dataPoints.GetLength(1); k++) {
                                                if (k >= rows.Count) {
                                                        rows.Add(new string[headLines.Length]);
                                                }
                                                string[] row = rows[k];
                                                int offset = i * 2;
                                                row[offset++] = customXAxisScale != null ?
                                                customXAxisScale.getScaleValue(ds.dataPoints[0, k], false) : ds.dataPoints[0, k].ToString();
                                                row[offset] = customYAxisScale != null ?
                                                customYAxisScale.getScaleValue(ds.dataPoints[1, k], false) : ds.dataPoints[1, k].ToString();
                                        }
                                }
                                System.IO.StreamWriter file = new System.IO.StreamWriter(dest);
                                string[] line = headLines;
                                // i starts at -1, so the first pass writes headLines; after that,
                                // line becomes rows[0], rows[1] and so on, and turns null after
                                // the last row, which ends the loop.
                                for (int i = -1; line != null; i++, line = i < rows.Count ? rows[i] : null) {
                                        string text = "";
                                        string sep = "";
                                        for (int k = 0; k < line.Length; k++) {
                                                text += sep + line[k];
                                                sep = "\t";
                                        }
                                        file.WriteLine(text);
                                        file.Flush();
                                }
                                file.Close();
                        }
                }

                /// <summary>
                /// This override and the three after it create the object in the base class and
                /// also record it in graphElements, so it survives the GraphObjList clear in
                /// refreshChart.
                /// </summary>
                public override ZedGraph.TextObj addTextItem(string text, double x, double y, CoordType coordType, Color c,
                float fontSize = 12, bool border = false,
                ZedGraph.AlignH alignH = ZedGraph.AlignH.Left, ZedGraph.AlignV alignV = ZedGraph.AlignV.Center) {
                        TextObj item = base.addTextItem(text, x, y, coordType, c, fontSize, border, alignH, alignV);
                        this.graphElements.Add(item);
                        return item;
                }

                public override BoxObj addBoxItem(double x, double y, double width, double height, CoordType coordType,
                 Color lineColor, Color fillColor, DashStyle dashStyle) {
                        BoxObj item = base.addBoxItem(x, y, width, height, coordType, lineColor, fillColor, dashStyle);
                        this.graphElements.Add(item);
                        return item;
                }

                public override ImageObj addImageItem(System.Drawing.Image img, double x, double y, double width, double height, CoordType coordType) {
                        ImageObj item = base.addImageItem(img, x, y, width, height, coordType);
                        this.graphElements.Add(item);
                        return item;
                }

                public override ZedGraph.LineObj addLineItem(double xFrom, double yFrom, double xTo, double yTo, CoordType coordType, Color c, DashStyle dashStyle, float width) {
                        LineObj item = base.addLineItem(xFrom, yFrom, xTo, yTo, coordType, c, dashStyle, width);
                        this.graphElements.Add(item);
                        return (item);
                }

                /// <summary>
                /// Only records the object; it appears on the pane at the next refreshChart.
                /// </summary>
                public void addGraphObject(GraphObj obj) {
                        this.graphElements.Add(obj);
                }

                /// <summary>
                /// Mouse handlers are attached here and removed in flushGraphControl; the two must
                /// stay paired so that swapping controls leaves no stale subscription.
                /// </summary>
                protected override void initializeGraphControl(ZedGraphControl graphControl) {
                        base.initializeGraphControl(graphControl);
                        graphControl.MouseMove += new MouseEventHandler(this.LineChartPanel_MouseMove);
                        graphControl.MouseClick += GraphControl_MouseClick;
                }

                protected override void flushGraphControl(ZedGraphControl graphControl) {
                        base.flushGraphControl(graphControl);
                        graphControl.MouseMove -= new MouseEventHandler(this.LineChartPanel_MouseMove);
                        graphControl.MouseClick -= GraphControl_MouseClick;
                }

                /// <summary>
                /// Resize and SelectionChanged handlers are removed before being added, so calling
                /// this again does not duplicate them. The selection overlay fills the panel,
                /// starts hidden and sits in front of the chart. Setting ShowSelection to false
                /// also triggers a refresh, which does nothing while chartData is empty.
                /// </summary>
                protected override void initGraphPane() {
                        base.initGraphPane();

                        this.AllowLogScale = true;

                        this.Resize -= this.LineChartPanel_Resize;
                        this.Resize += this.LineChartPanel_Resize;

                        this.selectionPanel.Visible = false;
                        this.selectionPanel.Dock = DockStyle.Fill;
                        this.ShowSelection = false;

                        this.Controls.Add(this.selectionPanel);
                        this.selectionPanel.BringToFront();
                        this.selectionPanel.SelectionChanged -= new SelectionChangedEventHandler(this.selectionPanel_SelectionChanged);
                        this.selectionPanel.SelectionChanged += new SelectionChangedEventHandler(this.selectionPanel_SelectionChanged);
                }

                /// <summary>
                /// Fires DataPointClicked only for a left click while data point clicks are allowed
                /// and Ctrl alone is not held, and only when a point lies within CLICKINGDISTANCE
                /// pixels.
                /// </summary>
                private void GraphControl_MouseClick(object sender, MouseEventArgs e) {
                        if (allowDataPointClick && e.Button == MouseButtons.Left && ModifierKeys != Keys.Control) {
                                CurveItem curve;
                                int index;
                                if (TryGetClosestPoint(e.Location, CLICKINGDISTANCE, out curve, out index)) {
                                        OnDataPointClicked(curve, index);
                                }
                        }
                }

                private void OnDataPointClicked(CurveItem item, int index) {
                        if (DataPointClicked != null) {
                                DataPointClicked(this, new Tuple<CurveItem, int>(item, index));
                        }
                }

                public Color ChartBackColor {
                        get { return graphPane.Fill.Color; }
                        set { graphPane.Fill.Color = value; }
                }

                private void showLegendMenu_Click(object sender, EventArgs e) {
                        ((ToolStripMenuItem)sender).Checked = !((ToolStripMenuItem)sender).Checked;
                        this.showLegend(((ToolStripMenuItem)sender).Checked);
                }

                public int Count {
                        get { return chartData.Count; }
                }

                /// <summary>
                /// Runs only while no mouse button is pressed. pmin is the screen position of the
                /// selection's left edge at the Y minimum (bottom) and pmax the right edge at the Y
                /// maximum (top). When the cursor is not over a clickable point and lies within 7
                /// px of either edge, vertically inside the plot, the selection overlay is shown
                /// through adjust, unless it is already visible.
                /// </summary>
                private void LineChartPanel_MouseMove(object sender, MouseEventArgs e) {
                        if (e.Button == MouseButtons.None) {
                                if ((this.allowManualSelection && this.ShowSelection) || this.allowDataPointClick) {
                                        var pmin = this.graphPane.GeneralTransform(selection.dataPoints[0, 0], this.graphPane.YAxis.Scale.Min, CoordType.AxisXYScale);
                                        var pmax = this.graphPane.GeneralTransform(selection.dataPoints[0, 2], this.graphPane.YAxis.Scale.Max, CoordType.AxisXYScale);

                                        bool showHand = false;
                                        if (this.allowDataPointClick) {
                                                CurveItem curve;
                                                int index;
                                                if (TryGetClosestPoint(e.Location, CLICKINGDISTANCE, out curve, out index)) {
                                                        showHand = true;
                                                        this.graphControl.Cursor = Cursors.Hand;
                                                }
                                        }

                                        //not in cursor 'hand-mode'
                                        if (!showHand) {
                                                if ((e.X >= pmin.X - 7 && e.X <= pmin.X + 7) ||
                                                        (e.X >= pmax.X - 7 && e.X <= pmax.X + 7)) {
                                                        if (e.Y <= pmin.Y && e.Y >= pmax.Y && !this.selectionPanel.Visible) {
                                                                adjust(selection.dataPoints[0, 0], selection.dataPoints[0, 2]);
                                                        }
                                                }
                                        }
                                }
                        }
                }

                /// <summary>
                /// FindNearestPoint picks a candidate, which is accepted only if its screen
                /// position is closer than tolerance. A point drawn at (100, 50) with the mouse at
                /// (106, 58) is exactly 10 px away, which fails the strict &lt; 10 test.
                /// </summary>
                private bool TryGetClosestPoint(PointF mousePosition, float tolerance, out CurveItem curve, out int index) {
                        if (this.graphPane.FindNearestPoint(mousePosition, out curve, out index)) {
                                PointF p = this.graphPane.GeneralTransform(curve[index].X, curve[index].Y, CoordType.AxisXYScale);
                                float dist = TELVOTROStatistics.Stats.Stats.euclidianDistance(new float[] { p.X, p.Y }, new float[] { mousePosition.X, mousePosition.Y });
                                if (dist < tolerance) {
                                        return true;
                                }
                        }
                        return false;
                }

                /// <summary>
                /// Converts the overlay rectangle's left and right pixel edges back to x values; y
                /// is ignored. Stores them as a start and width, raises SelectionChanged with both
                /// ends and redraws, in that order, so listeners run before the new box is drawn.
                /// </summary>
                private void selectionPanel_SelectionChanged(object sender, SelectionChangedEventArgs e) {
                        Rectangle sel = e.selection;
                        double x0 = 0, x1 = 0, ignore = 0;
                        this.graphPane.ReverseTransform(new PointF(sel.X, sel.Y), out x0, out ignore);
                        this.graphPane.ReverseTransform(new PointF(sel.X + sel.Width, sel.Y), out x1, out ignore);
                        this.setSelection((float)x0, (float)(x1 - x0));
                        OnSelectionChanged(new ChartSelectionChangedEventArgs(x0, x1));
                        this.refreshChart();
                }

                public virtual void AllowManualSelection(bool enable) {
                        this.allowManualSelection = enable;
                }

                public bool DoAllowManualSelection {
                        get { return (this.allowManualSelection); }
                }

                /// <summary>
                /// Gives the overlay the plot area's pixel bounds (left, top - 1, right, bottom -
                /// 1) using the X axis with the Y2 axis. Public so a hosting form can also hook it
                /// to its own Load and Resize.
                /// </summary>
                public void LineChartPanel_Resize(object sender, EventArgs e) {
                        PointF p1 = this.graphPane.GeneralTransform(this.graphPane.XAxis.Scale.Min, this.graphPane.Y2Axis.Scale.Min, CoordType.AxisXY2Scale);
                        PointF p2 = this.graphPane.GeneralTransform(this.graphPane.XAxis.Scale.Max, this.graphPane.Y2Axis.Scale.Max, CoordType.AxisXY2Scale);
                        this.selectionPanel.setBoundries((int)p1.X, (int)p2.Y - 1, (int)p2.X, (int)p1.Y - 1);
                }

                /// <summary>
                /// Acts only when the requested state differs from the current one, and reuses the
                /// menu handler so the label, curves and axes all change together.
                /// </summary>
                public void setLogScale(bool useLogScale) {
                        if (useLogScale && !this.useLogScaleItem.Checked) {
                                this.useLogScaleItem_Click(null, null);
                        } else if (!useLogScale && this.useLogScaleItem.Checked) {
                                this.useLogScaleItem_Click(null, null);
                        }
                }

                public bool isLegendVisible() {
                        return (graphPane.Legend.IsVisible);
                }

                /// <summary>
                /// Appends without checking for duplicates and rebuilds the whole chart; both
                /// overloads do the same.
                /// </summary>
                public void addData(params DataSet[] data) {
                        this.chartData.AddRange(data);
                        this.refreshChart();
                }

                public void addData(List<DataSet> data) {
                        this.chartData.AddRange(data);
                        this.refreshChart();
                }

                /// <summary>
                /// Adds a TextObj for each non-null label, matched to curve points by position and
                /// placed 5% of y further from zero: y = 200 gives 210, y = -200 gives -210, y = 0
                /// stays 0. The labels go straight onto the pane, not into graphElements, so each
                /// refresh clears and recreates them. Nothing is drawn unless ShowPointLabels is
                /// on.
                /// </summary>
                public void processDataPointLabels(int indx, Color color, string[] labels, CurveItem curve) {
                        if (labels != null && labels.Length > 0 && this.ShowPointLabels) {
                                var gp = (this.getGraphPane());
                                for (int i = 0; i < curve.Points.Count; i++) {
                                        if (labels[i] != null) {
                                                PointPair point = curve.Points[i];
                                                TextObj lb = new TextObj(labels[i], point.X, point.Y + (point.Y) * (.05), CoordType.AxisXYScale, AlignH.Left, AlignV.Center);
                                                lb.FontSpec.FontColor = color;
                                                lb.ZOrder = ZOrder.E_BehindCurves;
                                                lb.FontSpec.Border.IsVisible = false;
                                                lb.FontSpec.Fill.IsVisible = false;
                                                lb.FontSpec.Size = 12;
                                                lb.IsClippedToChartRect = true;
                                                gp.GraphObjList.Add(lb);
                                        }
                                }
                        }
                }

                public void buildChart() {
                        repaintMe();
                }

                /// <summary>
                /// Marshals itself onto the UI thread if needed, and does nothing while chartData
                /// is empty. The panel is hidden during the rebuild. Curves and objects are
                /// cleared, graphElements are added back, and one colour is generated per DataSet
                /// without userColor, handed out in list order: with three sets where only the
                /// middle one has userColor, two colours are made and the third set gets colors[1].
                /// An exception while processing a DataSet skips just that set. A colour is taken
                /// before processing, so a set that fails or is invisible still consumes its
                /// colour.
                /// </summary>
                protected virtual void refreshChart() {
                        if (this.InvokeRequired) {
                                this.Invoke(new Action(refreshChart));
                        } else {
                                if (this.chartData.Count > 0) {
                                        this.Visible = false;
                                        this.graphPane.CurveList.Clear();
                                        this.graphPane.GraphObjList.Clear();
                                        this.graphPane.GraphObjList.AddRange(this.graphElements);
                                        int count = 0;
                                        foreach (DataSet ds in chartData) {
                                                count += ds.userColor != null ? 0 : 1;
                                        }
                                        Color[] colors = this.colorGenerator.getColors(count, 255);
                                        int offsetColor = 0;

                                        // Adds 10% of the data range as margin above and below on
                                        // the Y axis.
                                        this.graphPane.YAxis.Scale.MaxGrace = .1;
                                        this.graphPane.YAxis.Scale.MinGrace = .1;

                                        int i = 0;
                                        List<CurveItem> curves = new List<CurveItem>();
                                        foreach (DataSet ds in this.chartData) {
                                                Color c;
                                                if (ds.userColor != null) {
                                                        c = (Color)ds.userColor;
                                                } else {
                                                        c = colors[offsetColor++];
                                                }
                                                try {
                                                        CurveItem curveItem = this.processDataSet(ds, c, ds.dashStyle, ds.symbolType, this.alphaChannel);
                                                        if (curveItem != null) {
                                                                // ZedGraph clips every curve to the chart rectangle itself.
                                                                curves.Add(curveItem);
                                                                processDataPointLabels(i, c, ds.pointLabels, curveItem);
                                                        }
                                                        i++;
                                                }
                                                catch (System.Exception) {
                                                }
                                        }

                                        this.graphPane.CurveList.AddRange(curves);
                                        this.graphControl.IsEnableVPan = false;
                                        // Stretches the selection's y values to the current Y
                                        // range, turns Y autoscaling off so that range stays, and
                                        // draws a dashed box that spans the selected x range and,
                                        // through the chart-fraction y of 0 to 1, the full plot
                                        // height.
                                        if (this.ShowSelection) {
                                                this.selection.dataPoints[1, 0] = (float)this.graphPane.YAxis.Scale.Min;
                                                this.selection.dataPoints[1, 1] = (float)this.graphPane.YAxis.Scale.Max;
                                                this.selection.dataPoints[1, 2] = (float)this.graphPane.YAxis.Scale.Max;
                                                this.selection.dataPoints[1, 3] = (float)this.graphPane.YAxis.Scale.Min;
                                                this.selection.dataPoints[1, 4] = this.selection.dataPoints[1, 0];

                                                this.graphPane.YAxis.Scale.MaxAuto = false;
                                                this.graphPane.YAxis.Scale.MinAuto = false;

                                                var box = new BoxObj(selection.dataPoints[0, 0], 0,
                                                   selection.dataPoints[0, 2] - selection.dataPoints[0, 0], 1,
                                                  GuiTemplates.TemplateColors.TELVOTRO_GREEN, Color.FromArgb(13, GuiTemplates.TemplateColors.TELVOTRO_GREEN));

                                                box.Border.Style = DashStyle.Dash;
                                                box.Location.CoordinateFrame = CoordType.XScaleYChartFraction;
                                                box.IsClippedToChartRect = true;
                                                box.ZOrder = ZOrder.E_BehindCurves;
                                                this.graphPane.GraphObjList.Add(box);
                                        }
                                        this.graphControl.AxisChange();

                                        this.Invalidate();
                                        this.Refresh();
                                        // Passes min(0, current Y minimum) as the lower y bound,
                                        // so an axis starting at 3 is extended down to 0, while
                                        // one starting at -2 keeps -2.
                                        this.setZoom(null, null, Math.Min(0, this.graphPane.YAxis.Scale.Min));

                                        this.Visible = true;
                                }
                        }
                }

                /// <summary>
                /// Stored in selection.visible. The setter rebuilds the chart only once graphPane
                /// exists, so it can be set before the pane is initialised.
                /// </summary>
                public bool ShowSelection {
                        get {
                                return (this.selection != null && this.selection.visible);
                        }
                        set {
                                if (this.selection != null) {
                                        this.selection.visible = value;
                                        if (this.graphPane != null) {
                                                this.refreshChart();
                                        }
                                }
                        }
                }

                /// <summary>
                /// Returns null for an invisible DataSet. Error bars are made when hiLowBaseValues
                /// has one entry per point, spanning y ± that value (in log units when log scale is
                /// on). With log scale off, the 2 x n double array is copied with Buffer.BlockCopy:
                /// it is row-major, so the first 8n bytes are the x row and the next 8n the y row;
                /// for n = 3, bytes 0-23 go to x and 24-47 to y.
                /// </summary>
                protected virtual CurveItem processDataSet(DataSet d, Color lineColor, DashStyle lineStyle = DashStyle.Solid,
                                                                                SymbolType symbolType = SymbolType.None, int alpha = 25) {
                        CurveItem cc = null;
                        if (d.visible) {
                                double[] x = new double[d.dataPoints.GetLength(1)];
                                double[] y = new double[d.dataPoints.GetLength(1)];
                                bool calcError = false;
                                if (d.hiLowBaseValues.Count() == d.dataPoints.GetLength(1)) {
                                        calcError = true;
                                }
                                if (this.UseLogScale) {
                                        for (int i = 0; i < d.dataPoints.GetLength(1); i++) {
                                                x[i] = d.dataPoints[0, i];
                                                y[i] = Math.Log10(d.dataPoints[1, i]);
                                        }
                                } else {
                                        x = new double[d.dataPoints.GetLength(1)];
                                        y = new double[d.dataPoints.GetLength(1)];

                                        Buffer.BlockCopy(d.dataPoints, 0, x, 0, 8 * x.Length);
                                        Buffer.BlockCopy(d.dataPoints, 8 * y.Length, y, 0, 8 * y.Length);
                                }

                                PointPairList p = new PointPairList();
                                if (calcError) {
                                        for (int i = 0; i < d.dataPoints.GetLength(1); i++) {
                                                double high = y[i] + d.hiLowBaseValues[i];
                                                double low = y[i] - d.hiLowBaseValues[i];
                                                p.Add(x[i], high, low);
                                        }
                                }

                                if (x.Length == 1) {
                                        // AddExtremeNeutralPoints puts a neutral (y = 0) point one
                                        // x unit either side, so the single value is drawn as a peak.
                                        if (this.oneDataPointBehavior == OneDataPointBehavior.AddExtremeNeutralPoints) {
                                                x = new double[] { x[0] - 1, x[0], x[0] + 1 };
                                                y = new double[] { 0, y[0], 0 };
                                        }
                                        // Only ShowBar produces a curve here; for other behaviours
                                        // cc stays null and the LineItem branch below draws the
                                        // one or three points.
                                        cc = this.getOneDataPoinCurve(x, y, d.label, lineColor);
                                }

                                if (cc == null) {
                                        // A DataSet whose line is hidden is drawn with Diamond
                                        // symbols so its points stay visible. The item is created
                                        // black and takes lineColor at the end of the method.
                                        LineItem line = new LineItem(d.label, x, y, Color.Black, d.lineVisible ? symbolType : SymbolType.Diamond);
                                        line.Line.IsAntiAlias = false;

                                        line.Line.Style = lineStyle;
                                        line.Line.IsVisible = d.lineVisible;
                                        line.Line.Width = d.lineWidth;
                                        line.Symbol.Size = d.symbolSize;
                                        line.Symbol.Fill = new Fill(lineColor);
                                        line.Symbol.IsAntiAlias = false;

                                        if (d.fillArea) {
                                                line.Line.Fill = new Fill(Color.FromArgb(alpha, lineColor));
                                        }
                                        cc = line;
                                }

                                if (calcError) {
                                        // AddErrorBar puts the bars straight onto the pane's
                                        // CurveList, so refreshChart's clear removes them and the
                                        // next rebuild recreates them.
                                        ErrorBarItem errors = this.graphPane.AddErrorBar("", p, lineColor);
                                        errors.Bar.PenWidth = .1f;
                                        errors.Bar.Symbol.IsVisible = false;
                                        errors.Bar.Symbol.Type = SymbolType.HDash;
                                        errors.Bar.Symbol.Border.Width = .1f;
                                        errors.Bar.Symbol.IsVisible = true;
                                        errors.Bar.Symbol.Size = 3;
                                }

                                cc.Color = lineColor;
                        }
                        return (cc);
                }

                /// <summary>
                /// Under ShowBar, draws the single point as a bar with 204/255 alpha (about 80%)
                /// and a plain fill; for any other behaviour it returns null.
                /// </summary>
                private CurveItem getOneDataPoinCurve(double[] xValues, double[] yValues, string label, Color lineColor) {
                        CurveItem retItem = null;
                        if (this.oneDataPointBehavior == OneDataPointBehavior.ShowBar) {
                                lineColor = Color.FromArgb(204, lineColor);
                                retItem = new BarItem(label, xValues, yValues, lineColor);
                                Fill fill = new Fill(lineColor);
                                fill.SecondaryValueGradientColor = Color.Empty;
                                ((retItem as BarItem).Bar).Fill = fill;
                        }

                        return retItem;
                }

                /// <summary>
                /// Screen pixel positions for a value, truncated to int; getX uses the X/Y axis
                /// frame and getY the X/Y2 frame.
                /// </summary>
                public int getX(double x) {
                        PointF p = graphPane.GeneralTransform(x, 0, CoordType.AxisXYScale);
                        return ((int)p.X);
                }

                public int getY(double y) {
                        PointF p = graphPane.GeneralTransform(0, y, CoordType.AxisXY2Scale);
                        return ((int)p.Y);
                }

                /// <summary>
                /// AxisChange runs first so the Y scale minimum and maximum are current. Writes the
                /// rectangle in order: for x = 2 and width = 3, the x values are 2, 2, 5, 5, 2 and
                /// the y values are min, max, max, min, min. Y autoscaling is turned off and the
                /// overlay bounds are updated, but nothing is redrawn here.
                /// </summary>
                public virtual void setSelection(float x, float width) {
                        this.graphControl.AxisChange();

                        this.selection.dataPoints[0, 0] = x;
                        this.selection.dataPoints[0, 1] = x;
                        this.selection.dataPoints[0, 2] = x + width;
                        this.selection.dataPoints[0, 3] = x + width;
                        this.selection.dataPoints[0, 4] = this.selection.dataPoints[0, 0];

                        this.selection.dataPoints[1, 0] = (float)this.graphPane.YAxis.Scale.Min;
                        this.selection.dataPoints[1, 1] = (float)this.graphPane.YAxis.Scale.Max;
                        this.selection.dataPoints[1, 2] = (float)this.graphPane.YAxis.Scale.Max;
                        this.selection.dataPoints[1, 3] = (float)this.graphPane.YAxis.Scale.Min;
                        this.selection.dataPoints[1, 4] = this.selection.dataPoints[1, 0];

                        this.graphPane.YAxis.Scale.MaxAuto = false;
                        this.graphPane.YAxis.Scale.MinAuto = false;

                        PointF p1 = this.graphPane.GeneralTransform(this.graphPane.XAxis.Scale.Min, this.graphPane.Y2Axis.Scale.Min, CoordType.AxisXY2Scale);
                        PointF p2 = this.graphPane.GeneralTransform(this.graphPane.XAxis.Scale.Max, this.graphPane.Y2Axis.Scale.Max, CoordType.AxisXY2Scale);
                        this.selectionPanel.setBoundries((int)p1.X, (int)p2.Y - 1, (int)p2.X, (int)p1.Y - 1);
                }

                /// <summary>
                /// Reverses setSelection, reading x from point 0 and the width from point 2 minus
                /// point 0.
                /// </summary>
                public void getSelection(out float x, out float width) {
                        x = (float)this.selection.dataPoints[0, 0];
                        width = (float)this.selection.dataPoints[0, 2] - x;
                }

                /// <summary>
                /// Converts both edges to pixels, refreshes the overlay bounds, and shows the
                /// overlay with a zero-height rectangle that is adjusted on the X axis only.
                /// </summary>
                private void adjust(double x1, double x2) {
                        int ix1 = this.getX(x1);
                        int ix2 = this.getX(x2);
                        this.LineChartPanel_Resize(this, null);
                        this.selectionPanel.setSelection(new Rectangle(ix1, 0, ix2 - ix1, 0), false, AdjustmentMode.X_Axis);
                        selectionPanel.Visible = true;
                }

                public void addSelectionHandler(SelectionChangedEventHandler handler) {
                        this.selectionPanel.SelectionChanged += handler;
                }

                /// <summary>
                /// The ShowSelection setter's refresh returns early because chartData is already
                /// empty, so curves, objects and the base class's customCurveItems are cleared
                /// explicitly before the repaint.
                /// </summary>
                public void clear() {
                        this.chartData.Clear();
                        this.ShowSelection = false;
                        this.graphPane.CurveList.Clear();
                        this.ClearGraphObjectList();
                        this.customCurveItems.Clear();
                        this.repaintMe();
                }

                /// <summary>
                /// Clears the record as well as the pane, so the objects do not come back on the
                /// next refresh.
                /// </summary>
                public void ClearGraphObjectList() {
                        this.graphPane.GraphObjList.Clear();
                        this.graphElements.Clear();
                }

                public void repaintMe() {
                        this.refreshChart();
                        this.Refresh();
                }

                /// <summary>
                /// Takes the first x of each set, which is the true minimum only when each set's x
                /// values ascend; with no DataSets it returns double.MaxValue. getMaxXValue
                /// likewise reads the last x of each set.
                /// </summary>
                public double getMinXValue() {
                        double min = double.MaxValue;
                        foreach (DataSet d in this.chartData) {
                                min = Math.Min(d.dataPoints[0, 0], min);
                        }

                        return (min);
                }

                public double getMaxXValue() {
                        double max = double.MinValue;
                        foreach (DataSet d in this.chartData) {
                                max = Math.Max(d.dataPoints[0, d.dataPoints.GetLength(1) - 1], max);
                        }
                        return (max);
                }

                /// <summary>
                /// Requires at least one DataSet. found is the first index in chartData[0] whose x
                /// is at or past the selection start, and that index is used for every set, so all
                /// sets must share x positions. For x values 1, 2, 3, 4 and a selection from 1.5 to
                /// 3.5, found = 1 and indices 1 and 2 are scanned. Returns 0 when manual selection
                /// is off or no x reaches the start. getSelectionMinY below does the same for the
                /// minimum.
                /// </summary>
                public double getSelectionMaxY() {
                        if (this.allowManualSelection && (this.selection != null)) {
                                double minx = this.selection.dataPoints[0, 0];
                                double maxx = (float)this.selection.dataPoints[0, 2];
                                int found = -1;
                                for (int i = 0; i < this.chartData[0].dataPoints.GetLength(1) && found < 0; i++) {
                                        if (minx <= this.chartData[0].dataPoints[0, i]) { found = i; }
                                }

                                if (found >= 0) {
                                        double maxy = double.MinValue;
                                        foreach (DataSet d in this.chartData) {
                                                for (int i = found; i < d.dataPoints.GetLength(1) && d.dataPoints[0, i] <= maxx; i++) {
                                                        maxy = Math.Max(d.dataPoints[1, i], maxy);
                                                }
                                        }
                                        return maxy;
                                }
                        }
                        return 0.0;
                }

                public double getSelectionMinY() {
                        if (this.allowManualSelection && (this.selection != null)) {
                                double minx = this.selection.dataPoints[0, 0];
                                double maxx = (float)this.selection.dataPoints[0, 2];
                                int found = -1;
                                for (int i = 0; i < this.chartData[0].dataPoints.GetLength(1) && found < 0; i++) {
                                        if (minx <= this.chartData[0].dataPoints[0, i]) { found = i; }
                                }

                                if (found >= 0) {
                                        double miny = double.MaxValue;
                                        foreach (DataSet d in this.chartData) {
                                                for (int i = found; i < d.dataPoints.GetLength(1) && d.dataPoints[0, i] <= maxx; i++) {
                                                        miny = Math.Min(d.dataPoints[1, i], miny);
                                                }
                                        }
                                        return miny;
                                }
                        }
                        return 0.0;
                }

                public double getMaxY() {
                        return (this.graphPane.YAxis.Scale.Max);
                }

                public double getMinY() {
                        return (this.graphPane.YAxis.Scale.Min);
                }

                public double getMaxX() {
                        return (this.graphPane.XAxis.Scale.Max);
                }

                public double getMinX() {
                        return (this.graphPane.XAxis.Scale.Min);
                }

                /// <summary>
                /// Copies range, steps, magnitude, base tic and label gap from another axis, for
                /// example to line up two charts; it does not redraw.
                /// </summary>
                public void setXAxis(XAxis axis) {
                        this.graphPane.XAxis.Scale.Min = axis.Scale.Min;
                        this.graphPane.XAxis.Scale.Max = axis.Scale.Max;
                        this.graphPane.XAxis.Scale.MinorStep = axis.Scale.MinorStep;
                        this.graphPane.XAxis.Scale.MajorStep = axis.Scale.MajorStep;
                        this.graphPane.XAxis.Scale.Mag = axis.Scale.Mag;
                        this.graphPane.XAxis.Scale.BaseTic = axis.Scale.BaseTic;
                        this.graphPane.XAxis.Scale.LabelGap = axis.Scale.LabelGap;
                }

                /// <summary>
                /// The selection's top y is set and the chart rebuilt before the Y scale values are
                /// copied, so the copied range is not redrawn by this call.
                /// </summary>
                public void setYAxis(YAxis axis) {
                        this.selection.dataPoints[1, 1] = (float)axis.Scale.Max;
                        this.selection.dataPoints[1, 2] = (float)axis.Scale.Max;
                        this.refreshChart();

                        this.graphPane.YAxis.Scale.Min = axis.Scale.Min;
                        this.graphPane.YAxis.Scale.Max = axis.Scale.Max;
                        this.graphPane.YAxis.Scale.MinorStep = axis.Scale.MinorStep;
                        this.graphPane.YAxis.Scale.MajorStep = axis.Scale.MajorStep;
                        this.graphPane.YAxis.Scale.Mag = axis.Scale.Mag;
                        this.graphPane.YAxis.Scale.BaseTic = axis.Scale.BaseTic;
                        this.graphPane.YAxis.Scale.LabelGap = axis.Scale.LabelGap;
                }

                public override GraphPane getGraphPane() {
                        return (this.graphPane);
                }

                /// <summary>
                /// Drops all SelectionChanged subscribers when the finalizer runs.
                /// </summary>
                ~LineChartPanel() {
                        this.SelectionChanged = null;
                }

                /// <summary>
                /// Marshals onto the graph control's thread before disposing it.
                /// </summary>
                private void dispose() {
                        if (this.graphControl.InvokeRequired) {
                                this.graphControl.Invoke(new Action(dispose));
                        } else {
                                this.graphControl.Dispose();
                        }
                }

                /// <summary>
                /// The setter changes only the menu check; the y label and curves follow at the
                /// next refresh. setLogScale performs the full switch.
                /// </summary>
                public bool UseLogScale {
                        get { return (this.useLogScaleItem.Checked); }
                        set { this.useLogScaleItem.Checked = value; }
                }
        }
}
