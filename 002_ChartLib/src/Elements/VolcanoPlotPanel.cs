/*
 * Draws a volcano plot, placing each point at its log2 ratio against -log10 of its p-value. Points
 * are split into a candidate curve and a non-candidate curve by the two thresholds, and dashed
 * lines mark those thresholds. Hovering within 7 pixels of a threshold line shows the selection
 * panel. A selection change turns the selection back into a threshold, saves it to settings,
 * raises FilterChanged and replots from the arrays and annotator kept by setData. Because the
 * toggle, selection and reset handlers all replot from that stored state, setData must run before
 * any of them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZedGraph;
using CustomDataStructures;
using TELVOTROStatistics.Stats;
using GuiTemplates;

namespace ChartLib.Elements {
  public class VolcanoPlotPanel : GenericTELVOTROChartPanel {
    #region Members
    /// <summary>
    /// Parallel arrays from the last setData; pValues needs at least as many entries as log2Ratios.
    /// </summary>
    private double[] log2Ratios;
    private double[] pValues;

    private double log2RatioThreshold = 1.5;
    private double pValueThreshold = 0.01;

    private LineItem candidates;
    private LineItem other;
    /// <summary>
    /// Entry i holds the input index of the i-th point on the matching curve; labels and hover text
    /// use it to find the right annotation.
    /// </summary>
    private int[] candidateIndices, otherIndices;

    private SelectionPanel selectionPanel = new SelectionPanel();
    private ToolStripMenuItem annotateCandidates = new ToolStripMenuItem("Annotate Candidates");

    private IVolcanoPlotDataAnnotator dataAnnotator;
    
    #endregion

    #region Constructor
    /// <summary>
    /// Reads the thresholds last written by saveThresholds, so they carry over between panels.
    /// </summary>
    public VolcanoPlotPanel()
      : this(ChartLib.Properties.Settings.Default.VolcanoFoldChange, ChartLib.Properties.Settings.Default.VolcanoPValue) { }

    public VolcanoPlotPanel(double log2RatioThreshold, double pValueThreshold, bool annotateCandidates = true) {
      this.log2RatioThreshold = log2RatioThreshold;
      this.pValueThreshold = pValueThreshold;
      this.annotateCandidates.Checked = annotateCandidates;

      // Kept hidden until the mouse comes near a threshold line, and then shown on top of the
      // graph filling the panel.
      selectionPanel.Visible = false;
      selectionPanel.Dock = DockStyle.Fill;

      graphControl.MouseMove += new MouseEventHandler(VolcanoPlotPanel_MouseMove);
      this.annotateCandidates.Click += new EventHandler(AnnotateCandidates_Click);
      this.Controls.Add(selectionPanel);
      selectionPanel.BringToFront();

      // Removing before adding keeps exactly one subscription; a new delegate for the same target
      // and method compares equal.
      selectionPanel.SelectionChanged -= new SelectionChangedEventHandler(selectionPanel_SelectionChanged);
      selectionPanel.SelectionChanged += new SelectionChangedEventHandler(selectionPanel_SelectionChanged);
      this.Resize += new EventHandler(VolcanoPlotPanel_Resize);
      this.setXLabel("Log2 Fold Change");
      this.setYLabel("-Log10 Pvalue");
      this.setTitle("");

      this.showPointValues(true);
    }

    /// <summary>
    /// Flips the check state and replots from stored data so candidate labels appear or disappear.
    /// </summary>
    private void AnnotateCandidates_Click(object sender, EventArgs e) {
      annotateCandidates.Checked = !annotateCandidates.Checked;
      setData(log2Ratios, pValues, dataAnnotator);
    }

    public bool AllowSelectionChange { get; set; } = true;

    /// <summary>
    /// Detaches the handlers attached in the constructor and drops all FilterChanged listeners; the
    /// plotted data is left in place.
    /// </summary>
    public void clear() {
      graphControl.MouseMove -= new MouseEventHandler(VolcanoPlotPanel_MouseMove);
      selectionPanel.SelectionChanged -= new SelectionChangedEventHandler(selectionPanel_SelectionChanged);
      Resize -= new EventHandler(VolcanoPlotPanel_Resize);
      FilterChanged.Clear();
    }

    public SlimEventHandler FilterChanged = new SlimEventHandler();

    /// <summary>
    /// A null argument becomes 0. Nothing is saved or redrawn here; the new values apply on the
    /// next setData. With a p threshold of 0, every positive p-value counts as a non-candidate.
    /// </summary>
    public void setFilter(double? pvalue, double? foldChange) {      
      this.pValueThreshold = !pvalue.HasValue ? 0 : pvalue.Value;      
      this.log2RatioThreshold = !foldChange.HasValue ? 0 : foldChange.Value;
    }

    /// <summary>
    /// Maps the X and Y2 axis scale extremes to pixels and hands them to the selection panel as its
    /// bounds, so a drag stays inside the plot area.
    /// </summary>
    private void VolcanoPlotPanel_Resize(object sender, EventArgs e) {
      PointF topLeft = graphPane.GeneralTransform(
        graphPane.XAxis.Scale.Min, graphPane.Y2Axis.Scale.Min,
        CoordType.AxisXY2Scale);
      PointF bottmRight = graphPane.GeneralTransform(
        graphPane.XAxis.Scale.Max, graphPane.Y2Axis.Scale.Max,
        CoordType.AxisXY2Scale);
      selectionPanel.setBoundries((int)topLeft.X, (int)bottmRight.Y - 1, (int)bottmRight.X, (int)topLeft.Y - 1);
    }

    #endregion

    #region Plotting   

    /// <summary>
    /// When no tooltips are given, the labels double as tooltips.
    /// </summary>
    public void setData(double[] log2Ratios, double[] pValues, string[] labels = null, string[] tooltips = null) {
      if (tooltips == null) {
        tooltips = labels;
      }
      setData(log2Ratios, pValues, new BasicVolcanoPlotDataAnnotator(labels, tooltips));
    }

    public void setData(double[] log2Ratios, double[] pValues, IVolcanoPlotDataAnnotator dataAnnotator) {
      this.dataAnnotator = dataAnnotator;
      this.log2Ratios = log2Ratios;
      this.pValues = pValues;

      List<double> insideX = new List<double>();
      List<double> insideY = new List<double>();
      List<double> outsideX = new List<double>();
      List<double> outsideY = new List<double>();

      // Removes the old points, labels and threshold lines before rebuilding.
      graphPane.CurveList.Clear();
      graphPane.GraphObjList.Clear();

      bool annotate = false;
      double maxValue = 0;
      // A mismatched annotator is still stored, but hover text then leaves it out.
      if (this.dataAnnotator != null && this.dataAnnotator.Length == log2Ratios.Length) {
        annotate = true;
      }
      List<int> inIdx = new List<int>();
      List<int> outIdx = new List<int>();
      for (int i = 0; i < log2Ratios.Length; i++) {
        double log2Ratio = log2Ratios[i];
        // For p = 0.01 this is 2; p = 0 gives positive infinity.
        double logPvalue = -Math.Log10(pValues[i]);
        // Largest absolute ratio, starting at 0, used for the symmetric zoom below.
        maxValue = Math.Max(maxValue, Math.Abs(log2Ratio));
        // A point is a candidate only when its ratio lies outside ±threshold and its p-value is at
        // or below the p threshold. With thresholds 1.5 and 0.01, ratio 2 with p 0.001 is a
        // candidate, while ratio 2 with p 0.05 or ratio 1 with any p is not.
        if (log2Ratio.between(-log2RatioThreshold, log2RatioThreshold) || pValues[i] > pValueThreshold) {
          insideX.Add(log2Ratio);
          insideY.Add(logPvalue);
          inIdx.Add(i);
          continue;
        }
        outsideX.Add(log2Ratio);
        outsideY.Add(logPvalue);
        outIdx.Add(i);
      }
      this.candidateIndices = outIdx.ToArray();
      this.otherIndices = inIdx.ToArray();
      // Labels are drawn only when the annotator matches and the menu item is checked; the leading
      // spaces and left alignment place the text just to the right of the marker.
      for (int i = 0; i < outsideX.Count && annotate && annotateCandidates.Checked; i++) {
        addTextItem("  " + this.dataAnnotator.getLabel(candidateIndices[i]), outsideX[i], outsideY[i], CoordType.AxisXYScale,
          Color.Black, 9, false, AlignH.Left, AlignV.Center);
      }

      // Candidates are drawn red with alpha 150 and the rest gray with alpha 100.
      candidates = graphPane.AddCurve("Candidates", outsideX.ToArray(), outsideY.ToArray(), Color.FromArgb(150,
        TemplateColors.TELVOTRO_RED), SymbolType.Circle);
      other = graphPane.AddCurve("Non-Candidates", insideX.ToArray(), insideY.ToArray(),
         Color.FromArgb(100, Color.Gray), SymbolType.Circle);

      // Lines are hidden and the fill is copied from the border color, so each point is a solid,
      // line-free dot.
      candidates.Line.IsVisible = false;
      other.Line.IsVisible = false;
      candidates.Symbol.Fill.Color = candidates.Symbol.Border.Color;
      other.Symbol.Fill.Color = other.Symbol.Border.Color;
      candidates.Symbol.Fill.IsVisible = true;
      other.Symbol.Fill.IsVisible = true;
      candidates.Symbol.Fill.Type = FillType.Solid;
      other.Symbol.Fill.Type = FillType.Solid;

      // The vertical lines at ±threshold use a Y chart fraction of 0 to 1, so they span the full
      // height at any zoom; the horizontal p line spans the full width in the same way.
      addLineItem(-log2RatioThreshold, 0, -log2RatioThreshold, 1, CoordType.XScaleYChartFraction,
        Color.LightGray, System.Drawing.Drawing2D.DashStyle.Dash, DataSet.DEFAULT_LINESTRENGHT);
      addLineItem(log2RatioThreshold, 0, log2RatioThreshold, 1, CoordType.XScaleYChartFraction,
        Color.LightGray, System.Drawing.Drawing2D.DashStyle.Dash, DataSet.DEFAULT_LINESTRENGHT);
      addLineItem(0, -Math.Log10(pValueThreshold), 1, -Math.Log10(pValueThreshold), CoordType.XChartFractionYScale,
        Color.LightGray, System.Drawing.Drawing2D.DashStyle.Dash, DataSet.DEFAULT_LINESTRENGHT);

      // The x range is symmetric around 0; a largest ratio of 4 gives -4.4 to 4.4.
      DefaultZoomLevel = new ZoomSetting(-maxValue * 1.1, maxValue * 1.1);

      // The axis scale has changed, so the selection bounds are recomputed.
      VolcanoPlotPanel_Resize(null, null);
      Invalidate();
      Refresh();
    }
    /// <summary>
    /// Length comes from the label array, so null labels give 0 and annotations then match only
    /// empty data.
    /// </summary>
    public class BasicVolcanoPlotDataAnnotator : IVolcanoPlotDataAnnotator {
      private string[] label;
      private string[] tooltip;
      public BasicVolcanoPlotDataAnnotator(string[] label, string[] tooltip) {
        this.label = label;
        this.tooltip = tooltip;
      }
      public int Length { get { return label == null ? 0 : label.Length; } }
      public string getLabel(int dpIndex) {
        return label == null ? null : label[dpIndex];
      }
      public string getToolTip(int dpIndex) {
        return tooltip == null ? null : tooltip[dpIndex];
      }
    }
    /// <summary>
    /// Indices passed in are positions in the input arrays. Length must equal the number of points
    /// for labels and hover text to be used.
    /// </summary>
    public interface IVolcanoPlotDataAnnotator {
      int Length { get; }
      string getLabel(int dpIndex);
      string getToolTip(int dpIndex);
    }
    /// <summary>
    /// Maps the hovered point back through the index array of its curve and falls back to the base
    /// header when the annotator does not match or the point belongs to neither curve.
    /// </summary>
    protected override string getDataPointHoverHeader(CurveItem hoveredItem, int hoveredIndex) {
      if (dataAnnotator == null || dataAnnotator.Length != log2Ratios.Length) {
        return base.getDataPointHoverHeader(hoveredItem, hoveredIndex);
      }
      if (hoveredItem == candidates && this.candidateIndices != null && hoveredIndex >= 0 && hoveredIndex < this.candidateIndices.Length) {
        return dataAnnotator.getLabel(candidateIndices[hoveredIndex]);
      }
      if (hoveredItem == other && this.otherIndices != null && hoveredIndex >= 0 && hoveredIndex < this.otherIndices.Length) {
        return dataAnnotator.getLabel(otherIndices[hoveredIndex]);
      }
      return base.getDataPointHoverHeader(hoveredItem, hoveredIndex);
    }
    /// <summary>
    /// The tooltip is appended to the base hover text after a blank line.
    /// </summary>
    protected override string getDataPointHoverText(CurveItem hoveredItem, int hoveredIndex) {
      string text = base.getDataPointHoverText(hoveredItem, hoveredIndex);
      if (dataAnnotator == null || dataAnnotator.Length != log2Ratios.Length) {
        return text;
      }
      if (hoveredItem == candidates && this.candidateIndices != null && hoveredIndex >= 0 && hoveredIndex < this.candidateIndices.Length) {
        text += "\n\n" + dataAnnotator.getToolTip(candidateIndices[hoveredIndex]);
      } else if (hoveredItem == other && this.otherIndices != null && hoveredIndex >= 0 && hoveredIndex < this.otherIndices.Length) {
        text += "\n\n" + dataAnnotator.getToolTip(otherIndices[hoveredIndex]);
      }
      return text;
    }
    private void VolcanoPlotPanel_MouseMove(object sender, MouseEventArgs e) {
      // Ignored while a mouse button is down, which is when a drag is in progress, or when
      // selection changes are disabled.
      if (e.Button != MouseButtons.None || !AllowSelectionChange) {
        return;
      }
      PointF topLeft = graphPane.GeneralTransform(-log2RatioThreshold, graphPane.YAxis.Scale.Min, CoordType.AxisXYScale);
      PointF bottmRight = graphPane.GeneralTransform(log2RatioThreshold, graphPane.YAxis.Scale.Max, CoordType.AxisXYScale);
      double logPvalue = -Math.Log10(pValueThreshold);
      PointF left = graphPane.GeneralTransform(graphPane.XAxis.Scale.Min, logPvalue, CoordType.AxisXY2Scale);
      PointF right = graphPane.GeneralTransform(graphPane.XAxis.Scale.Max, 0, CoordType.AxisXY2Scale);
      // A pointer within 7 pixels of either vertical threshold line, vertically inside the plot,
      // starts an X-axis adjustment. Otherwise, a pointer within 7 pixels of the p line or of the
      // Y2 zero line, and horizontally inside the plot, starts a Y-axis adjustment. Nothing
      // happens while the panel is already visible.
      if (((e.X >= topLeft.X - 7 && e.X <= topLeft.X + 7) || (e.X >= bottmRight.X - 7 && e.X <= bottmRight.X + 7)) && e.Y <= topLeft.Y && e.Y >= bottmRight.Y && !selectionPanel.Visible){
        adjust(-log2RatioThreshold, log2RatioThreshold);
      } else if (((e.Y >= left.Y - 7 && e.Y <= left.Y + 7) || (e.Y >= right.Y - 7 && e.Y <= right.Y + 7)) && (e.X >= left.X && e.X <= right.X && !selectionPanel.Visible)) {
        adjust(logPvalue);
      }
    }

    /// <summary>
    /// Converts the selection's pixel corners back to scale values. In X mode the larger x becomes
    /// the ratio threshold. In Y mode the larger y is read as -log10 p, so y = 2 gives p = 0.01.
    /// Saving and raising FilterChanged happen before the replot, so listeners already see the new
    /// filter values.
    /// </summary>
    private void selectionPanel_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      Rectangle selection = e.selection;
      double startX, startY, endX, endY;
      graphPane.ReverseTransform(new PointF(selection.X, selection.Y), out startX, out startY);
      graphPane.ReverseTransform(new PointF(selection.X + selection.Width, selection.Y + selection.Height), out endX, out endY);

      if (e.adjustmentMode == AdjustmentMode.X_Axis) {
        log2RatioThreshold = Math.Max(startX, endX);
      } else {
        double logPvalue = Math.Max(startY, endY);
        pValueThreshold = Math.Pow(10, -logPvalue);
      }

      saveThresholds();
      FilterChanged.Call(this);
      setData(log2Ratios, pValues, dataAnnotator);
    }

    /// <summary>
    /// The value is the stored log2 ratio threshold, not a linear fold change.
    /// </summary>
    public double FoldChangeFilter {
      get { return log2RatioThreshold; }
    }

    public double PValueFilter {
      get { return pValueThreshold; }
    }

    /// <summary>
    /// Restores the virtual defaults, saves them and replots.
    /// </summary>
    private void resetThresholdsItem_Click(object sender, EventArgs e) {
      log2RatioThreshold = getLogRatioDefaultThreshold();
      pValueThreshold = getSignificanceDefaultThreshold();
      saveThresholds();
      setData(log2Ratios, pValues, dataAnnotator);
    }

    protected virtual double getLogRatioDefaultThreshold() {
      return 0.58;
    }

    protected virtual double getSignificanceDefaultThreshold() {
      return 0.05;
    }

    /// <summary>
    /// Writes both thresholds to application settings and persists them; the parameterless
    /// constructor reads them back.
    /// </summary>
    private void saveThresholds() {
      ChartLib.Properties.Settings.Default.VolcanoFoldChange = log2RatioThreshold;
      ChartLib.Properties.Settings.Default.VolcanoPValue = pValueThreshold;
      ChartLib.Properties.Settings.Default.Save();
    }

    List<ToolStripItem> customToolStripItems = new List<ToolStripItem>();

    /// <summary>
    /// Builds a new list on each call with the annotate toggle first, followed by the custom items
    /// in the order they were added.
    /// </summary>
    protected override List<ToolStripItem> getDerivedPlotSpecificMenuItems() {
      var menuItems = new List<ToolStripItem>() { annotateCandidates };
      menuItems.AddRange(customToolStripItems);
      return menuItems;
    }

    public void AddCustomMenuItem(ToolStripItem item) {
      customToolStripItems.Add(item);
    }
    #endregion

    /// <summary>
    /// Converts both ratio thresholds to pixel x values and shows the panel with a zero-height
    /// rectangle between them.
    /// </summary>
    private void adjust(double x1, double x2) {
      int start = getX(x1);
      int end = getX(x2);
      selectionPanel.setSelection(new Rectangle(start, 0, end - start, 0), true, AdjustmentMode.X_Axis);
      selectionPanel.Visible = true;
    }

    /// <summary>
    /// The rectangle runs from the threshold's pixel y down to the pixel y of 0, with one pixel
    /// added to its height.
    /// </summary>
    private void adjust(double y) {
      int start = getY(y);
      int end = getY(0);
      selectionPanel.setSelection(new Rectangle(0, start, 0, end - start + 1), false, AdjustmentMode.Y_Axis);
      selectionPanel.Visible = true;
    }

    public int getX(double x) {
      return (int)graphPane.GeneralTransform(x, 0, CoordType.AxisXYScale).X;
    }

    /// <summary>
    /// Uses the Y2 axis, unlike getX, which uses the primary axes.
    /// </summary>
    public int getY(double y) {
      return (int)graphPane.GeneralTransform(0, y, CoordType.AxisXY2Scale).Y;
    }
  }
}
