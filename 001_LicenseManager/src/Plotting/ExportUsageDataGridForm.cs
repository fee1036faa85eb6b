/*
 * Offers an export of usage rows handed over at construction. The private export method sorts a
 * copy of the rows by TimeStamp and writes them to a tab-separated text file with one header line.
 */
using LicenseManager.Perspectives;
using LicenseManager.Plotting;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace LicenseManager.Plotting
{
    public partial class ExportUsageDataGridForm : Form
    {
        /// <summary>
        /// Rows supplied by the caller; they are kept here for export.
        /// </summary>
        private UsageStatisticsPanel.UsageDatagridItem[] data;

        /// <summary>
        /// Builds the designer controls and shows the window centred over its owner without a
        /// taskbar entry.
        /// </summary>
        private ExportUsageDataGridForm()
        {
            this.InitializeComponent();

            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
        }

        public ExportUsageDataGridForm(UsageStatisticsPanel.UsageDatagridItem[] data)
            : this()
        {
            this.data = data;
        }

        private void export(UsageStatisticsPanel.UsageDatagridItem[] data, string dest)
        {
            // OrderBy returns a new sorted array, so the caller's array keeps its order; the sort
            // is stable, so rows with equal TimeStamp keep their input order.
            data = data.OrderBy(x => x.TimeStamp).ToArray();

            // Opening the writer replaces any existing file at dest.
            System.IO.StreamWriter file = new System.IO.StreamWriter(dest);

            // Column order here must match the field order written for each row below.
            file.WriteLine("FirstName\tName\tSoftwareversion\tTimeStamp\tIP");

            foreach (UsageStatisticsPanel.UsageDatagridItem i in data)
                file.WriteLine(i.FirstName + "\t" + i.Name + "\t" + i.SoftwareVersion + "\t" + i.TimeStamp + "\t" + i.IP);

            // Close flushes the buffered lines to disk; without it the end of the file may never
            // be written.
            file.Close();
        }
    }

}
