/*
 * Delegate types for chart events, each taking the sender and an event-specific argument object;
 * HistogramBuiltHandler and SimpleHistogramBuiltHandler share HistogramBuiltEventArgs.
 */
namespace ChartLib.Elements
{
    public delegate void AxisChangedEventHandler(object sender, AxisChangedEventArgs e);

    public delegate void ChartSelectionChangedEventHandler(object sender, ChartSelectionChangedEventArgs e);

    public delegate void HistogramBuiltHandler(object sender, HistogramBuiltEventArgs e);

    public delegate void RequestImageExportHandler(object sender, RequestImageExportArgs e);

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public delegate void SimpleHistogramBuiltHandler(object sender, HistogramBuiltEventArgs e);
}
