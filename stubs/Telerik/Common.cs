// Stands in for Telerik UI for WinForms (commercial, served by no registry): shared enums, event
// types, element settings, themes and the theme service that the parts call.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls
{
    public enum RadMessageIcon { None, Info, Question, Exclamation, Error }
    public enum RadDropDownStyle { DropDown, DropDownList }
    public enum BorderBoxStyle { SingleBorder, FourBorders }

    public class TextChangingEventArgs : CancelEventArgs
    {
        public TextChangingEventArgs(string newValue) { NewValue = newValue; }
        public string NewValue { get; }
    }
    public delegate void TextChangingEventHandler(object sender, TextChangingEventArgs e);

    /// <summary>Names the theme the application asks for; the stand-in draws every control in its Windows Forms look.</summary>
    public static class ThemeResolutionService
    {
        public static string ApplicationThemeName { get; set; }
    }

    public class RadThemeComponentBase : Component
    {
        public RadThemeComponentBase(string name) { ThemeName = name; }
        public string ThemeName { get; }
    }

    /// <summary>The root element of a control: its settings act on the control itself.</summary>
    public class RootRadElement
    {
        readonly Control owner;
        public RootRadElement(Control owner) { this.owner = owner; }
        public Size MinSize { get => owner.MinimumSize; set => owner.MinimumSize = value; }
        public Padding Padding { get => owner.Padding; set => owner.Padding = value; }
        /// <summary>
        /// This stub only stores ApplyShapeToControl, whereas Telerik clips the control to its
        /// element's shape.
        /// </summary>
        public bool ApplyShapeToControl { get; set; }
    }

    /// <summary>A border drawn around (or, with FourBorders, above) a control; changes repaint the owner.</summary>
    public class BorderPrimitive
    {
        readonly Action changed;
        float width = 1;
        float topWidth;
        Color foreColor = Color.FromArgb(191, 191, 191);
        Color topColor = Color.FromArgb(191, 191, 191);
        BorderBoxStyle boxStyle;
        public BorderPrimitive(Action changed) { this.changed = changed; }
        public float Width
        {
            get => width;
            set
            {
                width = value;
                changed();
            }
        }
        public Color ForeColor
        {
            get => foreColor;
            set
            {
                foreColor = value;
                changed();
            }
        }
        public BorderBoxStyle BoxStyle
        {
            get => boxStyle;
            set
            {
                boxStyle = value;
                changed();
            }
        }
        public float TopWidth
        {
            get => topWidth;
            set
            {
                topWidth = value;
                changed();
            }
        }
        public Color TopColor
        {
            get => topColor;
            set
            {
                topColor = value;
                changed();
            }
        }

        internal void Paint(Graphics g, Rectangle r)
        {
            if (boxStyle == BorderBoxStyle.FourBorders)
            {
                if (topWidth > 0)
                {
                    using (var p = new Pen(topColor, topWidth))
                    {
                        g.DrawLine(p, r.Left, r.Top + topWidth / 2, r.Right, r.Top + topWidth / 2);
                    }
                }
            }
            else if (width > 0)
            {
                using (var p = new Pen(foreColor, width))
                {
                    g.DrawRectangle(p, r.X + width / 2, r.Y + width / 2, r.Width - width, r.Height - width);
                }
            }
        }
    }
}

namespace Telerik.WinControls.Enumerations
{
    public enum ToggleState { Off, On }
    public enum SortStyle { None, Ascending, Descending }
}

namespace Telerik.WinControls.Data
{
    public class NotifyCollectionChangedEventArgs : EventArgs { }
    public delegate void NotifyCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e);
}

namespace Telerik.WinControls.UI.Data
{
    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(int position) { Position = position; }
        public int Position { get; }
    }
    public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);
}

namespace Telerik.WinControls.UI.Docking
{
    public enum SplitPanelSizeMode { Auto, Absolute, Relative, Fill }
}

namespace Telerik.WinControls.Themes
{
    public class TelerikMetroTheme : RadThemeComponentBase
    {
        public TelerikMetroTheme() : base("TelerikMetro") { }
    }
    public class Windows7Theme : RadThemeComponentBase
    {
        public Windows7Theme() : base("Windows7") { }
    }
    public class Office2010BlackTheme : RadThemeComponentBase
    {
        public Office2010BlackTheme() : base("Office2010Black") { }
    }
}

namespace Telerik.WinControls.UI
{
    using Telerik.WinControls.Enumerations;

    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(ToggleState state) { ToggleState = state; }
        public ToggleState ToggleState { get; }
    }
    public delegate void StateChangedEventHandler(object sender, StateChangedEventArgs args);
}
