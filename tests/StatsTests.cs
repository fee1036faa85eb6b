/*
 * Xunit facts that check the statistics helpers against small inputs whose results can be worked
 * by hand. They cover the median, the average with and without NaN values, Euclidean distance,
 * least-squares and Theil-Sen regression, the sign of skewness, sorting a two-row array by one
 * row, and the inclusive between test.
 */
using System;
using System.Collections.Generic;
using CustomDataStructures;
using TELVOTROStatistics.Stats;
using Xunit;

namespace Tests
{
    public class StatsTests
    {
        [Fact]
        public void Median_OddAndEvenCounts_LeavesListUnsorted()
        {
            var odd = new List<double> { 3, 1, 2 };
            // Sorted, {3, 1, 2} is 1, 2, 3, so the middle value is 2.
            Assert.Equal(2, Stats.median(odd));
            // With an even count the median is the mean of the two middle values: 1, 2, 3, 4 gives
            // (2 + 3) / 2 = 2.5.
            Assert.Equal(2.5, Stats.median(new List<double> { 4, 1, 3, 2 }));
            // The caller's list must keep its original order after median has been called.
            Assert.Equal(new double[] { 3, 1, 2 }, odd);
        }

        [Fact]
        public void Average_IgnoresNaNOnlyWhenAsked_AlsoAsListExtension()
        {
            // When NaN is skipped the result is (1 + 3) / 2 = 2. When it is not skipped, the NaN
            // carries into the result.
            Assert.Equal(2, Stats.average(new[] { 1, double.NaN, 3 }, true));
            Assert.True(double.IsNaN(Stats.average(new[] { 1, double.NaN, 3 }, false)));
            Assert.Equal(1.5, new List<double> { 1, 2 }.average());
            // sqrt(3² + 4²) = 5.
            Assert.Equal(5f, Stats.euclidianDistance(new float[] { 0, 0 }, new float[] { 3, 4 }));
        }

        [Fact]
        public void LinearRegression_IsTheLeastSquaresLine()
        {
            // hand computed: slope = 4.5 / 5 = 0.9, intercept = 1.25 - 0.9 * 1.5 = -0.1
            var reg = new LinearRegression(new double[] { 0, 1, 2, 3 }, new double[] { 0, 1, 1, 3 });
            // 0.9 * 10 - 0.1 = 8.9. The comparison uses 10 decimal places to allow for
            // floating-point error.
            Assert.Equal(8.9, reg.predict(10), 10);
            Assert.Equal(new double[] { 0, 1, 1, 3 }, reg.getYValues());
            // A negative intercept prints as "- 0.1", not "+ -0.1".
            Assert.Equal("y = 0.9x - 0.1", reg.ToString());
        }

        [Fact]
        public void TheilSen_IgnoresOneOutlier_LeastSquaresDoesNot()
        {
            double[] x = { 0, 1, 2, 3, 4 }, y = { 1, 3, 5, 7, 100 };
            var robust = new TheilSenRegression(x, y);
            // With the standard median-of-slopes estimator, six of the ten pairwise slopes are 2,
            // so the median slope is 2. The median of y - 2x over {1, 1, 1, 1, 92} is 1, which
            // gives 2 * 10 + 1 = 21.
            Assert.Equal(21, robust.predict(10), 10);
            // Least squares is pulled toward the outlier at 100, so its prediction misses 21.
            Assert.NotEqual(21, new LinearRegression(x, y).predict(10), 3);
            // Three collinear points fit exactly, so R² is 1.
            Assert.Equal(1, new TheilSenRegression(new double[] { 0, 1, 2 }, new double[] { 1, 3, 5 }).getRSquared(), 10);
        }

        [Fact]
        public void Skewness_SignFollowsTheLongTail()
        {
            // A long tail to the right gives positive skewness. The mirrored data gives negative
            // skewness.
            Assert.True(new ExtendedNormalDistribution(new double[] { 1, 1, 1, 10 }).getSkewness() > 0);
            Assert.True(new ExtendedNormalDistribution(new double[] { -1, -1, -1, -10 }).getSkewness() < 0);
        }

        [Fact]
        public void Sort2D_KeepsColumnsTogether_BetweenIncludesBounds()
        {
            // To2DArray stacks the two arrays as rows. Sort2D(0) orders the columns by row 0, so
            // each value in the second row stays under its partner.
            var arr = new double[] { 3, 1, 2 }.To2DArray(new double[] { 30, 10, 20 }).Sort2D(0);
            Assert.Equal(new double[,] { { 1, 2, 3 }, { 10, 20, 30 } }, arr);
            // Both bounds count as inside.
            Assert.True(1.0.between(-1.0, 1.0));
            Assert.False(1.5.between(-1.0, 1.0));
        }
    }
}
