/*
 * Plots a fitted regression as a black line sampled over a chosen X range, optionally with the
 * regression's own sample points in red. setRegression clears the chart, builds both data sets,
 * adds them and sets a default zoom around them. selectDataPoint then redraws with one highlighted
 * point first and re-adds the stored line and sample sets. The Title, XLabel and YLabel properties
 * pass through to the base panel's setters.
 */
using TELVOTROStatistics.Stats;
using GuiTemplates;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ZedGraph;

namespace ChartLib.Elements
{
    public class GenericRegressionLinePlot : LineChartPanel
    {

        protected DataSet regressionLinePlotData;
        protected DataSet[] pointsPlotData;

        /// <summary>
        /// ShowPoint and null go to the line panel base; the plot fills its parent.
        /// </summary>
        public GenericRegressionLinePlot() : base(OneDataPointBehavior.ShowPoint, null)
        {
            Dock = DockStyle.Fill;
        }

        public GenericRegressionLinePlot(ARegression reg, double xStart, double xEnd, double? step = null, bool showRegressionData = true) : this()
        {
            setRegression(reg, xStart, xEnd, step, showRegressionData);
        }

        /// <summary>
        /// Draws reg as a line from xStart to xEnd and stores the line and sample sets for
        /// selectDataPoint.
        /// </summary>
        public void setRegression(ARegression reg, double xStart, double xEnd, double? step = null, bool showRegressionData = true)
        {

            clear();
            pointsPlotData = null;
            List<double> xValues = new List<double>();
            List<double> yValues = new List<double>();

            // With no step given the range is sampled in 100 intervals, e.g. 0..50 gives step 0.5.
            // A zero or negative step, e.g. from xStart equal to xEnd, gives only the start point.
            step = step == null ? (xEnd - xStart) / 100 : step;
            // Tracks the highest predicted value for the zoom; starting at 0 keeps the top of the
            // Y range at 0 or above.
            double maxValue = 0;
            for (double x = xStart; x <= xEnd; x += (double)step)
            {
                xValues.Add(x);
                double y = reg.predict(x);
                yValues.Add(y);
                maxValue = System.Math.Max(y, maxValue);
                // Stops after one point when the step cannot move x forward.
                if (step <= 0) break;
            }

            // Sample points are shown only when both the X and the Y arrays exist.
            if (showRegressionData && reg.getXValues() != null && reg.getYValues() != null)
            {
                double[] dataXValues = reg.getXValues();
                double[] dataYValues = reg.getYValues();
                pointsPlotData = new DataSet[] { new DataSet(dataXValues, dataYValues, "", false, false, TemplateColors.TELVOTRO_RED, DashStyle.Solid, null, 7.2f, ZedGraph.SymbolType.None) };
                addData(pointsPlotData);
            }

            // The line's legend text is the regression's ToString.
            regressionLinePlotData = new DataSet(xValues.ToArray(), yValues.ToArray(), reg.ToString(), true, false, Color.Black, DashStyle.Solid, null, 7.2f, ZedGraph.SymbolType.None);

            addData(new DataSet[] { regressionLinePlotData });     
            double xOffset = xEnd - xStart;

            // Pads X by a tenth of the range on each side and sets Y from 0 to 10% above the
            // highest predicted value; for 0..10 with a top of 50, the view is -1..11 by 0..55.
            DefaultZoomLevel = new GenericTELVOTROChartPanel.ZoomSetting(xStart - xOffset * 0.1, xEnd + xOffset * 0.1, 0, maxValue * 1.1);
            resetAxis(false);
        }

        /// <summary>
        /// Needs an earlier setRegression, because it re-adds the stored regression line.
        /// </summary>
        public void selectDataPoint(double x, double y)
        {
            clear();
            // The selected point is a one-point set built from a 2 by 1 array holding x and y.
            addData(new DataSet[] { new DataSet(new double[,] { { x }, { y } }, "", false, false, TemplateColors.TELVOTRO_TURQOISE, DashStyle.Solid, null, 7.2f) });
            addData(new DataSet[] { regressionLinePlotData });
            // pointsPlotData is null unless the last setRegression showed the sample data.
            if (pointsPlotData != null) addData(pointsPlotData);
            repaintMe();
        }

        public string Title
        {
            set
            {
                setTitle(value);
            }
        }

        public string XLabel
        {
            set
            {

                setXLabel(value);
            }
        }

        public string YLabel
        {
            set
            {

                setYLabel(value);
            }
        }
    }
}
