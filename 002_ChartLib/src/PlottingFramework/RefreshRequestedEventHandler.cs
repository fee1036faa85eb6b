/*
 * Delegate for refresh requests, receiving the sender and RefreshRequestedEventArgs.
 */
namespace ChartLib.PlottingFramework
{
    public delegate void RefreshRequestedEventHandler(object sender, RefreshRequestedEventArgs e);
}
