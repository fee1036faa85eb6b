using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading.Tasks;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using ZedGraph;
using Font = System.Drawing.Font;
using Label = System.Windows.Forms.Label;
using LinkLabel = System.Windows.Forms.LinkLabel;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using SystemColors = System.Drawing.SystemColors;
using Timer = System.Windows.Forms.Timer;

namespace ChartLib.Elements.Histograms {
    /// <summary>
    /// This panel takes a list of data points containing the fields or getter functions with
    /// <see cref="HistogramValue">HistogramValue</see> attributes and produces a grid of
    /// histograms for all of points in the given histogram data.
    /// </summary>
    public class HistogramMasterPanel : RadPanel, IDisposable {

        /// <summary>
        /// The user has the choice to not display the histogram grid until the thing is
        /// fully loaded, in that case put our placeholder on and remove it later.  If it
        /// was added straight away we'll just modify the text of the label.
        /// </summary>
        private readonly RadPanel blankPanel = new RadPanel();

        /// <summary>
        /// This is our placeholder that gets replaced by either blank or an actual draw of the
        /// charts depending on if the user wanted them displayed before or after the load.
        /// </summary>
        private readonly Label blankPanelLabel = new Label();

        /// <summary>
        /// Right after the user callback happens we update this label to tell them we're building the charts.
        /// </summary>
        private readonly RadPanel loadPanel = new RadPanel();

        /// <summary>
        /// Used to make sure that the panel does not get re-created a second time.  (This happens sometimes,
        /// and probably has to do with when we add the panel or show it.)
        /// </summary>
        private bool initialized;

        /// <summary>
        /// This is the table that holds all of the histogram panels that actually produced a chart
        /// because they had at least one value that was "Shown" on the histogram.
        /// </summary>
        private TableLayoutPanel tablePanel = new TableLayoutPanel();
        /// <summary>
        /// Only histograms that passed the data check in buildCharts are kept here. They are laid
        /// out before the user charts, disposed in Cleanup, and exported first by save.
        /// </summary>
        private List<HistogramPanel> histograms = new List<HistogramPanel>();
        /// <summary>
        /// Extra charts added through AddChartPanel. They go after the histograms in the grid and
        /// the PDF, and they are kept across rebuilds because buildCharts never clears this list.
        /// </summary>
        private List<AChartPanel> userCharts = new List<AChartPanel>();

        private RadPanel savePanel = new RadPanel();

        /// <summary>
        /// A color is picked by the sorted class index. The whole array is ignored for a histogram
        /// whose class count is larger than its length, so that histogram gets default colors.
        /// </summary>
        private Color[] userColors;
        private AHistogramBinStrategy binStrategy = new OMBQuantileHistogramBinStrategy();
        private bool shifted = true;
        private EnvironmentVariables.SoftwareVersionType softwareVersion = EnvironmentVariables.SoftwareVersionType.NONE;
        private IEnumerable<object> dataEntries;
        private object root;
        private object groupKey;

        /// <summary>
        /// Create a panel that will present histograms data in the given distribution.
        /// </summary>
        /// <param name="dataEntries">the data entries to be presented as histograms</param>
        /// <param name="softwareVersion">version specific histogram presentation</param>
        /// <param name="userColors">an array of colors to use on the histogram data lines versus than the defaults</param>
        /// <param name="shifted">if data distribution should be shifted by the median</param>
        /// <param name="root">the base entity that this histogram is generated from, typically this is also the export name root</param>
        /// <param name="groupKey">modifier on the root for the generated name</param>
        public HistogramMasterPanel(IEnumerable<object> dataEntries, EnvironmentVariables.SoftwareVersionType softwareVersion,
            Color[] userColors = null, bool shifted = false, object root = null, object groupKey = null) {
            this.root = root;
            this.groupKey = groupKey;
            this.userColors = userColors;
            Dock = DockStyle.Fill;
            AutoScroll = false;
            this.shifted = shifted;
            this.dataEntries = dataEntries;
            this.softwareVersion = softwareVersion;
        }

        /// <summary>
        /// Clear any memory resident objects the histogram held, which is mostly references to
        /// FDR entries and peptide pairs and all of the charts created.
        /// </summary>
        public void Cleanup() {
            // Dropping the entries and every subscriber lets the records and their listeners be
            // collected while this panel stays alive. After this, a later loadData would fail on
            // the null entry list.
            dataEntries = null;
            EntryProcessed = null;

            EntryProcessing = null;
            BucketProcessing = null;
            HistogramGenerated = null;
            ExportNameRequested = null;
            ChartsFinalizing = null;

            // Both lists are emptied after disposal, so a later FlushAll, RebuildAll or save has
            // nothing left to touch.
            foreach (AChartPanel userChart in userCharts) {
                userChart.Dispose();
            }
            foreach (HistogramPanel histogram in histograms) {
                histogram.Dispose();
            }
            userCharts.Clear();
            histograms.Clear();
        }

        /// <summary>
        /// The bin strategy handed to every histogram that gets built.
        /// </summary>
        public AHistogramBinStrategy BinStrategy {
            get { return binStrategy; }
            set { binStrategy = value; }
        }

        /// <summary>
        /// Histograms will not be built unless the user calls this method so they can choose
        /// if they want to load their data directly into the GUI upon load (blocking the UI
        /// for a bit) or if they want it in the background (not blocking until completed.)
        /// </summary>
        public void initializeGUI() {
            // The guard stops initGUI from running twice. A second run would clear the controls
            // again and start a second background load.
            if (!initialized) {
                initialized = true;
                initGUI();
            }
        }

        /// <summary>
        /// All GUI loading should take place here so we make sure all UI actions and this
        /// entire panel are fully enabled and drawn before processing all of the data/build
        /// all of the charts.
        /// </summary>
        private void initGUI() {
            // Calls from other threads are posted back to the UI thread because every step below
            // changes controls.
            if (InvokeRequired) {
                BeginInvoke(new Action(initGUI));
                return;
            }

            var linkLabel = new LinkLabel{
                Text = "Save as PDF...",
                ActiveLinkColor = GuiTemplates.TemplateColors.TELVOTRO_RED,
                LinkColor = Color.FromArgb(43, 152, 212),
                Dock = DockStyle.Fill,
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleLeft
            };
            linkLabel.Click += saveLabel_Click;

            savePanel.Height = 30;

            savePanel.PanelElement.PanelBorder.BoxStyle = BorderBoxStyle.FourBorders;
            savePanel.PanelElement.PanelBorder.TopWidth = 1f;
            savePanel.PanelElement.PanelBorder.TopColor = GuiTemplates.TemplateColors.BORDER_LIGHT;
            savePanel.BackColor = Color.White;
            savePanel.Padding = new Padding(0, 1, 0, 0);
            savePanel.Dock = DockStyle.Bottom;
            savePanel.Controls.Add(linkLabel);
            // Resize is attached here and not in the constructor, so row sizing starts only once
            // the GUI is built. Because of the initialized guard it is attached only once.
            Resize += new EventHandler(HistogramMasterPanel_Resize);

            loadPanel.Controls.Clear();
            // Everything is cleared so the waiting image is the only thing shown until buildCharts
            // clears the controls again and adds the grid.
            Controls.Clear();

            var label = new RadLabel();
            loadPanel.Dock = DockStyle.Fill;
            loadPanel.Controls.Clear();
            label.ImageAlignment = ContentAlignment.MiddleCenter;
            label.Dock = DockStyle.Fill;
            label.AutoSize = false;
            label.Image = GuiTemplates.Properties.Resources.gen_fensatix_waiting;
            loadPanel.Controls.Add(label);
            Controls.Add(loadPanel);

            // if the handle's been created we just need to call the histogram run
            // else we have to wait for the handle to be created.
            if (IsHandleCreated) {
                // The slow reflection work runs off the UI thread. buildCharts later marshals
                // itself back to the UI thread with BeginInvoke, and BeginInvoke needs a handle,
                // which is why the load waits for one.
                Task.Factory.StartNew(reportWorker_DoWork, TaskCreationOptions.AttachedToParent);
            } else {
                // Removing the handler before adding it keeps exactly one subscription, so the
                // load starts at most once for each handle creation.
                HandleCreated -= HistogramMasterPanel_HandleCreated;
                HandleCreated += HistogramMasterPanel_HandleCreated;
            }
        }

        void HistogramMasterPanel_Resize(object sender, EventArgs e) {
            AutoFitSize();
        }

        private void AutoFitSize() {
            try {
                if (tablePanel != null) {
                    var parentheight = Height;
                    // Every row except the last, which is the filler row, gets its height from the
                    // table width. For example, a width of 1300 gives 1300 / 13 * 3 = 300 pixels,
                    // computed with integer division.
                    for (var i = 0; i < tablePanel.RowStyles.Count - 1; i++) {
                        var row = tablePanel.RowStyles[i];
                        row.Height = ((tablePanel.Width / 13) * 3);
                        parentheight -= (int)row.Height;
                    }
                    //if it is 0 then there are no rows. 
                    //if it is 1 then we have a single row to the bottom of the table. 
                    tablePanel.RowStyles[tablePanel.RowStyles.Count - 1].Height = Math.Max(1, parentheight);

                    if (tablePanel != null) {
                        tablePanel.Invalidate();
                        tablePanel.Refresh();
                    }
                }
            } catch {

            }
        }

        void HistogramMasterPanel_HandleCreated(object sender, EventArgs e) {
            // Same background load as in initGUI, used when the handle did not exist yet at that
            // time.
            Task.Factory.StartNew(reportWorker_DoWork, TaskCreationOptions.AttachedToParent);
        }

        protected void OnEntryProcessed(object sender, HistogramEntryProcessedEventArgs data) {
            if (EntryProcessed != null) {
                EntryProcessed(this, data);
            }
        }
        protected void OnEntryProcessing(object sender, HistogramEntryProcessedEventArgs data) {
            if (EntryProcessing != null) {
                EntryProcessing(this, data);
            }
        }

        protected void OnBucketProcessing(object sender, HistogramEntryProcessedEventArgs data) {
            if (BucketProcessing != null) {
                BucketProcessing(this, data);
            }
        }

        private void reportWorker_DoWork() {
            // first load all of the lists in the respective maps so we have it available to 
            // construct our initial histogram.
            Dictionary<string, HistogramData> data = loadHistogramData(dataEntries);
            // of the non nulls (or non null average) and then set our master histogram
            // maximums to the table cell and build each panel as we go
            buildCharts(data);
        }

        /// <summary>
        /// Runs the load and build on the calling thread. If that is the UI thread, the UI is
        /// blocked until everything is built.
        /// </summary>
        public void loadData() {
            reportWorker_DoWork();
        }

        public void AddChartPanel(AChartPanel panel) {
            if (panel != null) {
                userCharts.Add(panel);
            }
        }

        /// <summary>
        /// Load all of the raw data into a dictionary of HistogramData objects for easier charting and organizing.
        /// </summary>
        /// <param name="dataEntries">the data entries to load</param>
        /// <returns>a dictionary of the data entires with their histogram data attached with matching key name</returns>

        private Dictionary<string, HistogramData> loadHistogramData(IEnumerable<object> dataEntries) {
            FieldInfo[] fields;
            MethodInfo[] methods;
            MethodInfo singleClassMethod;

            // load all of the objects and all of their annotations so we can put them in the Dictionary
            // where their keys will be the name of the getter or field variable and their value will be
            //  the Chart data set.  This allows us to add entries to the data set
            Dictionary<string, HistogramData> data = loadAssemblyMeta(out fields, out methods, out singleClassMethod);
            // we're going to use 5k data points as the upper limit
            List<List<object>> bufferedEntries = new List<List<object>>();
            // add our first buffer list to start us off
            List<object> currentBufferList = new List<object>();
            bufferedEntries.Add(currentBufferList);
            // hard coded upper limit
            var limit = 5000;

            // for every non null item, divide them into 5000 item sets because it's really slow
            // for the reflection system to evaluate and return values.
            foreach (object obj in dataEntries) {
                // A new list is started only when the next entry arrives, so no list is ever
                // empty. The first list stays empty only when there are no entries, and then
                // nothing is charted.
                if (currentBufferList.Count >= limit) {
                    currentBufferList = new List<object>();
                    bufferedEntries.Add(currentBufferList);
                }
                currentBufferList.Add(obj);
            }

            // for each buffer
            var type = dataEntries.Any() ? dataEntries.First().GetType() : typeof(object);
            foreach (List<object> buffer in bufferedEntries) {
                OnBucketProcessing(this, new HistogramEntryProcessedEventArgs(buffer));
                // for getters or fields that apply to all the objects, add them to the right class bucket
                // set on the Histogram Data set.
                foreach (object value in buffer) {
                    OnEntryProcessing(this, new HistogramEntryProcessedEventArgs(value));
                    string className = null;
                    // When every attribute names the same class method, it is called once for each
                    // entry and its result is shared by all values. Otherwise each HistogramData
                    // looks up its own class method for each value.
                    if (singleClassMethod != null) {
                        object singleClassVal = singleClassMethod.Invoke(value, new object[0]);
                        if (singleClassVal != null) {
                            className = singleClassVal.ToString();
                        }
                    }

                    foreach (FieldInfo field in fields) {
                        double val = getDouble(field.GetValue(value));
                        // Comparing NaN with Equals is true, so NaN and both infinities are
                        // skipped here. Values that are not doubles also become NaN in getDouble
                        // and are dropped.
                        if (!val.Equals(double.NaN) && !val.Equals(double.NegativeInfinity) && !val.Equals(double.PositiveInfinity)) {
                            if (className != null) {
                                data[field.Name].addValue(className, val);
                            } else {
                                data[field.Name].addValue(value, val);
                            }
                        }
                    }
                    foreach (MethodInfo method in methods) {
                        // Annotated methods are invoked with no arguments, so they must take no
                        // parameters. An exception thrown here ends the whole load.
                        double val = getDouble(method.Invoke(value, null));
                        if (!val.Equals(double.NaN) && !val.Equals(double.NegativeInfinity) && !val.Equals(double.PositiveInfinity)) {
                            if (className != null) {
                                data[method.Name].addValue(className, val);
                            } else {
                                data[method.Name].addValue(value, val);
                            }
                        }
                    }
                    OnEntryProcessed(this, new HistogramEntryProcessedEventArgs(value));
                }
            }
            return data;
        }

        /// <summary>
        /// Given the objects that this histogram will be built from we can select out the fields
        /// and method definitions that are required for the histogram.  This will filter out any
        /// null values that the class stored in the objects for those fields and throw them away
        /// because a 0 would count towards the average for the column and produce an incorrect
        /// result.
        /// </summary>
        /// <param name="fields">all of the fields from the object which are annotated with <see cref="HistogramValue"/></param>
        /// <param name="methods">all of the methods or getters from the object which are annotated with <see cref="HistogramValue"/></param>
        /// <returns>a data set or empty data set that would be the average for a histogram</returns>

        private Dictionary<string, HistogramData> loadAssemblyMeta(out FieldInfo[] fields, out MethodInfo[] methods, out MethodInfo singleClassMethod) {
            // An empty entry list scans object, which has no marked members. Only members declared
            // on this runtime type are scanned.
            Type type = dataEntries.Any() ? dataEntries.First().GetType() : typeof(object);
            Dictionary<string, HistogramData> data = new Dictionary<string, HistogramData>();

            HashSet<string> methodNames = new HashSet<string>();
            List<FieldInfo> tmpFields = new List<FieldInfo>();
            List<MethodInfo> tmpMethods = new List<MethodInfo>();

            foreach (FieldInfo field in type.GetFields(
                   BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)) {
                if (field.IsDefined(typeof(HistogramValue), true)) {
                    // Only the first matching attribute is used, even if a member has more than
                    // one.
                    HistogramValue attr = (HistogramValue)field.GetCustomAttributes(typeof(HistogramValue), true)[0];
                    if (attr.isShown(this.softwareVersion)) {
                        tmpFields.Add(field);
                        string classMethod = attr.getClassMethodName();
                        methodNames.Add(classMethod);
                        // Keys are member names, so a field and a method with the same name, or
                        // overloaded annotated methods, make Add throw.
                        data.Add(field.Name, new HistogramData(attr.getTitle(), classMethod, attr.getXLabel(), attr.getOrder()));
                    }
                }
            }
            foreach (MethodInfo method in type.GetMethods(
                 BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)) {
                if (method.IsDefined(typeof(HistogramValue), true)) {
                    HistogramValue attr = (HistogramValue)method.GetCustomAttributes(typeof(HistogramValue), true)[0];
                    if (attr.isShown(this.softwareVersion)) {
                        tmpMethods.Add(method);
                        string classMethod = attr.getClassMethodName();
                        methodNames.Add(classMethod);
                        data.Add(method.Name, new HistogramData(attr.getTitle(), classMethod, attr.getXLabel(), attr.getOrder()));
                    }
                }
            }
            fields = tmpFields.ToArray();
            methods = tmpMethods.ToArray();

            // single class method
            singleClassMethod = null;
            // The class method is resolved once only when all shown members agree on one name.
            // With no shown members the set is empty and nothing is resolved.
            if (methodNames.Count == 1) {
                var strClassMethod = methodNames.ToArray()[0];
                singleClassMethod = type.GetMethod(strClassMethod,
                           BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            }

            return data;
        }

        private void buildCharts(Dictionary<string, HistogramData> data) {
            if (InvokeRequired) {
                BeginInvoke(new Action<Dictionary<string, HistogramData>>(buildCharts), data);
                return;
            }

            if (ChartsFinalizing != null) {
                ChartsFinalizing(this, new ChartsFinalizingArgs(this.dataEntries));
            }
            // The waiting image is removed together with everything else, and the table and save
            // bar are added back at the end.
            Controls.Clear();
            // The old panels are dropped from the list without being disposed. The user charts are
            // kept.
            histograms.Clear();
                
            // clear all of the items we had before
            HistogramData[] histogramList = data.Values.ToArray();

            // make an array of histogram by its ordered to draw our histogram
            Array.Sort(histogramList);

            // for each histogram type (xlabel) construct a panel and hook up the values
            // and labels with their respective colors.
            foreach (HistogramData histogramData in histogramList) {
                HistogramPanel newhisto = new HistogramPanel(shifted, true);
                newhisto.BinStrategy = this.BinStrategy;
                newhisto.Root = root;
                newhisto.GroupKey = groupKey;
                newhisto.Dock = DockStyle.Fill;
                newhisto.setTitle(histogramData.Title);
                newhisto.setXLabel(histogramData.XLabel);

                string[] classNames = histogramData.ClassValues.Keys.ToArray();
                // Class names are sorted so that colors and legend order stay the same from one
                // load to the next.
                Array.Sort(classNames);

                var hadValues = classNames.Length > 0;
                var anyVisible = false;
                for (var i = 0; i < classNames.Length; i++) {
                    // Color? is needed so that a missing user color falls back to the chart
                    // default.
                    Color? color = (userColors == null || classNames.Length > userColors.Length) ? null : (Color?)userColors[i];
                    DataSet1D dataSet = new DataSet1D(histogramData.ClassValues[classNames[i]].ToArray(),
                        classNames[i], true, true, color, DashStyle.Solid);
                    newhisto.addData(dataSet);
                    // anyVisible becomes true once the panel reports Visible after any class is
                    // added. A histogram is kept only if it has classes and this flag turned
                    // true.
                    anyVisible = anyVisible || newhisto.Visible;
                }
                // ignore historgams without data.
                if (hadValues && anyVisible) {
                    OnHistogramChartProcessed(histogramData,newhisto);
                    histograms.Add(newhisto);
                    newhisto.refreshChart();
                    newhisto.resetAxis(false);
                }
            }

            // hook-up the the charts to the GUI (ensure order is done in UI thread that was created by the gui)
            hookupCharts();
            Controls.Add(savePanel);
            AutoFitSize();
            // Set only after a full build, so FlushAll does nothing before then.
            hasBeenBuilt = true;
        }

        /// <summary>
        /// Create the Table layout for the charts to exist in and fill it up with all of the histogram charts
        /// we generated based on the data 
        /// </summary>
        private void hookupCharts() {
            // The previous table's children are taken off first so that disposing it does not
            // dispose the chart panels, which are reused in the new table.
            if (tablePanel != null) {
                tablePanel.Controls.Clear();
                tablePanel.Dispose();
            }

            tablePanel = new TableLayoutPanel();
            tablePanel.ColumnCount = 2;
            tablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tablePanel.Location = new Point(0, 0);
            tablePanel.Size = new Size(Width, Height);
            tablePanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tablePanel.Padding = new Padding(4);
            tablePanel.AutoScroll = true;

            var panellist = new List<RadPanel>();
            panellist.AddRange(this.histograms);
            panellist.AddRange(this.userCharts);
            
            var count = 0;
            foreach (var panel in panellist) {
                // One 300-pixel row is opened for every two charts, which fills the two columns
                // left to right.
                if (count % 2 == 0) {
                    tablePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 300));
                }
                tablePanel.Controls.Add(panel);
                count++;
            }

            //if we have odd number of graph, there will be single graph at the last row. we need to keep it to 4x4
            tablePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 10));
            tablePanel.Controls.Add(new GuiTemplates.BorderlessPanel(DockStyle.Fill));
            tablePanel.Controls.Add(new GuiTemplates.BorderlessPanel(DockStyle.Fill));

            Controls.Add(tablePanel);

            // the panel should have been initialized - try to redraw it so we
            // can see the charts from here.
            if (IsHandleCreated) {
                Invalidate();
                AutoFitSize();
            }
        }

        /// <summary>
        /// Clean up anything that could be in memory after removal of this panel.
        /// </summary>
        public void Dispose() {
            try {
                dataEntries = null;
                if (tablePanel != null) {
                    tablePanel.Dispose();
                }
                tablePanel = null;
                Controls.Clear();
            } catch {
            }
            try {
                base.Dispose();
            } catch {
            }
        }

        public event HistogramEntryProcessedHandler EntryProcessed;
        public event HistogramEntryProcessedHandler EntryProcessing;
        public event HistogramEntryProcessedHandler BucketProcessing;
        public event HistogramChartPostProcessHandler HistogramGenerated;
        public event ExportNameRequestEventHandler ExportNameRequested;
        public event ChartsFinalizingEventHandler ChartsFinalizing;

        private void OnHistogramChartProcessed(HistogramData d, HistogramPanel chart) {
            if (this.HistogramGenerated != null) {
                this.HistogramGenerated(this, new HistogramChartPostProcessEventArgs(chart, d));
            }
        }

        public void FlushAll() {
            // Acts only after a build. The chart panels are kept in their lists and emptied
            // through FlushForRebuild, while the table is dropped entirely.
            if (this.hasBeenBuilt) {
                foreach (HistogramPanel panel in histograms) {
                    panel.FlushForRebuild();
                }
                foreach (AChartPanel chart in this.userCharts) {
                    if (chart is GenericTELVOTROChartPanel) {
                        ((GenericTELVOTROChartPanel)chart).FlushForRebuild();
                    }
                }
                if (this.tablePanel != null) {
                    tablePanel.Controls.Clear();
                    tablePanel.Dispose();
                    tablePanel = null;
                }
                this.hasBeenFlushed = true;
            }
        }

        public void RebuildAll() {
            // Works only after FlushAll. hookupCharts creates the table again from the cached
            // panels.
            if (this.hasBeenFlushed) {
                foreach (HistogramPanel panel in histograms) {
                    panel.RebuildFromCache();
                }
                foreach (AChartPanel chart in this.userCharts) {
                    if (chart is GenericTELVOTROChartPanel) {
                        ((GenericTELVOTROChartPanel)chart).RebuildFromCache();
                    }
                }
                this.hookupCharts();
            }
        }

        private bool hasBeenFlushed = false, hasBeenBuilt;

        /// <summary>
        /// Launch a save file dialog and save the charts as a PDF.
        /// </summary>
        void saveLabel_Click(object sender, EventArgs e) {
            var saveFileDialog = System.Windows.Forms.SmartFileDialog.getSaveFileDialog("Histograms");
            saveFileDialog.FileName = OnExportNameRequested("Histograms.pdf", this.root);
            saveFileDialog.Filter = "Portable Document Format (*.pdf)|*.pdf|All files (*.*)|*.*";
            if (saveFileDialog.ShowDialog(this.FindForm()) == DialogResult.OK) {
                save(saveFileDialog.FileName);                
            }
            saveFileDialog.Dispose();
        }

        private string OnExportNameRequested(string name, object baseEntity) {
            ExportNameRequestEventArgs args = new ExportNameRequestEventArgs(baseEntity, name, null);
            if (this.ExportNameRequested != null) {
                this.ExportNameRequested(this, args);
            }
            return args.ExportFileName;
        }

        public void save(string destination) {
            ChartLib.PDF.PDFBuilder builder = new ChartLib.PDF.PDFBuilder("Scoring Report", "Fensatix");
            builder.setPageSize(1024f, 640f);
            
            // Each histogram is set to 400 by 400 and its axes are reset so that every exported
            // page uses the same geometry. A chart that fails is skipped instead of stopping the
            // export.
            foreach (IChartPanel panel in histograms) {
                try {
                    var hgrm = panel as HistogramPanel;
                    if (hgrm != null) {
                        hgrm.Size = new Size(400, 400);
                        hgrm.resetAxis(false);
                    }
                    builder.add(panel.getGraphPane());
                } catch {

                }
            }
            foreach (IChartPanel panel in userCharts) {
                try {
                    builder.add(panel.getGraphPane());
                } catch {

                }
            }
            builder.build(destination);
        }

        /// <summary>
        /// 
        /// Given an objec try to cast it to a double or evaluate it's outcome if it's a function.
        /// 
        /// </summary>
        /// <returns>if cast it succeeds, returns it's value, NaN otherwise</returns>

        public double getDouble(object o) {
            if (o != null) {
                try {
                    // Unboxing only succeeds for a boxed double. A boxed int, float or decimal
                    // throws, so the result is NaN and the value is dropped.
                    return (double)o;
                } catch {

                }
            }
            return double.NaN;
        }
    }
}
