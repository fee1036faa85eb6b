using EnvironmentVariables;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace GuiTemplates
{
    /// <summary>
    /// Shows the current selection in one or more areas, in split panels along the orientation. Each area
    /// has a drop-down of views (PlottingSelectionItem) and shows the chosen one.
    /// </summary>
    public class GuiPlottingPanel : UserControl
    {
        private RadSplitContainer split = new RadSplitContainer();
        private List<IContextArea> areas = new List<IContextArea>();

        private interface IContextArea
        {
            void setSelection(object selection);
        }

        /// <param name="softwareVersion">the software this panel is part of (the panel looks the same for all)</param>
        /// <param name="orientation">Horizontal stacks the areas one above the other, Vertical side by side</param>
        public GuiPlottingPanel(SoftwareVersionType softwareVersion, Orientation orientation)
        {
            split.Orientation = orientation;
            split.Dock = DockStyle.Fill;
            Controls.Add(split);
        }

        /// <summary>
        /// Adds an area titled title whose drop-down lists the items added to the returned menu;
        /// the items are shown for selections of type T.
        /// </summary>
        public ContextDropDownMenu<T> addNewContextDropDownMenu<T>(string title)
        {
            var menu = new ContextDropDownMenu<T>(title, areas.Count);
            areas.Add(menu);
            var splitPanel = new SplitPanel();
            splitPanel.Controls.Add(menu);
            split.SplitPanels.Add(splitPanel);
            return menu;
        }

        /// <summary>
        /// Shows selection in every area with the view chosen there.
        /// </summary>
        public void setSelection(object selection)
        {
            foreach (var area in areas)
                area.setSelection(selection);
        }

        /// <summary>
        /// One area: a title with the drop-down of views above the chosen view's panel.
        /// </summary>
        public class ContextDropDownMenu<T> : Panel, IContextArea
        {
            private ComboBox dropDown = new ComboBox();
            private Panel host = new Panel();
            private PlottingSelectionItem current;
            private object selection;
            private int first;

            internal ContextDropDownMenu(string title, int first)
            {
                this.first = first;
                Dock = DockStyle.Fill;
                Margin = new Padding(0);
                host.Dock = DockStyle.Fill;
                var header = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 28, Padding = new Padding(2) };
                header.Controls.Add(new Label { Text = title, AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(3, 6, 3, 0) });
                dropDown.DropDownStyle = ComboBoxStyle.DropDownList;
                dropDown.Width = 200;
                dropDown.SelectedIndexChanged += (s, e) => show(dropDown.SelectedItem as PlottingSelectionItem);
                header.Controls.Add(dropDown);
                Controls.Add(host);
                Controls.Add(header);
            }

            /// <summary>
            /// Adds item to the drop-down; area n shows its n-th item (the first while it has fewer), so
            /// areas that share the same items start on different views.
            /// </summary>
            public void AddItem(PlottingSelectionItem item)
            {
                dropDown.Items.Add(item);
                if (dropDown.SelectedIndex < 0 || dropDown.Items.Count - 1 == first)
                    dropDown.SelectedIndex = dropDown.Items.Count - 1;
            }

            void IContextArea.setSelection(object selection)
            {
                this.selection = selection is T ? selection : null;
                show(current);
            }

            private void show(PlottingSelectionItem item)
            {
                if (current != null && !ReferenceEquals(current, item))
                    current.doUnselect();
                current = item;
                host.Controls.Clear();
                if (item == null)
                    return;
                RadPanel panel = item.getPanel(selection);
                if (panel != null)
                {
                    panel.Dock = DockStyle.Fill;
                    host.Controls.Add(panel);
                }
            }
        }
    }
}
