/*
 * Paints the group box itself: a translucent band in the border colour across the top, the
 * optional image and title in that band, then a one-pixel frame. Each property setter invalidates,
 * so the next paint shows the change.
 */
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace GuiTemplates
{
    /// <summary>
    /// Group box with a header band (as high as the top padding) that shows HeaderImage and
    /// Title, and a border in BorderColor.
    /// </summary>
    public class GroupBoxTemplate : RadGroupBox
    {
        private Color borderColor = Color.FromArgb(59, 90, 130);
        private Image headerImage;

        public GroupBoxTemplate()
        {
            // UserPaint hands all drawing to OnPaint, and ResizeRedraw repaints on every resize
            // because the band and the frame follow the control's size.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public string Title
        {
            get { return Text; }
            set { Text = value; Invalidate(); }
        }

        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; Invalidate(); }
        }

        public Image HeaderImage
        {
            get { return headerImage; }
            set { headerImage = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            // With no top padding the band falls back to the font height plus 8, e.g. 13 + 8 = 21
            // pixels.
            int header = Padding.Top > 0 ? Padding.Top : Font.Height + 8;
            using (var b = new SolidBrush(Color.FromArgb(40, borderColor)))
                e.Graphics.FillRectangle(b, 0, 0, Width, header);
            int x = 6;
            if (headerImage != null)
            {
                // Centres the image vertically in the band: a 16-pixel image in a 24-pixel band is
                // drawn at y = 4.
                e.Graphics.DrawImage(headerImage, x, (header - headerImage.Height) / 2);
                x += headerImage.Width + 4;
            }
            TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(x, 0, Width - x, header), ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
            // Width - 1 and Height - 1 keep the frame's right and bottom edges inside the client
            // area.
            using (var p = new Pen(borderColor))
                e.Graphics.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
        }
    }
}
