using System;
using System.Collections.Generic;
using System.Linq;

namespace TELVOTROStatistics.Stats
{
    /// <summary>
    /// Descriptive statistics on lists of numbers.
    /// </summary>
    public static class Stats
    {
        /// <summary>
        /// Middle value of the sorted values, the mean of the two middle ones for an even count. The
        /// list itself is left unsorted.
        /// </summary>
        public static double median(List<double> values)
        {
            List<double> sorted = new List<double>(values);
            sorted.Sort();
            int n = sorted.Count;
            return n % 2 == 1 ? sorted[n / 2] : (sorted[n / 2 - 1] + sorted[n / 2]) / 2;
        }

        /// <summary>
        /// Arithmetic mean. ignoreNaN leaves NaN values out; otherwise a NaN carries into the
        /// result. NaN for no values.
        /// </summary>
        public static double average(this IEnumerable<double> values, bool ignoreNaN = false)
        {
            double sum = 0;
            int count = 0;
            foreach (double v in values)
            {
                if (!ignoreNaN || !double.IsNaN(v))
                {
                    sum += v;
                    count++;
                }
            }
            return count == 0 ? double.NaN : sum / count;
        }

        /// <summary>
        /// The p-quantile (0..1) of an ascending sorted list, interpolated linearly between the
        /// two neighbouring values: position p·(n-1).
        /// </summary>
        public static double quantile(List<double> sortedValues, double p)
        {
            double pos = p * (sortedValues.Count - 1);
            int lower = (int)Math.Floor(pos);
            int upper = Math.Min(lower + 1, sortedValues.Count - 1);
            return sortedValues[lower] + (pos - lower) * (sortedValues[upper] - sortedValues[lower]);
        }

        public static float euclidianDistance(float[] a, float[] b)
        {
            double sum = 0;
            for (int i = 0; i < a.Length; i++)
            {
                sum += (a[i] - b[i]) * (double)(a[i] - b[i]);
            }
            return (float)Math.Sqrt(sum);
        }
    }
}
