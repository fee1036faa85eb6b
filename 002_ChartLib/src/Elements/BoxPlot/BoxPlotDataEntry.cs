/*
 * Summarizes one box-plot column. It either takes a precomputed median, Q1, Q3, min and max, or
 * sorts a copy of raw values and derives from them the quartiles, the mean, the mean of base-10
 * logs, the whiskers and the outliers. The 1.5×IQR fences are worked out once on the linear
 * values. The getters with a logScale flag then return Log10 of the stored figures, and the
 * outlier getters recompute the fences in log space to filter the stored outliers. Only the
 * raw-value path fills the mean, whiskers and outlier arrays; the precomputed path leaves the mean
 * NaN, the whiskers at zero and the outlier arrays null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using TELVOTROStatistics.Stats;

namespace ChartLib.Elements.BoxPlot
{
    /// <summary>
    /// This class represents the distribution for a single column in a box plot.  It can either be initialized
    /// with an array of values, or a median, Q1, and Q3, which would be pre-calculated.
    /// 
    /// </summary>
    public class BoxPlotDataEntry
    {


        //the distribution summary information
        private double median;
        private double q1;
        private double q3;
        private double max;
        private double min;
        private double[] maxValues;
        private double[] minValues;

        /// <summary>
        /// Whisker ends, seeded with Q1 and Q3 and pushed outward by initWhiskers to the farthest
        /// values still inside the fences.
        /// </summary>
        private double lowerWhiskers;
        private double upperWhiskers;




        public readonly String Label;
        public readonly String Comment;

        /// <summary>
        /// False only when the raw-value path got a null array or fewer than two values; the
        /// precomputed constructor always leaves it true.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return isValid;
            }
        }

        /// <summary>
        /// Q3 minus Q1 on the chosen scale; in log scale this is the difference of the logs, not
        /// the log of the linear IQR.
        /// </summary>
        public double IQR(bool useLogScale)
        {
            return Q3(useLogScale) - Q1(useLogScale);
        }



        /// <summary>
        /// Stays NaN unless init runs, and the panel skips drawing all mean markers if any entry's
        /// mean is NaN.
        /// </summary>
        private double mean = double.NaN;
        private double meanOfLogs = double.NaN;

        private bool isValid = true;
        /// <summary>
        /// Shared by the public constructors; a null border colour becomes black and a null fill
        /// becomes white.
        /// </summary>
        private BoxPlotDataEntry(string label, string comment, Color? boxBorderColor, Color? boxFillColor = null)
        {
            this.Label = label;
            this.Comment = comment;
            this.BoxBorderColor = boxBorderColor ?? Color.Black;
            this.BoxFillColor = boxFillColor ?? Color.White;
        }

        /// <summary>
        /// Initializes a BoxPloDataEntry object with the given median, q1 and q3.
        /// </summary>
        /// <param name="median"></param>
        /// <param name="q1"></param>
        /// <param name="q3"></param>
        public BoxPlotDataEntry(double median, double q1, double q3, string label, double min, double max, string comment = "",
            Color? boxColor = null, Color? boxFillColor = null)
            : this(label, comment, boxColor, boxFillColor)
        {
            this.median = median;
            this.q1 = q1;
            this.q3 = q3;
            this.Label = label;
            this.min = min;
            this.max = max;


        }

        /// <summary>
        /// Initializes a BOXPlotDataEntry with the distribution defined in the values array.
        /// 
        /// </summary>
        /// <param name="values"></param>
        public BoxPlotDataEntry(float[] values, string label, string comment = "", Color? boxBorderColor = null, Color? boxFillColor = null)
            : this(label, comment, boxBorderColor, boxFillColor)
        {
            // Floats are widened to doubles before the shared init; a null array marks the entry
            // invalid without touching the statistics.
            if (values != null)
            {
                double[] converted = new double[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    converted[i] = values[i];
                }
                init(converted);
            }
            else
            {
                isValid = false;
            }

        }


        /// <summary>
        /// Initializes a BOXPlotDataEntry with the distribution defined in the values array.
        /// 
        /// </summary>
        /// <param name="values"></param>
        public BoxPlotDataEntry(double[] values, string label, string comment = "", Color? boxBorderColor = null, Color? boxFillColor = null)
            : this(label, comment, boxBorderColor, boxFillColor)
        {
            init(values);

        }


        private void init(double[] values)
        {
            // At least two values are required; with a null array, one value or none the entry is
            // invalid and every statistic stays at its default.
            this.isValid = values != null && values.Length > 1;
            if (this.isValid)
            {
                // Buffer.BlockCopy counts bytes, hence the length times sizeof(double); sorting
                // the copy leaves the caller's array order intact.
                double[] sorted = new double[values.Length];
                //make a copy of the values so as not to reference the original
                Buffer.BlockCopy(values, 0, sorted, 0, sorted.Length * sizeof(double));

                //sort the values
                Array.Sort(sorted);


                /*************find upper and lower bounds*************/
                min = sorted[0];
                max = sorted[sorted.Length - 1];
                // Quartiles are picked by truncated index with no interpolation: for 10 values, Q1
                // = sorted[2], median = sorted[5] and Q3 = sorted[7] (7.5 truncated).
                q1 = sorted[(int)(sorted.Length * .25)];
                q3 = sorted[(int)(sorted.Length * .75)];
                median = sorted[(int)(sorted.Length * .5)];
                // Averages the unsorted input; the log mean averages Log10 of each value, so a
                // zero gives negative infinity and a negative value gives NaN.
                mean = Stats.average(values, false);
                meanOfLogs = Stats.average(values.Select(x => Math.Log10(x)), false);
                //calculate the fences
                List<double> tempMax = new List<double>();
                List<double> tempMin = new List<double>();



                // Fences lie 1.5 times the IQR beyond each quartile. With sorted values 1..9 and
                // 100, Q1 = 3, Q3 = 8 and IQR = 5, so the fences are -4.5 and 15.5 and only 100 is
                // an outlier.
                double upperBound = (q3 + IQR(false) * 1.5);
                double lowerBound = (q1 - IQR(false) * 1.5);

                lowerWhiskers = q1;
                upperWhiskers = q3;

                // Comparisons are strict, so a value lying exactly on a fence counts neither as an
                // outlier here nor as a whisker end in initWhiskers.
                for (int i = 0; i < sorted.Length; i++)
                {
                    if (sorted[i] > upperBound)
                    {
                        tempMax.Add(sorted[i]);
                    }
                    else if (sorted[i] < lowerBound)
                    {
                        tempMin.Add(sorted[i]);
                    }

                }


                // For the 1..9, 100 example this moves the whiskers from 3 and 8 out to 1 and 9.
                initWhiskers(sorted, lowerBound, upperBound, q1, q3);

                maxValues = tempMax.ToArray();
                minValues = tempMin.ToArray();

            }

        }


        /// <summary>
        /// Extends each whisker to the most extreme value strictly between its fence and its
        /// quartile; if no value lies there, the whisker stays at the quartile.
        /// </summary>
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
                    upperWhiskers = Math.Max(data[i], upperWhiskers);
                }

            }

        }


        /// <summary>
        /// Without logScale the stored linear outliers are returned as is, which is null for
        /// entries built from precomputed figures. With logScale the fence is rebuilt from
        /// log-scale Q3 and IQR, and only stored outliers whose log exceeds it are returned, in log
        /// form. A value that is an outlier only on the linear scale therefore drops out.
        /// </summary>
        public double[] getMaxValues(bool logScale = false)
        {
            if (!logScale || maxValues == null)
            {
                return maxValues;
            }

            double upperBound = (Q3(logScale) + IQR(logScale) * 1.5);
            List<double> transformed = new List<double>();
            for (int i = 0; i < maxValues.Length; i++)
            {
                if (Math.Log10(maxValues[i]) > upperBound)
                {
                    transformed.Add(Math.Log10(maxValues[i]));
                }
            }
            return transformed.ToArray();
        }

        /// <summary>
        /// Mirror of getMaxValues for the low side, using the log-scale Q1 minus 1.5 times the
        /// log-scale IQR.
        /// </summary>
        public double[] getMinValues(bool logScale = false)
        {
            if (!logScale || minValues == null)
            {
                return minValues;
            }
            double lowerBound = (Q1(logScale) - IQR(logScale) * 1.5);
            List<double> transformed = new List<double>();
            for (int i = 0; i < minValues.Length; i++)
            {
                if (Math.Log10(minValues[i]) < lowerBound)
                {
                    transformed.Add(Math.Log10(minValues[i]));
                }
            }
            return transformed.ToArray();
        }

        /// <summary>
        /// In log scale the stored whisker is transformed directly rather than recomputed from
        /// log-space fences.
        /// </summary>
        public double getLowerWhiskers(bool logScale = false)
        {


            if (logScale)
            {
                return Math.Log10(lowerWhiskers);
            }
            return lowerWhiskers;
        }

        public double getUpperWhiskers(bool logScale = false)
        {

            if (logScale)
            {
                return Math.Log10(upperWhiskers);
            }
            return upperWhiskers;
        }

        /// <summary>
        /// Like the other quartile and extreme getters, the log variant is Log10 of the stored
        /// linear value, so zero gives negative infinity and negatives give NaN.
        /// </summary>
        public double Median(bool logScale = false)
        {


            if (logScale)
            {
                return Math.Log10(median);
            }
            return median;
        }

        /// <summary>
        /// The log variant returns the mean of the logs computed in init, not Log10 of the linear
        /// mean.
        /// </summary>
        public double Mean(bool logScale = false)
        {
            if (logScale)
            {
                return meanOfLogs;
            }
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

        /// <summary>
        /// The panel uses this for the box outline and the median line; both colours can be changed
        /// after construction.
        /// </summary>
        public Color BoxBorderColor { get; set; }

        public Color BoxFillColor { get; set; }
    }
}
