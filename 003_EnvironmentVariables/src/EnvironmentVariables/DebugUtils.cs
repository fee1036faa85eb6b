using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Linq;
using System.Text;

namespace EnvironmentVariables {
    /// <summary>
    /// Collects distinct call stacks in a process-wide set so that they can be written to a text
    /// file later.
    /// </summary>
    public class DebugUtils {

		/// <summary>
		/// Monitor stack by adding monitoring results into a HashSetString. At the end of the session, run exportStackMonitor to write the collected stacks into a text file. 
		/// </summary>
		/// <returns>True if current stack is unique, false if it already exists</returns>
		public static bool monitorStack() {
            int oldCount;
            int newCount;
            // The lock makes the count check and the Add one step, so concurrent callers cannot
            // both report the same stack as new.
            lock (uniqueStacks) {
                oldCount = uniqueStacks.Count;
                uniqueStacks.Add(PrintCurrentStack());
                newCount = uniqueStacks.Count;
            }
            // The set grows only when the stack was not already present, so a larger count means
            // this stack is new.
            return newCount > oldCount;
        }

        /// <summary>
        /// Print current stack
        /// </summary>
        /// <returns></returns>
        static public string PrintCurrentStack() {
            // remove the first n lines from the stack trace - they are this functions itself
            string[] lines = Environment.StackTrace.Split(new[] { '\n' });
            StringBuilder sb = new StringBuilder();
            // Skips the first two lines, which are the Environment.StackTrace frame and this
            // method. It keeps at most 13 frames (indices 2 to 14), so stacks that differ only
            // deeper down count as one.
            for (int i = 2; i < Math.Min(15, lines.Length); i++) {
                sb.Append(lines[i] + "\n");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Write the unqiue callstacks to a file (default: uniqueStacks.txt)
        /// </summary>
        public static void exportStackMonitor(String dest = null) {
            // A relative default path resolves against the current working directory.
            dest = dest == null ? "uniqueStacks.txt" : dest;
            // Nothing is written, and no file is created, when no stack has been collected.
            if (uniqueStacks.Count > 0) {
                Console.WriteLine("Exporting Stack-Monitor: " + dest);
                using (StreamWriter writer = new StreamWriter(dest)) {
                    // Holds the lock used by monitorStack, so the set cannot change while it is read.
                    lock (uniqueStacks) {
                        foreach (var element in uniqueStacks) {
                            writer.WriteLine(element);
                        }
                    }
                }
                Thread.Sleep(3000);
            }
        }

        private static HashSet<string> uniqueStacks = new HashSet<string>();
    }
}
