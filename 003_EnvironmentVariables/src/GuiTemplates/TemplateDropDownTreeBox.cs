using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Data;

namespace GuiTemplates
{
    /// <summary>
    /// A drop-down list of tree nodes: it lists the nodes of Nodes and their children in tree
    /// order, each indented by its level and shown with its image. Any node can be selected;
    /// SelectedIndex counts the nodes in that order.
    /// </summary>
    public class TemplateDropDownTreeBox : ComboBox
    {
        /// <summary>
        /// Owns the nodes, which may change at any time; the list is brought up to date before
        /// it drops down and before a selection is set.
        /// </summary>
        private RadTreeView holder = new RadTreeView();
        private bool syncing;

        public new event PositionChangedEventHandler SelectedIndexChanged;

        public TemplateDropDownTreeBox()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
            ItemHeight = 20;
            base.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        public RadTreeNodeCollection Nodes
        {
            get { return holder.Nodes; }
        }

        public new RadDropDownStyle DropDownStyle
        {
            get { return base.DropDownStyle == ComboBoxStyle.DropDownList ? RadDropDownStyle.DropDownList : RadDropDownStyle.DropDown; }
            set { base.DropDownStyle = value == RadDropDownStyle.DropDownList ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown; }
        }

        public override int SelectedIndex
        {
            get { return base.SelectedIndex; }
            set { syncItems(); base.SelectedIndex = value; }
        }

        public new object SelectedItem
        {
            get { return base.SelectedItem; }
            set { syncItems(); base.SelectedItem = value; }
        }

        protected override void OnDropDown(EventArgs e)
        {
            syncItems();
            base.OnDropDown(e);
        }

        private void syncItems()
        {
            List<RadTreeNode> all = new List<RadTreeNode>();
            flatten(Nodes, all);
            if (all.SequenceEqual(Items.Cast<object>()))
                return;
            object selected = base.SelectedItem;
            syncing = true;
            BeginUpdate();
            Items.Clear();
            Items.AddRange(all.ToArray());
            if (selected != null && all.Contains(selected))
                base.SelectedItem = selected;
            EndUpdate();
            syncing = false;
        }

        private static void flatten(RadTreeNodeCollection nodes, List<RadTreeNode> into)
        {
            foreach (RadTreeNode node in nodes)
            {
                into.Add(node);
                flatten(node.Nodes, into);
            }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (!syncing && SelectedIndexChanged != null)
                SelectedIndexChanged(this, new PositionChangedEventArgs(SelectedIndex));
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index < 0 || e.Index >= Items.Count)
                return;
            var node = (RadTreeNode)Items[e.Index];
            // the edit part of the box shows the node without indentation
            int x = e.Bounds.X + 2 + ((e.State & DrawItemState.ComboBoxEdit) != 0 ? 0 : 16 * node.Level);
            if (node.Image != null)
            {
                int size = Math.Min(e.Bounds.Height - 2, 20);
                e.Graphics.DrawImage(node.Image, x, e.Bounds.Y + (e.Bounds.Height - size) / 2, size, size);
                x += size + 4;
            }
            bool selected = (e.State & DrawItemState.Selected) != 0;
            TextRenderer.DrawText(e.Graphics, node.Text, e.Font, new Rectangle(x, e.Bounds.Y, e.Bounds.Right - x, e.Bounds.Height),
                selected ? SystemColors.HighlightText : ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                holder.Dispose();
            base.Dispose(disposing);
        }
    }
}
