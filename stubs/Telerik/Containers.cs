// Stands in for Telerik UI for WinForms (commercial, served by no registry): the page view on a
// TabControl, and the split container whose panels are laid out by their size settings and can be
// resized by dragging the splitters between them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI.Docking;

namespace Telerik.WinControls.UI
{
    public enum StripViewButtons { None }

    public class RadPageViewStripElement
    {
        public StripViewButtons StripButtons { get; set; }
    }

    public class RadPageViewPage : TabPage { }

    public class RadPageView : TabControl
    {
        public RadPageViewStripElement ViewElement { get; } = new RadPageViewStripElement();
        public RadPageViewPage SelectedPage { get => SelectedTab as RadPageViewPage; set => SelectedTab = value; }
        public event EventHandler SelectedPageChanged;
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            SelectedPageChanged?.Invoke(this, e);
        }
    }

    public class SplitPanelSizeInfo
    {
        readonly Control owner;
        SplitPanelSizeMode sizeMode;
        SizeF relativeRatio, autoSizeScale;
        Size splitterCorrection;
        public SplitPanelSizeInfo(Control owner) { this.owner = owner; }
        void Changed() => owner.Parent?.PerformLayout();
        public SplitPanelSizeMode SizeMode
        {
            get => sizeMode;
            set
            {
                sizeMode = value;
                Changed();
            }
        }
        public SizeF RelativeRatio
        {
            get => relativeRatio;
            set
            {
                relativeRatio = value;
                Changed();
            }
        }
        public SizeF AutoSizeScale
        {
            get => autoSizeScale;
            set
            {
                autoSizeScale = value;
                Changed();
            }
        }
        public Size SplitterCorrection
        {
            get => splitterCorrection;
            set
            {
                splitterCorrection = value;
                Changed();
            }
        }
    }

    public class SplitPanel : Panel, ISupportInitialize
    {
        void ISupportInitialize.BeginInit() => SuspendLayout();
        void ISupportInitialize.EndInit() => ResumeLayout();
        RootRadElement root;
        public SplitPanel() { SizeInfo = new SplitPanelSizeInfo(this); }
        public SplitPanelSizeInfo SizeInfo { get; }
        public RootRadElement RootElement => root ?? (root = new RootRadElement(this));
    }

    public class SplitPanelCollection : IEnumerable<SplitPanel>
    {
        readonly Control owner;
        public SplitPanelCollection(Control owner) { this.owner = owner; }
        public void Add(SplitPanel panel) => owner.Controls.Add(panel);
        public IEnumerator<SplitPanel> GetEnumerator() => owner.Controls.OfType<SplitPanel>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Lays its SplitPanels side by side (Orientation.Vertical: vertical splitters) or one
    /// above the other. A Relative panel takes its RelativeRatio share; the others share the rest,
    /// weighted by 1 + AutoSizeScale. Dragging a splitter makes both neighbours Relative.</summary>
    public class RadSplitContainer : Panel, ISupportInitialize
    {
        void ISupportInitialize.BeginInit() => SuspendLayout();
        void ISupportInitialize.EndInit() => ResumeLayout();
        const int SplitterWidth = 4;
        RootRadElement root;
        Orientation orientation = Orientation.Vertical;
        int dragIndex = -1;

        public RadSplitContainer() { SplitPanels = new SplitPanelCollection(this); }
        public SplitPanelCollection SplitPanels { get; }
        public RootRadElement RootElement => root ?? (root = new RootRadElement(this));
        public Orientation Orientation
        {
            get => orientation;
            set
            {
                orientation = value;
                PerformLayout();
            }
        }
        bool SideBySide => orientation == Orientation.Vertical;

        List<SplitPanel> Visible => SplitPanels.Where(p => p.Visible).ToList();
        float Ratio(SplitPanel p) => SideBySide ? p.SizeInfo.RelativeRatio.Width : p.SizeInfo.RelativeRatio.Height;

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            List<SplitPanel> panels = Visible;
            if (panels.Count == 0)
                return;
            Rectangle area = DisplayRectangle;
            int total = (SideBySide ? area.Width : area.Height) - SplitterWidth * (panels.Count - 1);
            float fixedShare = panels.Where(p => p.SizeInfo.SizeMode == SplitPanelSizeMode.Relative).Sum(Ratio);
            float autoWeight = panels.Where(p => p.SizeInfo.SizeMode != SplitPanelSizeMode.Relative)
                .Sum(p => 1 + (SideBySide ? p.SizeInfo.AutoSizeScale.Width : p.SizeInfo.AutoSizeScale.Height));
            float rest = Math.Max(0, 1 - fixedShare);
            int pos = SideBySide ? area.X : area.Y;
            for (int i = 0; i < panels.Count; i++)
            {
                SplitPanel p = panels[i];
                float share;
                if (p.SizeInfo.SizeMode == SplitPanelSizeMode.Relative)
                {
                    if (autoWeight > 0)
                        share = Ratio(p);
                    else if (fixedShare > 0)
                        share = Ratio(p) / fixedShare;
                    else
                        share = 1f / panels.Count;
                }
                else
                {
                    share = rest * (1 + (SideBySide ? p.SizeInfo.AutoSizeScale.Width : p.SizeInfo.AutoSizeScale.Height)) / autoWeight;
                }
                int len;
                if (i == panels.Count - 1)
                    len = (SideBySide ? area.Right : area.Bottom) - pos;
                else
                    len = Math.Max(0, (int)(total * share) + (SideBySide ? p.SizeInfo.SplitterCorrection.Width : p.SizeInfo.SplitterCorrection.Height));
                p.Bounds = SideBySide ? new Rectangle(pos, area.Y, len, area.Height) : new Rectangle(area.X, pos, area.Width, len);
                pos += len + SplitterWidth;
            }
        }

        int SplitterAt(Point pt)
        {
            List<SplitPanel> panels = Visible;
            for (int i = 0; i < panels.Count - 1; i++)
            {
                int end = SideBySide ? panels[i].Right : panels[i].Bottom;
                int at = SideBySide ? pt.X : pt.Y;
                if (at >= end && at < end + SplitterWidth)
                    return i;
            }
            return -1;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            dragIndex = SplitterAt(e.Location);
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragIndex = -1;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Cursor = dragIndex >= 0 || SplitterAt(e.Location) >= 0 ? (SideBySide ? Cursors.VSplit : Cursors.HSplit) : Cursors.Default;
            if (dragIndex < 0)
                return;
            List<SplitPanel> panels = Visible;
            SplitPanel a = panels[dragIndex];
            SplitPanel b = panels[dragIndex + 1];
            int start = SideBySide ? a.Left : a.Top;
            int end = SideBySide ? b.Right : b.Bottom;
            int at = SideBySide ? e.X : e.Y;
            int total = (SideBySide ? DisplayRectangle.Width : DisplayRectangle.Height) - SplitterWidth * (panels.Count - 1);
            if (total <= 0 || at <= start || at >= end - SplitterWidth)
                return;
            SuspendLayout();
            foreach (SplitPanel p in panels)
            {
                float r = (float)(SideBySide ? p.Width : p.Height) / total;
                if (p == a)
                    r = (float)(at - start) / total;
                else if (p == b)
                    r = (float)(end - at - SplitterWidth) / total;
                p.SizeInfo.SplitterCorrection = Size.Empty;
                p.SizeInfo.RelativeRatio = SideBySide ? new SizeF(r, p.SizeInfo.RelativeRatio.Height) : new SizeF(p.SizeInfo.RelativeRatio.Width, r);
                p.SizeInfo.SizeMode = SplitPanelSizeMode.Relative;
            }
            ResumeLayout(true);
        }
    }
}
