/*
 * Holds the statistics of one box in a box plot at horizontal position x. The statistics either
 * come straight from the caller (median, quartiles, min and max) or are computed from raw values.
 * For raw values, init sorts a copy, reads the quartiles by index, averages the values, and splits
 * off outliers beyond the 1.5 times IQR fences, with whiskers kept inside them. Every accessor
 * takes a log flag: most return the log10 of the stored linear value, the whisker getters map
 * non-positive values to 0, and Mean returns an average of logs computed up front. A null float
 * array or fewer than two values marks the entry invalid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using TELVOTROStatistics.Stats;
using EnvironmentVariables;

namespace ChartLib.Elements.BoxPlot
{
    public class SimpleBoxPlotDataEntry
    {
        private double median = 0;
        private double q1 = 0;
        private double q3 = 0;

        private double max = 0;
        private double min = 0;
        /// <summary>
        /// Stays NaN unless init runs, so entries built from summary statistics report no mean.
        /// </summary>
        private double mean = double.NaN;
        private double meanOfLogs = double.NaN;

        private double[] maxValues = null;
        private double[] minValues = null;

        /// <summary>
        /// Set by init to the most extreme data point that lies strictly inside the fence and
        /// beyond the quartile, or to the quartile itself when no such point exists.
        /// </summary>
        private double lowerWhiskers;

        private double upperWhiskers;

        public readonly string Label;
        public readonly string Comment;

        public bool IsValid
        {
            get
            {
                return this.isValid;
            }
        }

        /// <summary>
        /// Horizontal position of the box; the panel sorts entries by it.
        /// </summary>
        public double x;

        public double IQR(bool useLogScale)
        {
            return this.Q3(useLogScale) - this.Q1(useLogScale);
        }


        private bool isValid = true;


        private SimpleBoxPlotDataEntry(double x, string label, string comment, Color? boxBorderColor, Color? boxFillColor = null)
        {
            this.x = x;
            this.Label = label;
            this.Comment = comment;

            this.BoxBorderColor = boxBorderColor ?? Color.Black;
            this.BoxFillColor = boxFillColor ?? Color.White;
        }
       
        /// <summary>
        /// Takes the summary statistics as given and does not run init, so the mean stays NaN and
        /// the outlier getters return null.
        /// </summary>
        public SimpleBoxPlotDataEntry(double x, double median, double q1, double q3, string label, double min, double max, string comment = "", Color? boxColor = null, Color? boxFillColor = null)
            : this(x, label, comment, boxColor, boxFillColor)
        {
            this.median = median;
            this.q1 = q1;
            this.q3 = q3;
            
            this.Label = label;

            this.min = min;
            this.max = max;
        }

        public SimpleBoxPlotDataEntry(double x, float[] values, string label, string comment = "", Color? boxBorderColor = null, Color? boxFillColor = null)
            : this(x, label, comment, boxBorderColor, boxFillColor)
        {
            if (values != null)
            {
                double[] vals = new double[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    vals[i] = values[i];
                }

                this.init(vals);
            }
            else
            {
                this.isValid = false;
            }
        }


        public SimpleBoxPlotDataEntry(double x, double[] values, string label, string comment = "", Color? boxBorderColor = null, Color? boxFillColor = null)
            : this(x, label, comment, boxBorderColor, boxFillColor)
        {
            this.init(values);
        }

        private void init(double[] values)
        {
            // A single value counts as invalid too, and the panel drops invalid entries.
            isValid = values.Length > 1;

            if (isValid)
            {
                double[] vals = new double[values.Length];
                // BlockCopy counts bytes, hence the length times sizeof(double); the copy keeps
                // Array.Sort from reordering the caller's array.
                Buffer.BlockCopy(values, 0, vals, 0, vals.Length * sizeof(double));


                Array.Sort(vals);

                min = vals[0];
                max = vals[vals.Length - 1];
                // Quartiles are read at the truncated index n times p, with no interpolation.
                // Example: sorted [1, 2, 3, 4, 100] gives q1 = vals[1] = 2, median = vals[2] = 3
                // and q3 = vals[3] = 4.
                q1 = vals[(int)(vals.Length * 0.25)];
                q3 = vals[(int)(vals.Length * 0.75)];
                median = vals[(int)(vals.Length * 0.50)];
                mean = Stats.average(values, false);
                // Only positive values enter the log mean, since log10 of zero or a negative
                // number is not finite.
                meanOfLogs = Stats.average(values.Where(x => x > 0).Select(x => Math.Log10(x)), false);


                List<double> maxVals = new List<double>();
                List<double> minVals = new List<double>();

                // Continuing the example, an IQR of 2 puts the fences at 4 + 3 = 7 and 2 - 3 = -1,
                // so 100 becomes an upper outlier.
                double upperBound = (q3 + (this.IQR(false) * 1.5));
                double lowerBound = (q1 - (this.IQR(false) * 1.5));

                // The whiskers start at the quartiles and only move outward in initWhiskers. In
                // the example no value lies between 4 and 7, so the upper whisker stays 4, while
                // the lower one becomes 1.
                lowerWhiskers = q1;
                upperWhiskers = q3;
                for (int i = 0; i < vals.Length; i++)
                {
                    if (vals[i] > upperBound)
                        maxVals.Add(vals[i]);
                    else if (vals[i] < lowerBound)
                        minVals.Add(vals[i]);
                }

                this.initWhiskers(vals, lowerBound, upperBound, q1, q3);

                this.maxValues = maxVals.ToArray();
                this.minValues = minVals.ToArray();
            }
        }

        private void initWhiskers(double[] data, double lowerBound, double upperBound, double q1, double q3)
        {
           
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] > lowerBound && data[i] < q1)
                {
                    lowerWhiskers = Math.Min(data[i], lowerWhiskers);
                }

                if (data[i] < upperBound && data[i] > q3)
                {
                    this.upperWhiskers = Math.Max(data[i], this.upperWhiskers);
                }
            }
        }

        public double[] getMaxValues(bool logScale=false)
        {
            // With the log flag, the fence is recomputed in linear terms and then taken to log10,
            // so the outliers are compared on the same scale; the result is a new array of logs.
            // Without the flag, the stored array itself is returned.
            if (logScale && maxValues != null)
            {
                double upperBound = (this.Q3(false) + (this.IQR(false) * 1.5));
                if (logScale)
                    upperBound = Math.Log10(upperBound);

                List<double> maxVals = new List<double>();

                for (int i = 0; i < maxValues.Length; i++)
                {
                    // An outlier at or below zero has a log of -Infinity or NaN, which never
                    // passes this test, so it is dropped.
                    if (Math.Log10(maxValues[i]) > upperBound)
                    {
                        maxVals.Add(Math.Log10(maxValues[i]));
                    }
                }

                return maxVals.ToArray();
            }
            return maxValues;
        }

        public double[] getMinValues(bool logScale = false)
        {
            if (logScale && minValues != null)
            {
                double lowerBound = (this.Q1(false) - (this.IQR(false) * 1.5));
                if (logScale)
                    lowerBound = Math.Log10(lowerBound);

                List<double> minVals = new List<double>();

                for (int i = 0; i < minValues.Length; i++)
                {
                    // When the linear lower fence is zero or below, its log is -Infinity or NaN
                    // and no value passes, so the log view shows no low outliers.
                    if (Math.Log10(minValues[i]) < lowerBound)
                    {
                        minVals.Add(Math.Log10(minValues[i]));
                    }
                }

                return minVals.ToArray();
            }

            return minValues;
        }


        public double getLowerWhiskers(bool logScale=false)
        {
            if(logScale){
                // Non-positive whiskers map to 0 rather than to a non-finite log.
                if(lowerWhiskers<=0){
                    return 0;
                }else{
                    return Math.Log10(lowerWhiskers);
                }
            }else{
                return this.lowerWhiskers;
            }
        }

        public double getUpperWhiskers(bool logScale = false)
        {
            if (logScale)
            {
                if (upperWhiskers <= 0)
                {
                    return 0;
                }
                else
                {
                    return Math.Log10(upperWhiskers);
                }
            }
            else
            {
                return this.upperWhiskers;
            }
        }
        public double Median(bool logScale = false)
        {
            if (logScale)
            {
                return Math.Log10(median);
            }
            return median;
        }

        public double Mean(bool logScale=false)
        {
            // This is the average of the logs of the positive values, not the log of the mean: for
            // the values 1 and 100 it is 1, whereas log10 of their mean 50.5 is about 1.70.
            if (logScale)
                return meanOfLogs;
            
                return mean;
        }

        public double Q1(bool logScale = false)
        {

            if (logScale)
            {
                return Math.Log10(q1);
            }
            return q1;
        }

        public double Q3(bool logScale = false)
        {
            if (logScale)
            {
                return Math.Log10(q3);
            }
            return q3;
        }

        public double Min(bool logScale = false)
        {
            if (logScale)
            {
                return Math.Log10(min);
            }
            return min;
        }

        public double Max(bool logScale = false)
        {
            if (logScale)
            {
                return Math.Log10(max);
            }
            return max;
        }

        public Color BoxBorderColor { get; set; }
        public Color BoxFillColor { get; set; }
    }
}
