/*
 * Tests for the usage statistics panel and its two plots. They reach private fields and methods
 * through reflection via Get and Call. Lic and Ping build licences and pings directly, with no
 * database involved. The tests cover the three duplicate treatments, the interval keys for each
 * grouping, the bucketing of lines and bars, the time-ordered .tsv export, and the merging of
 * small pie slices into one "Other" slice.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LicenseManager.Perspectives;
using LicenseManager.Plotting;
using RegistrationDataLayer;
using Telerik.WinControls.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Usage Statistics tab (job 7): duplicate options, interval bucketing of the charts, the
    /// .tsv export and the group pie. Pings live only in the panel's cache, not in the database.
    /// </summary>
    public class UsageStatisticsTests
    {
        /// <summary>
        /// NonPublic is included so that private fields and handlers can be reached. A misspelled
        /// name makes GetField or GetMethod return null, and the next call then throws
        /// NullReferenceException.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static object Get(object o, string field) => o.GetType().GetField(field, Any).GetValue(o);
        static object Call(object o, string method, params object[] args) => o.GetType().GetMethod(method, Any).Invoke(o, args);

        /// <summary>
        /// Every licence names the product "Spectronaut", which appears in curve names such as
        /// "Spectronaut 19" asserted below.
        /// </summary>
        static LicenseInfo Lic(string key) => new LicenseInfo(key, "SN-STD", key + "@usage.example", "", "") { FirstName = "U", Name = key, Product = "Spectronaut", ActivationDate = "2025-01-01 00:00:00" };
        static UsageInfo Ping(string key, string version, DateTime time) => new UsageInfo(key, "SN-STD", version, time, "10.0.0.1");

        [Fact]
        public void DuplicateOptionsKeepRemoveOrDoublePings()
        {
            var t = new DateTime(2025, 3, 4, 10, 0, 0);
            // UT-A has pings at t and t+2s with the same version, one at t+10s with build 9000,
            // and one at t+20s with an empty version. UT-B has one ping at t+1s.
            var pings = new List<UsageInfo> { Ping("UT-A", "19.1.100", t), Ping("UT-A", "19.1.100", t.AddSeconds(2)), Ping("UT-B", "19.1.100", t.AddSeconds(1)), Ping("UT-A", "19.1.9000", t.AddSeconds(10)), Ping("UT-A", "", t.AddSeconds(20)) };
            using (var panel = new UsageStatisticsPanel())
            {
                // Checks the radio button stored in the named field, then runs the panel's
                // duplicate treatment and reads back the timestamps, parsed from their strings.
                Func<string, IEnumerable<DateTime>> apply = option =>
                {
                    ((RadRadioButton)Get(panel, option)).IsChecked = true;
                    return ((List<UsageInfo>)Call(panel, "applyDuplicateTreatment", pings)).Select(u => DateTime.Parse(u.TimeStamp));
                };
                // Raw data returns all five pings in input order. In the two expected results
                // below, all of UT-A's pings are listed before UT-B's ping.
                Assert.Equal(pings.Select(u => DateTime.Parse(u.TimeStamp)), apply("rawDataSelection"));
                // A second ping of the same key within 3 s is a double entry; another key's is not.
                Assert.Equal(new[] { t, t.AddSeconds(10), t.AddSeconds(20), t.AddSeconds(1) }, apply("removeDuplicates"));
                // From SVN 8275 on a ping counts twice; a ping without a version is dropped.
                Assert.Equal(new[] { t, t.AddSeconds(2), t.AddSeconds(1), t.AddSeconds(10), t.AddSeconds(10) }, apply("induceDuplicates"));
            }
        }

        [Fact]
        public void ChartsBucketPingsByDayWeekMonthAndYear_OneIntervalOrNoneDoesNotFail()
        {
            // 30 December 2024 is a Monday, and the expected week key places it in week 01 of
            // 2025, as ISO 8601 weeks do.
            var keys = new Dictionary<string, string> { { "dayItem", "2024-12-30" }, { "weekItem", "2025 - week 01" }, { "monthItem", "2024 - month 12" }, { "yearItem", "2024" } };
            var weekly = new WeeklyUsagePlot();
            var unique = new UniqueUsersPerWeek();
            foreach (object plot in new object[] { weekly, unique })
                foreach (var kv in keys)
                {
                    // Passes the menu item itself as the sender, as a real click on that item
                    // would.
                    Call(plot, "item_Click", Get(plot, kv.Key), EventArgs.Empty);
                    Assert.Equal(kv.Value, Call(plot, "getKey", new DateTime(2024, 12, 30)));
                }

            // Year is checked now: this year's pings fall into a single interval.
            var c = Lic("UT-C");
            var d = Lic("UT-D");
            var jan = new DateTime(DateTime.Now.Year, 1, 1, 0, 0, 1);
            // All three pings fall one second into 1 January of the current year. UT-C's two pings
            // share major version 19, and UT-D's ping is version 20.
            var items = new[] { new UsageStatisticsPanel.UsageDatagridItem(c, Ping("UT-C", "19.1.1", jan)), new UsageStatisticsPanel.UsageDatagridItem(c, Ping("UT-C", "19.2.1", jan)), new UsageStatisticsPanel.UsageDatagridItem(d, Ping("UT-D", "20.0.1", jan)) };
            Assert.NotNull(weekly.getPanel(items));
            var curves = ((ChartLib.Elements.LineChartPanel)Get(weekly, "chart")).GraphPane.CurveList;
            // Both major-19 pings count in this year's interval, while major 20 has a single ping.
            Assert.Equal(2, curves["Spectronaut 19"].Points[1].Y);
            Assert.Equal(1, curves["Spectronaut 20"].Points[1].Y);
            Assert.NotNull(unique.getPanel(items));
            // The bars count distinct licences, so UT-C's two pings add up to one user: two users
            // in total.
            Assert.Equal(2, ((ChartLib.Elements.BarChartPanel)Get(unique, "chart")).GraphPane.CurveList[0].Points[0].Y);

            // Day grouping from a ping late yesterday: today gets its interval too.
            foreach (object plot in new object[] { weekly, unique })
                Call(plot, "item_Click", Get(plot, "dayItem"), EventArgs.Empty);
            // A ping one second before midnight falls into yesterday's interval.
            var late = new[] { new UsageStatisticsPanel.UsageDatagridItem(c, Ping("UT-C", "19.1.1", DateTime.Today.AddSeconds(-1))) };
            weekly.getPanel(late);
            // There are two points, one for yesterday and one for today.
            Assert.Equal(2, ((ChartLib.Elements.LineChartPanel)Get(weekly, "chart")).GraphPane.CurveList["Spectronaut 19"].Points.Count);
            unique.getPanel(late);
            Assert.Equal(2, ((ChartLib.Elements.BarChartPanel)Get(unique, "chart")).GraphPane.CurveList[0].Points.Count);

            // With no items, no panel is built.
            Assert.Null(weekly.getPanel(new UsageStatisticsPanel.UsageDatagridItem[0]));
            Assert.Null(unique.getPanel(new UsageStatisticsPanel.UsageDatagridItem[0]));
        }

        [Fact]
        public void ExportWritesTheNamedColumnsForEachPingInTimeOrder()
        {
            var lic = Lic("UT-E");
            var usage = new ConcurrentDictionary<LicenseInfo, List<UsageInfo>>();
            // The pings are stored out of time order, and "20" has no minor part.
            usage[lic] = new List<UsageInfo> { Ping("UT-E", "19.2.1", new DateTime(2025, 3, 4, 10, 5, 6)), Ping("UT-E", "20", new DateTime(2025, 3, 3, 9, 0, 0)) };
            string file = Path.GetTempFileName();
            using (var panel = new UsageStatisticsPanel())
                Call(panel, "exportUsage", usage, file);
            var lines = File.ReadAllLines(file);
            // The fixed columns are followed by the licence's own export columns, all separated by
            // tabs.
            Assert.Equal("UsageID\tYear\tMonth\tDay\tWeekDay\tTime\tPing SoftwareVersion\tPing MajorVersion\t" + LicenseInfo.getExportHeader('\t'), lines[0]);
            // 3 March 2025 is a Monday and comes first, so it gets UsageID 0. The major version is
            // 20 for "20" and 19 for "19.2.1".
            Assert.Equal(new[] { "0\t2025\t3\t3\tMonday\t09:00:00\t20\t20\t" + lic.getExportString('\t'), "1\t2025\t3\t4\tTuesday\t10:05:06\t19.2.1\t19\t" + lic.getExportString('\t') }, lines.Skip(1));
            File.Delete(file);
        }

        [Fact]
        public void PieGivesEachChildASliceAndMergesThoseAtMostHalfAPercent()
        {
            // The counts total 504 pings.
            var counts = new[] { 300, 200, 3, 1 };
            // Each child node holds one licence, and the parent holds all four.
            var children = counts.Select((n, i) => new UsageStatisticsPanel.LicenseInfoTreeNode("G" + i, new[] { Lic("UT-P" + i) }, null)).ToArray();
            var parent = new UsageStatisticsPanel.LicenseInfoTreeNode("Parent", children.SelectMany(n => n.Data).ToArray(), null);
            parent.Nodes.AddRange(children);
            using (var panel = new UsageStatisticsPanel())
            {
                // Pings go straight into the private cache, spaced one minute apart from 1 May
                // 2025.
                var cache = (ConcurrentDictionary<LicenseInfo, List<UsageInfo>>)Get(panel, "usageCache");
                for (int i = 0; i < counts.Length; i++)
                    cache[children[i].Data[0]] = Enumerable.Range(0, counts[i]).Select(m => Ping("UT-P" + i, "19.1.1", new DateTime(2025, 5, 1).AddMinutes(m))).ToList();
                var tree = (RadTreeView)Get(panel, "usersTree");
                tree.Nodes.Add(parent);
                tree.SelectedNode = parent;
                // Selecting the parent sets lastTask. The loop pumps the message loop until
                // lastTask is null, so the test never reads half-finished state.
                while (Get(panel, "lastTask") != null) { Application.DoEvents(); Thread.Sleep(10); }

                var data = panel.GatherUsageInfo(parent.Data);
                // The data is wrapped in an object array so that it reaches getChartData as its
                // single argument.
                var slices = (List<Tuple<string, double, UsageStatisticsPanel.LicenseInfoTreeNode>>)Call(Get(panel, "groupPieChart"), "getChartData", new object[] { data });
                // 0.5% of 504 pings is 2.52: three pings get a slice, one goes to "Other".
                Assert.Equal(new[] { "G0", "G1", "G2", "1 Entries with < 0.5% of Total Usage" }, slices.Select(s => s.Item1));
                // Each slice's value is its ping count, including the merged "Other" slice.
                Assert.Equal(new[] { 300d, 200, 3, 1 }, slices.Select(s => s.Item2));
                // The merged slice has no tree node, so its third item is null.
                Assert.Equal(children.Take(3).Concat(new UsageStatisticsPanel.LicenseInfoTreeNode[] { null }), slices.Select(s => s.Item3));
            }
        }
    }
}
