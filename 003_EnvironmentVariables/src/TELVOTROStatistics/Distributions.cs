using System;
using System.Collections.Generic;
using System.Linq;

namespace TELVOTROStatistics.Stats
{
    /// <summary>
    /// Normal distribution estimated from sample values, with the moments beyond mean and
    /// standard deviation.
    /// </summary>
    public class ExtendedNormalDistribution
    {
        private double[] values;
        private double mean;

        public ExtendedNormalDistribution(double[] values)
        {
            this.values = values;
            mean = values.Average();
        }

        /// <summary>
        /// Sample skewness g1 = m3 / m2^1.5 (central moments): positive for a long right tail.
        /// </summary>
        public double getSkewness()
        {
            double m2 = values.Average(v => Math.Pow(v - mean, 2));
            double m3 = values.Average(v => Math.Pow(v - mean, 3));
            return m3 / Math.Pow(m2, 1.5);
        }
    }

    /// <summary>
    /// Gaussian kernel density estimate over sample values, bandwidth by Silverman's rule of thumb.
    /// </summary>
    public class KernelPValueEstimator
    {
        /// <summary>
        /// The estimated density at each of the given values (same order), integrating to 1.
        /// </summary>
        public double[] getDensity(double[] values)
        {
            int n = values.Length;
            double mean = values.Average();
            double sd = Math.Sqrt(values.Sum(v => (v - mean) * (v - mean)) / Math.Max(1, n - 1));
            double h = 1.06 * sd * Math.Pow(n, -0.2);
            if (h <= 0)
            {
                h = 1;
            }
            double norm = 1 / (n * h * Math.Sqrt(2 * Math.PI));
            double[] density = new double[n];
            for (int i = 0; i < n; i++)
            {
                double sum = 0;
                for (int j = 0; j < n; j++)
                {
                    double u = (values[i] - values[j]) / h;
                    sum += Math.Exp(-0.5 * u * u);
                }
                density[i] = sum * norm;
            }
            return density;
        }
    }
}
