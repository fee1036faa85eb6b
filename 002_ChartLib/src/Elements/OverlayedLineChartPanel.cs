/*
 * Extends the line chart with a second list of data sets drawn against the right-hand Y2 axis.
 * Overlayed sets are stored apart from the primary chartData, and each add call rebuilds the whole
 * chart through refreshChart. A rebuild clears the pane's curves and graph objects and converts
 * both lists into curves. It hands generated colors to both lists in one run, so each set without
 * its own color takes the next palette entry. When a selection is shown, it also draws the
 * selection as a dashed band behind the axes.
 */
using GuiTemplates;
using System;
using System.Collections.Generic;
using System.Drawing;
using ZedGraph;
using System.Windows.Forms;

namespace ChartLib.Elements
{
    public class OverlayedLineChartPanel : LineChartPanel
    {
        /// <summary>
        /// Sets plotted on the Y2 axis; refreshChart reads them after chartData, and clear empties
        /// them.
        /// </summary>
        protected List<DataSet> overlayedChartData = new List<DataSet>();

        public OverlayedLineChartPanel()
            : base(OneDataPointBehavior.ShowPoint)
        {
            graphPane.Y2Axis.IsVisible = true;
            graphPane.Y2Axis.Scale.MaxAuto = true;
            graphPane.Y2Axis.Scale.MinAuto = true;
        }

        /// <summary>
        /// This hides the base clear rather than overriding it, so the overlayed list is emptied
        /// only when the call is made through this type.
        /// </summary>
        public new void clear()
        {
            base.clear();
            overlayedChartData.Clear();
        }

        /// <summary>
        /// colorIndex is passed by ref so the second call continues in the palette where the first
        /// stopped. A set whose processing throws adds no curve and does not advance dataSetIndex,
        /// though its palette entry is already used up. A null item adds no curve but still
        /// advances dataSetIndex.
        /// </summary>
        private List<CurveItem> createLineItemsFromDataSet(List<DataSet> datasets, Color[] defaultColors, ref int colorIndex, bool isY2Axis)
        {
            int dataSetIndex = 0;
            List<CurveItem> curves = new List<CurveItem>();

            foreach (DataSet ds in datasets)
            {
                Color curColor;
                if (ds.userColor != null)
                    curColor = ds.userColor.Value;
                else
                    curColor = defaultColors[colorIndex++];

                try
                {

                    CurveItem item = processDataSet(ds, curColor, ds.dashStyle, ds.symbolType, alphaChannel);
                    if (isY2Axis && item != null)
                        item.IsY2Axis = true;

                    if (item != null)
                    {
                        curves.Add(item);
                        processDataPointLabels(dataSetIndex, curColor, ds.pointLabels, item);
                    }
                    dataSetIndex++;
                }
                catch (Exception)
                { }
            }
            return curves;
        }

        /// <summary>
        /// Calls from another thread are marshalled to the UI thread. Nothing is rebuilt while
        /// chartData is empty, even if overlayed sets exist.
        /// </summary>
        protected override void refreshChart()
        {
            if (InvokeRequired)
                Invoke((Action)refreshChart);
            else if (chartData.Count > 0)
            {
                this.Visible = false;
                graphPane.CurveList.Clear();
                graphPane.GraphObjList.Clear();

                graphPane.GraphObjList.AddRange(graphElements);


                // Only sets without a user color draw from the palette. For example, 2 uncolored
                // primary sets plus 1 colored overlayed set request 2 colors.
                int totalCount = 0;
                foreach (DataSet dataSet in chartData)
                    totalCount += dataSet.userColor == null ? 1 : 0;
                foreach (DataSet dataSet in overlayedChartData)
                    totalCount += dataSet.userColor == null ? 1 : 0;

                Color[] colors = colorGenerator.getColors(totalCount, 255);


                // A grace of 0.1 adds a margin of a tenth of the data span above and below the
                // data on both Y axes.
                graphPane.YAxis.Scale.MaxGrace = .1;
                graphPane.YAxis.Scale.MinGrace = .1;

                graphPane.Y2Axis.Scale.MaxGrace = .1;
                graphPane.Y2Axis.Scale.MinGrace = .1;

                int colorIndex = 0;

                List<CurveItem> curves = createLineItemsFromDataSet(chartData, colors, ref colorIndex, false);
                List<CurveItem> curves2 = createLineItemsFromDataSet(overlayedChartData, colors, ref colorIndex, true);
                curves.AddRange(curves2);
                graphPane.CurveList.AddRange(curves);

                graphControl.IsEnableVPan = false;

                // Row 1 of selection.dataPoints holds the y values of a closed five-point outline:
                // bottom, top, top, bottom, then the first point again.
                if (ShowSelection == true)
                {
                    selection.dataPoints[1, 0] = (float) graphPane.YAxis.Scale.Min;
                    selection.dataPoints[1, 1] = (float)graphPane.YAxis.Scale.Max;
                    selection.dataPoints[1, 2] = (float)graphPane.YAxis.Scale.Max;  
                    selection.dataPoints[1, 3] = (float)graphPane.YAxis.Scale.Min;
                    selection.dataPoints[1, 4] = selection.dataPoints[1, 0];

                    // Once a selection is shown, both Y axes stop auto scaling and keep their
                    // current ranges.
                    graphPane.YAxis.Scale.MaxAuto = false;
                    graphPane.YAxis.Scale.MinAuto = false;

                    graphPane.Y2Axis.Scale.MaxAuto = false;
                    graphPane.Y2Axis.Scale.MinAuto = false;

                    // The band runs from dataPoints[0,0] to dataPoints[0,2] in x scale units. A y
                    // of 0 with a height of 1 is read as chart fraction under
                    // XScaleYChartFraction, so the band covers the full chart height.
                    BoxObj rectangle = new BoxObj(selection.dataPoints[0, 0], 0, selection.dataPoints[0, 2] - selection.dataPoints[0, 0], 1, TemplateColors.TELVOTRO_GREEN, Color.FromArgb(13, TemplateColors.TELVOTRO_GREEN));
                    rectangle.Border.Style = System.Drawing.Drawing2D.DashStyle.Dash;
                    rectangle.Location.CoordinateFrame = CoordType.XScaleYChartFraction;
                    rectangle.IsClippedToChartRect = true;
                    rectangle.ZOrder = ZOrder.D_BehindAxis;
                    graphPane.GraphObjList.Add(rectangle);
                }

                graphControl.AxisChange();
                Invalidate();
                Refresh();
                this.Visible = true;
            }
        }

        /// <summary>
        /// Moves the top of the selection outline to the given axis maximum, rebuilds, and then
        /// copies that axis's range, steps, magnitude, base tic and label gap onto this chart's Y2
        /// axis. refreshChart runs before the copy.
        /// </summary>
        public void setY2Axis(Y2Axis axis)
        {
            //we mimic the y axis
            
            selection.dataPoints[1, 1] = (float)axis.Scale.Max;
            selection.dataPoints[1, 2] = (float)axis.Scale.Max;

            refreshChart();

            
            graphPane.Y2Axis.Scale.Min = axis.Scale.Min;
            graphPane.Y2Axis.Scale.Max = axis.Scale.Max;
            graphPane.Y2Axis.Scale.MinorStep = axis.Scale.MinorStep;
            graphPane.Y2Axis.Scale.MajorStep = axis.Scale.MajorStep;
            graphPane.Y2Axis.Scale.Mag = axis.Scale.Mag;
            graphPane.Y2Axis.Scale.BaseTic = axis.Scale.BaseTic;
            graphPane.Y2Axis.Scale.LabelGap = axis.Scale.LabelGap;
        }

        public void setY2Label(string label)
        {
            graphPane.Y2Axis.Title.Text = label;
        }

        /// <summary>
        /// Each add triggers a full rebuild; the array overload rebuilds once for the whole batch.
        /// </summary>
        public void addOverlayedData(DataSet data)
        {
            overlayedChartData.Add(data);
            refreshChart();
        }

        public void addOverlayedData(DataSet[] data)
        {
            overlayedChartData.AddRange(data);
            refreshChart();
        }
    }
}
