/*
 * Plots usage counts per interval as stacked lines, one series per major software version. It also
 * provides helpers that the unique-user chart uses as well: DateTimeXLabel maps axis positions to
 * interval labels, and GetIso8601WeekOfYear with weekString builds week keys. getPanel counts
 * records per version and per key from getKey, then walks each day from the earliest counted
 * record to now to emit one point per interval. A linear trend over the per-interval totals gives
 * a growth percentage, and an average line is drawn. The Interval menu and lastSelected work as in
 * the unique-user chart, and the chart's panel resets its axes once, on its first Validated event.
 */
using TELVOTROStatistics.Stats;
using GuiTemplates;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using ChartLib;
using ChartLib.Elements;
using System.Drawing;
using ZedGraph;

namespace LicenseManager.Plotting
{
    public class WeeklyUsagePlot : PlottingSelectionItem
    {

        /// <summary>
        /// Turns an X axis value into a label by truncating it to an array index; e.g. 2.7 shows
        /// labelReference[2], and anything from -1 up to 0 truncates to index 0.
        /// </summary>
        public class DateTimeXLabel : ChartLib.ICustomAxisScale
        {
            private string[] labelReference;

            public DateTimeXLabel(string[] labelReference)
            {
                this.labelReference = labelReference;
            }

            public string getScaleValue(double originalValue, bool other)
            {
                int index = (int)originalValue;
                if (labelReference != null && index >= 0 && index < labelReference.Length)
                {
                    return labelReference[index];
                }
                // Returned for a null array or an index outside it.
                return "NO LABEL";
            }
        }

        /// <summary>
        /// The last object passed to getPanel, kept so an interval change can rebuild from it.
        /// </summary>
        object lastSelected;

        RadPanel panel = new RadPanel();
        LineChartPanel chart = new LineChartPanel(ChartLib.Elements.OneDataPointBehavior.AddExtremeNeutralPoints);

        ToolStripMenuItem groupItem = new ToolStripMenuItem("Interval");

        ToolStripMenuItem dayItem = new ToolStripMenuItem("Day");
        ToolStripMenuItem weekItem = new ToolStripMenuItem("Week");
        ToolStripMenuItem monthItem = new ToolStripMenuItem("Month");
        ToolStripMenuItem yearItem = new ToolStripMenuItem("Year");

        public WeeklyUsagePlot()
        {
            chart.Dock = DockStyle.Fill;
            panel.Padding = new Padding(-1);
            chart.setTitle("");
            chart.setYLabel("Count");
            chart.setXLabel("Week");
            chart.showPointValues(true);
            panel.Controls.Add(chart);
            // The handler removes itself on the first call, so this axis reset happens only once.
            panel.Validated += chart_Validated;

            weekItem.Checked = true;

            groupItem.DropDownItems.Add(dayItem);
            groupItem.DropDownItems.Add(weekItem);
            groupItem.DropDownItems.Add(monthItem);
            groupItem.DropDownItems.Add(yearItem);

            dayItem.Click += item_Click;
            weekItem.Click += item_Click;
            monthItem.Click += item_Click;
            yearItem.Click += item_Click;

            chart.setCustomMenuStripItems(new ToolStripItem[] { groupItem });

        }

        /// <summary>
        /// Checks only the clicked interval, relabels the X axis with its text and rebuilds from
        /// the stored selection; the returned panel is unused because the chart changes in place.
        /// </summary>
        void item_Click(object sender, EventArgs e)
        {
            dayItem.Checked = dayItem == sender;
            weekItem.Checked = weekItem == sender;
            monthItem.Checked = monthItem == sender;
            yearItem.Checked = yearItem == sender;

            if (sender is ToolStripItem)
            {
                chart.setXLabel((sender as ToolStripItem).Text);
            }

            getPanel(lastSelected);
        }

        void chart_Validated(object sender, EventArgs e)
        {
            panel.Validated -= chart_Validated;
            chart.resetAxis(false);
        }

        /// <summary>
        /// Gives the ISO week number and the year that week belongs to. week1 is a rough week taken
        /// from the day of year of the unshifted date; e.g. day 3 gives 3/7+1 = 1 and day 365 gives
        /// 53. It is only used to spot dates near a year boundary.
        /// </summary>
        public static void GetIso8601WeekOfYear(DateTime time, out int week, out int year)
        {
            // Seriously cheat.  If its Monday, Tuesday or Wednesday, then it'll
            // be the same week# as whatever Thursday, Friday or Saturday are,
            // and we always get those right
            Calendar cal = DateTimeFormatInfo.CurrentInfo.Calendar;

            DateTime day = time;
            int week1 = cal.GetDayOfYear(day) / 7 + 1;
            year = day.Year;

            DayOfWeek wday = cal.GetDayOfWeek(day);
            if (wday >= DayOfWeek.Monday && wday <= DayOfWeek.Wednesday)
            {
                day = day.AddDays(3);
            }

            // Return the week of our adjusted day
            week = cal.GetWeekOfYear(day, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
            // Early-January dates whose ISO week is the previous year's 52 or 53 are moved back a
            // year; e.g. a Friday that is day 1 has week1 1 and a week above 50.
            if (week1 == 1 && week > 50)
            {
                year--;
                return;
            }
            else if (week1 > 50 && week == 1)
            {
                // Late-December dates that land in week 1 are moved forward; e.g. when a year's
                // last day is a Tuesday, adding three days reaches the Friday of next year's week
                // 1, while week1 = 365/7+1 = 53.
                year++;
            }
        }

        /// <summary>
        /// Pads single-digit weeks with a leading zero, e.g. 5 gives "05", so every week key shows
        /// two digits.
        /// </summary>
        public static string weekString(int week)
        {
            if (week < 10)
            {
                return "0" + week.ToString();
            }
            return week.ToString();
        }

        

        public override RadPanel getPanel(object selectedObject)
        {
            // Stored before the type check, so an interval change later re-evaluates whatever was
            // last selected.
            lastSelected = selectedObject;

            if (selectedObject != null && selectedObject is LicenseManager.Perspectives.UsageStatisticsPanel.UsageDatagridItem[])
            {
                chart.clear();

                // Taken from the first record, even one whose version is later skipped, and used
                // in every series label.
                string softwareName = null;
                var list = selectedObject as LicenseManager.Perspectives.UsageStatisticsPanel.UsageDatagridItem[];
                Dictionary<int, Dictionary<string, int>> weeklyCounts = new Dictionary<int, Dictionary<string, int>>();

                DateTime minWeek = DateTime.Now;
                DateTime maxWeek = DateTime.MinValue;


                foreach (var item in list)
                {
                    DateTime time = DateTime.Parse(item.TimeStamp);

                    if (softwareName == null)
                    {
                        softwareName = item.getSoftwareName();
                    }

                    var key = getKey(time);

                    int intVersion = 0;
                    // The major version is the text before the first dot, e.g. "12.3.1" gives 12;
                    // records whose major part is not an integer are skipped and do not move
                    // minWeek.
                    if (int.TryParse(item.SoftwareVersion.Split('.')[0], out intVersion))
                    {
                        if (!weeklyCounts.ContainsKey(intVersion))
                        {
                            weeklyCounts[intVersion] = new Dictionary<string, int>();
                        }

                        if (!weeklyCounts[intVersion].ContainsKey(key))
                        {
                            weeklyCounts[intVersion][key] = 0;
                        }

                        if (time < minWeek)
                        {
                            minWeek = time;
                        }
                        if (time > maxWeek)
                        {
                            maxWeek = time;
                        }
                        // Counts records, not distinct users; two version-12 records in one week
                        // give 2 for that week.
                        weeklyCounts[intVersion][key]++;
                    }

                }

                // With no parseable version nothing is plotted and null is returned.
                if (weeklyCounts.Count > 0)
                {
                    int count = 0;
                    List<double> sum = new List<double>();

                    Dictionary<int, List<double>> plottingStuff = new Dictionary<int, List<double>>();
                    List<double> positions = new List<double>();
                    List<string> centerLabels = new List<string>();


                    HashSet<string> unique = new HashSet<string>();

                    // Day-by-day walk from the first record's day up to now, one entry per interval key. Every version
                    // list gets a value at each step, zero if unused, so all series stay the same
                    // length as positions.
                    for (var time = minWeek.Date; time < DateTime.Now; time = time.AddDays(1))
                    {
                        var key = getKey(time);
                        if (!unique.Contains(key))
                        {

                            int localSum = 0;
                            // Every version's list grows by one value per interval, so all series
                            // keep the same length as positions.
                            foreach (var dict in weeklyCounts)
                            {
                                if (!plottingStuff.ContainsKey(dict.Key))
                                {
                                    plottingStuff[dict.Key] = new List<double>();
                                }

                                int value = 0;
                                if (dict.Value.ContainsKey(key))
                                {
                                    value = dict.Value[key];
                                }
                                plottingStuff[dict.Key].Add(value);
                                localSum += value;
                            }

                            centerLabels.Add(key);

                            // Positions here start at 0, so DateTimeXLabel maps each position
                            // straight to centerLabels without the blank leading label the
                            // unique-user chart needs.
                            positions.Add((double)count++);
                            sum.Add((double)localSum);

                            unique.Add(key);
                        }
                    }

                    // The trend is fitted to the per-interval totals across all versions, not to
                    // any single version.
                    LinearRegression lineReg = new LinearRegression(positions.ToArray(), sum.ToArray());
                    double[] trend = new double[positions.Count];

                    for (int j = 0; j < positions.Count; j++)
                    {
                        trend[j] = lineReg.predict(positions[j]);
                    }

                    chart.CustomXAxisScale = new DateTimeXLabel(centerLabels.ToArray());

                    double implicitFuture = trend[trend.Length - 1];
                    // A single interval is its own previous one; the floor of 1 avoids dividing by zero or a
                    // negative base, as in UniqueUsersPerWeek.
                    double implictPrevious = Math.Max(1,trend[Math.Max(0, trend.Length - 2)]);


                    var growth = ((implicitFuture - implictPrevious) / implictPrevious) * 100;
                    // Rounded to one decimal before use, so the line height and the printed value
                    // agree.
                    var avgSum = Math.Round(sum.average(),1);
                    

                    growth = Math.Round(growth, 2);

                    chart.addTextItem("Growth: " + growth + "%", 0.01, 0.05, CoordType.ChartFraction, System.Drawing.Color.Black);
                    chart.setAlphaChannel(160);

                    List<Tuple<int, List<double>>> rawList = new List<Tuple<int, List<double>>>();

                    foreach (var value in plottingStuff)
                    {
                        rawList.Add(new Tuple<int, List<double>>(value.Key, value.Value));
                    }

                    // Sorting puts the series in ascending major-version order instead of
                    // dictionary order.
                    rawList = rawList.OrderBy(x => x.Item1).ToList();


                    foreach (var version in rawList)
                    {
                        // The label is the software name followed by the major version, or just
                        // the version number when no name was found.
                        string label = softwareName == null ? version.Item1.ToString() : softwareName + " " + version.Item1;
                        chart.addData(new ChartLib.DataSet(positions.ToArray(), version.Item2.ToArray(), label, true, true, null, System.Drawing.Drawing2D.DashStyle.Solid, 2f, 7.2f, SymbolType.None));
                    }

                    chart.addLineItem(positions[0], trend[0], positions[positions.Count - 1], trend[trend.Length - 1], CoordType.AxisXYScale, TemplateColors.TELVOTRO_RED, System.Drawing.Drawing2D.DashStyle.DashDot, 2);
                    chart.addLineItem(0, avgSum, 1, avgSum, CoordType.XChartFractionYScale, Color.Green, System.Drawing.Drawing2D.DashStyle.Dot, 2);
                    chart.addTextItem("AVG Usage: " + avgSum, 0.01, avgSum, CoordType.XChartFractionYScale, Color.DarkGreen, 12, false, AlignH.Left, AlignV.Bottom);
                    // Shows positions 0 to Count-1, while the default zoom is one position wider
                    // on the right.
                    chart.setZoom(0, positions.Count - 1, 0, null);
                    chart.DefaultZoomLevel = new GenericBGSChartPanel.ZoomSetting(0, positions.Count, 0, null);
                    // Stacking adds each series onto the ones before it, so the top line traces
                    // the per-interval total that the trend and average are based on.
                    chart.GraphPane.LineType = LineType.Stack;

                    chart.resetAxis(false);
                    chart.buildChart();
                    
                    chart.resetAxis(false); //call again after build because some things are out of whack still
                    return panel;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same key scheme as the unique-user chart, so both charts group days the same
        /// way; with Month checked a day in March gives the year followed by " - month 3".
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
                    GetIso8601WeekOfYear(date, out week, out year);
                    key = year.ToString() + " - week " + weekString(week);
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
            return "Interval Usage Chart";
        }
    }
}
