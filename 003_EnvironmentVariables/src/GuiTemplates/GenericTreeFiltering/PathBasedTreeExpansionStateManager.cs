using System.Collections.Generic;
using Telerik.WinControls.UI;

namespace GuiTemplates.GenericTreeFiltering
{
    /// <summary>
    /// Keeps which nodes of a tree are expanded and which is selected, by their paths, across a
    /// rebuild of the tree's nodes.
    /// </summary>
    public class PathBasedTreeExpansionStateManager
    {
        private readonly RadTreeView tree;
        private HashSet<string> expandedPaths = new HashSet<string>();
        private string selectedPath;

        public PathBasedTreeExpansionStateManager(RadTreeView tree)
        {
            this.tree = tree;
        }

        /// <summary>
        /// Remembers the paths of the expanded nodes and of the selected node.
        /// </summary>
        public void RecordExpansionState()
        {
            expandedPaths.Clear();
            record(tree.Nodes);
            selectedPath = tree.SelectedNode != null ? tree.SelectedNode.FullPath : null;
        }

        /// <summary>
        /// Expands the nodes whose paths were expanded when recorded and selects the node at the
        /// recorded selected path, where such nodes exist.
        /// </summary>
        public void RevertTreeExpansionState()
        {
            revert(tree.Nodes);
            if (selectedPath != null)
            {
                RadTreeNode selected = tree.GetNodeByPath(selectedPath);
                if (selected != null)
                    tree.SelectedNode = selected;
            }
        }

        private void record(RadTreeNodeCollection nodes)
        {
            foreach (RadTreeNode node in nodes)
            {
                if (node.IsExpanded)
                    expandedPaths.Add(node.FullPath);
                record(node.Nodes);
            }
        }

        private void revert(RadTreeNodeCollection nodes)
        {
            foreach (RadTreeNode node in nodes)
            {
                if (expandedPaths.Contains(node.FullPath))
                    node.Expand();
                revert(node.Nodes);
            }
        }
    }
}
