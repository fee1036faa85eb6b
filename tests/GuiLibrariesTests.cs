/*
 * Tests GuiTemplates controls built directly, outside the application's own windows: selection
 * lists, a delayed text box, tree expansion memory, a validated input dialog, remembered dialog
 * folders and the plotting panel. Events are driven by setting properties or by invoking protected
 * handlers through reflection. Pump runs the message loop so that timer-based behaviour can fire.
 * The nested View records which selection it was asked to show and how often it was unselected, so
 * the plotting test can observe the panel's calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using EnvironmentVariables;
using GuiTemplates;
using GuiTemplates.GenericTreeFiltering;
using Telerik.WinControls.UI;
using Xunit;

namespace Tests
{
    public class GuiLibrariesTests
    {
        class View : PlottingSelectionItem
        {
            public readonly RadPanel Panel = new RadPanel();
            public object Shown = "none";
            public int Unselected;
            readonly string name;
            public View(string name) { this.name = name; }
            /// <summary>
            /// Records the selection it is given and always returns the same panel, whose Parent
            /// then shows where the plotting panel placed it.
            /// </summary>
            public override RadPanel getPanel(object selectedObject) { Shown = selectedObject; return Panel; }
            public override string getName() { return name; }
            protected override void doUnselect() { Unselected++; }
        }

        static string TempFile(string name)
        {
            // Each call makes a new folder; the named file itself is not created.
            string d = Path.Combine(Path.GetTempPath(), "gui_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return Path.Combine(d, name);
        }

        static IEnumerable<Control> All(Control c)
        {
            // Walks depth first, each control before its children; the starting control is not
            // included.
            foreach (Control child in c.Controls)
            {
                yield return child;
                foreach (Control x in All(child)) yield return x;
            }
        }

        static void Pump(int ms)
        {
            // Pumps messages in 10 ms steps, so 50 gives five rounds; integer division drops any
            // remainder below 10.
            for (int i = 0; i < ms / 10; i++) { Application.DoEvents(); Thread.Sleep(10); }
        }

        [Fact]
        public void MultiSelectionListBoxes_KeepsSelectionOrder_AndRaisesChange()
        {
            var boxes = new MultiSelectionListBoxes("Options:", "Selections:");
            // Although the sort style is Descending, the selected list keeps the order in which
            // options were added.
            boxes.SelectionSortStyle = Telerik.WinControls.Enumerations.SortStyle.Descending;
            boxes.setOptions(new[] { "Product", "RegistrationGroup", "LicenseOwner", "Phone" });
            boxes.addSelectedOption("RegistrationGroup");
            ICollection<string> selected = null, unselected = null;
            // Attached after the first add, so only the change made by adding Product is seen.
            boxes.OnSelectionChanged += (s, sel, unsel) => { selected = sel; unselected = unsel; };
            boxes.addSelectedOption("Product");
            Assert.Equal(new[] { "RegistrationGroup", "Product" }, boxes.getSelectedOptions());
            Assert.Equal(new[] { "RegistrationGroup", "Product" }, selected);
            // The unselected collection is sorted here because the test does not depend on its
            // order.
            Assert.Equal(new[] { "LicenseOwner", "Phone" }, unselected.OrderBy(x => x));
        }

        [Fact]
        public void TextBoxWithTimeDelay_RaisesTextChangedOnceAfterQuiet()
        {
            using (var form = new Form())
            {
                var box = new TextBoxWithTimeDelay { DelayInMS = 1000 };
                form.Controls.Add(box);
                form.Show();
                int raised = 0;
                box.TextChanged += (s, e) => raised++;
                // "a", then 50 ms later "ab" and "abc". Each change restarts the 1000 ms wait, so
                // nothing is raised 100 ms later, and one event follows after the next 1600 ms.
                box.Text = "a";
                Pump(50);
                box.Text = "ab";
                box.Text = "abc";
                Pump(100);
                Assert.Equal(0, raised);
                Pump(1600);
                Assert.Equal(1, raised);
            }
        }

        [Fact]
        public void PathBasedTreeExpansionStateManager_RestoresExpandedAndSelectedAfterRebuild()
        {
            var tree = new RadTreeView();
            Action build = () =>
            {
                tree.Nodes.Clear();
                foreach (string p in new[] { "A", "B" })
                {
                    var n = new RadTreeNode(p);
                    tree.Nodes.Add(n);
                    n.Nodes.Add(new RadTreeNode("1"));
                    n.Nodes.Add(new RadTreeNode("2"));
                }
            };
            build();
            var manager = new PathBasedTreeExpansionStateManager(tree);
            tree.Nodes[1].Expand();
            tree.SelectedNode = tree.Nodes[1].Nodes[1];
            // Records after expanding B and selecting its second child; the rebuild and revert
            // must restore both on the new nodes.
            manager.RecordExpansionState();
            build();
            manager.RevertTreeExpansionState();
            Assert.False(tree.Nodes[0].IsExpanded);
            Assert.True(tree.Nodes[1].IsExpanded);
            Assert.Same(tree.Nodes[1].Nodes[1], tree.SelectedNode);
        }

        [Fact]
        public void SimpleTextInputForm_RefusesInputFailingRegex()
        {
            // The initial text is refused although \w+ finds a match inside it, while " my_name "
            // is accepted and returned trimmed.
            using (var form = new SimpleTextInputForm("New Template", " my name! ", new Regex(@"\w+"), true, true))
            {
                form.Show();
                form.AcceptButton.PerformClick();
                Assert.NotEqual(DialogResult.OK, form.DialogResult);
                All(form).OfType<RadTextBox>().Single().Text = " my_name ";
                form.AcceptButton.PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Equal("my_name", form.getUserInputText());
            }
        }

        [Fact]
        public void SmartFileDialog_RemembersLastFolderPerKey()
        {
            // Points the shared dialog store at a new file, so remembered folders from other runs
            // do not interfere.
            SmartFileDialog.DialogDBPath = TempFile("dialogs.db");
            string folder = Path.GetDirectoryName(SmartFileDialog.DialogDBPath);
            var save = SmartFileDialog.getSaveFileDialog("ExportUsage");
            save.FileName = Path.Combine(folder, "Usage.tsv");
            // what the dialog does when the user confirms the file
            typeof(FileDialog).GetMethod("OnFileOk", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(save, new object[] { new CancelEventArgs() });
            // The confirmed file's folder becomes the initial folder for dialogs with the same
            // key; another key gets an empty folder.
            Assert.Equal(folder, SmartFileDialog.getOpenFileDialog("ExportUsage").InitialDirectory);
            Assert.Equal("", SmartFileDialog.getOpenFileDialog("Other").InitialDirectory);
            // The store keeps one line per key, with the key and the folder separated by a tab.
            Assert.Contains("ExportUsage\t" + folder, File.ReadAllLines(SmartFileDialog.DialogDBPath));
        }

        [Fact]
        public void GuiPlottingPanel_ShowsChosenViewOfSelection_AndUnselectsOnLeaving()
        {
            var plotting = new GuiPlottingPanel(SoftwareVersionType.V9_5, Orientation.Horizontal);
            var menu = plotting.addNewContextDropDownMenu<int[]>("Upper Panel");
            View grid = new View("Data Grid"), chart = new View("Chart");
            menu.AddItem(grid);
            menu.AddItem(chart);
            var selection = new[] { 1, 2 };
            // The selection goes to the view shown first, the first one added, whose panel is
            // placed two levels below the menu.
            plotting.setSelection(selection);
            Assert.Same(selection, grid.Shown);
            Assert.Same(menu, grid.Panel.Parent.Parent);
            // Choosing the second entry in the menu's combo unselects the first view once, shows
            // the same selection in the chart view and detaches the grid's panel.
            All(menu).OfType<ComboBox>().Single().SelectedIndex = 1;
            Assert.Equal(1, grid.Unselected);
            Assert.Same(selection, chart.Shown);
            Assert.Null(grid.Panel.Parent);
        }
    }
}
