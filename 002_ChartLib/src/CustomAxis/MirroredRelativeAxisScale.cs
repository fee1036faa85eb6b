using System;

namespace ChartLib.CustomAxis
{
    /// <summary>
    /// A Class for scaling a ZedGraph-Axis such that the relative values are mapped back onto
    /// the maximum of the positive and the negative side respectively.
    /// Both sides are displayed without a sign.
    /// </summary>
    public class MirroredRelativeAxisScale : ICustomAxisScale
    {
        private float maxPositive;

        private float maxNegative;

        private bool inPercent;
        /// <summary>
        /// Both maxima are the values that a relative reading of 1, or 100 when inPercent is true,
        /// maps back to.
        /// </summary>
        public MirroredRelativeAxisScale(float maxPositive, float maxNegative, bool inPercent)
        {
            this.maxNegative = maxNegative;
            this.maxPositive = maxPositive;
            this.inPercent = inPercent;
        }

        public string getScaleValue(double originalValue, bool isScaleFormatEvent)
        {

            double result = calculateScaledValue(originalValue);

            if(result<10000){
                return result.ToString("F1");
            }
            else{
                return result.ToString("G2");
            }

        }



        /// <summary>
        /// Scales by the maximum for the side, e.g. inPercent with maxPositive 200 turns 50 into
        /// 100, and -50 with maxNegative 80 into 40; zero stays 0.
        /// </summary>
        public double calculateScaledValue(double originalValue)
        {
            double result = originalValue;

            if (originalValue < 0)
            {
                result = Math.Abs(originalValue) / (this.inPercent?100:1) * maxNegative;
            }
            else if (originalValue > 0)
            {
                result = Math.Abs(originalValue) / (this.inPercent?100:1) * maxPositive;
            }

            return result;
        }

        public float MaxPositive
        {
            get
            {
                return this.maxPositive;
            }
        }

        public float MaxNegative
        {
            get
            {
                return this.maxNegative;
            }
        }
    }
}
