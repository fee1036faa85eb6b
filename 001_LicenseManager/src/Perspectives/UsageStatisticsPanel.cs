/*
 * Shows usage statistics for the licenses picked in a grouping tree. The tree is built by
 * recursively partitioning all registrations with the grouping methods chosen in the hierarchy
 * control. Selecting nodes starts a background collector task that fetches usage in batches for
 * licenses not yet cached. When the task finishes and was not aborted, its results are merged into
 * a shared usage cache on the UI thread. Cached usage for the selection is then cut to the date
 * range, given the chosen duplicate treatment and handed to the plotting panel as grid items. Date
 * edits are debounced by a timer, and export writes the same filtered rows to a tab-separated
 * file.
 */
using EnvironmentVariables;
using GuiTemplates;
using LicenseManager.Plotting;
using RegistrationDataLayer;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace LicenseManager.Perspectives {
    /// <summary>
    /// All usage shown comes from usageCache; the tree only decides which licenses are read from
    /// it, and the collector task only decides what gets added to it.
    /// </summary>
    public class UsageStatisticsPanel : UserControl{

        /// <summary>
        /// Shared wrapper instance whose own usage cache is cleared by the Refresh button before
        /// reloading.
        /// </summary>
        private RegDbDAO_LocalCacheWrapper dao = RegDbDAO_LocalCacheWrapper.Instance;
        /// <summary>
        /// Null means the registrations must be fetched again on the next rebuild; reloadData sets
        /// it back to null.
        /// </summary>
        private LicenseInfo[] licensesCache = null;

        private GuiPlottingPanel plottingPanel = new GuiPlottingPanel(SoftwareVersionType.V9_5, Orientation.Horizontal);
        private UsageStatsSimpleGrid usageGrid = new UsageStatsSimpleGrid();
        private WeeklyUsagePlot usageChart = new WeeklyUsagePlot();
        private UniqueUsersPerWeek uniqueUsageChart = new UniqueUsersPerWeek();
        /// <summary>
        /// Created in the constructor, not here, because its constructor takes this panel.
        /// </summary>
        private GroupPieChart groupPieChart;

        private RadDateTimePicker startDate = new RadDateTimePicker();
        private RadDateTimePicker endDate = new RadDateTimePicker();

        private RadPanel filterPanel;
        private Timer dateTimeValueChangedDelay = new Timer();
        /// <summary>
        /// Debounce countdown: each date change resets it to 10, and each tick of the 150 ms timer
        /// counts it down by one.
        /// </summary>
        private int aValueHasBeenChangedTickCounter = 0;

        private RadProgressBar progress = new RadProgressBar();

        /// <summary>
        /// Usage per license, filled only by finishedLoading and cleared only by reloadData; a
        /// license that is absent here counts as not loaded yet.
        /// </summary>
        private ConcurrentDictionary<LicenseInfo, List<UsageInfo>> usageCache = new ConcurrentDictionary<LicenseInfo, List<UsageInfo>>();

        /// <summary>
        /// Exactly one of these three picks the mode used by applyDuplicateTreatment; with Raw Data
        /// checked, the lists pass through unchanged.
        /// </summary>
        private RadRadioButton rawDataSelection   = new RadRadioButton();
        private RadRadioButton removeDuplicates   = new RadRadioButton();
        private RadRadioButton induceDuplicates   = new RadRadioButton();

        /// <summary>
        /// Full tree path of the last node the user selected, so rebuild can select the same node
        /// again after the tree is recreated.
        /// </summary>
        private String selectedPath = null;

        //Setup usersTree
        private SplitPanel leftSplit = new SplitPanel();
        private SplitPanel rightSplit = new SplitPanel();
        private RadTreeView usersTree = new RadTreeView();

        private TreeHierarchyControl hierarchyControl = new TreeHierarchyControl();

        private RadButton refreshButton = new RadButton();
        private RadButton exportButton = new RadButton();

        /// <summary>
        /// Collector for the current selection; it is aborted when the selection changes and
        /// cleared once its results are shown.
        /// </summary>
        private UsageCollectorTask lastTask;

        public UsageStatisticsPanel() {
            
            // Runs first because it creates statusPanel and mainSplitContainer and places
            // leftSplit and rightSplit, which the steps below fill.
            InitializeComponent();

            //Set up panels
            this.filterPanel = new RadPanel();
            this.filterPanel.Height = 54;
            this.filterPanel.Dock = DockStyle.Bottom;

            this.usersTree.SortOrder = SortOrder.Ascending;

            plottingPanel.Dock = DockStyle.Fill;
            this.rightSplit.Controls.Add(plottingPanel);
            this.rightSplit.Controls.Add(this.filterPanel);

            // With 10 countdown ticks plus one final tick, plots refresh about 11 × 150 = 1650 ms
            // after the last date change.
            this.dateTimeValueChangedDelay.Interval = 150;
            this.dateTimeValueChangedDelay.Tick += dateTimeValueChangedDelay_Tick;

            this.progress.Height = 20;
            this.progress.Dock = DockStyle.Bottom;
            this.progress.Visible = false;
            this.rightSplit.Controls.Add(this.progress);


            rawDataSelection.Text = "Raw Data";
            removeDuplicates.Text = "Remove Duplicates";
            induceDuplicates.Text = "Induce Duplicates (>= SVN: 8275)";

            //Create the start and end date system.
            startDate.Format = DateTimePickerFormat.Custom;
            startDate.DateTimePickerElement.CustomFormat = "dd.MM.yyyy";
            endDate.Format = DateTimePickerFormat.Custom;
            endDate.DateTimePickerElement.CustomFormat = "dd.MM.yyyy";

            RadLabel filterFromLabel = new RadLabel();
            RadLabel filterToLabel = new RadLabel();

            filterFromLabel.Text    = "Filter From:";
            filterToLabel.Text      = "Filter To:";

            filterFromLabel.Location    = new Point(5, 3);
            filterToLabel.Location      = new Point(270, 3);

            startDate.Location      = new Point(80, 2);
            endDate.Location        = new Point(330, 2);


            // Checked before the toggle handlers are attached below, so setting this default does
            // not trigger a refresh.
            induceDuplicates.CheckState = CheckState.Checked;

            rawDataSelection.Location = new Point(5, 31);
            removeDuplicates.Location = new Point(150, 31);
            induceDuplicates.Location = new Point(300, 31);
            rawDataSelection.ToggleStateChanged    += dataSelection_ToggleStateChanged;
            removeDuplicates.ToggleStateChanged    += dataSelection_ToggleStateChanged;
            induceDuplicates.ToggleStateChanged    += dataSelection_ToggleStateChanged;
            


            // Assigned before ValueChanged is hooked, so the initial value does not start the
            // debounce timer.
            startDate.Value = new DateTime(2011, 1, 1);

            this.startDate.ValueChanged += filterDate_ValueChanged;
            this.endDate.ValueChanged += filterDate_ValueChanged;




            //Adding all things to the filter panel
            this.filterPanel.Controls.Add(filterFromLabel);
            this.filterPanel.Controls.Add(filterToLabel);
            this.filterPanel.Controls.Add(this.startDate);
            this.filterPanel.Controls.Add(this.endDate);
            this.filterPanel.Controls.Add(this.rawDataSelection);
            this.filterPanel.Controls.Add(this.removeDuplicates);
            this.filterPanel.Controls.Add(this.induceDuplicates);


            //init Plotters:
            this.groupPieChart = new GroupPieChart(this);
            // Must follow the pie chart's creation, because both menus add groupPieChart.
            initPlottingPanel();


            //Setting the hook for the update of the plot
            usersTree.SelectedNodeChanged += this.changeSelectedPath;
            usersTree.SelectedNodeChanged += this.usersTree_SelectedNodeChanged;
            this.hierarchyControl.SelectionChanged += hierarchyControl_SelectionChanged;

            //rebuild nodes
            rebuild();

        }

        /// <summary>
        /// Only re-filters and re-plots what is already cached; no data is fetched.
        /// </summary>
        private void dataSelection_ToggleStateChanged(object sender, StateChangedEventArgs args) {
            refreshPlots();
        }

        private void refreshButton_Click(object sender, EventArgs e) {
            // Clears the DAO cache, then reloadData clears the local caches and rebuilds the tree.
            this.dao.ClearUsageCache();
            this.reloadData();

            // Re-runs the selection handler to reload usage for the current selection; the handler
            // ignores its event args, so null is accepted.
            this.usersTree_SelectedNodeChanged(this.usersTree, null);
        }

        private void ExportButton_Click(object sender, EventArgs e) {
            var fd = SmartFileDialog.getSaveFileDialog("ExportUsage");
            fd.Filter = "Tab separated File (*.tsv)|*.tsv";
            fd.FileName = "Usage.tsv";

            if (fd.ShowDialog() == DialogResult.OK) {
                // Exports only usage already in the cache, with the same date filter and duplicate
                // treatment as the plots. Licenses left with no rows are dropped.
                var selectedLicenses = getAllSelectedLicenses();
                var indexed = gatherAllSelectedUsageFromCache(selectedLicenses);
                var applied = new ConcurrentDictionary<LicenseInfo, List<UsageInfo>>();
                foreach (var kvp in indexed) {
                    var filtered = filterDateTime(kvp.Value);
                    filtered = applyDuplicateTreatment(filtered);
                    if (filtered.Count > 0) applied[kvp.Key] = filtered;
                }
                exportUsage(applied, fd.FileName);
            }
        } //ExportButton_Click

        /// <summary>
        /// Flattens every license's rows into one list and indexes licenses by key so that each row
        /// can look up its license's export columns.
        /// </summary>
        private void exportUsage(ConcurrentDictionary<LicenseInfo, List<UsageInfo>> usage, String dest) {

            //generate merged index:
            Dictionary<String, LicenseInfo> licenseInfos = new Dictionary<string, LicenseInfo>();
            List<UsageInfo> alphabeticalUsage = new List<UsageInfo>();
            foreach (var kvp in usage) {
                alphabeticalUsage.AddRange(kvp.Value);
                licenseInfos[kvp.Key.LicenseKey] = kvp.Key;
            }
            // Rows are ordered by the TimeStamp string itself, not by the parsed date.
            alphabeticalUsage = alphabeticalUsage.OrderBy(x => x.TimeStamp).ToList();

            System.IO.StreamWriter writer = new System.IO.StreamWriter(dest);
            String header = "UsageID\tYear\tMonth\tDay\tWeekDay\tTime\tPing SoftwareVersion\tPing MajorVersion\t" + LicenseInfo.getExportHeader('\t');
            writer.WriteLine(header);

            Int32 counter = 0;
            foreach (var item in alphabeticalUsage) {
                // Each row's License key is present here because the collector keeps only rows
                // whose key matched a requested license.
                LicenseInfo licInfo = licenseInfos[item.License];

                DateTime dateTime = DateTime.Parse(item.TimeStamp);

                // The first dot-separated part becomes the major version column, e.g. "9.5.1"
                // yields "9".
                String[] parts = item.SoftwareVersion.Split('.');

                // UsageID is a running counter starting at 0 in the sorted order, not an
                // identifier stored with the usage.
                header = counter.ToString() + '\t' + dateTime.Year + '\t' + dateTime.Month + '\t' + dateTime.Day + '\t' + dateTime.DayOfWeek + '\t' + dateTime.TimeOfDay + '\t' + item.SoftwareVersion + '\t' + parts[0] + '\t' + licInfo.getExportString('\t');
                writer.WriteLine(header);
                counter++;
            }

            writer.Close();
        } //exportUsage

        /// <summary>
        /// Resetting the countdown on every change postpones the refresh while the user keeps
        /// editing; starting a timer that is already running just keeps it running.
        /// </summary>
        private void filterDate_ValueChanged(object sender, EventArgs e) {
            this.aValueHasBeenChangedTickCounter = 10;
            dateTimeValueChangedDelay.Start();
        }

        /// <summary>
        /// Example: after a change the countdown goes 10, 9, … 0 over ten ticks, and the eleventh
        /// tick refreshes and stops the timer.
        /// </summary>
        private void dateTimeValueChangedDelay_Tick(object sender, EventArgs e) {
            if (aValueHasBeenChangedTickCounter > 0) {
                aValueHasBeenChangedTickCounter--;
                return;
            }
            this.refreshPlots();
            dateTimeValueChangedDelay.Stop();
        }

        /// <summary>
        /// Both bounds are inclusive. Each timestamp is parsed with DateTime.Parse on every call,
        /// and the original list is left untouched.
        /// </summary>
        public List<UsageInfo> filterDateTime(List<UsageInfo> usage) {
            List<UsageInfo> filteredUsage = new List<UsageInfo>();
            foreach (var item in usage) {
                DateTime temp = DateTime.Parse(item.TimeStamp);
                if (temp >= this.startDate.Value && temp <= this.endDate.Value) {
                    filteredUsage.Add(item);
                }
            }
            return filteredUsage;
        }

        /// <summary>
        /// Produces one grid item per usage row that survives the date filter and duplicate
        /// treatment, each paired with its license.
        /// </summary>
        private UsageDatagridItem[] buildGridItems(ConcurrentDictionary<LicenseInfo, List<UsageInfo>> usageData) {
            var items = new List<UsageDatagridItem>();

            //Convert dictionary to array of data grids
            foreach (var item in usageData) {

                //Filter the by date time.
                List<UsageInfo> filteredData = this.filterDateTime(item.Value);

                filteredData = applyDuplicateTreatment(filteredData);

                //Convert everything to grid items
                foreach (var usage in filteredData) {
                    items.Add(new UsageDatagridItem(item.Key, usage));
                }
            }
            return items.ToArray();
        }

        /// <summary>
        /// With Raw Data checked, neither branch runs and the same list instance is returned.
        /// </summary>
        private List<UsageInfo> applyDuplicateTreatment(List<UsageInfo> info) {
            if(removeDuplicates.IsChecked) {
                    info = DuplicateTreatement.removeDuplicates(info);
            } else if(induceDuplicates.IsChecked) {
                    info = DuplicateTreatement.addDuplicates(info);
            }  
            return info;
        }

        /// <summary>
        /// A new grouping rebuilds the tree only; cached usage is kept.
        /// </summary>
        private void hierarchyControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            this.rebuild();
        }

        public void reloadData() {
            // Marshals to the UI thread, because the tree and caches are touched only there.
            if (InvokeRequired) {
                Invoke(new Action(reloadData));
                return;
            }
            
            usageCache.Clear();
            // Forces rebuild to fetch the registrations again.
            licensesCache = null;
            this.rebuild();
        }

        /// <summary>
        /// Recreates the whole tree: a "Products" root holding every license, with the grouped
        /// levels below it. BeginUpdate and EndUpdate keep the tree from redrawing while nodes are
        /// added.
        /// </summary>
        private void rebuild() {
            usersTree.BeginUpdate();
            usersTree.Nodes.Clear();

            if(licensesCache == null)
                licensesCache = dao.getAllRegistrations(false);

            List<MethodInfo> getKeyMethods = new List<MethodInfo>();

            getKeyMethods.AddRange(this.hierarchyControl.getSelectedGroupingMethods());
            
            LicenseInfoTreeNode topNode = new LicenseInfoTreeNode("Products", licensesCache, null);
            topNode.Nodes.AddRange(buildNodes(licensesCache, getKeyMethods.ToArray(), 0));
            this.usersTree.Nodes.Add(topNode);
            usersTree.MultiSelect = true;
            topNode.Expand();

            usersTree.EndUpdate();

            // Moves the end of the filter range to now. A changed value fires ValueChanged, which
            // starts the debounced refresh.
            endDate.Value = DateTime.Now;

            //Reselect old selection
            if (selectedPath != null) {
                // Paths are made of node texts, so after a grouping change the old path may no
                // longer exist and nothing is selected. This selection is programmatic, so
                // changeSelectedPath leaves selectedPath as is.
                var selected = usersTree.GetNodeByPath(selectedPath);
                if (selected != null) {
                    selected.Selected = true;
                    selected.EnsureVisible();

                    // Expands every ancestor so that the reselected node is shown open in the
                    // tree.
                    while (selected.Parent != null) {
                        selected = selected.Parent;
                        selected.Expand();
                    }
                }
            }   
        }

        //Drop down lists for the upper and lower panels.
        private void initPlottingPanel() {
            // Both menus offer the same four views, all fed with UsageDatagridItem[], the type
            // that finishedLoading passes to setSelection.
            var upperList = this.plottingPanel.addNewContextDropDownMenu<UsageDatagridItem[]>("Upper Panel");
            var lowerList = this.plottingPanel.addNewContextDropDownMenu<UsageDatagridItem[]>("Lower Panel");

            upperList.AddItem(usageGrid);
            upperList.AddItem(usageChart);
            upperList.AddItem(uniqueUsageChart);
            upperList.AddItem(groupPieChart);

            lowerList.AddItem(usageGrid);
            lowerList.AddItem(usageChart);
            lowerList.AddItem(uniqueUsageChart);
            lowerList.AddItem(groupPieChart);
        }

        /// <summary>
        /// Re-runs finishedLoading on the cache itself. Its merge loop writes copies back into the
        /// same ConcurrentDictionary, whose enumerator allows such writes.
        /// </summary>
        private void refreshPlots() {
            if (InvokeRequired) {
                Invoke(new Action(refreshPlots));
                return;
            }

            //Gather and display the data again
            finishedLoading(usageCache);
        }

        private void changeSelectedPath(object sender, RadTreeViewEventArgs e) {
            // Records only user-driven selections, so programmatic selection during rebuild does
            // not overwrite the remembered path.
            if (usersTree.SelectedNode != null && (e.Action == RadTreeViewAction.ByMouse || e.Action == RadTreeViewAction.ByKeyboard))
                this.selectedPath = ((RadTreeView)sender).SelectedNode.FullPath;
        }

        private void usersTree_SelectedNodeChanged(object sender, RadTreeViewEventArgs e) { 
            // Aborting stops the previous task's completion callback, so a slow earlier load
            // cannot replace the plots for a newer selection.
            if (this.lastTask != null) 
                this.lastTask.Abort();

            // Only licenses that still need loading are passed. If none do, the task finishes at
            // once with empty results, and finishedLoading shows what is cached.
            var task = new UsageCollectorTask(this.getLicensesThatNeedLoading(this.getAllSelectedLicenses()), dao, this.startDate.Value, this.endDate.Value);
            task.ProcessUpdate += this.task_ProcessUpdate;
            task.ProcessFinished += this.task_ProcessFinished;
            lastTask = task;
            task.Start();
        }

        /// <summary>
        /// Raised on the worker thread, so it re-invokes itself on the UI thread before touching
        /// controls.
        /// </summary>
        private void task_ProcessFinished(object sender, ConcurrentDictionary<LicenseInfo, List<UsageInfo>> e) {
            if (InvokeRequired) {
                Invoke(new Action<object, ConcurrentDictionary<LicenseInfo, List<UsageInfo>>>(task_ProcessFinished), sender, e);
                return;
            }
            // Results from an aborted task are discarded, even if the task finished before the
            // abort was seen.
            if (sender is UsageCollectorTask && !((UsageCollectorTask)sender).IsAborted)
                finishedLoading(e);
        }

        private LicenseInfo[] getLicensesThatNeedLoading(LicenseInfo[] selectedLicenses) {
            List<LicenseInfo> needsLoad = new List<LicenseInfo>();
            //Evaluate if new data needs to be gathered to be displayed
            //Load from database removing !activated and ping-testers
            foreach (var item in selectedLicenses) {
                // Skips licenses already in the cache, inactive ones and those marked by that
                // first name. Skipped inactive or marked licenses never enter the cache, so they
                // add nothing to plots or exports.
                if (!this.usageCache.ContainsKey(item) && item.Activated && !item.FirstName.Equals("Ping-Tester"))
                    needsLoad.Add(item);
            }
            return needsLoad.ToArray();
        }

        /// <summary>
        /// Reads from the cache only; licenses that are not loaded yield no rows.
        /// </summary>
        public UsageDatagridItem[] GatherUsageInfo(LicenseInfo[] licenses) {
            return buildGridItems(this.gatherAllSelectedUsageFromCache(licenses));
        }

        private void task_ProcessUpdate(object sender, Tuple<int, int> e) {
            // Forwards batch progress; updateProgress does the thread marshalling.
            this.updateProgress(e.Item1, e.Item2);
        }

        /// <summary>
        /// Merges the new results into the cache, overwriting existing entries with copies, then
        /// redraws from the whole current selection, not just the new results.
        /// </summary>
        public void finishedLoading(ConcurrentDictionary<LicenseInfo, List<UsageInfo>> results) {
            if (InvokeRequired) {
                Invoke(new Action<ConcurrentDictionary<LicenseInfo, List<UsageInfo>>>(finishedLoading), results);
                return;
            }           

            //add to usage cache...
            foreach (var kvp in results) {
                usageCache[kvp.Key] = new List<UsageInfo>(kvp.Value);
            }

            //Get affected data from cache
            var gathered = this.gatherAllSelectedUsageFromCache();
            var dataGridItems = buildGridItems(gathered);

            // The bar was made visible by updateProgress and is hidden here once data is shown.
            this.progress.Visible = false;
            this.plottingPanel.setSelection(dataGridItems);
            this.lastTask = null;
        }

        //gathers all the information from the selected nodes.
        private ConcurrentDictionary<LicenseInfo, List<UsageInfo>> gatherAllSelectedUsageFromCache(LicenseInfo[] selectedLicenses = null) {

            // Null means the current tree selection. Licenses missing from the cache are skipped,
            // and each list is a sorted copy, so cached lists keep their order.
            selectedLicenses = selectedLicenses == null ? this.getAllSelectedLicenses() : selectedLicenses;

            //Gather all usage from cache
            var resultsDictionary = new ConcurrentDictionary<LicenseInfo, List<UsageInfo>>();
            foreach (var lic in selectedLicenses) {
                List<UsageInfo> usageInfo = null;
                if (usageCache.TryGetValue(lic, out usageInfo)) {
                    usageInfo = usageInfo.OrderBy(x => x.TimeStamp).ToList();
                    resultsDictionary[lic] = usageInfo;
                }
            }
            return resultsDictionary;
        }

        /// <summary>
        /// Marshals to the UI thread, then shows how many of the total licenses have been
        /// processed, e.g. "20 / 45".
        /// </summary>
        public void updateProgress(int status, int total) {
            if (InvokeRequired) {
                Invoke(new Action<int, int>(updateProgress), status, total);
                return;
            }
            this.progress.Value1 = status;
            this.progress.Maximum = total;
            this.progress.Text = status + " / " + total;
            this.progress.Visible = true;
        }

        /// <summary>
        /// Tree node that carries every license beneath it. GroupingMethod is the method whose
        /// value formed this node, or null for the root.
        /// </summary>
        public class LicenseInfoTreeNode : RadTreeNode {

            public readonly LicenseInfo[] Data;
            public readonly MethodInfo GroupingMethod;

            public LicenseInfoTreeNode(String text, LicenseInfo[] data, MethodInfo groupingMethod) : base(text) {
                this.Data = data;
                this.GroupingMethod = groupingMethod;
            }
        }

        public RadTreeNode SelectedNode {
            get {
                return this.usersTree.SelectedNode;
            }
        }
        
        //Gets all the licenses belonging to the selected nodes.
        public LicenseInfo[] getAllSelectedLicenses() {
            HashSet<LicenseInfo> licenses = new HashSet<LicenseInfo>(); //Hashset equal default object comparer unless HashSet registration iequaliy comparer.

            // Unites the licenses of all selected nodes; a parent and child selected together
            // contribute overlapping licenses, which the set keeps only once.
            foreach (var node in this.usersTree.SelectedNodes) {

                if (node is LicenseInfoTreeNode) {
                    foreach (var license in ((LicenseInfoTreeNode)node).Data)
                        licenses.Add(license);
                }
            }
            return licenses.ToArray();
        }

        //Build hierarchy of licenses. Arguements: infos = ...; keyMethods = methods of info keywords are executed in order. 
        private List<RadTreeNode> buildNodes(IEnumerable<LicenseInfo> licenses, MethodInfo[] keyMethods, Int32 dept) {
            // Example: methods [A, B] give one node per A value, each with one child per B value
            // among its licenses. At depth equal to the method count an empty list ends the
            // recursion, so no methods means the root has no children.
            List<RadTreeNode> currentLevel = new List<RadTreeNode>();

            if (dept < keyMethods.Length) {   // Base case: currentLevel == keywords.length STOP recursion.
                Dictionary<String, List<LicenseInfo>> dict = groupBy(licenses, keyMethods[dept]); //license infos grouped under keyword:n.

                foreach (var entry in dict) {
                    RadTreeNode node = new LicenseInfoTreeNode(entry.Key, entry.Value.ToArray(), keyMethods[dept]);
                    // The icon is looked up by the group's text.
                    node.Image = IconHandler.getIconFromResourceAsImage(node.Text, 20);

                    // Only the licenses of this group are split at the next level.
                    node.Nodes.AddRange(this.buildNodes(entry.Value, keyMethods, dept + 1));

                    currentLevel.Add(node);
                }
            }
            return currentLevel;
        }

        //Grouping function first lvl: partioning on keymethod.
        public Dictionary<String, List<LicenseInfo>> groupBy(IEnumerable<LicenseInfo> licenses, MethodInfo keyMethod) {
            // Invokes the parameterless method on each license by reflection and groups licenses
            // by the ToString of the returned value.
            var groups = new Dictionary<String, List<LicenseInfo>>();

            foreach (LicenseInfo item in licenses) {
                String key = keyMethod.Invoke(item, null).ToString();
                if (!groups.ContainsKey(key))
                    groups[key] = new List<LicenseInfo>();

                groups[key].Add(item);
            }
            return groups;
        }
        #region UI
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            // Disposes the designer container, then the base control.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.statusPanel = new Telerik.WinControls.UI.RadPanel();
            this.mainSplitContainer = new GuiTemplates.SplitContainerTemplate(Orientation.Vertical);
            ((System.ComponentModel.ISupportInitialize)(this.statusPanel)).BeginInit();
            this.SuspendLayout();
            // 
            // statusPanel
            // 
            this.statusPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.statusPanel.Location = new System.Drawing.Point(0, 557);
            this.statusPanel.Size = new System.Drawing.Size(944, 30);
            this.statusPanel.TabIndex = 1;

            this.exportButton.Text = "Export";
            this.exportButton.Dock = DockStyle.Right;
            this.exportButton.Click += this.ExportButton_Click;
            this.statusPanel.Controls.Add(this.exportButton);

            this.refreshButton.Text = "Refresh";
            this.refreshButton.Dock = DockStyle.Right;
            this.statusPanel.Controls.Add(this.refreshButton);
            this.refreshButton.Click += this.refreshButton_Click;

            // 
            // splitPanel
            // 
            this.mainSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainSplitContainer.SplitPanels.Add(this.leftSplit);
            this.mainSplitContainer.SplitPanels.Add(this.rightSplit);
            this.leftSplit.SizeInfo.SizeMode = Telerik.WinControls.UI.Docking.SplitPanelSizeMode.Relative;
            this.leftSplit.SizeInfo.RelativeRatio = new System.Drawing.SizeF(0.2f, 0.8f);

            this.hierarchyControl.Dock = DockStyle.Bottom;
            this.hierarchyControl.Height = 150;

            this.usersTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.leftSplit.Controls.Add(this.usersTree);
            this.leftSplit.Controls.Add(this.hierarchyControl);
            // 
            // UsageStatisticsPanel
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.mainSplitContainer);
            this.Controls.Add(this.statusPanel);
            this.Size = new System.Drawing.Size(944, 598);
            ((System.ComponentModel.ISupportInitialize)(this.statusPanel)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
        #region varaibles declaration

        /// <summary>
        /// Designer-owned container released by Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private GuiTemplates.SplitContainerTemplate mainSplitContainer;
        private RadPanel statusPanel;


        #endregion

        /// <summary>
        /// Loads usage for a set of licenses, on a long-running task by default. Its events are
        /// raised on that worker thread, so every handler must marshal to the UI thread.
        /// </summary>
        class UsageCollectorTask {
            public event EventHandler<Tuple<Int32, Int32>> ProcessUpdate;
            public event EventHandler<ConcurrentDictionary<LicenseInfo, List<UsageInfo>>> ProcessFinished;

            /// <summary>
            /// A new dictionary is created on each run; it stays null until the run starts.
            /// </summary>
            private ConcurrentDictionary<LicenseInfo, List<UsageInfo>> results = null;
            /// <summary>
            /// Set by Abort from the UI thread and read by the worker after each batch and before
            /// finishing.
            /// </summary>
            private Boolean aborted = false;
            private LicenseInfo[] licenses = null;
            private RegDbDAO_LocalCacheWrapper dao = null;
            private DateTime filterStart;
            private DateTime filterEnd;

            public UsageCollectorTask(LicenseInfo[] licenses, RegDbDAO_LocalCacheWrapper dao, DateTime filterStart, DateTime filterEnd) {
                this.dao = dao;
                this.licenses = licenses;
                this.filterStart = filterStart;
                this.filterEnd = filterEnd; 
            }

            /// <summary>
            /// Passing false runs the load synchronously on the caller's thread, which then also
            /// receives the events.
            /// </summary>
            public void Start(Boolean newThread = true) {
                if (newThread)
                    Task.Factory.StartNew(doRun, TaskCreationOptions.LongRunning);
                else
                    doRun();
            }

            /// <summary>
            /// Indexes licenses by key, so licenses sharing a key are fetched once under the last
            /// one. Keys are batched 20 per DAO call: 45 keys give batches of 20, 20 and 5, with
            /// progress (0,45), (20,45), (40,45) and (45,45).
            /// </summary>
            void doRun() {
                //Performs work
                results = new ConcurrentDictionary<LicenseInfo, List<UsageInfo>>();

                //merge and index
                Dictionary<String, LicenseInfo> matchKey2Info = new Dictionary<string, LicenseInfo>();
                foreach (var lic in licenses)
                    matchKey2Info[lic.LicenseKey] = lic;

                if (matchKey2Info.Count > 0) {
                    //Remove this block in combination to the clause below to disable group loading.
                    List<List<String>> groupedLicenses = new List<List<string>>();
                    Int32 counter = 0;
                    foreach (var key in matchKey2Info.Keys) {
                        // A new batch starts whenever the counter is a multiple of 20. Resetting
                        // the counter at 20 keeps it in the range 0 to 19.
                        if ((counter % 20) == 0)
                            groupedLicenses.Add(new List<String>());

                        groupedLicenses[groupedLicenses.Count - 1].Add(key);

                        counter++;
                        if (counter == 20)
                            counter = 0;
                    }

                    if (ProcessUpdate != null) ProcessUpdate(this, new Tuple<int, int>(0, matchKey2Info.Count));

                    Int32 cummulated = 0;
                    foreach (var group in groupedLicenses) {

                        //load usage
                        foreach (var item in dao.getUsageStatistic(group.ToArray())) {
                            LicenseInfo info = null;
                            // Rows whose license key is not among the requested ones are dropped.
                            if (matchKey2Info.TryGetValue(item.License, out info)) {
                                //merge...
                                if (!results.ContainsKey(info))
                                    results[info] = new List<UsageInfo>();

                                results[info].Add(item);
                            }
                        }
                        // Abort is noticed only after the batch in flight has been loaded, and no
                        // progress is reported for that batch.
                        if (aborted) break;

                        cummulated += group.Count;
                        if (ProcessUpdate != null) ProcessUpdate(this, new Tuple<int, int>(cummulated, matchKey2Info.Count));
                    }
                } //if matchKey2Info > 0

                //When finished:
                // Read once: Abort may null the event from the UI thread at any moment.
                var finished = ProcessFinished;
                // Completion is reported only when not aborted, and with results collected so far.
                if (!aborted && finished != null) finished(this, results);

                // Dropping the handlers releases the references to the panel once the run ends.
                ProcessUpdate = null;
                ProcessFinished = null;
            }

            //Notifies the task that it should no longer do the provided calls back for progress update. Should not process the returned data.
            public void Abort() {
                // Clearing the handler stops completion even if the worker has already passed its
                // abort checks but not yet read the event.
                this.ProcessFinished = null;
                this.aborted = true;
            }

            public bool IsAborted {
                get { return this.aborted; }
            }

            /// <summary>
            /// Null until a run has started.
            /// </summary>
            public ConcurrentDictionary<LicenseInfo, List<UsageInfo>> Results {
                get { return this.results; }
            }
        }

        /// <summary>
        /// One grid row pairing a usage entry with its license; the properties read through to
        /// those two objects.
        /// </summary>
        public class UsageDatagridItem {
            private UsageInfo usageItem;
            private LicenseInfo licenseItem;

            public UsageDatagridItem(LicenseInfo licenseItem, UsageInfo usageItem) {
                this.usageItem = usageItem;
                this.licenseItem = licenseItem;
            }

            public String FirstName {
                get { return licenseItem.FirstName; }
            }

            public String Name {
                get { return licenseItem.Name; }
            }

            public String SoftwareVersion {
                get { return usageItem.SoftwareVersion; }
            }

            public String TimeStamp {
                get { return usageItem.TimeStamp; }
            }

            public String IP {
                get { return usageItem.IP; }
            }

            public String getSoftwareName() {
                return licenseItem.Product;
            }

            public LicenseInfo getLicenseInfo(){
                return licenseItem;
            }
        }
    }
}
