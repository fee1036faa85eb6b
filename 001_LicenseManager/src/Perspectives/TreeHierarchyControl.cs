/*
 * Offers the readable properties of LicenseInfo as grouping options and reports which ones the
 * user picks. The constructor finds the property getters by reflection, drops the names on the
 * exclusion list, adds a LicenseOwner entry backed by getUserInfo, loads the names into a two-list
 * selection control and preselects four of them. Each later change to the selection raises
 * SelectionChanged with the chosen getters, looked up by name in methodIndex in the order the
 * selection control returns them.
 */
using ChartLib;
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.WinControls.UI;

namespace LicenseManager.Perspectives
{
    /// <summary>
    /// Carries the chosen getters, so subscribers receive MethodInfo objects rather than option
    /// names.
    /// </summary>
    public class SelectionChangedEventArgs : System.EventArgs
    {
        public readonly System.Reflection.MethodInfo[] GroupingMethods;
        public SelectionChangedEventArgs(System.Reflection.MethodInfo[] groupingMethods)
        {
            this.GroupingMethods = groupingMethods;
        }
    }

    public class TreeHierarchyControl : System.Windows.Forms.UserControl
    {
        public event SelectionChangedEventHandler SelectionChanged;
        private System.ComponentModel.IContainer components;

        private HashSet<string> exclusionList = new HashSet<string>();
        private GuiTemplates.MultiSelectionListBoxes selectionBoxes = new GuiTemplates.MultiSelectionListBoxes("Options:", "Selections:");
        private Dictionary<string, System.Reflection.MethodInfo> methodIndex = new Dictionary<String, System.Reflection.MethodInfo>();
        public TreeHierarchyControl()
        {
            InitializeComponent();

            this.selectionBoxes.SelectionSortStyle = Telerik.WinControls.Enumerations.SortStyle.Descending;
            this.selectionBoxes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Controls.Add(this.selectionBoxes);

            // Must run before the loop below, which checks each name against the exclusion list.
            this.initExclusionList();
            foreach (var method in typeof(RegistrationDataLayer.LicenseInfo).GetMethods())
            {
                // Property getters are public methods named get_ plus the property name. Stripping
                // the prefix gives the option name, and a repeated name overwrites the earlier
                // entry.
                if (method.Name.StartsWith("get_"))
                {
                    String name = method.Name.Replace("get_", "");
                    if (!this.exclusionList.Contains(name))
                    {
                        this.methodIndex[name] = method;
                    }
                }
            }
            // Added after the loop, so this entry replaces any getter of the same name and is
            // never filtered by the exclusion list.
            this.methodIndex["LicenseOwner"] = typeof(RegistrationDataLayer.LicenseInfo).GetMethod("getUserInfo");

            this.selectionBoxes.setOptions(this.methodIndex.Keys);
            // Each preselected name has to be a key of methodIndex, or the dictionary lookup in
            // getSelectedGroupingMethods throws.
            this.selectionBoxes.addSelectedOption("Product");
            this.selectionBoxes.addSelectedOption("ProductVersionType");
            this.selectionBoxes.addSelectedOption("RegistrationGroup");
            this.selectionBoxes.addSelectedOption("LicenseOwner");
            // Subscribed only after the defaults are set, so setting the defaults never reaches
            // the handler.
            this.selectionBoxes.OnSelectionChanged += this.selectionBoxes_OnSelectionChanged;
        }

        private void selectionBoxes_OnSelectionChanged(object sender, ICollection<string> selectedValues, ICollection<string> unselectedValues)
        {
            // With no subscribers, the method array is not built at all.
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(this, new SelectionChangedEventArgs(this.getSelectedGroupingMethods()));
            }
        }

        /// <summary>
        /// Builds a new array on each call; an empty selection gives an empty array.
        /// </summary>
        public System.Reflection.MethodInfo[] getSelectedGroupingMethods()
        {
            List<System.Reflection.MethodInfo> generators = new List<System.Reflection.MethodInfo>();
            foreach (var name in this.selectionBoxes.getSelectedOptions())
            {
                generators.Add(this.methodIndex[name]);
            }
            return generators.ToArray();
        }

        private void initExclusionList()
        {
            this.exclusionList.Add("Activated");
            this.exclusionList.Add("ActivationDate");
            this.exclusionList.Add("ExpirationDate");
            this.exclusionList.Add("MachineID");
            this.exclusionList.Add("Phone");
            this.exclusionList.Add("SentTester");
            this.exclusionList.Add("CheckSum");
            this.exclusionList.Add("Counter");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }



        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // TreeHierarchyControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Size = new System.Drawing.Size(336, 248);
            this.ResumeLayout(false);

        }
    }
}
