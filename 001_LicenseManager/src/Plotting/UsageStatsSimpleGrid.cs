/*
 * Shows the selected usage records in a read-only, groupable grid that fills a panel. The panel
 * and grid are built once in the constructor and reused. getPanel only rebinds the grid's data
 * source and returns null for anything other than a UsageDatagridItem array, null included.
 */
using GuiTemplates;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace LicenseManager.Plotting
{
    public class UsageStatsSimpleGrid : PlottingSelectionItem
    {
        RadPanel panel = new RadPanel();
        RadGridView grid = new RadGridView();

        public UsageStatsSimpleGrid()
        {
            grid.Dock = DockStyle.Fill;
            grid.AllowAddNewRow = false;
            grid.EnableGrouping = true;
            grid.AllowEditRow = false;
            grid.AllowDeleteRow = false;
            grid.AllowColumnReorder = true;
            grid.MultiSelect = true;
            grid.GridViewElement.DrawBorder = false;
            grid.GridViewElement.BorderWidth = 0;
            panel.Padding = new Padding(-1);
            grid.MasterTemplate.AutoSizeColumnsMode = GridViewAutoSizeColumnsMode.Fill;
            panel.Controls.Add(grid);
        }

        public override RadPanel getPanel(object selectedObject)
        {
            if (selectedObject is LicenseManager.Perspectives.UsageStatisticsPanel.UsageDatagridItem[])
            {
                // Every call returns the same panel; only the bound rows change.
                grid.DataSource = selectedObject as LicenseManager.Perspectives.UsageStatisticsPanel.UsageDatagridItem[];
                return panel;
            }
            return null;
        }

        public override string getName()
        {
            return "Data Grid";
        }
    }
}
