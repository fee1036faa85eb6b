/*
 * Turns axis values into labels by exact lookup in a value-to-text map, and falls back to the
 * number's default text when no label matches; isScaleFormatEvent plays no part.
 */
using System.Collections.Generic;

namespace ChartLib.CustomAxis
{
    public class BarPlotCustomAxisScale : ICustomAxisScale
    {
        private Dictionary<double, string> axisLabelMap = new Dictionary<double, string>();

        public BarPlotCustomAxisScale(Dictionary<double, string> map)
        {
            // Entries are copied, so later changes to the caller's dictionary do not change the
            // labels.
            foreach (var item in map)
            {
                this.axisLabelMap[item.Key] = item.Value;
            }
        }

        #region ICustomAxisScale Members

        public string getScaleValue(double originalValue, bool isScaleFormatEvent)
        {
            string result = null;
            // The lookup needs exact double equality, so a tick at 2.0000001 gets no label from
            // key 2.
            if(!this.axisLabelMap.TryGetValue(originalValue, out result)){
                return originalValue.ToString();
            }else{
                return result;
            }

        }

        #endregion
    }
}
