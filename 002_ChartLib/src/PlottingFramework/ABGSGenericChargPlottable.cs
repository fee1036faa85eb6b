/*
 * Generic base for plottables that draw into one lazily created chart of type T. Subclasses supply
 * the chart factory, the clearing routine and processData, which fills chartData through AddData.
 * On each panel request, doGetPanel clears data and chart, rebuilds both for the selected tree
 * node, runs the post-processing and tool strip hooks, then decides whether to reapply zoom. Title
 * and axis labels set before the chart exists are kept in fields and applied when it is first
 * built; after that they go straight to the chart.
 */
using TELVOTROStatistics.Stats;
using ChartLib.Elements;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

using ZedGraph;

using Telerik.WinControls.UI;
using Telerik.WinControls;
using GuiTemplates;
using System.Windows.Forms;

namespace ChartLib.PlottingFramework
{
    public abstract class ABGSGenericChargPlottable<T> : APlottable,
        IEnumerable<DataSet> where T : GenericTELVOTROChartPanel
    {
        public static readonly string LONGDASH = "  —  ";
         
        //Variables:
        private T _chart;
        internal string origianlTitel = "Title";
        internal string originalXLabel = "xLabel";
        internal string originalYLabel = "yLabel";
        /// <summary>
        /// Emptied by Clear at the start of every doGetPanel, so it holds only what the last
        /// processData call added.
        /// </summary>
        internal List<DataSet> chartData = new List<DataSet>();

        public ABGSGenericChargPlottable(ASoftwareContext softwareContext) : base(softwareContext)
        {
        }
        public ABGSGenericChargPlottable(string title, string xLabel, string yLabel,
            ASoftwareContext softwareContext) : this(softwareContext)
        {
            origianlTitel = title;
            originalXLabel = xLabel;
            originalYLabel = yLabel;
        }

        ////
        // Abstracts:
        ////
        /// <summary>
        /// Creates a new chart instance with which the class this abstract is extended in the end by
        /// </summary>
        /// <returns></returns>
        protected abstract T doGetNewChartInstance();

        /// <summary>
        /// Method required by the implementation to clear all plotted stuff
        /// </summary>
        protected abstract void clearChart();

        /// <summary>
        /// Template plotting function required to be implemented in the end/last to be extended class
        /// </summary>
        /// <param name="treenode"></param>
        protected abstract void processData(RadTreeNode treenode);

        /// <summary>
        /// Applies the stored title, axis labels and legend and point-value defaults to each
        /// freshly built chart.
        /// </summary>
        private T getNewChartInstance()
        {
            T ret = doGetNewChartInstance();
            ret.setYLabel(originalYLabel);
            ret.setXLabel(originalXLabel);
            ret.setTitle(origianlTitel);
            ret.showLegend(showLegendByDefault());
            ret.showPointValues(showPointValuesByDefault());
            return ret;
        }

        /// <summary>
        /// Used by inherited classes to input chart data to the bar which then is plotted by the rest of the software
        /// </summary>
        /// <param name="data"></param>
        protected void AddData(DataSet data)
        {
            chartData.Add(data);
        }

        protected T chart
        {
            get
            {
                // Built once on first access and reused afterwards. Even Clear, through
                // clearChart, creates it if it does not exist yet.
                if (_chart == null) _chart = getNewChartInstance();
                return _chart;
            }
        }

        public List<DataSet> ChartData
        {
            get { return chartData; }
        }

        /// <summary>
        /// Clears all stored data in this plottable(!) for deletion
        /// </summary>
        public void Clear()
        {
            chartData.Clear();
            clearChart();
        }

        public IEnumerator<DataSet> GetEnumerator()
        {
            return chartData.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected override bool doesNeedDisposalOfOldUIObject(RadPanel lastPanel)
        {
            // doGetPanel hands back the same cached chart every time, so no earlier panel needs
            // releasing.
            return false;
        }

        public override Bitmap DrawToBitmap(object selectedObject, int width, int height)
        {
            // Rebuilds the data for selectedObject first. The bitmap is then drawn from a separate
            // control built at the requested size, which is disposed afterwards, so the on-screen
            // panel keeps its size.
            getPanel(selectedObject);
            Bitmap ret = new Bitmap(width, height);

            Control control = chart.buildNewGraphControl(width, height);
            control.Invalidate();
            control.Refresh();
            control.Update();

            control.DrawToBitmap(ret, new System.Drawing.Rectangle(0, 0, width, height));
            control.Dispose();

            return ret;
        }

        protected override RadPanel doGetPanel(RadTreeNode node)
        {
            // Order matters: old data and tool strip items go before processData refills them. The
            // post-processing hook and the new tool strip items see the fresh data.
            Clear();
            chart.clearCustomToolStripItems();
            processData(node);
            
            customeStuffAfterProcessData(node);
            chart.addCustomToolStripItems(getPlotSpecificToolTipItems(node));

            // A null context never forces a reset. DefaultZoomLevel is updated on every call, but
            // the zoom itself is applied only when the context or either hook asks for it.
            bool resetZoomAxis = SoftwareContext != null && SoftwareContext.requiresAxisRefresh(node, lastSelectedNode);
            chart.DefaultZoomLevel = getDesiredDefaultZoomSetting();
            if (resetZoomAxis || alwaysResetAxis() || needsAxisReset()) chart.setZoom(getDesiredZoomSetting());
            return chart;
        }

        protected virtual void customeStuffAfterProcessData(RadTreeNode node){}

        ////
        // Some direct access overriding methods:
        ////
        public void setXLabel(string label)
        {
            // Checks _chart rather than the chart property, so setting a label does not build the
            // chart. An unbuilt chart picks the value up when it is created.
            if (_chart != null) chart.setXLabel(label);
            else originalXLabel = label;
        }
        public void setYLabel(string label)
        {
            if (_chart != null) chart.setYLabel(label);
            else originalYLabel = label;
        }
        public void setTitle(string title)
        {
            if (_chart != null) chart.setTitle(title);
            else origianlTitel = title;
        }

        protected virtual bool needsAxisReset()
        {
            // By default this follows alwaysResetAxis, so a subclass overriding only that method
            // gets a reset on every redraw.
            return alwaysResetAxis();
        }
        protected virtual bool alwaysResetAxis()
        {
            return false;
        }

        protected virtual bool showLegendByDefault()
        {
            return true;
        }
        protected virtual bool showPointValuesByDefault()
        {
            return false;
        }

        protected virtual ToolStripItem[] getPlotSpecificToolTipItems(RadTreeNode node)
        {
            return null;
        }

        public virtual GenericTELVOTROChartPanel.ZoomSetting getDesiredZoomSetting()
        {
            // Falls back to the default zoom setting, which is null unless a subclass overrides
            // it.
            return getDesiredDefaultZoomSetting();
        }
        public virtual GenericTELVOTROChartPanel.ZoomSetting getDesiredDefaultZoomSetting()
        {
              return null;
        }
    }
}
