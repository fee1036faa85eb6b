/*
 * Turns an axis value into its label text, as the bar plot scale does.
 */
namespace ChartLib
{
    public interface ICustomAxisScale
    {
        string getScaleValue(double originalValue, bool isScaleFormatEvent);
    }
}
