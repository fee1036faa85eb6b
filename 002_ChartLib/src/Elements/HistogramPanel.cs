/*
 * Draws histograms of one-dimensional data sets and, optionally, a selected X range. refreshChart
 * does the core work: it finds the shared value range and bin count over all visible sets, counts
 * each set's points into bins and hands the counts to processDataSet. processDataSet draws them as
 * filled stepped curves; in Density mode a kernel density curve is drawn instead. Menu items
 * switch the display mode and the binning and rebuild the chart, and HistogramBuilding and
 * HistogramBuilt fire before and after drawing. The selection is a green rectangle stored as a
 * five-point data set; a SelectionPanel overlay lets the user drag its edges, and its changes come
 * back through selectionPanel_SelectionChanged.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TELVOTROStatistics.Stats;
using GuiTemplates;
using GuiTemplates.Coloring;
using EnvironmentVariables;
using ZedGraph;

namespace ChartLib.Elements
{
	public class HistogramPanel : GenericTELVOTROChartPanel
	{
		/// <summary>
		/// Bin count of the last refresh, offered as the starting value in the custom bins dialog.
		/// </summary>
		private int lastBinNumber = 0;
		private int minBinNumber = 0;
		/// <summary>
		/// Shared by all panels: whether the Display Mode menu is offered.
		/// </summary>
		public static bool ALLOW_STYLECHANGE = false;
		/// <summary>
		/// Shared by all panels: whether refreshChart writes the bucket count into the plot.
		/// </summary>
		public static bool SHOW_NR_OF_BUCKETS_IN_PLOT = false;
		/// <summary>
		/// True draws densities (count / total / bin width), false draws raw counts; it also picks
		/// the Y title.
		/// </summary>
		private bool homogenize = true;
		/// <summary>
		/// Each set's points are read as sorted ascending: refreshChart takes the first as the
		/// minimum and the last as the maximum, and counts bins in one forward pass.
		/// </summary>
		protected List<DataSet1D> chartData = new List<DataSet1D> ();
		/// <summary>
		/// Default automatic binning; the Nr of Bins menu swaps it for a fixed count.
		/// </summary>
		private Histograms.AHistogramBinStrategy binStrategy = new Histograms.OMBQuantileHistogramBinStrategy ();
		private List<ToolStripItem> customMenuItems = new List<ToolStripItem> ();

		protected ToolStripMenuItem shiftedItem = new ToolStripMenuItem ();
		protected ToolStripMenuItem overlayItem = new ToolStripMenuItem ();
		protected ToolStripMenuItem densityItem = new ToolStripMenuItem ();

		protected ToolStripMenuItem displayGroup = new ToolStripMenuItem ();
		protected ToolStripMenuItem mnu_binSize = new ToolStripMenuItem ("Nr of Bins");
		protected ToolStripMenuItem mnu_autoBins = new ToolStripMenuItem ("Automatic");
		protected ToolStripMenuItem mnu_customBins = new ToolStripMenuItem ("Custom");
		protected ToolStripMenuItem saveChartData = new ToolStripMenuItem ("Save Chart Data");

		public ColorGenerator colorGenerator = new ColorGenerator ();

		public event HistogramBuiltHandler HistogramBuilt;
		public event HistogramBuiltHandler HistogramBuilding;

		/// <summary>
		/// shifted picks side-by-side bars instead of overlaid ones; the three display items act as
		/// a radio group through changeMode_Click.
		/// </summary>
		public HistogramPanel (bool shifted = false, bool homogenize = true) : base ()
		{
			this.shiftedItem.Checked = shifted;
			this.overlayItem.Checked = !shifted;
			this.densityItem.Checked = false;
			// The selection box stays hidden until ShowSelection turns it on.
			this.selection.visible = false;

			this.homogenize = homogenize;
			this.setFontSize (12);
			this.graphControl.ZoomStepFraction = 0.0;
			this.shiftedItem.Text = "Shifted";
			this.overlayItem.Text = "Overlay";
			this.densityItem.Text = "Density";

			this.displayGroup.Text = "Display Mode";

			this.displayGroup.DropDownItems.Add (this.shiftedItem);
			this.displayGroup.DropDownItems.Add (this.overlayItem);
			this.displayGroup.DropDownItems.Add (this.densityItem);


			this.mnu_binSize.DropDownItems.Add (mnu_autoBins);
			this.mnu_binSize.DropDownItems.Add (mnu_customBins);
			this.mnu_autoBins.Checked = true;

			this.mnu_autoBins.Click += new EventHandler (Mnu_autoBins_Click);
			this.mnu_customBins.Click += new EventHandler (Mnu_customBins_Click);

			this.saveChartData.Click += SaveChartData_Click;

			this.shiftedItem.Click += new EventHandler (changeMode_Click);
			this.overlayItem.Click += new EventHandler (changeMode_Click);
			this.densityItem.Click += new EventHandler (changeMode_Click);

			this.setYLabel (this.homogenize ? "Frequency" : "Counts");
		}

		private void Mnu_customBins_Click (object sender, EventArgs e)
		{
			// Asks for a bin count, starting from the last one. The pattern accepts only whole
			// numbers from 1 up without a leading zero, so the parse below gets a positive value.
			SimpleTextInputForm styleChooser = new SimpleTextInputForm ("Change Binning", this.lastBinNumber + "",
				                                                            "Specify number of bins:", new System.Text.RegularExpressions.Regex (@"^[1-9]\d*$", System.Text.RegularExpressions.RegexOptions.Compiled), true, true);
			styleChooser.Icon = this.FindForm ().Icon;
			styleChooser.Height = 120;
			if (styleChooser.ShowDialog (this) == DialogResult.OK) {
				this.mnu_autoBins.Checked = false;
				this.mnu_customBins.Checked = true;
				// A fixed count replaces automatic binning until Automatic is chosen again.
				this.binStrategy = new Histograms.FixedBinStrategy (int.Parse (styleChooser.getUserInputText ()));
				this.refreshChart ();
				this.resetAxis (false);
			}
		}

		private void Mnu_autoBins_Click (object sender, EventArgs e)
		{
			this.mnu_autoBins.Checked = true;
			this.mnu_customBins.Checked = false;
			// Rebuilds only when the strategy actually changes.
			if (!(this.binStrategy is Histograms.OMBQuantileHistogramBinStrategy)) {
				this.binStrategy = new Histograms.OMBQuantileHistogramBinStrategy ();
				this.refreshChart ();
				this.resetAxis (false);
			}
		}

		private void SaveChartData_Click (object sender, EventArgs e)
		{
			SaveFileDialog sfd = SmartFileDialog.getSaveFileDialog ("HistogramChartData");
			sfd.Filter = "Tab separated xls File (*.xls)|*.xls";
			sfd.FileName = FileUtil.toValidFileName (this.getTitle ()) + ".xls";
			if (sfd.ShowDialog (this.FindForm ()) == DialogResult.OK) {
				this.exportChartData (sfd.FileName);
			}
			sfd.Dispose ();
		}

		/// <summary>
		/// Writes one line per point as label, tab, value, for every set, hidden ones included.
		/// </summary>
		public void exportChartData (string file)
		{
			StreamWriter wr = new StreamWriter (file);
			wr.WriteLine ("Class\tValue");
			foreach (DataSet1D d in this.chartData) {
				foreach (double point in d.dataPoints) {
					wr.WriteLine (d.label + "\t" + point);
				}
			}
			wr.Close ();
		}

		public Histograms.AHistogramBinStrategy BinStrategy {
			get {
				return this.binStrategy;
			}
			set {
				this.binStrategy = value;
			}
		}

		/// <summary>
		/// Lower limit on the bin count that refreshChart uses.
		/// </summary>
		public int MinimumNrOfBins {
			get {
				return this.minBinNumber;
			}
			set {
				this.minBinNumber = value;
			}
		}

		/// <summary>
		/// Setting this redraws only once the pane exists.
		/// </summary>
		public bool ShowSelection {
			get {
				return this.selection != null && this.selection.visible;
			}
			set {
				if (this.selection != null) {
					this.selection.visible = value;
					if (this.graphPane != null) {
						this.refreshChart ();
					}
				}
			}
		}

		public event ChartSelectionChangedEventHandler SelectionChanged;

		private SelectionPanel selectionPanel = new SelectionPanel ();
		protected bool allowManualSelection;

		/// <summary>
		/// Closed rectangle of five points: row 0 holds X (left, left, right, right, left) and row
		/// 1 holds Y (min, max, max, min, min).
		/// </summary>
		protected DataSet selection = new DataSet (new Double[5], new Double[5], "", true, true, TemplateColors.TELVOTRO_GREEN, DashStyle.Solid);

		/// <summary>
		/// Enables dragging of the selection by adding a hidden SelectionPanel over the chart,
		/// hooking mouse moves that open it near a selection edge, and keeping its bounds on the
		/// plot area on resize. The selection and resize handlers are removed before being added.
		/// </summary>
		public void InitSelectionPanel ()
		{
			this.allowManualSelection = true;
			this.selectionPanel = new SelectionPanel ();
			this.selectionPanel.Visible = false;
			this.selectionPanel.Dock = DockStyle.Fill;
			this.graphControl.MouseMove += new MouseEventHandler (this.LineChartPanel_MouseMove);

			this.ShowSelection = false;

			this.Controls.Add (this.selectionPanel);
			this.selectionPanel.BringToFront ();
			this.selectionPanel.SelectionChanged -= new SelectionChangedEventHandler (this.selectionPanel_SelectionChanged);
			this.selectionPanel.SelectionChanged += new SelectionChangedEventHandler (this.selectionPanel_SelectionChanged);

			this.Resize -= new EventHandler (LineChartPanel_Resize);
			this.Resize += new EventHandler (LineChartPanel_Resize);
		}

		/// <summary>
		/// Turns the panel's pixel rectangle into scale X values at its left and right edges,
		/// stores them as the selection, notifies listeners and redraws.
		/// </summary>
		private void selectionPanel_SelectionChanged (object sender, SelectionChangedEventArgs e)
		{
			Rectangle selection = e.selection;
			double xStart, xEnd, ignore = 0;
			this.graphPane.ReverseTransform (new PointF (selection.X, selection.Y), out xStart, out ignore);
			this.graphPane.ReverseTransform (new PointF (selection.X + selection.Width, selection.Y), out xEnd, out ignore);
			this.setSelection ((float)xStart, (float)(xEnd - xStart));
			this.OnSelectionChanged (new ChartSelectionChangedEventArgs (xStart, xEnd));
			this.refreshChart ();
		}

		/// <summary>
		/// Sets the selection to x..x+width with its height matching the current Y scale, then
		/// locks the Y scale so the box keeps matching it; the panel's bounds are set to the plot
		/// area in pixels.
		/// </summary>
		public virtual void setSelection (float x, float width)
		{
			// The scale is updated first so that the Y limits read below are current.
			this.graphControl.AxisChange ();
			this.selection.dataPoints [0, 0] = x;
			this.selection.dataPoints [0, 1] = x;
			this.selection.dataPoints [0, 2] = x + width;
			this.selection.dataPoints [0, 3] = x + width;
			this.selection.dataPoints [0, 4] = this.selection.dataPoints [0, 0];

			this.selection.dataPoints [1, 0] = (float)this.graphPane.YAxis.Scale.Min;
			this.selection.dataPoints [1, 1] = (float)this.graphPane.YAxis.Scale.Max;
			this.selection.dataPoints [1, 2] = (float)this.graphPane.YAxis.Scale.Max;
			this.selection.dataPoints [1, 3] = (float)this.graphPane.YAxis.Scale.Min;
			this.selection.dataPoints [1, 4] = this.selection.dataPoints [1, 0];

			this.graphPane.YAxis.Scale.MaxAuto = false;
			this.graphPane.YAxis.Scale.MinAuto = false;

			// Pixel corners of the plot area: s1 is bottom-left, from the minimums, and s2 is
			// top-right, from the maximums.
			PointF s1 = this.graphPane.GeneralTransform (this.graphPane.XAxis.Scale.Min, this.graphPane.Y2Axis.Scale.Min, CoordType.AxisXY2Scale);
			PointF s2 = this.graphPane.GeneralTransform (this.graphPane.XAxis.Scale.Max, this.graphPane.Y2Axis.Scale.Max, CoordType.AxisXY2Scale);		
			this.selectionPanel.setBoundries ((int)s1.X, (int)s2.Y - 1, (int)s2.X, (int)s1.Y - 1);
		}

		protected virtual void OnSelectionChanged (ChartSelectionChangedEventArgs e)
		{
			if (this.SelectionChanged != null) {
				this.SelectionChanged (this, e);
			}
		}

		private void LineChartPanel_MouseMove (object sender, MouseEventArgs e)
		{
			// Opens the edge-drag panel only while no mouse button is pressed, manual selection is
			// on and a selection is shown.
			if (e.Button == MouseButtons.None && this.allowManualSelection && this.ShowSelection) {
				PointF leftBoundaryX1 = this.graphPane.GeneralTransform (this.selection.dataPoints [0, 0], this.graphPane.YAxis.Scale.Min, CoordType.AxisXY2Scale);
				PointF rightBoundaryX2 = this.graphPane.GeneralTransform (this.selection.dataPoints [0, 2], this.graphPane.YAxis.Scale.Max, CoordType.AxisXY2Scale);
			
				// The pointer must be within 7 pixels of either edge and vertically inside the
				// box, which in pixels runs from the Y maximum at the top down to the minimum.
				if ((e.X >= leftBoundaryX1.X - 7 && e.X <= leftBoundaryX1.X + 7) || (e.X >= rightBoundaryX2.X - 7 && e.X <= rightBoundaryX2.X + 7)) {
					if (e.Y <= leftBoundaryX1.Y && e.Y >= rightBoundaryX2.Y && !this.selectionPanel.Visible) {
						this.adjust (this.selection.dataPoints [0, 0], this.selection.dataPoints [0, 2]);
					}
				}
			}
		}

		/// <summary>
		/// For example, edges at 2 and 5 give x 2 and width 3.
		/// </summary>
		public void getSelection (out float x, out float width)
		{
			x = (float)this.selection.dataPoints [0, 0];
			width = (float)this.selection.dataPoints [0, 2] - x;
		}

		/// <summary>
		/// Shows the SelectionPanel over the current selection in X-only mode, after refreshing its
		/// bounds.
		/// </summary>
		private void adjust (double x1, double x2)
		{
			int ix1 = this.getX (x1);
			int ix2 = this.getX (x2);
			this.LineChartPanel_Resize (this, null);
			this.selectionPanel.setSelection (new Rectangle (ix1, 0, ix2 - ix1, 0), false, AdjustmentMode.X_Axis);
			this.selectionPanel.Visible = true;
		}

		/// <summary>
		/// Pixel X of a scale value.
		/// </summary>
		public int getX (double x)
		{
			return (int)this.graphPane.GeneralTransform (x, 0, CoordType.AxisXY2Scale).X;
		} 

		/// <summary>
		/// Treats y as a fraction of the whole pane, not as a scale value.
		/// </summary>
		public int getY (double y)
		{
			return (int)this.graphPane.GeneralTransform (0, y, CoordType.PaneFraction).Y;
		} 

		public void LineChartPanel_Resize (object sender, EventArgs e)
		{
			PointF s1 = this.graphPane.GeneralTransform (this.graphPane.XAxis.Scale.Min, this.graphPane.Y2Axis.Scale.Min, CoordType.AxisXY2Scale);
			PointF s2 = this.graphPane.GeneralTransform (this.graphPane.XAxis.Scale.Max, this.graphPane.Y2Axis.Scale.Max, CoordType.AxisXY2Scale);		
			this.selectionPanel.setBoundries ((int)s1.X, (int)s2.Y - 1, (int)s2.X, (int)s1.Y - 1);
		}

		public bool Homogenize {
			get { return this.homogenize; }
			// Changes only the flag and the Y title; the bars change at the next refreshChart.
			set {
				this.homogenize = value;
				this.setYLabel (this.homogenize ? "Frequency" : "Counts");
			}
		}

		public ColorGenerator ColorGenerator {
			set {
				this.colorGenerator = value;
			}
		}

		/// <summary>
		/// Checks the clicked item, unchecks the others, then rebuilds.
		/// </summary>
		private void changeMode_Click (object sender, EventArgs e)
		{
			ToolStripMenuItem item = (ToolStripMenuItem)sender;
			item.Checked = true;
			foreach (ToolStripMenuItem it in this.displayGroup.DropDownItems) {
				it.Checked = it == item;
			}
			this.refreshChart ();
			this.resetAxis (false);
		}

		protected override List<ToolStripItem> getDerivedPlotSpecificMenuItems ()
		{
			List<ToolStripItem> items = new List<ToolStripItem> ();

			if (ALLOW_STYLECHANGE) {
				items.Add (this.displayGroup);
			}

			items.Add (this.mnu_binSize);
			items.Add (this.saveChartData);
			items.AddRange (this.customMenuItems);
			return items;
		}

		/// <summary>
		/// Replaces the custom entries; null leaves none.
		/// </summary>
		public void setCustomMenuStripItems (IEnumerable<ToolStripItem> items)
		{
			this.customMenuItems.Clear ();
			if (items != null) {
				this.customMenuItems.AddRange (items);
			}
		}

		public object Root { get; set; }

		public object GroupKey { get; set; }

		public override GraphPane getGraphPane ()
		{
			return this.graphPane;
		}

		public ZedGraphControl getGraphControl ()
		{
			return this.graphControl;
		}

		protected override void initGraphPane ()
		{
			base.initGraphPane ();
			this.graphPane.IsFontsScaled = false;
		}

		/// <summary>
		/// Neither addData overload redraws; refreshChart must run to show the data.
		/// </summary>
		public void addData (DataSet1D data)
		{
			this.chartData.Add (data);
		}

		public void addData (DataSet1D[] data)
		{
			foreach (DataSet1D d in data) {
				// Null or empty sets are dropped here, because refreshChart reads the first and
				// last point of each set. The single-set overload above adds without checking.
				if (d != null && d.dataPoints.Length > 0) {
					this.chartData.Add (d);
				}
			}
		}

		/// <summary>
		/// Clears the data and curves and disposes the graph control before the base; any exception
		/// raised here is caught, so Dispose does not throw.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			try {
				this.chartData.Clear ();
				this.graphPane.CurveList.Clear ();
				if (this._graphControl != null) {
					this._graphControl.Dispose ();
				}
				base.Dispose (disposing);
			} catch {
			}
		}


		/// <summary>
		/// Full bin width of the last refresh in data units, before any split among shifted sets.
		/// </summary>
		public double BinWidth { get { return binWidth; } }

		private double binWidth;

		/// <summary>
		/// Rebuilds all histogram curves and returns the bin count used.
		/// </summary>
		public int refreshChart ()
		{
			// Only histogram curves are removed, so other curves on the pane stay.
			this.graphPane.CurveList.RemoveAll (x => x is HistogramCurve);
			this.Cursor = Cursors.AppStarting;
	
			double maxValue = double.MinValue;
			double minValue = double.MaxValue;
			List<double> allData = new List<double> ();		
			int maxBinsPerClass = 0;
			int setIdx = 0;

			// Palette colours go in order to visible sets with no colour, and the chosen colour is
			// stored in the set, so it stays the same across refreshes.
			Color[] colors = colorGenerator.getColors (chartData.Count, 255);

			// Integer binning applies only when every visible set is integer data.
			bool integer = true;
			foreach (DataSet1D data in chartData) {
				if (data.visible) {
					allData.AddRange (data.dataPoints);
					maxBinsPerClass = Math.Max (maxBinsPerClass, binStrategy.getAppropriateBinNr (data.dataPoints));
					maxValue = Math.Max (maxValue, data.dataPoints [data.dataPoints.Length - 1]);
					minValue = Math.Min (minValue, data.dataPoints [0]);

					Color c = data.userColor.HasValue ? data.userColor.Value : colors [setIdx++];
					data.userColor = c;
					integer &= data.isInteger;
				}
			}
				
			// The bin count is the largest that the strategy suggests for any visible set, and
			// never below MinimumNrOfBins. With no visible set both values stay 0, giving bins = 0.
			// Data of a single value, or none, has no range, so its bins get a width of 1.
			int bins = Math.Max (this.minBinNumber, maxBinsPerClass);
			this.lastBinNumber = bins;
			// For example, values 0..10 with 5 bins give a width of 2.
			double stepWidth = maxValue > minValue ? (maxValue - minValue) / bins : 1;
		
			// Integer data gets bins at least 1 wide and a recount: values 0..3 with 10 bins give
			// width 0.3, raised to 1, and then 3 bins.
			if (integer && allData.Count > 0) {
				stepWidth = Math.Max (1, stepWidth);
				bins = (int)Math.Floor ((maxValue - minValue) / stepWidth);
			}
				
			// In shifted mode each bin is split among all sets, visible or not; with width 2 and
			// two sets, each bar is 1 wide.
			double drawingWidth = this.shiftedItem.Checked ? stepWidth / this.chartData.Count : stepWidth;
			this.binWidth = stepWidth;

			#region Miscellaneous Information Boxes
			// Clears all graph objects, including the last selection box, which is added again
			// below.
			this.GraphPane.GraphObjList.Clear ();
			if (SHOW_NR_OF_BUCKETS_IN_PLOT) {
				this.addTextItem ("Nr of Buckets: " + bins, 0.025, 0.075, CoordType.ChartFraction, Color.Gray, 11, true, AlignH.Left, AlignV.Center);
			}
			#endregion

			int i = 1;
			if (HistogramBuilding != null) {
				HistogramBuilding (this, new HistogramBuiltEventArgs (this.graphPane, this.chartData, this.homogenize));
			}
			// Runs from the last set to the first, so i, which places the shifted bars, is 1 for
			// the last visible set.
			for (int setNo = this.chartData.Count - 1; setNo >= 0; setNo--) {
				DataSet1D d = this.chartData [setNo];

				if (d.visible) {

					if (this.densityItem.Checked) {
						// Density mode estimates a density at each point of a sorted copy, leaving
						// the set's own order untouched.
						KernelPValueEstimator kvpe = new KernelPValueEstimator ();
						double[] newDataSet = new double[d.dataPoints.Length];
						// BlockCopy counts bytes, so the length is scaled by sizeof(double).
						Buffer.BlockCopy (d.dataPoints, 0, newDataSet, 0, sizeof(double) * d.dataPoints.Length);
						Array.Sort (newDataSet);
						double[] density = kvpe.getDensity (newDataSet);
						LineItem curve = new HistogramCurve (d.label, newDataSet, density, Color.Black, SymbolType.None);
						this.GraphPane.CurveList.Add (curve);
						curve.Line.IsAntiAlias = false;
						curve.Line.Style = d.dashStyle;
						curve.Symbol.Fill = new Fill (d.userColor.Value);
						curve.Line.Fill = new Fill (Color.FromArgb (100, d.userColor.Value));
					} else {
						// Row 0 holds each bin's X position and row 1 its count.
						double[,] data = new double[2, bins];

						int currentCounter = 0;
						int binNr = 1;

						// Shifted mode puts this set's bar centre in the i-th slice of the first
						// bin, while overlay mode uses the bin's left edge. With minimum 0 and
						// slices 1 wide, set 1 centres at 0.5 and set 2 at 1.5.
						double binX = minValue + (drawingWidth * i - drawingWidth / 2);
						if (!this.shiftedItem.Checked) {
							binX = minValue;
						}
						// One pass over the sorted points: a point above the current limit closes
						// the bin, storing its position and count, and moves on, so empty bins get
						// a count of 0. With 0..10, width 2 and points 0, 1, 3, 9 and 10, the
						// counts are 2, 1, 0, 0, 2.
						for (int j = 0; j < d.dataPoints.Length; j++) {
							// The last bin's limit is set above the maximum, so the maximum itself
							// falls in that bin.
							double stepUpperLimit = binNr == data.GetLength (1) ? maxValue + 1 : minValue + (binNr * stepWidth);
							while (d.dataPoints [j] > stepUpperLimit) {
								data [0, binNr - 1] = binX;
								data [1, binNr - 1] = currentCounter;
								currentCounter = 0;
								binNr++;
								stepUpperLimit = minValue + (binNr * stepWidth);
								// Once the last slot is reached, its upper limit is widened past
								// the maximum, so every remaining point is counted in that slot.
								// Rounding in the step width therefore cannot push points beyond
								// the array.
								if (binNr == data.GetLength (1)) {
									stepUpperLimit = maxValue + 1;
								}
								binX += stepWidth;
							}
							if (d.dataPoints [j] <= stepUpperLimit) {
								currentCounter++;
							}
						}
						// Stores the count of the bin still open when the points run out; bins
						// after it keep 0.
						if (binNr <= data.GetLength (1)) {
							data [0, binNr - 1] = binX;
							data [1, binNr - 1] = currentCounter;
						}
						Color lineColor = d.userColor.Value;

						// Shifted bars use alpha 200 and overlaid ones 160, so overlapping bars
						// show through.
						this.processDataSet (data, drawingWidth, stepWidth, d.label, lineColor, d.dashStyle, this.shiftedItem.Checked ? 200 : 160);
						i++;
					}

				}
			}
			// Keeps the selection's height matched to the new Y scale and draws it as a dashed
			// green box behind the curves, spanning the full chart height.
			if (this.ShowSelection) {
				this.selection.dataPoints [1, 0] = (float)this.graphPane.YAxis.Scale.Min;
				this.selection.dataPoints [1, 1] = (float)this.graphPane.YAxis.Scale.Max;
				this.selection.dataPoints [1, 2] = (float)this.graphPane.YAxis.Scale.Max;
				this.selection.dataPoints [1, 3] = (float)this.graphPane.YAxis.Scale.Min;
				this.selection.dataPoints [1, 4] = this.selection.dataPoints [1, 0];

				this.graphPane.YAxis.Scale.MaxAuto = false;
				this.graphPane.YAxis.Scale.MinAuto = false;

				BoxObj selectionBox = new BoxObj (selection.dataPoints [0, 0], 0, this.selection.dataPoints [0, 2] - this.selection.dataPoints [0, 0], 1, TemplateColors.TELVOTRO_GREEN, Color.FromArgb (13, TemplateColors.TELVOTRO_GREEN));
				selectionBox.Border.Style = DashStyle.Dash;
				selectionBox.Location.CoordinateFrame = CoordType.XScaleYChartFraction;
				selectionBox.IsClippedToChartRect = true;
				selectionBox.ZOrder = ZOrder.E_BehindCurves;
				this.GraphPane.GraphObjList.Add (selectionBox);

			}

			this.Cursor = Cursors.Default;
			// The default zoom leaves one bin of margin on each side of the data; with no visible
			// data there is none.
			this.DefaultZoomLevel = allData.Count > 0 ? new ZoomSetting (minValue - stepWidth, maxValue + stepWidth, null, null) : null;
			this.graphControl.AxisChange ();
			if (HistogramBuilt != null) {
				HistogramBuilt (this, new HistogramBuiltEventArgs (this.graphPane, this.chartData, this.homogenize));
			}
			return bins;
		}

		/// <summary>
		/// Turns bin counts into one stepped outline: each bin adds bottom-left, top-left,
		/// top-right and bottom-right points, and the line fill shades the area below it.
		/// </summary>
		protected virtual void processDataSet (double[,] data, double drawingWidth, double stepWidth, string label, Color lineColor, DashStyle lineStyle = DashStyle.Solid, int alpha = 200)
		{
			PointPairList list = new PointPairList ();
			double sum = 0;
			for (int x = 0; x < data.GetLength (1); x++)
				sum += data [1, x];
			for (int x = 0; x < data.GetLength (1); x++) {
				// With Homogenize the height is count / total / bin width, so the bar areas add up
				// to 1: counts 2, 1, 0, 0, 2 with width 2 give 0.2, 0.1, 0, 0, 0.2.
				double height = this.homogenize ? (data [1, x]) / (sum) / stepWidth : data [1, x];
				// Shifted positions are bar centres; overlay positions are left edges.
				if (this.shiftedItem.Checked) {
					list.Add (data [0, x] - drawingWidth / 2, 0);
					list.Add (data [0, x] - drawingWidth / 2, height);
					list.Add (data [0, x] + drawingWidth / 2, height);
					list.Add (data [0, x] + drawingWidth / 2, 0);
				} else {
					list.Add (data [0, x], 0);
					list.Add (data [0, x], height);
					list.Add (data [0, x] + drawingWidth, height);
					list.Add (data [0, x] + drawingWidth, 0);
				}
			}

			LineItem curve = new HistogramCurve (label, list, Color.Black, SymbolType.None);
			this.GraphPane.CurveList.Add (curve);
			curve.Line.IsAntiAlias = false;
			curve.Line.Style = lineStyle;
			curve.Color = Color.Black;
			curve.Symbol.Fill = new Fill (lineColor);
			curve.Line.Fill = new Fill (Color.FromArgb (alpha, lineColor));
		}
			
		/// <summary>
		/// Marks this panel's curves so refreshChart can remove just these.
		/// </summary>
		class HistogramCurve : LineItem
		{
			public HistogramCurve (string label, IPointList points, Color color, SymbolType symbolType) : base (label, points, color, symbolType)
			{
			}

			public HistogramCurve (string label, double[] xValue, double[] yValues, Color color, SymbolType symbolType) : base (label, xValue, yValues, color, symbolType)
			{
			}
		}

		/// <summary>
		/// Clears the data and curves and repaints without rebuilding.
		/// </summary>
		public void clear ()
		{
			this.chartData.Clear ();
			this.graphPane.CurveList.Clear ();
			this.repaintMe ();
		}

		public void repaintMe ()
		{
			this.Refresh ();
		}
	}

	/// <summary>
	/// Holds the pane, the data list and the normalization flag of a built histogram, read-only.
	/// </summary>
	[Serializable]
	public class SimpleHistogramBuiltEventArgs : EventArgs
	{
		public readonly GraphPane GraphPane;
		public readonly List<DataSet1D> Data;
		public readonly bool Normalized;

		public SimpleHistogramBuiltEventArgs (GraphPane graphPane, List<DataSet1D> data, bool normalized)
		{
			this.GraphPane = graphPane;
			this.Data = data;
			this.Normalized = normalized;
		}
	}
}
