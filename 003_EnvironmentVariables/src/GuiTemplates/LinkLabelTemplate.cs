using System;
using System.Windows.Forms;

namespace GuiTemplates
{
    /// <summary>
    /// Link label used instead of buttons.
    /// </summary>
    public class LinkLabelTemplate : LinkLabel
    {
        private bool disabledLooksLikeLabel = true;

        /// <summary>
        /// When true, a disabled link is drawn as plain text in the fore colour, like a label;
        /// when false it keeps the greyed look of a disabled link.
        /// </summary>
        public bool DisabledLooksLikeLabel
        {
            get { return disabledLooksLikeLabel; }
            set { disabledLooksLikeLabel = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (Enabled || !disabledLooksLikeLabel)
            {
                base.OnPaint(e);
                return;
            }
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor, TextFormatFlags.Left | TextFormatFlags.WordBreak);
        }
    }
}
