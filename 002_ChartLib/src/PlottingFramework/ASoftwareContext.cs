using Telerik.WinControls.UI;

namespace ChartLib.PlottingFramework
{
    /// <summary>
    /// Per-plottable state that follows the tree selection. The parent is set by the APlottable
    /// constructor and cleared on Dispose.
    /// </summary>
    public abstract class ASoftwareContext
    {
        protected APlottable parent;

        /// <summary>
        /// Method called when a node is selected that wants to use this context object
        /// </summary>
        /// <param name="selected">Testing/available node</param>
        /// <param name="lastSelected">Last node that used the context - if null (first time or hard reset), it means that all
        /// values in this context should be reset</param>
        public abstract void setSelectedNode(RadTreeNode selected, RadTreeNode lastSelected);

        /// <summary>
        /// Called when context needs to loose selected data, used when plottable would look at another object
        /// this context is not suitable for
        /// </summary>
        public abstract void unselect();

        public abstract void Cleanup();

        internal void SetParent(APlottable parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Default true: every change of node resets zoom in the generic chart plottable. Return
        /// false to keep zoom across nodes.
        /// </summary>
        public virtual bool requiresAxisRefresh(RadTreeNode selected, RadTreeNode lastSelected)
        {
            return true;
        }
    }
}
