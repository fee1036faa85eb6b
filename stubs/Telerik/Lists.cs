// Stands in for Telerik UI for WinForms (commercial, served by no registry): the drop-down list on
// a ComboBox (typed items, position events, suggestions filtered by AutoCompleteSuggestHelper) and
// the list view on a ListBox.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI.Data;

namespace Telerik.WinControls.UI
{
    public class RadListDataItem
    {
        public RadListDataItem() { }
        public RadListDataItem(string text) { Text = text; }
        public string Text { get; set; } = "";
        public override string ToString() => Text;
    }

    public class RadListDataItemCollection
    {
        readonly ComboBox.ObjectCollection items;
        public RadListDataItemCollection(ComboBox.ObjectCollection items) { this.items = items; }
        public void Add(RadListDataItem item) => items.Add(item);
        public void Clear() => items.Clear();
    }

    public class RadDropDownListElement
    {
        public RadDropDownListElement(RadDropDownList owner) { Owner = owner; }
        public RadDropDownList Owner { get; }
        public RadDropDownStyle DropDownStyle { get => Owner.DropDownStyle; set => Owner.DropDownStyle = value; }
        public AutoCompleteSuggestHelper AutoCompleteSuggest { get; set; }
    }

    /// <summary>After each key typed, lists as suggestions the entries of the owner's
    /// AutoCompleteDataSource that DefaultFilter accepts for the typed text (Filter).</summary>
    public class AutoCompleteSuggestHelper
    {
        public AutoCompleteSuggestHelper(RadDropDownListElement owner) { Owner = owner; }
        public RadDropDownListElement Owner { get; }
        public string Filter { get; private set; } = "";

        protected virtual bool DefaultFilter(RadListDataItem item) => item.Text.StartsWith(Filter, StringComparison.OrdinalIgnoreCase);

        public virtual void AutoComplete(KeyPressEventArgs e)
        {
            RadDropDownList box = Owner.Owner;
            box.BeginInvoke((Action)(() =>
            {
                Filter = box.Text;
                var source = box.AutoCompleteDataSource as IEnumerable;
                List<RadListDataItem> found;
                if (Filter.Length == 0 || source == null)
                    found = new List<RadListDataItem>();
                else
                    found = source.Cast<object>().Select(o => new RadListDataItem(o?.ToString() ?? "")).Where(DefaultFilter).ToList();
                box.ShowSuggestions(found);
            }));
        }
    }

    /// <summary>A combo box with Telerik's typed items, SelectedItem and position event.</summary>
    public class RadDropDownList : ComboBox
    {
        public RadDropDownList()
        {
            DropDownListElement = new RadDropDownListElement(this);
            Items = new RadListDataItemCollection(base.Items);
        }
        public RadDropDownListElement DropDownListElement { get; }
        public new RadListDataItemCollection Items { get; }
        public object AutoCompleteDataSource { get; set; }
        /// <summary>
        /// Only stored, and used just to decide whether the suggestion helper runs: any value other
        /// than None calls AutoCompleteSuggest on each key press, and Append never fills in the
        /// typed text here, unlike Telerik, where Append and SuggestAppend complete the rest of a
        /// match.
        /// </summary>
        public new AutoCompleteMode AutoCompleteMode { get; set; }
        public new RadListDataItem SelectedItem { get => base.SelectedItem as RadListDataItem; set => base.SelectedItem = value; }
        public new RadDropDownStyle DropDownStyle
        {
            get => base.DropDownStyle == ComboBoxStyle.DropDownList ? RadDropDownStyle.DropDownList : RadDropDownStyle.DropDown;
            set => base.DropDownStyle = value == RadDropDownStyle.DropDownList ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
        }
        public new event PositionChangedEventHandler SelectedIndexChanged;

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            SelectedIndexChanged?.Invoke(this, new PositionChangedEventArgs(SelectedIndex));
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (AutoCompleteMode != AutoCompleteMode.None && DropDownListElement.AutoCompleteSuggest != null)
                DropDownListElement.AutoCompleteSuggest.AutoComplete(e);
        }

        internal void ShowSuggestions(List<RadListDataItem> found)
        {
            string text = Text;
            int caret = SelectionStart;
            BeginUpdate();
            // The matches replace the box's own items and open its drop-down, so the items it held
            // before are lost; Telerik shows suggestions in a separate popup and leaves Items as
            // they were.
            base.Items.Clear();
            foreach (RadListDataItem item in found)
                base.Items.Add(item);
            EndUpdate();
            DroppedDown = found.Count > 0;
            Text = text;
            SelectionStart = caret;
            SelectionLength = 0;
        }
    }

    public class ListViewDataItem
    {
        public ListViewDataItem(string text)
        {
            Text = text;
            Value = text;
        }
        public string Text { get; set; }
        public object Value { get; set; }
        public override string ToString() => Text;
    }

    public class ListViewDataItemCollection : IEnumerable<ListViewDataItem>
    {
        readonly ListBox.ObjectCollection items;
        public ListViewDataItemCollection(ListBox.ObjectCollection items) { this.items = items; }
        public void Add(string text) => items.Add(new ListViewDataItem(text));
        public void Remove(ListViewDataItem item) => items.Remove(item);
        public void Clear() => items.Clear();
        public int Count => items.Count;
        public IEnumerator<ListViewDataItem> GetEnumerator() => items.Cast<ListViewDataItem>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RadListView : ListBox
    {
        public RadListView() { Items = new ListViewDataItemCollection(base.Items); }
        public new ListViewDataItemCollection Items { get; }
        public new ListViewDataItem SelectedItem => base.SelectedItem as ListViewDataItem;
    }
}
