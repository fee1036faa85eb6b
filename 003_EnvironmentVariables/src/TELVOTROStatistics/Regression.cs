using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TELVOTROStatistics.Stats
{
    /// <summary>
    /// A straight line y = slope·x + intercept fitted to sample points, which it keeps.
    /// </summary>
    public abstract class ARegression
    {
        protected double[] xValues, yValues;
        protected double slope, intercept;

        protected ARegression(double[] x, double[] y)
        {
            xValues = x;
            yValues = y;
        }

        public double predict(double x)
        {
            return slope * x + intercept;
        }

        public double[] getXValues()
        {
            return xValues;
        }

        public double[] getYValues()
        {
            return yValues;
        }

        /// <summary>
        /// Coefficient of determination of the line on the sample points: 1 - SSres/SStot.
        /// </summary>
        public double getRSquared()
        {
            double mean = yValues.Average(), ssRes = 0, ssTot = 0;
            for (int i = 0; i < yValues.Length; i++)
            {
                ssRes += Math.Pow(yValues[i] - predict(xValues[i]), 2);
                ssTot += Math.Pow(yValues[i] - mean, 2);
            }
            return 1 - ssRes / ssTot;
        }

        public override string ToString()
        {
            return "y = " + slope.ToString("0.####", CultureInfo.InvariantCulture) + "x " + (intercept < 0 ? "- " : "+ ")
                + Math.Abs(intercept).ToString("0.####", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Least-squares line.
    /// </summary>
    public class LinearRegression : ARegression
    {
        public LinearRegression(double[] x, double[] y) : base(x, y)
        {
            double mx = x.Average(), my = y.Average(), sxy = 0, sxx = 0;
            for (int i = 0; i < x.Length; i++)
            {
                sxy += (x[i] - mx) * (y[i] - my);
                sxx += (x[i] - mx) * (x[i] - mx);
            }
            slope = sxx == 0 ? 0 : sxy / sxx;
            intercept = my - slope * mx;
        }
    }

    /// <summary>
    /// Theil-Sen line: the slope is the median of the slopes between all pairs of points with
    /// different x, the intercept the median of y - slope·x. Robust against outliers.
    /// </summary>
    public class TheilSenRegression : ARegression
    {
        public TheilSenRegression(double[] x, double[] y) : base(x, y)
        {
            List<double> slopes = new List<double>();
            for (int i = 0; i < x.Length; i++)
            {
                for (int j = i + 1; j < x.Length; j++)
                {
                    if (x[i] != x[j])
                    {
                        slopes.Add((y[j] - y[i]) / (x[j] - x[i]));
                    }
                }
            }
            slope = slopes.Count == 0 ? 0 : Stats.median(slopes);
            intercept = Stats.median(x.Select((xi, i) => y[i] - slope * xi).ToList());
        }
    }
}
