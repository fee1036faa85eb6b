using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.Enumerations;

namespace GuiTemplates
{
    /// <summary>
    /// Two lists side by side: the options and the selections. Options are moved over (and back)
    /// with the arrow buttons or a double click; the selections keep the order in which they were
    /// chosen.
    /// </summary>
    public class MultiSelectionListBoxes : UserControl
    {
        public delegate void SelectionChangedHandler(object sender, ICollection<string> selectedValues, ICollection<string> unselectedValues);

        /// <summary>
        /// Raised after every change of the selections.
        /// </summary>
        public event SelectionChangedHandler OnSelectionChanged;

        private List<string> options = new List<string>();
        private List<string> selections = new List<string>();
        private ListBox optionsBox = new ListBox(), selectionsBox = new ListBox();
        private SortStyle sortStyle = SortStyle.None;

        public MultiSelectionListBoxes(string optionsTitle, string selectionsTitle)
        {
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 2 };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            table.Controls.Add(new Label { Text = optionsTitle, AutoSize = true }, 0, 0);
            table.Controls.Add(new Label { Text = selectionsTitle, AutoSize = true }, 2, 0);
            optionsBox.Dock = selectionsBox.Dock = DockStyle.Fill;
            optionsBox.IntegralHeight = selectionsBox.IntegralHeight = false;
            optionsBox.DoubleClick += (s, e) => moveSelected(optionsBox, true);
            selectionsBox.DoubleClick += (s, e) => moveSelected(selectionsBox, false);
            var add = new Button { Text = ">", Width = 30 };
            var remove = new Button { Text = "<", Width = 30 };
            add.Click += (s, e) => moveSelected(optionsBox, true);
            remove.Click += (s, e) => moveSelected(selectionsBox, false);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            buttons.Controls.Add(add);
            buttons.Controls.Add(remove);
            table.Controls.Add(optionsBox, 0, 1);
            table.Controls.Add(buttons, 1, 1);
            table.Controls.Add(selectionsBox, 2, 1);
            Controls.Add(table);
        }

        /// <summary>
        /// Order in which the options list shows the options left to select (None: as given).
        /// The selections always keep their chosen order.
        /// </summary>
        public SortStyle SelectionSortStyle
        {
            get { return sortStyle; }
            set { sortStyle = value; refresh(); }
        }

        /// <summary>
        /// Replaces the options; already selected values stay selected.
        /// </summary>
        public void setOptions(IEnumerable<string> values)
        {
            options = values.Where(v => !selections.Contains(v)).Distinct().ToList();
            refresh();
        }

        /// <summary>
        /// Appends value to the selections (taking it out of the options).
        /// </summary>
        public void addSelectedOption(string value)
        {
            if (selections.Contains(value))
                return;
            options.Remove(value);
            selections.Add(value);
            changed();
        }

        /// <summary>
        /// The selections in their order.
        /// </summary>
        public IEnumerable<string> getSelectedOptions()
        {
            return selections.ToArray();
        }

        private void moveSelected(ListBox from, bool select)
        {
            string value = from.SelectedItem as string;
            if (value == null)
                return;
            if (select)
            {
                addSelectedOption(value);
                return;
            }
            selections.Remove(value);
            options.Add(value);
            changed();
        }

        private void changed()
        {
            refresh();
            if (OnSelectionChanged != null)
                OnSelectionChanged(this, selections.ToArray(), options.ToArray());
        }

        private void refresh()
        {
            IEnumerable<string> shown = options;
            if (sortStyle == SortStyle.Ascending)
                shown = options.OrderBy(o => o, StringComparer.CurrentCulture);
            else if (sortStyle == SortStyle.Descending)
                shown = options.OrderByDescending(o => o, StringComparer.CurrentCulture);
            optionsBox.Items.Clear();
            optionsBox.Items.AddRange(shown.ToArray<object>());
            selectionsBox.Items.Clear();
            selectionsBox.Items.AddRange(selections.ToArray<object>());
        }
    }
}
