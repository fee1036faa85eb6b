/*
 * Specializes the generic chart plottable for line charts. Each new LineChartPanel shows lone data
 * points, takes optional custom X and Y axis scales from overridable hooks, and passes through a
 * selection-handler hook. After processData, a subclass can report a selection range through
 * getSelection; only then is the range applied, along with whether it is shown and whether it can
 * be moved by hand.
 */
using ChartLib.Elements;

using ZedGraph;

namespace ChartLib.PlottingFramework
{
    public abstract class ALineChartPlottable : ABGSGenericChargPlottable<LineChartPanel>
    {
        public ALineChartPlottable(ASoftwareContext softwareContext) : base(softwareContext)
        {
        }

        public ALineChartPlottable(string title, string xLabel, string yLabel,
            ASoftwareContext softwareContext) : base(title, xLabel, yLabel, softwareContext)
        {
        }

        ////
        // Implemented abstracts:
        ////
        protected override LineChartPanel doGetNewChartInstance()
        {
            // The scale hooks return null by default, leaving the panel's own axis formatting in
            // place.
            LineChartPanel ret = new LineChartPanel(OneDataPointBehavior.ShowPoint);
            ret.CustomYAxisScale = getCustomYScale();
            ret.CustomXAxisScale = getCustomXScale();

            initSelectionChangeHandler(ret);
            return ret;
        }

        protected override void customeStuffAfterProcessData(Telerik.WinControls.UI.RadTreeNode node)
        {
            float x = 0f;
            float width = 0f;
            // x and width start at 0 and are only meaningful when the override returns true. The
            // base version returns false, so no selection is applied.
            if (getSelection(ref x, ref width))
            {
                chart.setSelection(x, width);
                chart.ShowSelection = showSelectionBoundaries();
                chart.AllowManualSelection(allowManualChangeOfSelectionBoundaries());
            }
        }

        protected virtual bool showSelectionBoundaries()
        {
            return true;
        }
        protected virtual bool allowManualChangeOfSelectionBoundaries()
        {
            return true;
        }

        protected override void clearChart()
        {
            chart.clear();
        }

        /// <summary>
        /// Init selection change handler of the chart
        /// </summary>
        /// <param name="chart"></param>
        protected virtual void initSelectionChangeHandler(LineChartPanel chart)
        {

        }

        ////
        // virtual methods:
        ////
        protected virtual bool getSelection(ref float x, ref float width)
        {
            // Overrides fill x and width with the selection start and extent, and return true to
            // have them applied.
            return false;
        }

        protected virtual ICustomAxisScale getCustomYScale()
        {
            return null;
        }
        protected virtual ICustomAxisScale getCustomXScale()
        {
            return null;
        }
    }
}
