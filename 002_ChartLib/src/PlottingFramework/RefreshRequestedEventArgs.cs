using System;
using System.Collections.Generic;

using Telerik.WinControls.UI;

namespace ChartLib.PlottingFramework
{
    /// <summary>
    /// Arguments object fired by an APlottable when requesting a predetermined site refresh
    /// </summary>
    public class RefreshRequestedEventArgs : EventArgs
    {
        /// <summary>
        /// Null when built with the parameterless constructor, and getSelectedNodes then returns
        /// null.
        /// </summary>
        private List<RadTreeNode> selectedNodes;

        /// <summary>
        /// If no values are set, currently loaded they are now
        /// </summary>
        public RefreshRequestedEventArgs()
        {
        }

        /// <summary>
        /// Stores the given list itself, so later changes by the caller are visible here.
        /// </summary>
        public RefreshRequestedEventArgs(List<RadTreeNode> selectedNodes)
        {
            this.selectedNodes = selectedNodes;
        }
        public RefreshRequestedEventArgs(RadTreeNode selectedNode)
        {
            // Wraps the single node in a one-element list.
            selectedNodes = new List<RadTreeNode>();
            selectedNodes.Add(selectedNode);
        }

        public List<RadTreeNode> getSelectedNodes()
        {
            return selectedNodes;
        }
    }
}
