// Stands in for Telerik UI for WinForms (commercial, served by no registry): RadGridView on a
// DataGridView (one column per public property of the bound objects, command columns as button
// columns, Telerik's column, row and cell event types) with a column chooser on the header's
// right-click menu.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.Data;

namespace Telerik.WinControls.UI
{
    public enum GridViewAutoSizeColumnsMode { None, Fill }
    public enum SystemRowPosition { Bottom }

    public abstract class GridViewColumn
    {
        internal readonly DataGridViewColumn Column;
        protected GridViewColumn(DataGridViewColumn column)
        {
            Column = column;
            column.Tag = this;
        }
        public string Name { get => Column.Name; set => Column.Name = value; }
        public string HeaderText { get => Column.HeaderText; set => Column.HeaderText = value; }
        // Mono's DataGridView reports no state change for these two: the grid is told here.
        public bool IsVisible
        {
            get => Column.Visible;
            set
            {
                Column.Visible = value;
                (Column.DataGridView as RadGridView)?.Raise();
            }
        }
        public bool ReadOnly
        {
            get => Column.ReadOnly;
            set
            {
                Column.ReadOnly = value;
                (Column.DataGridView as RadGridView)?.Raise(false);
            }
        }
        public int Index => Column.DisplayIndex;
        public bool VisibleInColumnChooser { get; set; } = true;
    }

    public class GridViewDataColumn : GridViewColumn
    {
        public GridViewDataColumn() : this(new DataGridViewTextBoxColumn()) { }
        internal GridViewDataColumn(DataGridViewColumn column) : base(column) { }
        internal static GridViewDataColumn Of(DataGridViewColumn column) => column == null ? null : column.Tag as GridViewDataColumn ?? new GridViewDataColumn(column);
    }

    public class GridViewCommandColumn : GridViewDataColumn
    {
        public GridViewCommandColumn() : base(new DataGridViewButtonColumn()) { }
        DataGridViewButtonColumn Button => (DataGridViewButtonColumn)Column;
        public bool UseDefaultText { get => Button.UseColumnTextForButtonValue; set => Button.UseColumnTextForButtonValue = value; }
        public string DefaultText { get => Button.Text; set => Button.Text = value; }
    }

    /// <summary>The grid's columns in display order; Move changes that order.</summary>
    public class GridViewColumnCollection : IEnumerable<GridViewDataColumn>
    {
        readonly RadGridView grid;
        internal GridViewColumnCollection(RadGridView grid) { this.grid = grid; }
        public GridViewDataColumn this[string name] => GridViewDataColumn.Of(grid.BaseColumns[name]);
        /// <summary>A column without a name gets a unique one, so it can be found and remembered by name.</summary>
        public void Add(GridViewColumn column)
        {
            if (String.IsNullOrEmpty(column.Name))
                column.Name = "column" + (grid.BaseColumns.Count + 1);
            grid.BaseColumns.Add(column.Column);
        }
        public void Move(int oldIndex, int newIndex)
        {
            List<DataGridViewColumn> order = grid.Ordered;
            DataGridViewColumn column = order[oldIndex];
            order.RemoveAt(oldIndex);
            order.Insert(newIndex, column);
            grid.Reorder(order);
            grid.Raise();
        }
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        internal void Raise() => CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs());
        public IEnumerator<GridViewDataColumn> GetEnumerator() => grid.Ordered.Select(GridViewDataColumn.Of).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GridViewTemplate
    {
        readonly RadGridView grid;
        internal GridViewTemplate(RadGridView grid) { this.grid = grid; }
        public GridViewColumnCollection Columns => grid.Columns;
        public GridViewAutoSizeColumnsMode AutoSizeColumnsMode
        {
            get => grid.AutoSizeColumnsMode == DataGridViewAutoSizeColumnsMode.Fill ? GridViewAutoSizeColumnsMode.Fill : GridViewAutoSizeColumnsMode.None;
            set => grid.AutoSizeColumnsMode = value == GridViewAutoSizeColumnsMode.Fill ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
        }
        public void BeginUpdate() => grid.SuspendLayout();
        public void EndUpdate() => grid.ResumeLayout();
    }

    public class GridViewElement
    {
        readonly DataGridView grid;
        internal GridViewElement(DataGridView grid) { this.grid = grid; }
        public bool DrawBorder { get => grid.BorderStyle != BorderStyle.None; set => grid.BorderStyle = value ? BorderStyle.FixedSingle : BorderStyle.None; }
        public int BorderWidth { get; set; } = 1;
    }

    public class GridTableElement
    {
        readonly DataGridView grid;
        internal GridTableElement(DataGridView grid) { this.grid = grid; }
        public void ScrollTo(int rowIndex, int columnIndex)
        {
            if (rowIndex >= 0 && rowIndex < grid.Rows.Count)
                grid.FirstDisplayedScrollingRowIndex = rowIndex;
        }
    }

    public class GridViewRowInfo
    {
        internal GridViewRowInfo(DataGridViewRow row) { Row = row; }
        internal DataGridViewRow Row { get; }
        public object DataBoundItem => Row.DataBoundItem;
        internal int Index => Row.Index;
    }

    public class GridViewCellEventArgs : EventArgs
    {
        public GridViewCellEventArgs(GridViewRowInfo row) { Row = row; }
        public GridViewRowInfo Row { get; }
    }
    public delegate void GridViewCellEventHandler(object sender, GridViewCellEventArgs e);
    public delegate void CommandCellClickEventHandler(object sender, GridViewCellEventArgs e);

    /// <summary>The clicked command cell: the sender of CommandCellClick.</summary>
    public class GridCommandCellElement
    {
        internal GridCommandCellElement(GridViewColumn column, int rowIndex)
        {
            ColumnInfo = column;
            RowIndex = rowIndex;
        }
        public GridViewColumn ColumnInfo { get; }
        public int RowIndex { get; }
    }

    public class DataGroup
    {
        public int ItemCount { get; set; }
    }
    public class GroupSummaryEvaluationEventArgs : EventArgs
    {
        public DataGroup Group { get; set; }
        public object Value { get; set; }
        public string FormatString { get; set; }
    }
    public delegate void GroupSummaryEvaluateEventHandler(object sender, GroupSummaryEvaluationEventArgs e);

    /// <summary>Rows are selected whole. Binding again (a new source, or the framework rebinding the
    /// same one) keeps the order and the settings (visibility, read-only) of the columns that come back.</summary>
    public class RadGridView : DataGridView
    {
        bool binding, rebinding;
        List<ColumnState> layout = new List<ColumnState>();

        public RadGridView()
        {
            Columns = new GridViewColumnCollection(this);
            MasterTemplate = new GridViewTemplate(this);
            GridViewElement = new GridViewElement(this);
            TableElement = new GridTableElement(this);
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            MultiSelect = false;
            ColumnHeaderMouseClick += (s, e) =>
            {
                if (e.Button == MouseButtons.Right)
                    ShowColumnChooser(e);
            };
        }

        public new GridViewColumnCollection Columns { get; }
        public GridViewTemplate MasterTemplate { get; }
        public GridViewElement GridViewElement { get; }
        public GridTableElement TableElement { get; }
        public bool AllowAddNewRow { get => AllowUserToAddRows; set => AllowUserToAddRows = value; }
        public bool AllowDeleteRow { get => AllowUserToDeleteRows; set => AllowUserToDeleteRows = value; }
        public bool AllowColumnReorder { get => AllowUserToOrderColumns; set => AllowUserToOrderColumns = value; }
        public bool AllowEditRow { get => !ReadOnly; set => ReadOnly = !value; }
        public bool AllowSearchRow { get; set; }
        public SystemRowPosition SearchRowPosition { get; set; }
        public bool EnableFiltering { get; set; }
        public bool EnableGrouping { get; set; }
        public bool EnableAlternatingRowColor
        {
            get => !AlternatingRowsDefaultCellStyle.BackColor.IsEmpty;
            set => AlternatingRowsDefaultCellStyle.BackColor = value ? Color.FromArgb(241, 245, 250) : Color.Empty;
        }
        public new List<GridViewRowInfo> SelectedRows => base.SelectedRows.Cast<DataGridViewRow>().OrderBy(r => r.Index).Select(r => new GridViewRowInfo(r)).ToList();
        public List<GridViewRowInfo> ChildRows => Rows.Cast<DataGridViewRow>().Where(r => r.Visible && !r.IsNewRow).Select(r => new GridViewRowInfo(r)).ToList();
        public new event GridViewCellEventHandler CellValueChanged;
        public event CommandCellClickEventHandler CommandCellClick;
        public event GroupSummaryEvaluateEventHandler GroupSummaryEvaluate;

        internal DataGridViewColumnCollection BaseColumns => base.Columns;
        internal List<DataGridViewColumn> Ordered => base.Columns.Cast<DataGridViewColumn>().OrderBy(c => c.DisplayIndex).ToList();

        /// <summary>Puts the columns in this order, both as columns and as displayed.</summary>
        internal void Reorder(List<DataGridViewColumn> order)
        {
            bool quiet = binding;
            binding = true;
            for (int i = 0; i < order.Count; i++)
            {
                if (base.Columns[i] != order[i])
                {
                    base.Columns.Remove(order[i]);
                    base.Columns.Insert(i, order[i]);
                }
            }
            // Mono renumbers all columns on each set, ties in random order: each one in turn goes behind all others.
            for (int i = 0; i < order.Count; i++)
                order[i].DisplayIndex = order.Count;
            binding = quiet;
        }

        public new object DataSource
        {
            get => base.DataSource;
            set
            {
                Snapshot();
                binding = true;
                base.DataSource = value;
                // Mono binds a list that is no IBindingList read-only: edit what the property can set, as Telerik does.
                foreach (DataGridViewColumn c in base.Columns)
                {
                    if (c.IsDataBound)
                        c.ReadOnly = ListBindingHelper.GetListItemProperties(value)[c.DataPropertyName]?.IsReadOnly ?? true;
                }
                Restore();
                binding = false;
                Snapshot();
            }
        }

        void Snapshot() => layout = Ordered.Select(c => new ColumnState { Column = c, Bound = c.IsDataBound, Name = c.Name, Visible = c.Visible, ReadOnly = c.ReadOnly }).ToList();

        /// <summary>After a (re)binding, gives the columns that came back the order and settings they had.</summary>
        void Restore()
        {
            List<DataGridViewColumn> order = new List<DataGridViewColumn>();
            foreach (ColumnState k in layout)
            {
                DataGridViewColumn c = k.Bound ? base.Columns[k.Name] : base.Columns.Contains(k.Column) ? k.Column : null;
                if (c == null || order.Contains(c))
                    continue;
                if (k.Bound)
                {
                    c.Visible = k.Visible;
                    c.ReadOnly = k.ReadOnly;
                }
                order.Add(c);
            }
            order.AddRange(Ordered.Except(order));
            Reorder(order);
        }

        class ColumnState
        {
            public DataGridViewColumn Column;
            public bool Bound, Visible, ReadOnly;
            public string Name;
        }

        protected override void OnDataBindingComplete(DataGridViewBindingCompleteEventArgs e)
        {
            base.OnDataBindingComplete(e);
            rebinding = false;
            if (binding || layout.Count == 0)
                return;
            binding = true;
            Restore();
            binding = false;
        }

        public void BestFitColumns() => AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);

        void ShowColumnChooser(DataGridViewCellMouseEventArgs e)
        {
            var menu = new ContextMenuStrip();
            foreach (GridViewDataColumn c in Columns.Where(c => c.VisibleInColumnChooser))
            {
                var item = new ToolStripMenuItem(c.HeaderText) { Checked = c.IsVisible, CheckOnClick = true };
                item.CheckedChanged += (s, a) => c.IsVisible = item.Checked;
                menu.Items.Add(item);
            }
            menu.Show(this, PointToClient(Cursor.Position));
        }

        internal void Raise(bool notify = true)
        {
            if (binding || rebinding)
                return;
            Snapshot();
            if (notify)
                Columns.Raise();
        }
        protected override void OnColumnRemoved(DataGridViewColumnEventArgs e)
        {
            base.OnColumnRemoved(e);
            rebinding |= !binding;
        }
        protected override void OnColumnDisplayIndexChanged(DataGridViewColumnEventArgs e)
        {
            base.OnColumnDisplayIndexChanged(e);
            Raise();
        }
        protected override void OnColumnStateChanged(DataGridViewColumnStateChangedEventArgs e)
        {
            base.OnColumnStateChanged(e);
            Raise(e.StateChanged == DataGridViewElementStates.Visible);
        }

        protected override void OnCellValueChanged(DataGridViewCellEventArgs e)
        {
            base.OnCellValueChanged(e);
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
                CellValueChanged?.Invoke(this, new GridViewCellEventArgs(new GridViewRowInfo(Rows[e.RowIndex])));
        }

        protected override void OnCellContentClick(DataGridViewCellEventArgs e)
        {
            base.OnCellContentClick(e);
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0 && base.Columns[e.ColumnIndex] is DataGridViewButtonColumn)
            {
                var row = new GridViewRowInfo(Rows[e.RowIndex]);
                CommandCellClick?.Invoke(new GridCommandCellElement(GridViewDataColumn.Of(base.Columns[e.ColumnIndex]), row.Index), new GridViewCellEventArgs(row));
            }
        }
    }
}
