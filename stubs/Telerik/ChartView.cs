// Stands in for Telerik UI for WinForms (commercial, served by no registry): RadChartView drawing
// PieSeries as a pie chart with labels, tooltips and slices that can be clicked to select them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Telerik.Charting;

namespace Telerik.Charting
{
    public class DataPoint
    {
        public object Label { get; set; }
        public string Name { get; set; }
        public bool IsSelected { get; internal set; }
    }

    public class PieDataPoint : DataPoint
    {
        /// <summary>
        /// This stub drops legendTitle, whereas Telerik keeps it as the point's LegendTitle.
        /// </summary>
        public PieDataPoint(double value, string legendTitle) { Value = value; }
        public double Value { get; set; }
    }
}

namespace Telerik.WinControls.UI
{
    /// <summary>
    /// These enums hold only the members used here. Telerik's have more, such as Cartesian and
    /// Polar for ChartAreaType and Radial for PieLabelModes.
    /// </summary>
    public enum ChartAreaType { Pie }
    public enum PieLabelModes { Horizontal }
    public enum ChartSelectionMode { SingleDataPoint }

    public class PieSeries
    {
        public List<PieDataPoint> DataPoints { get; } = new List<PieDataPoint>();
        /// <summary>
        /// This stub stores LabelMode and ignores it, drawing every label horizontally, whereas
        /// Telerik rotates labels in Radial mode.
        /// </summary>
        public PieLabelModes LabelMode { get; set; }
        public bool ShowLabels { get; set; }
        public bool DrawLinesToLabels { get; set; }
        public bool SyncLinesToLabelsColor { get; set; }
    }

    public class ChartViewController { }
    public class SmartLabelsStrategy
    {
        public int DistanceToLabel { get; set; }
    }
    public class SmartLabelsController : ChartViewController
    {
        public SmartLabelsStrategy Strategy { get; } = new SmartLabelsStrategy();
    }
    public class ChartSelectionController : ChartViewController
    {
        public ChartSelectionMode SelectionMode { get; set; }
    }

    public class DataPointTooltipTextNeededEventArgs : EventArgs
    {
        public DataPointTooltipTextNeededEventArgs(DataPoint point, string text)
        {
            DataPoint = point;
            Text = text;
        }
        public DataPoint DataPoint { get; }
        public string Text { get; set; }
    }
    public delegate void DataPointTooltipTextNeededEventHandler(object sender, DataPointTooltipTextNeededEventArgs e);

    public class ChartTooltipController : ChartViewController
    {
        public event DataPointTooltipTextNeededEventHandler DataPointTooltipTextNeeded;
        internal string TextFor(DataPoint point)
        {
            var e = new DataPointTooltipTextNeededEventArgs(point, point.Label?.ToString() ?? "");
            DataPointTooltipTextNeeded?.Invoke(this, e);
            return e.Text;
        }
    }

    public class ChartViewSelectedPointChangedEventArgs : EventArgs
    {
        public ChartViewSelectedPointChangedEventArgs(DataPoint newPoint) { NewSelectedPoint = newPoint; }
        public DataPoint NewSelectedPoint { get; }
    }
    public delegate void ChartViewSelectedChangedEventHandler(object sender, ChartViewSelectedPointChangedEventArgs e);

    /// <summary>The label of one data point, handed to LabelFormatting before it is drawn.</summary>
    public class LabelElement
    {
        internal LabelElement(string text) { Text = text; }
        public string Text { get; set; }
        public Color BackColor { get; set; }
    }
    public class ChartViewLabelFormattingEventArgs : EventArgs
    {
        public ChartViewLabelFormattingEventArgs(LabelElement label) { LabelElement = label; }
        public LabelElement LabelElement { get; }
    }
    public delegate void ChartViewLabelFormattingEventHandler(object sender, ChartViewLabelFormattingEventArgs e);

    public class ChartView
    {
        readonly RadChartView owner;
        internal ChartView(RadChartView owner) { this.owner = owner; }

        /// <summary>Redraws the chart after its data was replaced; the old slices and their tooltip go with the old data.</summary>
        public void PerformRefresh(ChartView view, bool layoutInvalidated)
        {
            owner.ClearSlices();
            owner.HideToolTip();
            owner.Invalidate();
        }
    }

    /// <summary>Draws the first PieSeries as a pie (largest share first as given), each slice with
    /// its label outside and a line to it; a click selects a slice (SelectedPointChanged) and the
    /// pointer over a slice shows its tooltip.</summary>
    public class RadChartView : Control
    {
        static readonly Color[] Palette =
        {
            Color.FromArgb(27, 157, 222), Color.FromArgb(142, 196, 65), Color.FromArgb(255, 135, 0), Color.FromArgb(233, 50, 50),
            Color.FromArgb(153, 102, 204), Color.FromArgb(255, 204, 0), Color.FromArgb(0, 170, 160), Color.FromArgb(220, 90, 160), Color.FromArgb(120, 120, 120)
        };
        readonly List<(PieDataPoint point, float start, float sweep)> slices = new List<(PieDataPoint, float, float)>();
        readonly ToolTip toolTip = new ToolTip();
        PointF center;
        float radius;
        DataPoint hovered;

        public RadChartView()
        {
            View = new ChartView(this);
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            BackColor = Color.White;
        }

        /// <summary>
        /// This stub stores AreaType and ignores it, always drawing the first series as a pie,
        /// whereas Telerik builds the chart area from it.
        /// </summary>
        public ChartAreaType AreaType { get; set; }
        public List<ChartViewController> Controllers { get; } = new List<ChartViewController>();
        public List<PieSeries> Series { get; } = new List<PieSeries>();
        public ChartView View { get; }
        public bool ShowToolTip { get; set; }
        public bool ShowItemToolTips { get; set; }
        public event ChartViewLabelFormattingEventHandler LabelFormatting;
        public event ChartViewSelectedChangedEventHandler SelectedPointChanged;

        PieSeries Pie => Series.FirstOrDefault();

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            slices.Clear();
            PieSeries pie = Pie;
            double total = pie?.DataPoints.Sum(p => p.Value) ?? 0;
            if (total <= 0)
                return;
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            int distance = Controllers.OfType<SmartLabelsController>().FirstOrDefault()?.Strategy.DistanceToLabel ?? 0;
            var labels = pie.DataPoints.Select((p, i) =>
            {
                var label = new LabelElement(p.Label?.ToString() ?? p.Value.ToString());
                LabelFormatting?.Invoke(this, new ChartViewLabelFormattingEventArgs(label));
                return label;
            }).ToList();
            float labelWidth = pie.ShowLabels ? labels.Max(l => TextRenderer.MeasureText(l.Text, Font).Width) + 20 + distance : 10;
            radius = Math.Max(10, Math.Min(Width / 2f - labelWidth, Height / 2f - 20));
            center = new PointF(Width / 2f, Height / 2f);
            float start = -90;
            var placed = new List<(LabelElement label, Color color, PointF edge, PointF at)>();
            for (int i = 0; i < pie.DataPoints.Count; i++)
            {
                PieDataPoint p = pie.DataPoints[i];
                float sweep = (float)(360 * p.Value / total);
                double mid = (start + sweep / 2) * Math.PI / 180;
                float shift = p.IsSelected ? 8 : 0;
                PointF c = new PointF(center.X + shift * (float)Math.Cos(mid), center.Y + shift * (float)Math.Sin(mid));
                Color color = Palette[i % Palette.Length];
                using (var b = new SolidBrush(color))
                {
                    g.FillPie(b, c.X - radius, c.Y - radius, 2 * radius, 2 * radius, start, Math.Max(sweep, 0.01f));
                }
                g.DrawPie(Pens.White, c.X - radius, c.Y - radius, 2 * radius, 2 * radius, start, Math.Max(sweep, 0.01f));
                slices.Add((p, start, sweep));
                PointF edge = new PointF(c.X + radius * (float)Math.Cos(mid), c.Y + radius * (float)Math.Sin(mid));
                placed.Add((labels[i], color, edge, new PointF(c.X + (radius + 14 + distance) * (float)Math.Cos(mid), c.Y + (radius + 14 + distance) * (float)Math.Sin(mid))));
                start += sweep;
            }
            if (!pie.ShowLabels)
                return;
            int lineHeight = Font.Height + 2;
            foreach (var side in placed.GroupBy(l => l.at.X >= center.X))
            {
                float lastY = float.MinValue;
                foreach (var l in side.OrderBy(l => l.at.Y))
                {
                    float y = Math.Max(l.at.Y, lastY + lineHeight);
                    lastY = y;
                    Size s = TextRenderer.MeasureText(l.label.Text, Font);
                    float x = side.Key ? l.at.X + 2 : l.at.X - 2 - s.Width;
                    if (pie.DrawLinesToLabels)
                    {
                        using (var pen = new Pen(pie.SyncLinesToLabelsColor ? l.color : Color.Gray))
                        {
                            g.DrawLine(pen, l.edge, new PointF(l.at.X, y));
                        }
                    }
                    var rect = new Rectangle((int)x, (int)(y - s.Height / 2f), s.Width, s.Height);
                    if (!l.label.BackColor.IsEmpty)
                    {
                        using (var b = new SolidBrush(l.label.BackColor))
                        {
                            g.FillRectangle(b, rect);
                        }
                    }
                    TextRenderer.DrawText(g, l.label.Text, Font, rect, ForeColor);
                }
            }
        }

        PieDataPoint HitTest(Point pt)
        {
            foreach (var s in slices)
            {
                double mid = (s.start + s.sweep / 2) * Math.PI / 180;
                double shift = s.point.IsSelected ? 8 : 0;
                double dx = pt.X - center.X - shift * Math.Cos(mid);
                double dy = pt.Y - center.Y - shift * Math.Sin(mid);
                if (dx * dx + dy * dy > radius * radius)
                    continue;
                double angle = Math.Atan2(dy, dx) * 180 / Math.PI;
                double from = ((angle - s.start) % 360 + 360) % 360;
                if (from <= s.sweep)
                    return s.point;
            }
            return null;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            ChartSelectionController selection = Controllers.OfType<ChartSelectionController>().FirstOrDefault();
            PieDataPoint hit = HitTest(e.Location);
            if (selection == null || hit == null)
                return;
            foreach (PieDataPoint p in Pie.DataPoints)
            {
                if (p != hit)
                    p.IsSelected = false;
            }
            hit.IsSelected = !hit.IsSelected;
            Invalidate();
            SelectedPointChanged?.Invoke(this, new ChartViewSelectedPointChangedEventArgs(hit.IsSelected ? hit : null));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            ChartTooltipController tips = Controllers.OfType<ChartTooltipController>().FirstOrDefault();
            PieDataPoint hit = ShowToolTip && tips != null ? HitTest(e.Location) : null;
            if (hit == hovered)
                return;
            hovered = hit;
            if (hit == null)
                toolTip.Hide(this);
            else
                toolTip.Show(tips.TextFor(hit), this, e.X + 12, e.Y + 18);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            HideToolTip();
        }

        /// <summary>Until the next paint lays out the new data, the pointer is over no slice.</summary>
        internal void ClearSlices()
        {
            slices.Clear();
        }

        internal void HideToolTip()
        {
            hovered = null;
            toolTip.Hide(this);
        }
    }
}
