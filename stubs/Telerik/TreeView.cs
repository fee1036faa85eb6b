// Stands in for Telerik UI for WinForms (commercial, served by no registry): RadTreeView and
// RadTreeNode on TreeView and TreeNode, with typed nodes, node images, tri-state checking,
// multiple selection, path look-up and sorting.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    public enum RadTreeViewAction { Unknown, ByKeyboard, ByMouse }

    public class RadTreeViewEventArgs : EventArgs
    {
        public RadTreeViewEventArgs(RadTreeNode node, RadTreeViewAction action)
        {
            Node = node;
            Action = action;
        }
        public RadTreeNode Node { get; }
        public RadTreeViewAction Action { get; }
    }
    public delegate void RadTreeViewEventHandler(object sender, RadTreeViewEventArgs e);

    public class RadTreeNodeCollection : IEnumerable<RadTreeNode>
    {
        readonly TreeNodeCollection nodes;
        public RadTreeNodeCollection(TreeNodeCollection nodes) { this.nodes = nodes; }
        public int Count => nodes.Count;
        public RadTreeNode this[int index] => (RadTreeNode)nodes[index];
        public void Add(RadTreeNode node)
        {
            nodes.Add(node);
            RadTreeView tree = node.TreeView;
            if (tree == null)
                return;
            tree.ShowImages(node);
            if (tree.SortOrder != SortOrder.None)
            {
                tree.Sort(node.Nodes);
                tree.PlaceSorted(node);
            }
        }
        public void AddRange(IEnumerable<RadTreeNode> range)
        {
            foreach (RadTreeNode node in range.ToList())
                Add(node);
        }
        public void Clear() => nodes.Clear();
        internal void Insert(RadTreeNode node) => nodes.Add(node);
        public IEnumerator<RadTreeNode> GetEnumerator() => nodes.Cast<RadTreeNode>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RadTreeNode : TreeNode
    {
        Image image;
        public RadTreeNode() { }
        public RadTreeNode(string text) : base(text) { }
        public new RadTreeNodeCollection Nodes => new RadTreeNodeCollection(base.Nodes);
        public new RadTreeView TreeView => base.TreeView as RadTreeView;
        public new RadTreeNode Parent => base.Parent as RadTreeNode;
        public Image Image
        {
            get => image;
            set
            {
                image = value;
                TreeView?.ShowImages(this);
            }
        }
        public bool Selected
        {
            get => TreeView != null ? TreeView.SelectedNodes.Contains(this) : IsSelected;
            set
            {
                // Setting false does nothing here, so a node cannot be deselected through this
                // property, unlike Telerik, where false takes it out of the selection.
                if (value && TreeView != null)
                    TreeView.SelectedNode = this;
            }
        }
    }

    /// <summary>A tree view with Telerik's typed nodes and events. With MultiSelect, Ctrl+click adds
    /// nodes to SelectedNodes; with AutoCheckChildNodes a check mark goes down to the children and,
    /// with TriStateMode, a parent is checked when all its children are.</summary>
    public class RadTreeView : TreeView, ISupportInitialize
    {
        void ISupportInitialize.BeginInit() => SuspendLayout();
        void ISupportInitialize.EndInit() => ResumeLayout();
        readonly List<RadTreeNode> selected = new List<RadTreeNode>();
        SortOrder sortOrder = SortOrder.None;
        bool checking;

        public RadTreeView() { HideSelection = false; }
        public new RadTreeNodeCollection Nodes => new RadTreeNodeCollection(base.Nodes);
        public new RadTreeNode SelectedNode { get => base.SelectedNode as RadTreeNode; set => base.SelectedNode = value; }
        public bool MultiSelect { get; set; }
        public bool TriStateMode { get; set; }
        public bool AutoCheckChildNodes { get; set; }
        /// <summary>
        /// Only stored; this stub draws no extra space between nodes, unlike Telerik.
        /// </summary>
        public int SpacingBetweenNodes { get; set; }
        public event RadTreeViewEventHandler SelectedNodeChanged;

        public IList<RadTreeNode> SelectedNodes
        {
            get
            {
                selected.RemoveAll(n => n.TreeView != this);
                return selected.Count > 0 ? selected.ToList() : SelectedNode != null ? new List<RadTreeNode> { SelectedNode } : new List<RadTreeNode>();
            }
        }

        public SortOrder SortOrder
        {
            get => sortOrder;
            set
            {
                sortOrder = value;
                Sort(Nodes);
            }
        }

        int Compare(TreeNode a, TreeNode b) => (sortOrder == SortOrder.Descending ? -1 : 1) * string.Compare(a.Text, b.Text, StringComparison.CurrentCulture);

        /// <summary>Sorts these nodes and all below them by text, as SortOrder says.</summary>
        internal void Sort(RadTreeNodeCollection nodes)
        {
            List<RadTreeNode> list = nodes.ToList();
            if (sortOrder != SortOrder.None && list.Count > 1)
            {
                List<RadTreeNode> sorted = list.OrderBy(n => n, Comparer<RadTreeNode>.Create(Compare)).ToList();
                if (!sorted.SequenceEqual(list))
                {
                    nodes.Clear();
                    foreach (RadTreeNode n in sorted)
                        nodes.Insert(n);
                }
            }
            foreach (RadTreeNode n in list)
                Sort(n.Nodes);
        }

        /// <summary>Moves a node just added among its sorted siblings to its place.</summary>
        internal void PlaceSorted(RadTreeNode node)
        {
            TreeNode parent = ((TreeNode)node).Parent;
            TreeNodeCollection siblings = parent != null ? parent.Nodes : base.Nodes;
            int at = siblings.Cast<TreeNode>().Count(n => n != node && Compare(n, node) <= 0);
            if (siblings.IndexOf(node) != at)
            {
                siblings.Remove(node);
                siblings.Insert(at, node);
            }
        }

        public RadTreeNode GetNodeByPath(string path)
        {
            RadTreeNode node = null;
            IEnumerable<RadTreeNode> level = Nodes;
            foreach (string part in path.Split(new[] { PathSeparator }, StringSplitOptions.None))
            {
                node = level.FirstOrDefault(n => n.Text == part);
                if (node == null)
                    return null;
                level = node.Nodes;
            }
            return node;
        }

        internal void ShowImages(RadTreeNode node)
        {
            if (node.Image != null)
            {
                if (ImageList == null)
                {
                    // The image list takes its size from the first node image, capped at 32 pixels
                    // each way, and every later image is scaled to that size; Telerik draws each
                    // node's Image at its own size.
                    ImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(Math.Min(node.Image.Width, 32), Math.Min(node.Image.Height, 32)) };
                    ImageList.Images.Add("", new Bitmap(1, 1));
                }
                string key = "i" + RuntimeHelpers.GetHashCode(node.Image);
                if (!ImageList.Images.ContainsKey(key))
                    ImageList.Images.Add(key, node.Image);
                node.ImageKey = node.SelectedImageKey = key;
            }
            foreach (RadTreeNode child in node.Nodes)
                ShowImages(child);
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            var node = e.Node as RadTreeNode;
            // Only Ctrl+click by mouse adds to the selection; Shift+click, which in Telerik
            // selects a range, here clears the selection to the clicked node like any other click.
            if (!(MultiSelect && e.Action == TreeViewAction.ByMouse && (ModifierKeys & Keys.Control) != 0))
            {
                foreach (RadTreeNode n in selected)
                {
                    n.BackColor = BackColor;
                    n.ForeColor = ForeColor;
                }
                selected.Clear();
            }
            if (node != null && !selected.Contains(node))
                selected.Add(node);
            if (MultiSelect)
            {
                foreach (RadTreeNode n in selected)
                {
                    n.BackColor = n == node ? BackColor : SystemColors.Highlight;
                    n.ForeColor = n == node ? ForeColor : SystemColors.HighlightText;
                }
            }
            RadTreeViewAction action;
            if (e.Action == TreeViewAction.ByMouse)
                action = RadTreeViewAction.ByMouse;
            else if (e.Action == TreeViewAction.ByKeyboard)
                action = RadTreeViewAction.ByKeyboard;
            else
                action = RadTreeViewAction.Unknown;
            SelectedNodeChanged?.Invoke(this, new RadTreeViewEventArgs(node, action));
        }

        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            base.OnAfterCheck(e);
            if (checking)
                return;
            checking = true;
            if (AutoCheckChildNodes)
                CheckAll(e.Node.Nodes, e.Node.Checked);
            // Parents end up only checked or unchecked, never in the indeterminate state that
            // Telerik shows when only some children are checked.
            if (TriStateMode)
            {
                for (TreeNode p = e.Node.Parent; p != null; p = p.Parent)
                    p.Checked = p.Nodes.Cast<TreeNode>().All(n => n.Checked);
            }
            checking = false;
        }

        static void CheckAll(TreeNodeCollection nodes, bool value)
        {
            foreach (TreeNode n in nodes)
            {
                n.Checked = value;
                CheckAll(n.Nodes, value);
            }
        }
    }
}
