/*
 * Draws each DataSet's two-dimensional values as stacked bars: each column of dataPoints becomes
 * one series with a bar per row, and the series are stacked. refreshChart rebuilds all curves from
 * chartData and invalidates the control so it repaints.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using ZedGraph;
using Telerik.WinControls.UI; 
using GuiTemplates.Coloring;
using GuiTemplates; 

namespace ChartLib.Elements
{
    public class StackedBarChartPanel : BarChartPanel
    {
        public StackedBarChartPanel(double opacity = 1.0) : base(opacity)
        {
            showLegend(true);
        }

        protected override void refreshChart()
        {
            // Clear the existing data
            graphPane.CurveList.Clear();
            graphPane.GraphObjList.Clear();
            int dataSetIndex = 0;
            foreach (DataSet d in chartData)
            {
                processDataSet(d, Color.Red); 
                dataSetIndex++;
            }
            this.Invalidate();
        }

        protected override void processDataSet(DataSet d, Color barFillColor, System.Drawing.Drawing2D.DashStyle lineStyle = System.Drawing.Drawing2D.DashStyle.Solid)
        {
            double[,] yDataPoints = d.dataPoints;
            List<double[]> dataToPlot = new List<double[]>();
            string[] xItemLabels = new string[yDataPoints.GetLength(0)]; 
            // Transposes the matrix: a 3 by 2 array gives two series of three values, the first
            // built from column 0 of every row.
            for (int col = 0; col < yDataPoints.GetLength(1); col++)
            {
                double[] column = new double[yDataPoints.GetLength(0)];
                for (int row = 0; row < yDataPoints.GetLength(0); row++)
                {
                    column[row] = yDataPoints[row, col];
                }
                dataToPlot.Add(column);
            }
            // A new generator on each call, so every data set starts the same colour sequence.
            var colorGen = new ColorGenerator();  
            var colors = colorGen.getColors(dataToPlot.Count);
            int i = 0;
            foreach (var barData in dataToPlot)
            {
                var myCurve = graphPane.AddBar(d.label != null ? d.label : "", null, barData, colors[i]);
                // Fill alpha is 255 times opacity clamped to 0–255; opacity 0.4 gives 102.
                myCurve.Bar.Fill = new Fill(Color.FromArgb(Math.Max(Math.Min((int)(255 * opacity), 255), 0), myCurve.Color));
                i++;
            }
            graphPane.XAxis.MajorTic.IsBetweenLabels = true;
            graphPane.XAxis.Scale.TextLabels = xItemLabels;
            graphPane.XAxis.Type = AxisType.Text;
            // Set to Stack after every data set, replacing any other bar type on the pane.
            graphPane.BarSettings.Type = BarType.Stack;
        }
    }
}
