/*
 * Three named options for handling a single data point.
 */
namespace ChartLib.Elements
{
    public enum OneDataPointBehavior
    {
        ShowPoint, ShowBar, AddExtremeNeutralPoints
    }
}
