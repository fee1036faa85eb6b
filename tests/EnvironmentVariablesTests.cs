/*
 * Tests the EnvironmentVariables library, one class or helper per test. The tests cover temp
 * folders kept per process id, the buffered file watcher and its reconnect, file-name building,
 * name patterns and raw-file-name parsing, and profile counters. They also cover colour blending
 * and small helpers for reflection, serialization, enums, bit arrays and observers. Tests that
 * touch files work in fresh folders under the system temp path from NewDir, and tests that wait on
 * background events poll with WaitFor. The small types declared here exist only as targets: two
 * classes for the type-binding test, an enum and a node for the attribute tests, and serializable
 * classes for the surrogate test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using CachingFramework;
using EnvironmentVariables;
using Xunit;

/// <summary>
/// Declared outside any namespace, so its full name equals its short name; the binding test
/// resolves it from that bare name.
/// </summary>
public class BindChangerShortNameTarget { }

namespace Tests.EnvTypes
{
    /// <summary>
    /// Its full name differs from its short name, so finding it from
    /// "Old.Place.ShortNameOnlyTarget" needs the short-name fallback.
    /// </summary>
    public class ShortNameOnlyTarget { }
}

namespace Tests
{
    public class EnvironmentVariablesTests
    {
        /// <summary>
        /// Each call gives a new empty folder named from a GUID; the folders are not removed
        /// afterwards.
        /// </summary>
        static string NewDir()
        {
            string d = Path.Combine(Path.GetTempPath(), "evt_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        static void WaitFor(Func<bool> done)
        {
            // Checks done every 100 ms for up to 100 tries (about 10 s) and returns either way;
            // the assert after each call reports a timeout.
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
        }

        [Fact]
        public void TempManager_KeepsOwnAndRunningPidFolders_RemovesEndedOnes()
        {
            string main = NewDir();
            string machineDir = Path.Combine(main, "T" + Environment.MachineName);
            // Inside the per-machine folder ("T" plus the machine name) it creates a large number
            // not expected to be a running pid, pid 1 (expected to be running) and a non-numeric
            // name.
            foreach (string d in new[] { "99999999", "1", "notapid" }) Directory.CreateDirectory(Path.Combine(machineDir, d));
            // Initializing removes only folders named by a number with no running process: the
            // large number goes, while 1 and the non-numeric name stay.
            TempManager.InitializeTempManager(main, "T", null);
            Assert.False(Directory.Exists(Path.Combine(machineDir, "99999999")));
            Assert.True(Directory.Exists(Path.Combine(machineDir, "1")));
            Assert.True(Directory.Exists(Path.Combine(machineDir, "notapid")));
            // The process's own folder is the machine folder joined with the current process id.
            string own = TempManager.GetTemporaryDirectory();
            Assert.Equal(Path.Combine(machineDir, Process.GetCurrentProcess().Id.ToString()), own);
            File.WriteAllText(Path.Combine(own, "x.tmp"), "x");
            // ClearTemp deletes the process's own folder even when a file is inside it.
            TempManager.ClearTemp();
            Assert.False(Directory.Exists(own));
            // The manager stays initialized after ClearTemp, so a second InitializeTempManager
            // throws ApplicationException.
            Assert.Throws<ApplicationException>(() => TempManager.InitializeTempManager(main, "T", null));
        }

        [Fact]
        public void BufferedFileSystemWatch_PassesQueuedEventsOn_AlsoAfterReconnect()
        {
            string dir = NewDir();
            var created = new List<string>();
            var deleted = new List<string>();
            bool maxRetries = false;
            // Disposing the watcher at the end of the using block stops it.
            using (var watch = new BufferedFileSystemWatch(dir))
            {
                // The retry event is recorded so that a reconnect needing more attempts would show
                // up in the final assert.
                watch.MaxRetryAttemptsReached += (s, e) => maxRetries = true;
                // The lists are locked because the watcher raises its events off the test thread.
                watch.Created += (s, e) => { lock (created) created.Add(e.Name); };
                watch.Deleted += (s, e) => { lock (deleted) deleted.Add(e.Name); };
                File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
                File.WriteAllText(Path.Combine(dir, "b.txt"), "b");
                WaitFor(() => { lock (created) return created.Count >= 2; });
                Assert.Equal(new[] { "a.txt", "b.txt" }, created.OrderBy(n => n).ToArray()); // Mono polls the folder: no set order
                // an error on the watcher makes it reconnect; every kind of event must still come
                typeof(BufferedFileSystemWatch).GetMethod("Watcher_Error", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(watch, new object[] { null, new ErrorEventArgs(new IOException("gone")) });
                Thread.Sleep(1500); // Mono's polling watcher takes its first snapshot after starting
                File.Delete(Path.Combine(dir, "a.txt"));
                WaitFor(() => { lock (deleted) return deleted.Count >= 1; });
                // Only a.txt's deletion is expected, which shows that events from before the
                // reconnect are not replayed.
                Assert.Equal(new[] { "a.txt" }, deleted.ToArray());
                Assert.False(maxRetries); // the restart worked at once
            }
        }

        [Theory]
        [InlineData(VariableCutType.CUT_END, "fixed_abcdefghij.txt")]
        [InlineData(VariableCutType.CUT_FRONT, "fixed_qrstuvwxyz.txt")]
        public void FileNameEngine_CutsOnlyVariableBlocksToTheLimit_OnTheChosenSide(VariableCutType cut, string expected)
        {
            // The limit of 20 covers the whole name. "fixed" (5) + "_" (1) + ".txt" (4) leaves 10
            // characters, so only the 26-letter variable part is cut to 10. CUT_END keeps its
            // first ten letters and CUT_FRONT its last ten.
            var engine = new FileNameEngine(20);
            engine.AddFixedElement("fixed");
            engine.AddVariableElement("abcdefghijklmnopqrstuvwxyz", cut);
            Assert.Equal(expected, engine.BuildPreferedFileName(".txt"));
            // Reset clears the elements. ':' and '?' in fixed and variable parts alike become '_',
            // and the parts are joined with '_'.
            engine.Reset();
            engine.AddFixedElement("a:b");
            engine.AddVariableElement("c?d");
            Assert.Equal("a_b_c_d.txt", engine.BuildPreferedFileName(".txt"));
        }

        [Fact]
        public void BasicPatternNameGenerator_ReplacesTokens_DropsUnknownOnes()
        {
            DateTime now = DateTime.Now;
            // Each $[...]$ token is replaced, with the month padded to two digits. The unknown
            // $[NOPE]$ becomes nothing, and the ':' after it becomes '_', giving "exp_1.2_x" at
            // the end.
            string name = BasicPatternNameGenerator.BuildNameForExperimentOutputFolder("exp", "1.2",
                "$[YEAR]$-$[MONTH]$_$[EXPERIMENT-NAME]$_$[SOFTWARE-VERSION]$$[NOPE]$:x");
            Assert.Equal(now.Year + "-" + now.Month.ToString("00") + "_exp_1.2_x", name);
            // The old [DATE] token turns into year, month and day tokens in the $-delimited form;
            // the text before it is kept.
            Assert.Equal("a$[YEAR]$[MONTH]$[DAY]$", BasicPatternNameGenerator.ToNewNamePattern("a[DATE]"));
        }

        [Fact]
        public void RawFileNameMetaParser_ReadsValuesBySchemaPosition()
        {
            // Schema and file name are both split at '_' and matched by position; "Date" has no
            // bracketed key, so its part is ignored.
            var parser = new RawFileNameMetaParser("Date_[CONDITION]_R[REPLICATENR]_F[FRACTION]");
            // The R prefix is cut from "R12b3", and the replicate reads as 12; the fraction keeps
            // only the text after F.
            Assert.True(parser.TryParseFileNamePattern("0101_Ctrl_R12b3_F7", out string cond, out int rep, out string frac));
            Assert.Equal(("Ctrl", 12, "7"), (cond, rep, frac));
            // With no fraction part and "x" as replicate, parsing fails. The out values still hold
            // the condition read, 0 for the replicate and "NA" for the fraction.
            Assert.False(parser.TryParseFileNamePattern("0101_Ctrl_Rx", out cond, out rep, out frac));
            Assert.Equal(("Ctrl", 0, "NA"), (cond, rep, frac));
            // the text around a key is cut from the ends of the token only
            parser = new RawFileNameMetaParser("Date_S[CONDITION]_F[FRACTION]");
            // Only the schema's own prefix is cut, once, from the token's start: "SSaltS" gives
            // "SaltS" and "FF2" gives "F2".
            Assert.True(parser.TryParseFileNamePattern("0101_SSaltS_FF2", out cond, out rep, out frac));
            Assert.Equal(("SaltS", "F2"), (cond, frac));
        }

        [Fact]
        public void Counters_CountSparseFullAndAllProfiles()
        {
            // Both strategies get the same two runs. AllCount is 3 for parents A, B and C;
            // SparseCount is 2 for A and C, the parents with an identified precursor.
            IProfileCountStrategy byParent = new ProfileIDCounter();
            IProfileCountStrategy byPrecursor = new PrecursorBasedProfileIDCounter();
            foreach (var c in new[] { byParent, byPrecursor })
            {
                c.Add("A", "p1", true); c.Add("A", "p2", true); c.Add("B", "p3", false);
                c.finishedRun(true);
                c.Add("A", "p1", false); c.Add("C", "p4", true);
                c.finishedRun(false);
            }
            // A was seen only unidentified in run 2: no longer full by parent, still full by its precursor p2
            Assert.Equal((2, 0, 3), (byParent.SparseCount, byParent.FullCount, byParent.AllCount));
            Assert.Equal((2, 1, 3), (byPrecursor.SparseCount, byPrecursor.FullCount, byPrecursor.AllCount));
            // sets handed in by dictionary keep their ids, in the counter and at the caller
            var counter = new PrecursorBasedProfileIDCounter();
            counter.Add("A", "p0", true);
            counter.finishedRun(true);
            var all = new Dictionary<string, HashSet<string>> { { "B", new HashSet<string> { "p1", "p2" } } };
            // The dictionary form takes sets keyed by parent; the test checks that the caller's
            // set still holds both ids after the call.
            counter.Add(new Dictionary<string, HashSet<string>> { { "B", new HashSet<string> { "p1" } } }, all);
            counter.finishedRun(false);
            Assert.Equal(new[] { "p1", "p2" }, counter.All["B"].OrderBy(p => p));
            Assert.Equal(new[] { "p1", "p2" }, all["B"].OrderBy(p => p));
        }

        [Fact]
        public void ColorBlender_BlendsBetweenNeighbouringLandmarks()
        {
            // The expected value matches landmarks at 0, 0.5 and 1. At 0.75 the colour is halfway
            // from Lime (0,255,0) to Blue (0,0,255), and 127.5 rounds to 128.
            var blender = new ColorBlender(Color.Red, Color.Lime, Color.Blue);
            Assert.Equal(Color.FromArgb(255, 0, 128, 128).ToArgb(), blender.getColor(0.75).ToArgb());
            // A value far above the range clamps to the last landmark.
            Assert.Equal(Color.Blue.ToArgb(), blender.getColor(7).ToArgb());
            EnvironmentVariables.Drawing.AColorGradientGenerator gen = blender;
            Assert.Equal(Color.Red.ToArgb(), gen.getColor(gen.Min).ToArgb());
        }

        [Fact]
        public void DebugUtils_ReportsAStackOnlyTheFirstTime()
        {
            var seen = new List<bool>();
            // Both calls come from the same line, so they share one stack: the first is reported
            // as new (true) and the second is not (false).
            for (int i = 0; i < 2; i++) seen.Add(DebugUtils.monitorStack());
            Assert.Equal(new[] { true, false }, seen);
        }

        [Fact]
        public void BenchmarkDataCollector_DropsValuesBeforeInitialize_FillsMissingCells()
        {
            // A value added before Initialize is dropped, so row 1 later shows the fill text in
            // both columns.
            BenchmarkDataCollector.AddToBenchmarkReport(1, "a", 9);
            BenchmarkDataCollector.Initialize();
            // The row joins the values of the listed columns in order with the separator, filling
            // each missing cell with the given text.
            Assert.Equal("-\t-", BenchmarkDataCollector.GetBenchmarkReportRowData(1, "\t", "-", new[] { "a", "b" }));
            BenchmarkDataCollector.AddToBenchmarkReport(2, "b", 3);
            Assert.Equal("-\t3", BenchmarkDataCollector.GetBenchmarkReportRowData(2, "\t", "-", new[] { "a", "b" }));
        }

        /// <summary>
        /// M carries both a display name and an annotation; Plain has no attribute and falls back
        /// to its member name.
        /// </summary>
        enum Unit { [EnumPropertyDisplayName("Mass", "Da")] M, Plain }

        [Fact]
        public void EnumPropertyDisplayName_GivesNameAndAnnotation_FallsBackToMemberName()
        {
            Assert.Equal("Mass", EnumPropertyDisplayName.GetDisplayName(Unit.M));
            Assert.Equal("Da", EnumPropertyDisplayName.GetAnnotation(Unit.M));
            Assert.Equal("Plain", EnumPropertyDisplayName.GetDisplayName(Unit.Plain));
        }

        public class Node
        {
            /// <summary>
            /// Only OUTPUT is attached to a method here, so a SETTINGS lookup finds none and
            /// returns null.
            /// </summary>
            [ReflectionMethodId(ReflectionMethodKeys.OUTPUT)]
            public object Output() { return "out"; }
        }

        [Fact]
        public void ReflectionMethodId_CallsTheMethodMarkedWithTheKey()
        {
            Assert.Equal("out", ReflectionMethodId.getValue(new Node(), ReflectionMethodKeys.OUTPUT));
            Assert.Null(ReflectionMethodId.getValue(new Node(), ReflectionMethodKeys.SETTINGS));
        }

        [Fact]
        public void ExtensionMethods_CsvCellsRoundTrip_PeptideCase()
        {
            // ToCSVCell quotes a cell holding the separator or a quote, and ContextSplit gives
            // back the three original cells.
            string line = "a," + "x,\"y".ToCSVCell(',') + ",c";
            Assert.Equal(new[] { "a", "x,\"y", "c" }, line.ContextSplit(','));
            // An unclosed quote does not join the rest of the line; the split still happens at the
            // comma and the quote stays in the first cell.
            Assert.Equal(new[] { "\"a", "b" }, "\"a,b".ContextSplit(','));
            // Residues are uppercased while the modification in parentheses stays lowercase.
            Assert.Equal("AC(ox)D", "ac(ox)d".ToUpperPeptideSequence());
            var list = new List<int> { 1 };
            // Setting index 3 on a one-item list pads with default(int), giving 1, 0, 0, 5.
            list.SetIndex(3, 5);
            Assert.Equal(new[] { 1, 0, 0, 5 }, list);
        }

        [Fact]
        public void LongBitArray_SizedWithInitValue_SetsEveryBit_AndIncrementCarries()
        {
            // Every one of the 100 bits starts true, including the last index, 99.
            var bits = new LongBitArray(100, true);
            Assert.True(bits[99]);
            var counter = new LongBitArray(64, true);
            // With all 64 bits set, the carry clears bit 63 and sets bit 64, one past the starting
            // size.
            counter.Increment();
            Assert.False(counter[63]);
            Assert.True(counter[64]);
        }

        [Fact]
        public void TriStateBool_ParsesNullableBool_OrdersTrueUnknownFalse()
        {
            // A null nullable bool parses to UNKNOWN.
            Assert.Equal(TriStateBool.UNKNOWN, TriStateBoolMethods.Parse(null));
            var sorted = new List<TriStateBool> { TriStateBool.FALSE, TriStateBool.TRUE, TriStateBool.UNKNOWN };
            // The comparer puts TRUE first, then UNKNOWN, then FALSE; string.Join writes the enum
            // names.
            sorted.Sort(new TriStateTrueUnknownFalseOrder());
            Assert.Equal("TRUE,UNKNOWN,FALSE", string.Join(",", sorted));
        }

        /// <summary>
        /// Send exposes the protected NotifyObservers, and Subscribes counts calls to onSubscribe.
        /// </summary>
        class Observable : AbstractObservable<string>
        {
            public int Subscribes;
            protected override void onSubscribe() { Subscribes++; }
            public override void Dispose() { }
            public void Send(string m) { NotifyObservers(m); }
        }

        /// <summary>
        /// Then runs after a value is recorded, which lets an observer unsubscribe during a
        /// notification.
        /// </summary>
        class Observer : IObserver<string>
        {
            public List<string> Got = new List<string>();
            public Action Then;
            public void OnNext(string v) { Got.Add(v); Then?.Invoke(); }
            public void OnError(Exception e) { }
            public void OnCompleted() { }
        }

        [Fact]
        public void AbstractObservable_NotifiesSubscribedObserversOnly()
        {
            var o = new Observable();
            var a = new Observer();
            // Subscribe returns the observable itself.
            Assert.Same(o, o.Subscribe(a));
            o.Send("1");
            o.Unsubscribe(a);
            o.Send("2");
            Assert.Equal(new[] { "1" }, a.Got);
            // One subscription causes exactly one onSubscribe call.
            Assert.Equal(1, o.Subscribes);
            // observers that leave inside OnNext: every one is still told
            var b = new Observer();
            var c = new Observer();
            b.Then = () => o.Unsubscribe(b);
            c.Then = () => o.Unsubscribe(c);
            o.Subscribe(b);
            o.Subscribe(c);
            // Both b and c leave during "3". c must still receive it after b left mid-loop, and
            // neither receives "4".
            o.Send("3");
            o.Send("4");
            Assert.Equal(new[] { "3" }, b.Got);
            Assert.Equal(new[] { "3" }, c.Got);
        }

        [Serializable]
        public class StoredBase { public int Kept { get; set; } }

        /// <summary>
        /// Kept is an auto-property of the base class, Number a public field and Text an
        /// auto-property, so three kinds of member are restored.
        /// </summary>
        [Serializable]
        public class Stored : StoredBase { public int Number; public string Text { get; set; } }

        [Fact]
        public void ObfuscationFieldSurrogateSelector_RestoresFieldsByName()
        {
            var ms = new MemoryStream();
            // Written with a plain formatter and read back with the surrogate selector installed.
            new BinaryFormatter().Serialize(ms, new Stored { Number = 7, Text = "t", Kept = 5 });
            ms.Position = 0;
            var back = (Stored)new BinaryFormatter { SurrogateSelector = new ObfuscationFieldSurrogateSelector() }.Deserialize(ms);
            Assert.Equal((7, "t", 5), (back.Number, back.Text, back.Kept)); // Kept's field is private to the base class
        }

        /// <summary>
        /// Binds in the runner's own domain, which has an entry assembly as the program's has; the
        /// domain the tests run in has none.
        /// </summary>
        public class BindChangerProbe : MarshalByRefObject
        {
            /// <summary>
            /// Returns the bound type's full name rather than the Type, so the answer comes back
            /// from the other domain as a string.
            /// </summary>
            public string Bind(string assemblyName, string typeName)
            {
                return new BindChanger(typeof(EnvironmentVariablesTests)).BindToType(assemblyName, typeName).FullName;
            }
        }

        [Fact]
        public void BindChanger_FallsBackToOtherAssemblies_AndToTheShortName()
        {
            // AppDomain's non-public static DefaultDomain property gives the program's main
            // domain, which differs from the domain the test runner uses.
            var main = (AppDomain)typeof(AppDomain).GetProperty("DefaultDomain", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Creates the probe in that domain from this test assembly's file and returns a proxy;
            // each Bind call then runs there.
            var binder = (BindChangerProbe)main.CreateInstanceFromAndUnwrap(typeof(BindChangerProbe).Assembly.Location, typeof(BindChangerProbe).FullName);
            // "Gone.Assembly" cannot be loaded, so the three binds rest on the fallbacks. The
            // first gives the name of a global type, the second a namespace that does not exist,
            // and the third a bare short name.
            Assert.Equal(typeof(BindChangerShortNameTarget).FullName, binder.Bind("Gone.Assembly", "BindChangerShortNameTarget"));
            Assert.Equal(typeof(Tests.EnvTypes.ShortNameOnlyTarget).FullName, binder.Bind("Gone.Assembly", "Old.Place.ShortNameOnlyTarget"));
            Assert.Equal(typeof(Tests.EnvTypes.ShortNameOnlyTarget).FullName, binder.Bind("Gone.Assembly", "ShortNameOnlyTarget"));
            // here, with no entry assembly, the later fallbacks still run
            Assert.Equal(typeof(Tests.EnvTypes.ShortNameOnlyTarget), new BindChanger(null).BindToType("Gone.Assembly", "Old.Place.ShortNameOnlyTarget"));
        }
    }
}
