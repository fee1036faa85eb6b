/*
 * Each subclass turns a data array into a histogram bin count using one rule, and ToString shows
 * the subclass's name so a strategy object can be listed directly. The rules are Doane's
 * skewness-corrected count, Sturges' log count, a fixed count, Freedman-Diaconis, and an
 * interquartile rule clipped to 1.5 IQR fences. The data-driven rules derive the count from the
 * array length and, except Sturges, from quartiles or skewness.
 */
using TELVOTROStatistics.Stats;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ChartLib.Elements.Histograms {
  public abstract class AHistogramBinStrategy {

    /// <summary>
    /// Get strategy name
    /// </summary>
    /// <returns>Human readable name</returns>
    protected abstract string getName();

    /// <summary>
    /// Get perfect nr. of histogram bins
    /// </summary>
    /// <param name="allData">All values</param>
    /// <returns>appropriate number of histogram bins</returns>
    public abstract int getAppropriateBinNr(double[] allData);

    public override string ToString() {
      return getName();
    }

  }
  public class DoanesBinStrategy : AHistogramBinStrategy {

    public override int getAppropriateBinNr(double[] allData) {
      // ToArray hands the distribution a new copy, so the caller's array is not passed on
      // directly.
      double skewness = new ExtendedNormalDistribution(allData.ToArray()).getSkewness();
      double n = allData.Length;
      double sg1 = getSG1(n);
      // Rounds log2(n) + 1 + log2(1 + |g1|/sg1). For n = 100 and skewness 0 this gives 7.64, which
      // rounds to 8; with skewness 0.5 it gives 9.28, which rounds to 9.
      return (int)Math.Round(Math.Log(n, 2) + 1 + (Math.Log(1 + Math.Abs(skewness) / sg1, 2)));
    }

    private double getSG1(double n) {
      // For n = 100 this is sqrt(588 / 10403) ≈ 0.238. At n = 2 it is 0, so the skew term in the
      // caller divides by zero.
      return Math.Sqrt(6 * (n - 2) / ((n + 1) * (n + 3)));
    }

    protected override string getName() {
      return "Doane's Rule";
    }
  }
  public class SturgesBinStrategy : AHistogramBinStrategy {

    /// <summary>
    /// Uses ceil(log2 n) + 1. For example, n = 100 gives ceil(6.64) + 1 = 8. Empty input
    /// gives log of 0, which is negative infinity.
    /// </summary>
    public override int getAppropriateBinNr(double[] allData) {
      double n = allData.Length;
      return (int)(Math.Ceiling(Math.Log(n, 2)) + 1);
    }

    protected override string getName() {
      return "Sturges' Rule";
    }
  }
  public class FixedBinStrategy : AHistogramBinStrategy {
    private int bins = 120;
    public FixedBinStrategy(int bins) {
      this.bins = bins;
    }
    /// <summary>
    /// The data is never read, so any array gives the same count.
    /// </summary>
    public override int getAppropriateBinNr(double[] allData) {
      return bins;
    }
    protected override string getName() {
      return "Fixed";
    }
  }
  public class FreedmanDiaconisBinStrategy : AHistogramBinStrategy {

    public override int getAppropriateBinNr(double[] allData) {
      List<double> list = new List<double>(allData);
      // Min and max are read from the ends of this sorted copy, and the same sorted list goes to
      // the quantile calls.
      list.Sort();
      double min = list[0];
      double max = list[list.Count - 1];
      double range = max - min;
      double iqrMin = Stats.quantile(list, 0.25);
      double iqrMax = Stats.quantile(list, 0.75);
      double iqr = iqrMax - iqrMin;

      // Bin width is 2·IQR·n^(-1/3). For n = 1000 and IQR = 2 the width is 0.4, so a range of 10
      // gives ceil(25) = 25 bins.
      double width = 2 * iqr * Math.Pow(list.Count, -1d / 3);
      return (int)Math.Ceiling(range / width);
    }

    protected override string getName() {
      return "Freedman-Diaconis Rule";
    }
  }
  public class OMBQuantileHistogramBinStrategy : AHistogramBinStrategy {

    public override int getAppropriateBinNr(double[] allData) {
      List<double> list = new List<double>(allData);
      list.Sort();
      double iqrMin = Stats.quantile(list, 0.25);
      double iqrMax = Stats.quantile(list, 0.75);

      double iqr = iqrMax - iqrMin;

      // Tukey fences at 1.5 IQR beyond each quartile bound the span used for the range.
      double maxSearch = iqrMax + iqr * 1.5;
      double minSearch = iqrMin - iqr * 1.5;

      // The search starts at the quartiles, so the range is never narrower than the IQR.
      double minSearchIQR = iqrMin;
      double maxSearchIQR = iqrMax;
      // Finds the most extreme values that lie strictly inside the fences but outside the
      // quartiles; values beyond the fences are left out.
      for (int i = 0; i < allData.Length; i++) {
        if (allData[i] > minSearch && allData[i] < iqrMin) {
          minSearchIQR = Math.Min(allData[i], minSearchIQR);
          continue;
        }
        if (allData[i] < maxSearch && allData[i] > iqrMax) {
          maxSearchIQR = Math.Max(allData[i], maxSearchIQR);
          continue;
        }
      }

      double range = maxSearchIQR - minSearchIQR;
      // The width is half the Freedman-Diaconis width. With quartiles 10 and 20, n = 125 and
      // extremes inside the fences of 0 and 20, the range is 20, the width is 2 and the result is
      // 10 bins.
      double width = iqr * Math.Pow(list.Count, -1d / 3);
      return (int)Math.Ceiling(range / width);
    }

    protected override string getName() {
      return "OMB Quantile Rule";
    }
  }
}
