using System;

namespace ChartLib.CustomAxis
{
    /// <summary>
    /// A Class for scaling a ZedGraph-Axis such that the actual numbers (in absolute values) are displayed.
    /// That is, both the positive and negative axis will display their values without a sign.
    /// </summary>
    public class MirroredAbsoluteAxesScale : ICustomAxisScale
    {
        #region ICustomAxisScale Members

        /// <summary>
        /// Strips the sign; below 10000 one decimal is shown, e.g. -2.345 shows as "2.3", larger
        /// values two significant digits.
        /// </summary>
        public string getScaleValue(double originalValue, bool isScaleFormatEvent)
        {
            double result = Math.Abs(originalValue);
            
            if(result< 10000){
            return result.ToString("F1"); 
            }
            else{

                return result.ToString("G2");
            }
            
        }

        #endregion
    }
}
