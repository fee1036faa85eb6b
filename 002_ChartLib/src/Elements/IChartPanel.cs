/*
 * Contract for panels exposing axis bound setters and their ZedGraph GraphPane.
 */
using ZedGraph;
namespace ChartLib.Elements
{
    public interface IChartPanel
    {
        void setMaxX(double max);
        void setMaxY(double max);

        void setMinX(double min);
        void setMinY(double min);

        GraphPane getGraphPane();
    }

}
