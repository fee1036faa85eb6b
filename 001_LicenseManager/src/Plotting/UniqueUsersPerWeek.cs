/*
 * Builds a bar chart of how many distinct license keys appear in each day, ISO week, month or year
 * of a set of usage records. getPanel groups the records by the key that getKey derives from the
 * checked Interval menu item. It then walks every day from the earliest record up to the present
 * and emits one bar per interval, including empty ones. A linear regression over the bar positions
 * gives a trend line and a growth percentage, and the mean bar height is drawn as an average line.
 * Choosing another interval in the chart's context menu re-runs getPanel on the selection kept in
 * lastSelected, so the same chart rebuilds in place.
 */
using GuiTemplates;
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.WinControls.UI;
using System.Windows.Forms;
using ChartLib;
using TELVOTROStatistics.Stats;
using System.Drawing;
using ZedGraph;

namespace LicenseManager.Plotting
{
    public class UniqueUsersPerWeek : PlottingSelectionItem
    {
        /// <summary>
        /// Holds the last object passed to getPanel, so item_Click can rebuild with a new interval
        /// without a fresh selection.
        /// </summary>
        object lastSelected;

        /// <summary>
        /// One chart instance is reused for every call; getPanel clears it first and returns this
        /// same object.
        /// </summary>
        ChartLib.Elements.BarChartPanel chart = new ChartLib.Elements.BarChartPanel(1, BarType.SortedOverlay);

        public UniqueUsersPerWeek()
        {
            chart.setYLabel("Unique Users");
            chart.setXLabel("Week");
            chart.setTitle("");
            chart.showPointValues(true);

            // Week is the starting interval, matching the "Week" X label set above; getKey reads
            // these Checked flags on every call.
            weekItem.Checked = true;

            groupItem.DropDownItems.Add(dayItem);
            groupItem.DropDownItems.Add(weekItem);
            groupItem.DropDownItems.Add(monthItem);
            groupItem.DropDownItems.Add(yearItem);

            dayItem.Click += item_Click;
            weekItem.Click += item_Click;
            monthItem.Click += item_Click;
            yearItem.Click += item_Click;

            // Attaches the Interval submenu to the chart's own context menu.
            chart.setCustomMenuStripItems(new ToolStripItem[] { groupItem });

        }

        private ToolStripMenuItem groupItem = new ToolStripMenuItem("Interval");

        ToolStripMenuItem dayItem = new ToolStripMenuItem("Day");
        ToolStripMenuItem weekItem = new ToolStripMenuItem("Week");
        ToolStripMenuItem monthItem = new ToolStripMenuItem("Month");
        ToolStripMenuItem yearItem = new ToolStripMenuItem("Year");

        void item_Click(object sender, EventArgs e)
        {
            // Leaves only the clicked item checked, so getKey sees exactly one interval.
            dayItem.Checked = dayItem == sender;
            weekItem.Checked = weekItem == sender;
            monthItem.Checked = monthItem == sender;
            yearItem.Checked = yearItem == sender;

            if (sender is ToolStripItem)
            {
                chart.setXLabel((sender as ToolStripItem).Text);
            }

            // The returned panel is discarded because the rebuild changes the shared chart object
            // in place; if lastSelected is not a usage array, nothing is redrawn.
            getPanel(lastSelected);
        }

        /// <summary>
        /// Returns the chart only for a UsageDatagridItem array; anything else, including null,
        /// yields null, as does an array with no records.
        /// </summary>
        public override RadPanel getPanel(object selectedObject)
        {
            // Stored before the type check, so a later interval change re-evaluates even a
            // selection that yields null.
            lastSelected = selectedObject;

            if (selectedObject != null && selectedObject is LicenseManager.Perspectives.UsageStatisticsPanel.UsageDatagridItem[])
            {
                chart.clear();

                var list = (selectedObject as LicenseManager.Perspectives.UsageStatisticsPanel.UsageDatagridItem[]).OrderBy(x => x.TimeStamp).ToArray();

                // minWeek starts at now and only moves earlier, so the day walk below always
                // covers at least today.
                DateTime minWeek = DateTime.Now;
                DateTime maxWeek = DateTime.MinValue;

                Dictionary<string, HashSet<string>> uniqueUsers = new Dictionary<string, HashSet<string>>();

                foreach (var item in list)
                {
                    // DateTime.Parse uses the current culture; a timestamp it cannot read throws
                    // and no chart is returned.
                    var time = DateTime.Parse(item.TimeStamp);
                    string key = getKey(time);

                    minWeek = time < minWeek ? time : minWeek;
                    maxWeek = time > maxWeek ? time : maxWeek;

                    if (!uniqueUsers.ContainsKey(key))
                    {
                        uniqueUsers[key] = new HashSet<string>();
                    }
                    // The set counts each license key once per interval; e.g. three records from
                    // two keys in one week give a bar of 2.
                    uniqueUsers[key].Add(item.getLicenseInfo().LicenseKey);
                }
                // Only reached for an empty array, because each record adds a key.
                if (uniqueUsers.Count == 0) return null;

                List<string> dates = new List<string>();
                List<double> values = new List<double>();
                List<double> positions = new List<double>();
                double sum = 0;
                
                HashSet<string> unique = new HashSet<string>();
                int count = 0;
                // Walks day by day from the earliest record's day up to now so that intervals with
                // no use still get a zero bar. Several days share a week, month or year key, so the
                // unique set adds each key only once, in first-seen order.
                for (var time = minWeek.Date; time < DateTime.Now; time = time.AddDays(1))
                {

                    var key = getKey(time);

                    if (!unique.Contains(key))
                    {
                        int cnt = 0;
                        if (uniqueUsers.ContainsKey(key))
                        {
                            cnt = uniqueUsers[key].Count;
                        }

                        dates.Add(key);
                        values.Add(cnt);
                        sum += cnt;
                        // Bar positions are 1-based (first bar 1, second 2), which the shifted
                        // label array below relies on.
                        positions.Add(++count);

                        unique.Add(key);
                    }

                }

                // Fits bar height against position; trend then holds the fitted height at each
                // bar.
                LinearRegression lineReg = new LinearRegression(positions.ToArray(), values.ToArray());
                double[] trend = new double[positions.Count];

                for (int i = 0; i < positions.Count; i++)
                {
                    trend[i] = lineReg.predict(positions[i]);
                }

                // Turns the total into the mean over all intervals, zero bars included; e.g. bars
                // 4, 0 and 2 give 2.
                sum /= values.Count;

                double implicitFuture = trend[trend.Length - 1];
                // A single interval is its own previous one. The floor of 1 keeps
                // a near-zero or negative trend value from dividing by zero or flipping the sign;
                // e.g. trend 0.4 then 3 gives (3-1)/1*100 = 200%.
                double implictPrevious = Math.Max(1,trend[Math.Max(0, trend.Length - 2)]);

                // Compares the fitted height at the last bar with the one before; e.g. trend 5
                // then 6 gives (6-5)/5*100 = 20%.
                var growth = ((implicitFuture - implictPrevious) / implictPrevious) * 100;
                growth = Math.Round(growth,2);

                chart.addData(new ChartLib.DataSet(values.ToArray(), dates.ToArray(), "Unique Users", true, TemplateColors.TELVOTRO_LIGHT_GREEN));
                // The trend is a straight line, so a single segment from the first to the last bar
                // in axis units draws it.
                chart.addLineItem(positions[0], trend[0], positions[positions.Count - 1], trend[trend.Length - 1], CoordType.AxisXYScale, TemplateColors.TELVOTRO_RED, System.Drawing.Drawing2D.DashStyle.DashDot, 2);
                chart.addTextItem("Growth: " + growth + "%", 0.01, 0.05, CoordType.ChartFraction, System.Drawing.Color.Black);
                string strSum = Math.Round(sum, 2).ToString();
                // Spans the full chart width (X fraction 0 to 1) at the mean height on the Y
                // scale.
                chart.addLineItem(0, sum, 1, sum, CoordType.XChartFractionYScale, Color.Green, System.Drawing.Drawing2D.DashStyle.Dot, 2);
                chart.addTextItem("AVG Usage: " + strSum, 0.01, sum, CoordType.XChartFractionYScale, Color.DarkGreen, 12, false, AlignH.Left, AlignV.Bottom);

                // Index 0 gets an empty label because bars start at position 1; DateTimeXLabel
                // truncates the axis value to an index, so position 1 shows dates[0].
                var shiftedLabel = new List<string>(){""};
                shiftedLabel.AddRange(dates);
                chart.CustomXAxisScale = new WeeklyUsagePlot.DateTimeXLabel(shiftedLabel.ToArray());
                chart.resetAxis(false);

                return chart;
            }

            return null;
        }

        /// <summary>
        /// Day keys are ISO-style dates. Otherwise the key starts from the calendar year, is
        /// replaced by the ISO week-year plus a zero-padded week when Week is checked, or gets an
        /// unpadded month number appended when Month is checked. With Year checked it stays the
        /// year alone. Late-December days can therefore fall into the next year's week 1.
        /// </summary>
        private string getKey(DateTime date)
        {
            if (dayItem.Checked)
            {
                return date.ToString("yyyy-MM-dd");
            }
            else
            {

                int year = date.Year;
                string key = date.Year.ToString();

                if (weekItem.Checked)
                {
                    int week;
                    WeeklyUsagePlot.GetIso8601WeekOfYear(date, out week, out year);
                    key = year.ToString() + " - week " + WeeklyUsagePlot.weekString(week);
                }
                else if (monthItem.Checked)
                {
                    key += " - month " + date.Month;
                }
                return key;
            }
        }

        public override string getName()
        {
            return "Unique Users per Interval";
        }

    }
}
