/*
 * Axis formatter that maps whole-number tick positions to entries of a string array; fractional or
 * out-of-range positions get an empty label. Labels may be shortened when formatting scale ticks.
 */
using EnvironmentVariables;
using System;

using ZedGraph;

namespace ChartLib
{
    public class StringCustomAxis : ICustomAxisScale
    {
        private string[] labels;
        private double EPS = 1E-9;

        private int autoTrim = -1;
        private VariableCutType cutType = VariableCutType.CUT_END;

        public StringCustomAxis(string[] labels, int autoTrim = -1, VariableCutType cutType = VariableCutType.CUT_END)
        {
            this.labels = labels;
            this.autoTrim = autoTrim;
            this.cutType = cutType;
        }

        public string getScaleValue(double index, bool isScaleFormatEvent)
        {
            string ret = "";
            // Only ticks within 1e-9 above a whole number match: 2.0000000001 gives labels[2], but
            // 1.9999999999 gives "" because it lies almost 1 above its floor.
            if (index >= 0 && index < labels.Length && Math.Abs(index - Math.Floor(index)) < EPS)
            {
                ret = labels[(int)index];
            }

            // Trimming applies only when autoTrim is positive and the call is a scale-format
            // event; empty labels are passed through as well.
            if (autoTrim > 0 & isScaleFormatEvent) ret = FileNameEngine.autoTrim(ret, autoTrim,cutType);

            return ret;
        }
    }
}
