/*
 * Delegate types for histogram processing events, each receiving the sender and its own argument
 * type.
 */
namespace ChartLib.Elements.Histograms
{
    public delegate void ChartsFinalizingEventHandler(object sender, ChartsFinalizingArgs e);

    public delegate void HistogramChartPostProcessHandler(object sender, HistogramChartPostProcessEventArgs e);

    public delegate void HistogramEntryProcessedHandler(object sender, HistogramEntryProcessedEventArgs e);

}
