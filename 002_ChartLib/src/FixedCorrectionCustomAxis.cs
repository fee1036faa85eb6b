/*
 * Axis label formatter that shifts each scale value by a fixed offset and prints it in general
 * ("G") format; correction 100 turns tick 5 into "105".
 */
using ZedGraph;

namespace ChartLib
{
    public class FixedCorrectionCustomAxis : ICustomAxisScale
    {
        private double correction;

        public FixedCorrectionCustomAxis(double correction)
        {
            this.correction = correction;
        }

        public string getScaleValue(double originalValue, bool isScaleFormatEvent)
        {
            originalValue += correction;
            return originalValue.ToString("G");
        }
    }
}
