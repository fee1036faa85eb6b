/*
 * Draws each visible DataSet as a step line. Row 0 of dataPoints holds X values and row 1 holds Y
 * values, and the curve rises or falls straight up and down at each X instead of sloping between
 * points. Manual selection stays off: the constructor, AllowManualSelection and an empty
 * setSelection all leave it disabled.
 */
using System.Drawing;
using ZedGraph;
using System.Windows.Forms;

namespace ChartLib.Elements
{
    public class StepChartPanel : LineChartPanel
    {
        public StepChartPanel() : base(OneDataPointBehavior.ShowPoint) {
            allowManualSelection = false;
        }

        public override void AllowManualSelection(bool enable)
        {
            allowManualSelection = false; 
        }

        protected override ZedGraph.CurveItem processDataSet(DataSet d, Color lineColor, System.Drawing.Drawing2D.DashStyle lineStyle = System.Drawing.Drawing2D.DashStyle.Solid, ZedGraph.SymbolType symbolType = ZedGraph.SymbolType.None, int alpha = 25)
        {
            LineItem myCurve = null;
            if (d.visible)
            {
                PointPairList points = new PointPairList();
                // Each X gets two points, the previous level and then the new one. X [1,2,3] with
                // Y [5,7,4] gives (1,0),(1,5),(2,5),(2,7),(3,7),(3,4), and the closing point
                // (3,0).
                for (int i = 0; i < d.dataPoints.GetLength(1); i++)
                {
                    if (i > 0)
                        points.Add(d.dataPoints[0, i], d.dataPoints[1, i - 1]);
                    else
                        points.Add(d.dataPoints[0, i], 0); 
                    points.Add(d.dataPoints[0, i], d.dataPoints[1, i]);
                }
                // Drops back to 0 at the last X so a filled area closes on the axis.
                points.Add(d.dataPoints[0, d.dataPoints.GetLength(1) - 1], 0); 
                // Sets without a line get diamond markers so their points stay visible.
                myCurve = new LineItem(d.label, points, Color.Black, d.lineVisible ? symbolType : SymbolType.Diamond);
                myCurve.Line.IsAntiAlias = false; 
                myCurve.Line.Style = lineStyle;
                myCurve.Line.IsVisible = d.lineVisible;
                myCurve.Color = lineColor;
                myCurve.Symbol.Fill = new Fill(lineColor);
                if (d.fillArea)
                {
                    // The fill uses the given alpha (25 by default) on the line colour, so the
                    // area stays faint under the line.
                    myCurve.Line.Fill = new Fill(Color.FromArgb(alpha, lineColor));
                }
            }
            // A hidden set returns null, so callers must allow for no curve.
            return myCurve;
        }
        public override void setSelection(float x, float width)
        {
        }
    }
}
