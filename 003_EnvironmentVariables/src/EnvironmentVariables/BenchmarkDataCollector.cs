/*
 * Collects benchmark numbers in one process-wide table and prints a row of it as separated text;
 * rows are keyed by a source ID and cells by column name. Reporting is off until Initialize
 * creates the single instance, and nothing turns it off again. While it is off, values are dropped
 * and every row reads as all empty cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EnvironmentVariables
{
    public class BenchmarkDataCollector
    {
        /// <summary>
        /// Null means reporting is off; Initialize sets it once, and later calls keep the same
        /// table.
        /// </summary>
        private static BenchmarkDataCollector instance;

        private class BenchmarkRowEntry
        {
            private Dictionary<string, double> columnValues = new Dictionary<string, double>();

            public void AddValue(string columnName, double value)
            {
                // A second value for the same column replaces the first.
                columnValues[columnName] = value;
            }

            public string getValue(string columnName, string emptyValue)
            {
                string result = emptyValue;
                double value;
                if (columnValues.TryGetValue(columnName, out value)){
                    // Formatted with the current culture's default double format.
                    result =value+"";
                }

                return result;
            }
        }

        private Dictionary<long, BenchmarkRowEntry> benchmarkData = new Dictionary<long, BenchmarkRowEntry>();

        private BenchmarkDataCollector()
        {

        }

        public static void Initialize()
        {
            if (instance == null)
            {
                instance = new BenchmarkDataCollector();
            }
        }

        public static bool IsBenchmarkReportingEnabled
        {
            get
            {
                return instance != null;
            }
        }

        private void addToBenchmarkReport(long sourceID, string benchmarkColumn, double value)
        {
            BenchmarkRowEntry entry=null;
            if (!benchmarkData.TryGetValue(sourceID, out entry)){
                entry = new BenchmarkRowEntry();
                benchmarkData[sourceID] = entry;
            }
            entry.AddValue(benchmarkColumn, value);
        }

        public static void AddToBenchmarkReport(long sourceID, string benchmarkColumn, double value)
        {
            if (IsBenchmarkReportingEnabled)
            {
                instance.addToBenchmarkReport(sourceID, benchmarkColumn, value);
            }
        }

        /// <summary>
        /// Cells follow the order of columns, with emptyValue for missing ones. Columns {"a","b"}
        /// with ";" and "-", and only a = 1.5 stored, give "1.5;-". An unknown sourceID gives the
        /// all-empty row.
        /// </summary>
        private string betBenchmarkReportRowData(long sourceID, string seperator, string emptyValue, string[] columns)
        {
            BenchmarkRowEntry entry = null;

            if (benchmarkData.TryGetValue(sourceID, out entry))
            {
                StringBuilder sb = new StringBuilder();
                string currentSeperator = "";
                foreach (string col in columns)
                {
                    sb.Append(currentSeperator+entry.getValue(col, emptyValue));
                    currentSeperator = seperator;
                }
                return sb.ToString();
            }
            else
            {
                return getEmpty(seperator, columns, emptyValue);
            }
        }

        /// <summary>
        /// One emptyValue per column, joined by the separator: three columns with "-" give "-;-;-",
        /// and no columns give "".
        /// </summary>
        private static String getEmpty(string seperator, string[] columns, string emptyValue)
        {
            StringBuilder sb = new StringBuilder();
            string currentSeperator = "";
            for (int x = 0; x < columns.Length; x++)
            {
                sb.Append(currentSeperator + emptyValue);
                currentSeperator = seperator;
            }
            return sb.ToString();
        }

        public static string GetBenchmarkReportRowData(long sourceID, string seperator, string emptyValue, string[] columns)
        {
            if (IsBenchmarkReportingEnabled)
            {
                return instance.betBenchmarkReportRowData(sourceID, seperator, emptyValue, columns);
            }
            else
            {
                return getEmpty(seperator, columns, emptyValue);
            }
        }

    }
}
