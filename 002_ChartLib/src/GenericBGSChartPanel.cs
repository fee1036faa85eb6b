/*
 * Hosts a ZedGraph chart in a panel, keeping one GraphPane for the panel's lifetime while the
 * ZedGraphControl that displays it can be discarded and rebuilt. The constructor calls
 * initGraphPane, which creates the pane and then reads the graphControl property; that first read
 * finds a pane but no control, so RebuildFromCache builds a control on the pane, wires its events
 * through initializeGraphControl and docks it into the panel. FlushForRebuild detaches and
 * disposes that control, and the next read of graphControl builds a fresh one on the same pane, so
 * curves, objects, titles and scales survive. Zoom changes go through setZoom and resetAxis, which
 * recompute the axes and raise AxisChanged. Point-value tooltips, the right-click menu and the
 * axis label formatting are all handled by this class, not by ZedGraph's built-in features.
 */
using CustomDataStructures;
using EnvironmentVariables;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using ZedGraph;
using System.Diagnostics;
using Telerik.WinControls.UI;
using System.ComponentModel.Design;
using Telerik.WinControls;
using System.Reflection;
using GuiTemplates;

namespace ChartLib {
    namespace Elements {

        public class GenericBGSChartPanel : AChartPanel{
            /// <summary>
            /// Immutable set of axis bounds where a null bound means "leave this bound as it is"
            /// when passed to setZoom. getZoom always fills all four values from the pane.
            /// </summary>
            public class ZoomSetting  {
                public readonly double? MinX, MaxX, MinY, MaxY;

                public ZoomSetting(double? xMin, double? xMax, double? yMin = null, double? yMax = null) {
                    MinX = xMin;
                    MaxX = xMax;
                    MinY = yMin;
                    MaxY = yMax;
                }

                /// <summary>
                /// Two settings are equal only when all four nullable bounds match, with null equal
                /// to null but not to any number: (0, 10, null, null) equals another (0, 10, null,
                /// null) but not (0, 10, 0, null).
                /// </summary>
                public override bool Equals(object obj) {
                    if (obj is ZoomSetting) {
                        ZoomSetting o = (ZoomSetting)obj;
                        return o.MinX == MinX && o.MaxX == MaxX && o.MinY == MinY && o.MaxY == MaxY;                        
                    }
                    return false;
                }
            }

            public event AxisChangedEventHandler AxisChanged;

            /// <summary>
            /// Event for requesting an export image name
            /// </summary>
            public event RequestImageExportHandler RequestImageExportFileName;

            /// <summary>
            /// Static, so every panel shares this one Font instance; initGraphPane assigns it to
            /// each new control.
            /// </summary>
            private static Font ChartDefaultFont = new Font("monospaced", 10f);
            /// <summary>
            /// One tooltip instance shared by every panel of this type; each MouseMove shows it on
            /// that panel's own control, and the UseFading setting in initGraphPane applies to all
            /// panels.
            /// </summary>
            private static ToolTip plottingToolTip = new TooltipTemplate(null);

            protected ZedGraphControl _graphControl;
            protected GraphPane graphPane;
            protected ICustomAxisScale customYAxisScale, customXAxisScale;
            /// <summary>
            /// Bounds applied by resetAxis and "Set Scale to Default"; while it is null the "Set
            /// Scale to Show All" entry is left out of the context menu.
            /// </summary>
            private ZoomSetting defaultZoom;
            private CustomZedGraphLegend customLegendPanel;
            /// <summary>
            /// Y value at which the Y axis crosses, kept here so resetAxis can apply it again after
            /// ZedGraph restores the scale.
            /// </summary>
            private double? yAxisCross = null;
            /// <summary>
            /// Raw label text as passed to setXLabel and setYLabel (possibly null), used as the
            /// prefixes of point tooltips.
            /// </summary>
            protected string yAxisLabel, xAxisLabel;
            private readonly string CHARTKEY;
            private bool initialized;
            protected ToolStripMenuItem showLegendMenu = new ToolStripMenuItem("Show Legend"),
                showPointValuesItem = new ToolStripMenuItem("Show Point Values"),
                saveAsVectorGraphicItem = new ToolStripMenuItem("Save as Vector Graphic...");
            private ToolStripMenuItem saveImageAs = new ToolStripMenuItem("Save Image As..."),
                myScaleDefaultItem = new ToolStripMenuItem("Set Scale to Default"),
                setZoomToFullDefaultItem = new ToolStripMenuItem("Set Scale to Show All");
            
            /// <summary>
            /// Items added from outside for the context menu; Dispose disposes them, so the panel
            /// owns anything passed to addCustomToolStripItem(s).
            /// </summary>
            private List<ToolStripItem> customToolStripItemsBase = new List<ToolStripItem>();
            /// <summary>
            /// Size handed to getFont when a control is built; setFontSize changes it along with
            /// the pane's font sizes.
            /// </summary>
            private int fontSize=11;
            /// <summary>
            /// Curve under the mouse on the last MouseMove that found a point; together with
            /// lastIndex it decides whether the tooltip must be shown again.
            /// </summary>
            private object lastObject;
            /// <summary>
            /// graphObjectsCache and customCurveItems are only filled or declared here;
            /// customCurveItems grows through AddCustomCurveItem.
            /// </summary>
            private List<GraphObj> graphObjectsCache = new List<GraphObj>();
            protected List<CurveItem> customCurveItems = new List<CurveItem>();
            private bool allowOptionToScaleToShowAll = true;
            /// <summary>
            /// Every read can create the control. With a pane present but no control,
            /// RebuildFromCache builds, wires and docks a new control on that pane. With no pane, a
            /// bare control with its own pane is created, which is not added to the panel and gets
            /// no handlers.
            /// </summary>
            protected ZedGraphControl graphControl {
                get {
                    if (_graphControl == null && graphPane!=null) {
                        RebuildFromCache();
                    }
                    else if (_graphControl == null) {
                        _graphControl = new ZedGraphControl();
                        _graphControl.Dock = DockStyle.Fill;
                    }
                    return _graphControl;
                }
                set {
                    _graphControl = value;
                }
            }

            /// <summary>
            /// Flushes the graph control first so it leaves the panel's Controls and loses its
            /// handlers, then disposes the menu items and every custom item, and finally the panel
            /// itself.
            /// </summary>
            public void Dispose() {
                FlushForRebuild();
                showLegendMenu.Dispose();
                showPointValuesItem.Dispose();
                saveAsVectorGraphicItem.Dispose();
                saveImageAs.Dispose();
                myScaleDefaultItem.Dispose();
                foreach (ToolStripItem item in customToolStripItemsBase) {
                    item.Dispose();
                }
                customToolStripItemsBase.Clear();
                base.Dispose();
            }

            /// <summary>
            /// Both constructors finish by calling initGraphPane, so the pane and its first control
            /// exist once construction returns; CHARTKEY stays null with this constructor.
            /// </summary>
            public GenericBGSChartPanel() {
                this.initGraphPane();
            }

            public GenericBGSChartPanel(string chartKeyName) {
                this.CHARTKEY = chartKeyName;
                this.initGraphPane();
            }



            /// <summary>
            /// Index of the point under the mouse on the last hit. Starting at -1 makes the first
            /// point found count as a change.
            /// </summary>
            private int lastIndex = -1;

            /// <summary>
            /// Setting a value pushes it to the Y axis at once. Setting null only clears the stored
            /// value, and the axis keeps whatever cross it had.
            /// </summary>
            public double? YAxisCross {
                get { return yAxisCross; }
                set {
                    yAxisCross = value;
                    if (yAxisCross != null) {
                        graphPane.YAxis.Cross = (double)yAxisCross;
                    }
                }
            }


            /// <summary>
            /// Runs on the UI thread. It removes the control from the panel, detaches the menu and
            /// axis handlers, and disposes the control. graphPane is kept, so the next graphControl
            /// access rebuilds from it. Calling this again with no control does nothing.
            /// </summary>
            public void FlushForRebuild() {
                if (this.InvokeRequired) {
                    this.Invoke(new Action(FlushForRebuild));
                    return;
                }
                if (_graphControl != null) {
                    this.Controls.Remove(_graphControl);
                    showPointValuesItem.Click -= new EventHandler(showPointValuesItem_Click);
                    // RebuildFromCache attaches this and the menu item's handler again.
                    graphPane.AxisChangeEvent -= new GraphPane.AxisChangeEventHandler(graphPane_AxisChangeEvent);
                    flushGraphControl(_graphControl);
                    _graphControl.RecursiveDispose();
                    _graphControl = null;
                }
            }

            /// <summary>
            /// Creates a control that draws the shared graphPane, so it shows the same curves and
            /// objects as the panel; it is not docked or wired here.
            /// </summary>
            public ZedGraphControl buildNewGraphControl(int width, int height) {
                return new ZedGraphControl() {
                    GraphPane = this.graphPane,
                    Size = new System.Drawing.Size(width, height)
                };
            }

            /// <summary>
            /// Does its work only when no control exists, which keeps a second call from stacking a
            /// second control in the panel. Any exception during the build is swallowed and leaves
            /// the panel without a control.
            /// </summary>
            public void RebuildFromCache() {
                if (this.InvokeRequired) {
                    this.Invoke(new Action(RebuildFromCache));
                    return;
                } 
                try {
                    if (_graphControl == null) {
                        _graphControl = buildNewGraphControl(500, 500);
                        _graphControl.Dock = DockStyle.Fill;
                        // DoubleBuffered is a protected member of Control, so it is set through
                        // reflection to turn on double buffering of the chart drawing.
                        graphControl.GetType().GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(_graphControl, true);
						initializeGraphControl(_graphControl);
                        // Each unsubscribe before a subscribe leaves exactly one handler even when
                        // the same pane and menu item outlive several controls.
                        showPointValuesItem.Click -= new EventHandler(showPointValuesItem_Click);
                        showPointValuesItem.Click += new EventHandler(showPointValuesItem_Click);
                        graphPane.AxisChangeEvent -= new GraphPane.AxisChangeEventHandler(graphPane_AxisChangeEvent);
                        graphPane.AxisChangeEvent += new GraphPane.AxisChangeEventHandler(graphPane_AxisChangeEvent);
                    }
				}
				catch (Exception e) {
                }
            }

            public string getChartKey() {
                return CHARTKEY;
            }

            /// <summary>
            /// Subscriptions are removed before being added so that running this again on a control
            /// that is already wired does not double every handler. ZedGraph's own point-value
            /// display is switched off because graphControl_MouseMove shows the values.
            /// setAllowScrollZooming(false) turns off zooming with the mouse wheel. The control is
            /// added to the panel last.
            /// </summary>
            protected virtual void initializeGraphControl(ZedGraphControl graphControl) {
                graphControl.Dock = DockStyle.Fill;
                graphControl.ContextMenuBuilder -= new ZedGraphControl.ContextMenuBuilderEventHandler(graphControl_ContextMenuBuilder);
                graphControl.ContextMenuBuilder += new ZedGraphControl.ContextMenuBuilderEventHandler(graphControl_ContextMenuBuilder);

                graphControl.PointValueEvent -= new ZedGraphControl.PointValueHandler(graphControl_PointValueEvent);
                graphControl.PointValueEvent += new ZedGraphControl.PointValueHandler(graphControl_PointValueEvent);

                graphControl.MouseMove -= graphControl_MouseMove;
                graphControl.MouseMove += graphControl_MouseMove;
                graphControl.MouseLeave -= graphControl_MouseLeave;
                graphControl.MouseLeave += graphControl_MouseLeave;
                graphControl.IsShowPointValues = false;
                                
                graphControl.Font = getFont(this.fontSize);
                setAllowScrollZooming(false);
                this.Controls.Add(graphControl);
            }

            /// <summary>
            /// Detaches the four control handlers attached by initializeGraphControl, using the
            /// current _graphControl field.
            /// </summary>
            protected virtual void flushGraphControl(ZedGraphControl graphControl) {
                _graphControl.ContextMenuBuilder -= new ZedGraphControl.ContextMenuBuilderEventHandler(graphControl_ContextMenuBuilder);
                _graphControl.PointValueEvent -= new ZedGraphControl.PointValueHandler(graphControl_PointValueEvent);
                _graphControl.MouseMove -= graphControl_MouseMove;
                _graphControl.MouseLeave -= graphControl_MouseLeave;
            }

            /// <summary>
            /// Controls only whether "Set Scale to Show All" appears in the context menu;
            /// resetAxis(true) still works when this is false.
            /// </summary>
            public bool AllowSetScaleToShowAll {
                get {
                    return allowOptionToScaleToShowAll;
                }
                set {
                    allowOptionToScaleToShowAll = value;
                }
            }

            /// <summary>
            /// A second call throws, so a subclass override that calls base must not be run twice.
            /// Because graphPane is assigned before the graphControl read below, that read builds
            /// the control, and a control built this way first gets getFont(11) from
            /// initializeGraphControl and then the 10-point ChartDefaultFont.
            /// </summary>
            protected virtual void initGraphPane() {
                if (this.initialized) {
                    throw new ArgumentException("The method initGraphPane() has already been called for this chart");
                }
                this.Size = new Size(1024, 768);
                graphPane = new GraphPane();
                this.saveAsVectorGraphicItem.Click -= new EventHandler(SaveAsVectorGraphicItem_Click);
                this.saveAsVectorGraphicItem.Click += new EventHandler(SaveAsVectorGraphicItem_Click);
                
                plottingToolTip.UseFading = false;
                graphPane.IsFontsScaled = false;


                // The pane draws no border and the panel's own border width is zero, so the
                // chart's edge is set only by the padding and margins below.
                graphPane.Border.IsVisible = false;
                graphPane.Border.Width = 0f;
                this.Padding = new System.Windows.Forms.Padding(5,1,1,1);
                this.PanelElement.PanelBorder.Width = 0;
                graphPane.Margin.All = 8;
                graphPane.Margin.Top = 10;
                                
                // Zero grace makes the X axis end exactly at the data's minimum and maximum, with
                // no extra space.
                graphPane.XAxis.Scale.MaxGrace = 0;
                graphPane.XAxis.Scale.MinGrace = 0;
                graphPane.XAxis.MajorTic.IsBetweenLabels = true;
                graphPane.Legend.IsVisible = true;
                graphPane.Fill.Color = System.Drawing.Color.White;

                PanelElement.PanelBorder.Width = 0f;
                graphControl.Font = ChartDefaultFont;
                // The fonts are fixed at 12 points and IsFontsScaled is off, so text keeps this
                // size when the panel is resized.
                float scale = 12f;
                this.graphPane.IsFontsScaled = false;
                graphPane.XAxis.Title.FontSpec.Size=scale;
                graphPane.YAxis.Title.FontSpec.Size = scale;
                graphPane.Title.FontSpec.Size = scale;
                graphPane.XAxis.Scale.FontSpec.Size = scale;
                graphPane.YAxis.Scale.FontSpec.Size = scale;
                // The show-values item is a toggle; graphControl_MouseMove reads its Checked state
                // on each mouse move.
                showPointValuesItem.Click -= new EventHandler(showPointValuesItem_Click);
                showPointValuesItem.Click += new EventHandler(showPointValuesItem_Click);

                // Pane axis changes, including those ZedGraph makes during mouse zooming, are
                // passed on through OnAxisChanged.
                graphPane.AxisChangeEvent -= new GraphPane.AxisChangeEventHandler(graphPane_AxisChangeEvent);
                graphPane.AxisChangeEvent += new GraphPane.AxisChangeEventHandler(graphPane_AxisChangeEvent);
                this.initialized = true;
            }

            /// <summary>
            /// Asks for an .emf path with the helper dialog and writes the current chart there only
            /// if the user confirms.
            /// </summary>
            private void SaveAsVectorGraphicItem_Click(object sender, EventArgs e) {
                SaveFileDialog d = SmartFileDialog.getSaveFileDialog("SaveEMFChart");
                d.Filter = "Enhanced MetaFile (*.emf)|*.emf";
                if (d.ShowDialog(FindForm()) == DialogResult.OK) {
                    saveAsVectorGraphic(graphControl, d.FileName);
                }
               
            }

            /// <summary>
            /// Creates the external legend on first call, with a font one point larger than the
            /// panel's. Returning it also hides ZedGraph's built-in legend, and from then on the
            /// context menu leaves out "Show Legend".
            /// </summary>
            public CustomZedGraphLegend GetCustomZedGraphLegend() {
                if (customLegendPanel == null) {
                    customLegendPanel = new CustomZedGraphLegend(
                        new Font(this.Font.FontFamily, this.Font.Size+1f)
                        );
                }
                refreshCustomLegend();
                graphPane.Legend.IsVisible = false;
                return customLegendPanel;
            }

            /// <summary>
            /// Runs on the UI thread and loads the pane's current curve list into the external
            /// legend, if one exists.
            /// </summary>
            public void refreshCustomLegend() {
                if (this.InvokeRequired) {
                    this.Invoke(new Action(refreshCustomLegend));
                    return;
                }
                if (customLegendPanel != null) {
                    customLegendPanel.Set(graphPane.CurveList);
                }
            }

            /// <summary>
            /// Flipping Checked is the only effect; the next mouse move reads the new state.
            /// </summary>
            private void showPointValuesItem_Click(object sender, EventArgs e) {
                showPointValuesItem.Checked = !showPointValuesItem.Checked;
            }

            public ToolStripMenuItem ShowPointValuesMenuItem {
                get {
                    return showPointValuesItem;
                }
            }

            /// <summary>
            /// Resets the axes once, then detaches itself so later handle creations do not reset
            /// the zoom again.
            /// </summary>
            private void GenericBGSChartPanel_HandleCreated(object sender, EventArgs e) {
                resetAxis();
                this.HandleCreated -= GenericBGSChartPanel_HandleCreated;
            }

            /// <summary>
            /// Same one-shot pattern as the handle-created handler, triggered by validation.
            /// </summary>
            private void GenericBGSChartPanel_Validated(object sender, EventArgs e) {
                resetAxis();
                this.Validated -= GenericBGSChartPanel_Validated;
            }

            /// <summary>
            /// Wraps the pane's X and Y axes in AxisChangedEventArgs and raises AxisChanged through
            /// OnAxisChanged.
            /// </summary>
            private void graphPane_AxisChangeEvent(GraphPane pane) {
               OnAxisChanged(new AxisChangedEventArgs(pane.XAxis, pane.YAxis));
            }

            /// <summary>
            /// A null setting is ignored; otherwise each null bound inside it leaves that bound
            /// unchanged.
            /// </summary>
            public void setZoom(ZoomSetting zoom) {
                if (zoom != null) {
                    setZoom(zoom.MinX, zoom.MaxX, zoom.MinY, zoom.MaxY);
                }
            }

            public void AddCustomCurveItem(CurveItem curveItem) {
                customCurveItems.Add(curveItem);
            }

            /// <summary>
            /// Writes an Enhanced Metafile of the control's pane. The temporary bitmap only
            /// provides a device context for the Metafile constructor, so its size follows the
            /// control. The metafile is disposed before ReleaseHdc and the bitmap's Graphics is
            /// disposed last.
            /// </summary>
            public static void saveAsVectorGraphic(ZedGraphControl graphControl, string destination) {
                var g = Graphics.FromImage(new Bitmap(graphControl.Width, graphControl.Height));
                var hdc = g.GetHdc();
                Metafile mf = new Metafile(destination, hdc);
                using (Graphics gfx = Graphics.FromImage(mf)) {
                    gfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    gfx.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                    //  Draw the graph on the Graphics object:
                    GraphPane _pane = graphControl.GraphPane;
                    _pane.Draw(gfx);
                }

                mf.Dispose();
                g.ReleaseHdc();
                g.Dispose();
            }


            /// <summary>
            /// Assigns only the bounds that have values. The pane is resized, recalculated, redrawn
            /// and AxisChanged raised only when at least one bound was given and the panel has a
            /// non-zero size. For example, setZoom(0, 100) on a 0x0 panel stores the X bounds
            /// without raising the event.
            /// </summary>
            public void setZoom(double? minX = null, double? maxX = null, double? yMin = null, double? maxY = null) {
                bool setSomething = false;
                if (minX.HasValue) {
                    graphPane.XAxis.Scale.Min = minX.Value;
                    setSomething = true;
                }
                if (maxX.HasValue) {
                    graphPane.XAxis.Scale.Max = maxX.Value;
                    setSomething = true;
                }
                if (yMin.HasValue) {
                    graphPane.YAxis.Scale.Min = yMin.Value;
                    setSomething = true;
                }
                if (maxY.HasValue) {
                    graphPane.YAxis.Scale.Max = maxY.Value;
                    setSomething = true;
                }

                if (setSomething && this.Height > 0 && this.Width > 0) {
                    // Sets the pane rectangle to the panel's current size plus one pixel each way
                    // before AxisChange, so the axis layout uses the present size.
                    graphPane.Rect = new RectangleF(0, 0, this.Width+1, this.Height+1);
                    this.graphPane.AxisChange();
                    this.Invalidate();
                    this.Refresh();
                    OnAxisChanged(new AxisChangedEventArgs(graphPane.XAxis, graphPane.YAxis));
                } 
            }



            /// <summary>
            /// Nothing runs before the window handle exists, not even base.OnResize. When called
            /// off the UI thread, only base.OnResize is marshalled, without the axis recalculation.
            /// Otherwise axes are recalculated only when the pane rectangle has positive height and
            /// width, and exceptions are swallowed.
            /// </summary>
            protected override void OnResize(EventArgs e) {
                if (this.IsHandleCreated) {
                    if (this.InvokeRequired) {
                        this.Invoke(new Action<EventArgs>(base.OnResize), e);
                        return;
                    }
                    try {
                        base.OnResize(e);
                        if (this.graphPane != null) {
                            if (this.graphPane.Rect.Height > 0) {
                                if (this.graphPane.Rect.Width > 0) {
                                    this.graphPane.AxisChange();
                                }
                                else {
                                    Debug.WriteLine("fail");
                                }
                            }
                            else {
                                Debug.WriteLine("fail2");
                            }
                        }
                    } catch (Exception ex) {

                    }
                }
            }

            

            /// <summary>
            /// Captures all four current bounds, so passing the result back to setZoom restores
            /// every bound.
            /// </summary>
            public ZoomSetting getZoom() {
                return new ZoomSetting(
                    graphPane.XAxis.Scale.Min,
                    graphPane.XAxis.Scale.Max,
                    graphPane.YAxis.Scale.Min,
                    graphPane.YAxis.Scale.Max);
            }

            /// <summary>
            /// Runs on the UI thread and sets the menu item's checked state, which is what
            /// graphControl_MouseMove tests.
            /// </summary>
            public void showPointValues(bool show) {
                if (this.InvokeRequired) {
                    this.Invoke(new Action<bool>(showPointValues), show);
                    return;
                }
                showPointValuesItem.Checked = show;
            }

            public bool ShowPointValues {
                get { return showPointValuesItem.Checked; }
            }

            /// <summary>
            /// ZoomStepFraction is the zoom per mouse-wheel step: true gives 0.1, that is 10% per
            /// step, and 0 disables wheel zooming.
            /// </summary>
            public void setAllowScrollZooming(bool allow) {
                graphControl.ZoomStepFraction = allow ? 0.1 : 0;
            }

            public void setMouseScrollZooming(double stepFraction) {
                graphControl.ZoomStepFraction = stepFraction;
            }

            public bool IsZoomToMouseCenter {
                get {
                    return graphControl.IsZoomOnMouseCenter;
                }
                set { graphControl.IsZoomOnMouseCenter = value; }
            }

            public bool IsEnableVZoom {
                get {
                    return graphControl.IsEnableVZoom;
                }
                set { graphControl.IsEnableVZoom = value; }
            }

            public bool IsEnableHZoom {
                get {
                    return graphControl.IsEnableHZoom;
                }
                set { graphControl.IsEnableHZoom = value; }
            }

            /// <summary>
            /// Returns a new Font on every call, so the caller owns it.
            /// </summary>
            public Font getFont(int size) {
                return new Font("monospaced", (float)size);
            }

            /// <summary>
            /// Updates the stored size used for controls built later and sets the pane's title and
            /// scale fonts; the control's own Font is left as it is.
            /// </summary>
            public void setFontSize(int size) {
                fontSize = size;
                graphPane.IsFontsScaled = false;
                graphPane.XAxis.Title.FontSpec.Size = size;
                graphPane.YAxis.Title.FontSpec.Size = size;
                graphPane.Title.FontSpec.Size = size;
                graphPane.XAxis.Scale.FontSpec.Size = size;
                graphPane.YAxis.Scale.FontSpec.Size = size;
                
            }

            public ZedGraphControl GraphControl {
                get { return graphControl; }
            }

            public GraphPane GraphPane {
                get {
                    return graphPane;
                }
            }

            public override GraphPane getGraphPane() {
                return this.graphPane;
            }

            /// <summary>
            /// Returns null rather than an empty list when no custom items were added.
            /// </summary>
            protected List<ToolStripItem> CustomMenuItems {
                get {
                    if (this.customToolStripItemsBase != null && this.customToolStripItemsBase.Count > 0) {
                        return this.customToolStripItemsBase;
                    }
                    return null;
                }
            }

            /// <summary>
            /// Subclasses return their own entries here; the menu builder adds them after the
            /// custom items each time the menu opens.
            /// </summary>
            protected virtual List<ToolStripItem> getDerivedPlotSpecificMenuItems() {
                return new List<ToolStripItem>();
            }

            public void addCustomToolStripItem(ToolStripItem item) {
                customToolStripItemsBase.Add(item);
            }

            public void addCustomToolStripItems(IEnumerable<ToolStripItem> items) {
                if (items != null) {
                    customToolStripItemsBase.AddRange(items);
                }
            }

            public void clearCustomToolStripItems() {
                customToolStripItemsBase.Clear();
            }

            /// <summary>
            /// Runs each time ZedGraph builds its right-click menu. It removes the default entries
            /// tagged undo_all, unzoom, save_as and show_val. It then drops whichever item is last
            /// in the menu at that point, which needs at least one item to remain. Finally it
            /// appends this panel's items. The same item instances are added again on every
            /// opening, and each Click handler is removed before being added so it stays subscribed
            /// once.
            /// </summary>
            protected virtual void graphControl_ContextMenuBuilder(ZedGraphControl sender, ContextMenuStrip menuStrip, Point mousePt, ZedGraphControl.ContextMenuObjectState objState) {
                
                var delList = new List<ToolStripItem>();
                foreach (ToolStripItem item in menuStrip.Items) {
                    if ((string)item.Tag == "undo_all" || (string)item.Tag == "unzoom" || (string)item.Tag == "save_as" || (string)item.Tag == "show_val") {
                        delList.Add(item);
                    }                    
                }
                if (delList != null) {
                    for (int i = 0; i < delList.Count; i++) {
                        menuStrip.Items.Remove(delList[i]);
                    }
                }

                // Indexing Count - 1 throws if the earlier removals left the menu empty.
                ToolStripItem lastItem = menuStrip.Items[menuStrip.Items.Count - 1];
                menuStrip.Items.Remove(lastItem);

                // The check mark is synced from the pane on every opening, because showLegend can
                // also change the legend from code.
                showLegendMenu.Checked = graphPane.Legend.IsVisible;
                showLegendMenu.Click -= new EventHandler(showLegendMenu_Click);
                showLegendMenu.Click += new EventHandler(showLegendMenu_Click);

                myScaleDefaultItem.Click -= new EventHandler(myScaleDefaultItem_Click);
                myScaleDefaultItem.Click += new EventHandler(myScaleDefaultItem_Click);

                setZoomToFullDefaultItem.Click -= new EventHandler(SetZoomToFullDefaultItem_Click);
                setZoomToFullDefaultItem.Click += new EventHandler(SetZoomToFullDefaultItem_Click);

                saveImageAs.Click -= new EventHandler(saveImageAs_Click);
                saveImageAs.Click += new EventHandler(saveImageAs_Click);

				menuStrip.Items.Add(showPointValuesItem);
                menuStrip.Items.Add(saveImageAs);
				menuStrip.Items.Add(saveAsVectorGraphicItem);

                menuStrip.Items.Add(new ToolStripSeparator());

                // The legend toggle is shown only while the built-in legend is in use, since
                // GetCustomZedGraphLegend hides it permanently.
                if (customLegendPanel == null) {
                    menuStrip.Items.Add(showLegendMenu);
                }

                // Custom items come before the subclass items. The separator after them is added
                // only if at least one non-null item was actually added.
                var allItems = new List<ToolStripItem>();
                allItems.SaveAddRange(CustomMenuItems);
                allItems.SaveAddRange(getDerivedPlotSpecificMenuItems());

                if (allItems != null && allItems.Count > 0) {
                    bool itemWasAdded = false;
                    foreach(ToolStripItem item in allItems) {
                        if (item != null) {
                            menuStrip.Items.Add(item);
                            itemWasAdded = true;
                        }
                    }
                    if (itemWasAdded) {
                        menuStrip.Items.Add(new ToolStripSeparator());
                    }
                }

                
                // "Show All" calls resetAxis(true), which skips the default zoom, so it appears
                // only when a default zoom exists and the option is allowed.
                if(defaultZoom != null && allowOptionToScaleToShowAll) {
                    menuStrip.Items.Add(setZoomToFullDefaultItem);
                    
                }
                menuStrip.Items.Add(myScaleDefaultItem);
            }

            /// <summary>
            /// The suggested file name is the chart title made file-safe.
            /// RequestImageExportFileName subscribers may replace args.ExportFileName before the
            /// export panel opens with that name.
            /// </summary>
            private void saveImageAs_Click(object sender, EventArgs e) {
                var args = new RequestImageExportArgs();
                args.ExportFileName = FileUtil.toValidFileName(getTitle());
                if (RequestImageExportFileName != null) {
                    RequestImageExportFileName(this, args);
                }
                new ImageExportPanel(this.graphControl, args.ExportFileName).Show();
            }

            private void myScaleDefaultItem_Click(object sender, EventArgs e) {
                resetAxis();
            }

            private void SetZoomToFullDefaultItem_Click(object sender, EventArgs e) {
                resetAxis(true);
            }

            /// <summary>
            /// Adds text anchored at (x, y) in the given frame, drawn in front of everything and
            /// clipped to the chart area. The semi-transparent white fill is prepared but hidden
            /// until a caller sets Fill.IsVisible. The border, if shown, is inflated by a factor of
            /// 1.2 around the text.
            /// </summary>
            public virtual TextObj addTextItem(string text, double x, double y, CoordType coordType, Color c, float fontSize=12.0f, bool border=false, AlignH alignH = AlignH.Left, AlignV alignV = AlignV.Center) {
                TextObj ret;
                ret = new TextObj(text, x, y, coordType, alignH, alignV);
                ret.FontSpec.Border.IsVisible = border;
                ret.FontSpec.FontColor = c;
                ret.FontSpec.Size = fontSize;
                ret.FontSpec.Border.InflateFactor = 1.2f;
                ret.FontSpec.Fill.Color = Color.FromArgb(150, Color.White);
                ret.FontSpec.Fill.IsVisible = false;
                ret.IsClippedToChartRect = true;
                ret.ZOrder = ZOrder.A_InFront;
                this.graphPane.GraphObjList.Add(ret);
                return ret;
            }

            /// <summary>
            /// Draws behind the curves and carries an optional tag so callers can find the ellipse
            /// later in GraphObjList.
            /// </summary>
            public virtual EllipseObj addEllipseItem(double x, double y, double width, double height,
                CoordType coordType, Color lineColor, Color fillColor, object tag = null) {
                var item = new EllipseObj(x, y, width, height);
                item.Location.CoordinateFrame = coordType;
                item.Border.Color = lineColor;
                item.Fill.Color = fillColor;
                item.IsClippedToChartRect = true;
                item.ZOrder = ZOrder.E_BehindCurves;
                item.Tag = tag;
                GraphPane.GraphObjList.Add(item);

                return item;
            }

            /// <summary>
            /// Null is ignored in both directions; removing an object not in the list leaves the
            /// list as it is.
            /// </summary>
            public void RemoveObjectItem(GraphObj obj) {
                if (obj != null) {
                    this.graphPane.GraphObjList.Remove(obj);
                }
            }

            public void AddObjectItem(GraphObj obj) {
                if (obj != null) {
                    this.graphPane.GraphObjList.Add(obj);
                }
            }

            /// <summary>
            /// Box drawn behind the curves with the given border dash style; x and y follow
            /// ZedGraph's BoxObj placement in the chosen coordinate frame.
            /// </summary>
            public virtual BoxObj addBoxItem(double x, double y, double width, double height, CoordType coordType,
                Color lineColor, Color fillColor, System.Drawing.Drawing2D.DashStyle dashStyle) {
                BoxObj ret;
                ret = new BoxObj(x, y, width, height, lineColor, fillColor);
                ret.Border.Style = dashStyle;
                ret.Location.CoordinateFrame = coordType;
                ret.IsClippedToChartRect = true;
                ret.ZOrder = ZOrder.E_BehindCurves;
                this.graphPane.GraphObjList.Add(ret);
                return ret;
            }

            /// <summary>
            /// The image fills the rectangle (x, y, width, height) aligned at its top-left corner,
            /// behind the curves.
            /// </summary>
            public virtual ImageObj addImageItem(Image img, double x, double y, double width, double height,
                CoordType coordType) {
                ImageObj ret;
                ret = new ImageObj(img, new RectangleF((float)x, (float)y, (float)width, (float)height), coordType, AlignH.Left, AlignV.Top);
                ret.Location.CoordinateFrame = coordType;
                ret.IsClippedToChartRect = true;
                ret.ZOrder = ZOrder.E_BehindCurves;
                this.graphPane.GraphObjList.Add(ret);
                return ret;
            }

            /// <summary>
            /// Builds one vertex per x value, so yValues must be at least as long as xValues or an
            /// IndexOutOfRangeException is thrown. For example, x {0, 1, 2} with y {0, 1, 0} gives
            /// the triangle (0,0), (1,1), (2,0).
            /// </summary>
            public virtual PolyObj addPolynom(double[] xValues, double[] yValues, CoordType coordType,
                Color lineColor, Color fillColor, System.Drawing.Drawing2D.DashStyle dashStyle) {
                PointD[] points = new PointD[xValues.Length];
                for (int i = 0; i < xValues.Length; i++) {
                    points[i] = new PointD(xValues[i], yValues[i]);
                }
                PolyObj poly = new PolyObj(points, lineColor, fillColor);
                poly.Location.CoordinateFrame = coordType;
                poly.Border.Style = dashStyle;
                poly.IsClippedToChartRect = true;
                poly.ZOrder = ZOrder.E_BehindCurves;
                this.graphPane.GraphObjList.Add(poly);
                return poly;
            }

            /// <summary>
            /// Unlike the other shapes, the line keeps ZedGraph's default ZOrder rather than being
            /// placed behind the curves.
            /// </summary>
            public virtual LineObj addLineItem(double xFrom, double yFrom, double xTo, double yTo, CoordType coordType, Color c, System.Drawing.Drawing2D.DashStyle dashStyle, float width) {
                LineObj lineObj;
                lineObj = new LineObj(c, xFrom, yFrom, xTo, yTo);
                lineObj.Location.CoordinateFrame= coordType;
                lineObj.Line.Style = dashStyle;
                lineObj.Line.Width = width;
                lineObj.IsClippedToChartRect = true;
                this.graphPane.GraphObjList.Add(lineObj);
                return lineObj;
            }

            /// <summary>
            /// Runs on the UI thread; null and empty both produce an empty title.
            /// </summary>
            public virtual void setTitle(string title) {
                if (this.InvokeRequired) {
                    this.Invoke(new Action<String>(setTitle), title);
                    return;
                }
                if (!string.IsNullOrEmpty(title)) {
                    graphPane.Title.Text = title;
                }
                else {
                    graphPane.Title.Text = "";
                }
            }

            /// <summary>
            /// Also used by saveImageAs_Click to build the default export file name.
            /// </summary>
            public string getTitle() {
                return graphPane.Title.Text;
            }

            /// <summary>
            /// The raw value is stored before the thread check, so the tooltip prefix keeps a null
            /// label while the axis title shows "".
            /// </summary>
            public void setXLabel(String xlabel) {
                xAxisLabel = xlabel;
                if (this.InvokeRequired) {
                    this.Invoke(new Action<String>(setXLabel), xlabel);
                    return;
                }
                if (!string.IsNullOrEmpty(xlabel)) {
                    graphPane.XAxis.Title.Text = xlabel;
                }
                else {
                    graphPane.XAxis.Title.Text = "";
                }
            }

            public string getXLabel() {
                return xAxisLabel;
            }

            /// <summary>
            /// Same pattern as setXLabel; subclasses may override it to format the Y axis title
            /// differently.
            /// </summary>
            public virtual void setYLabel(String ylabel) {
                this.yAxisLabel = ylabel;
                if (this.InvokeRequired) {
                    this.Invoke(new Action<String>(setYLabel), ylabel);
                    return;
                }
                if (!string.IsNullOrEmpty(ylabel)) {
                    graphPane.YAxis.Title.Text = ylabel;
                }
                else {
                    graphPane.YAxis.Title.Text = "";
                }
            }

            public ZoomSetting DefaultZoomLevel {
                get {return defaultZoom;}
                set {defaultZoom = value;}
            }


            /// <summary>
            /// Runs on the UI thread. RestoreScale returns the pane to ZedGraph's automatic scale,
            /// and the stored Y cross is applied again. Then either DefaultZoomLevel is applied,
            /// or, when there is none or toZedGraphDefault is true, only the Y minimum is pinned to
            /// at most 0. For example, an automatic Y minimum of 5 becomes 0, while -3 stays -3.
            /// The axes are then recalculated and the external legend refreshed. Exceptions are
            /// swallowed.
            /// </summary>
            public virtual void resetAxis(bool toZedGraphDefault=false) {
                if (this.InvokeRequired) {
                    this.Invoke(new Action<bool>(resetAxis), toZedGraphDefault);
                    return;
                }
                try {
                    this.SuspendDrawing();
                    graphControl.RestoreScale(graphPane);
                    if (YAxisCross != null) {
                        graphPane.YAxis.Cross = (double)YAxisCross;
                    }
                    if (DefaultZoomLevel != null && !toZedGraphDefault) {
                        setZoom(DefaultZoomLevel);
                    }
                    else{
                        setZoom(null, null, Math.Min(0, graphPane.YAxis.Scale.Min), null);
                    }
                    graphControl.AxisChange();
                    graphPane.AxisChange();
                    refreshCustomLegend();
                    this.ResumeDrawing();
                } catch (Exception e) { }
            }

            /// <summary>
            /// The sender is the showLegendMenu item; it toggles its own check mark and applies the
            /// new state.
            /// </summary>
            private void showLegendMenu_Click(object sender, EventArgs e) {
                ((ToolStripMenuItem)sender).Checked = !((ToolStripMenuItem)sender).Checked;
                showLegend(((ToolStripMenuItem)sender).Checked);
            }

            /// <summary>
            /// Changes only the built-in legend; it has no effect on an external
            /// CustomZedGraphLegend.
            /// </summary>
            public void showLegend(bool show) {
                this.graphPane.Legend.IsVisible = show;
                this.graphControl.Refresh();
            }

            /// <summary>
            /// Subclasses can override this to react to axis changes; the event fires only when it
            /// has subscribers.
            /// </summary>
            protected virtual void OnAxisChanged(AxisChangedEventArgs e) {
                if (AxisChanged != null) {
                    AxisChanged(this, e);
                }
            }

            /// <summary>
            /// These four setters write a bound only when it differs. Unlike setZoom, they do not
            /// recalculate axes, redraw or raise AxisChanged.
            /// </summary>
            public override void setMaxX(double max) {
                if (graphPane.XAxis.Scale.Max != max) {
                    graphPane.XAxis.Scale.Max = max;
                }
            }


            public override void setMinX(double min) {
                if (graphPane.XAxis.Scale.Min != min) {
                    graphPane.XAxis.Scale.Min = min;
                }
            }


            public override void setMaxY(double max) {
                if (graphPane.YAxis.Scale.Max != max) {
                    graphPane.YAxis.Scale.Max = max;
                }
            }


            public override void setMinY(double min) {
                if (graphPane.YAxis.Scale.Min != min) {
                    graphPane.YAxis.Scale.Min = min;
                }
            }

            /// <summary>
            /// ZedGraph's point-value callback; all tooltip text flows through
            /// getToolTipForSelectedPoint.
            /// </summary>
            private string graphControl_PointValueEvent(ZedGraphControl sender, GraphPane pane, CurveItem curve, int iPt) {
                return getToolTipForSelectedPoint(sender, pane, curve, iPt);
            }

            /// <summary>
            /// Formats the point as two lines, "xLabel: x" and "yLabel: y". A custom scale takes
            /// priority, and a date X axis is shown as an XDate. Otherwise "G" formatting is used:
            /// x = 3.5, y = 7 gives "xLabel: 3.5\nyLabel: 7". An unset label leaves only ": "
            /// before the value.
            /// </summary>
            protected virtual string getToolTipForSelectedPoint(ZedGraphControl graphControl, GraphPane graphPane, CurveItem curve, int dpIndexInCurve) {
                int i = dpIndexInCurve;
                double x = curve[i].X;
                double y = curve[i].Y;

                string xValueString = x.ToString("G");
                string yValueString = y.ToString("G");
                if (customXAxisScale != null) {
                    xValueString = customXAxisScale.getScaleValue(x, false);
                }else{
                    if(GraphPane.XAxis.Type == AxisType.Date) {
                        xValueString = new XDate(x).ToString();
                    }
                }
                if (customYAxisScale != null) {
                    yValueString = customYAxisScale.getScaleValue(y, false);
                }
                return xAxisLabel + ": " + xValueString + "\n" +
                    yAxisLabel + ": " + yValueString;
            }

            /// <summary>
            /// Hooks the X axis label formatter only when a scale is first set, and unhooks it only
            /// when it is cleared. Replacing one scale with another keeps the existing single
            /// subscription.
            /// </summary>
            public ICustomAxisScale CustomXAxisScale {
                get {return customXAxisScale;}
                set {
                    if(customXAxisScale!=null && value == null) {
                        graphPane.XAxis.ScaleFormatEvent -= XAxis_ScaleFormatEvent;
                    }
                    if(customXAxisScale==null && value != null) {
                        graphPane.XAxis.ScaleFormatEvent -= XAxis_ScaleFormatEvent;
                        graphPane.XAxis.ScaleFormatEvent += XAxis_ScaleFormatEvent;
                    }
                    customXAxisScale = value;
                }
            }

            /// <summary>
            /// With no custom scale, labels use fixed-point "F" formatting, so 1.5 becomes 1.50
            /// under the culture's default two decimals.
            /// </summary>
            private String XAxis_ScaleFormatEvent(GraphPane pane, Axis axis, double val, int index) {
                if (customXAxisScale != null) {
                    return customXAxisScale.getScaleValue(val, true);
                }
                return val.ToString("F");
            }

            /// <summary>
            /// Same subscribe and unsubscribe rules as CustomXAxisScale, applied to the Y axis.
            /// </summary>
            public ICustomAxisScale CustomYAxisScale {
                get { return customYAxisScale; }
                set {
                    if (customYAxisScale != null && value == null) {
                        graphPane.YAxis.ScaleFormatEvent -= YAxis_ScaleFormatEvent;
                    }
                    if (customYAxisScale == null && value != null) {
                        graphPane.YAxis.ScaleFormatEvent -= YAxis_ScaleFormatEvent;
                        graphPane.YAxis.ScaleFormatEvent += YAxis_ScaleFormatEvent;
                    }

                    customYAxisScale = value;
                }
            }

            /// <summary>
            /// Same fallback to "F" formatting as the X axis when no custom Y scale is set.
            /// </summary>
            private String YAxis_ScaleFormatEvent(GraphPane pane, Axis axis, double val, int index) {
                if (customYAxisScale != null) {
                    return customYAxisScale.getScaleValue(val, true);
                }
                return val.ToString("F");
            }

            /// <summary>
            /// Does nothing unless "Show Point Values" is checked. It finds the point nearest the
            /// cursor and shows its header and text offset 10 pixels from the cursor. The tooltip
            /// is shown again only when it has no text or the curve or index changed, so moving
            /// over the same point leaves it in place. With no nearby point it hides. Any exception
            /// is swallowed.
            /// </summary>
            private void graphControl_MouseMove(object sender, MouseEventArgs e) {
                try {
                    if (showPointValuesItem.Checked) {
                        double x, y;
                        graphPane.ReverseTransform(e.Location, out x, out y);
                        CurveItem curve;
                        int iPt;
                        if (graphPane.FindNearestPoint(new PointF(e.X, e.Y), out curve, out iPt)) {
                            if (curve != null && iPt >= 0 && iPt < curve.NPts) {
                                plottingToolTip.ToolTipTitle = getDataPointHoverHeader(curve, iPt);
                                string toolTipString = getDataPointHoverText(curve, iPt);
                                // lastObject and lastIndex are updated only after a hit, so a miss
                                // followed by the same point counts as unchanged.
                                bool valueChangedObject = curve != lastObject || lastIndex != iPt;
                                if (string.IsNullOrEmpty(plottingToolTip.GetToolTip(graphControl)) || valueChangedObject) {
                                    plottingToolTip.Show(toolTipString + " ", graphControl, e.X + 10, e.Y + 10);
                                }
                            }
                            lastIndex = iPt;
                            lastObject = curve;
                        }
                        else {
                            plottingToolTip.Hide(graphControl);
                        }
                    }
                } catch {

                }
            }

            /// <summary>
            /// Tooltip title; subclasses may override it, and by default it is the curve's legend
            /// label.
            /// </summary>
            protected virtual string getDataPointHoverHeader(CurveItem hoveredItem, int hoveredIndex) {
                return hoveredItem.Label.Text;
            }

            /// <summary>
            /// Routes through the same path as ZedGraph's point-value callback, so overriding
            /// getToolTipForSelectedPoint changes both.
            /// </summary>
            protected virtual string getDataPointHoverText(CurveItem hoveredItem, int hoveredIndex) {
                return graphControl_PointValueEvent(graphControl, graphPane, hoveredItem, hoveredIndex);
            }

            /// <summary>
            /// Hides the shared tooltip on this control when the cursor leaves the chart.
            /// </summary>
            private void graphControl_MouseLeave(object sender, EventArgs e) {
                if (plottingToolTip != null) {
                    plottingToolTip.Hide(graphControl);
                }
            }
        }
    }
}
