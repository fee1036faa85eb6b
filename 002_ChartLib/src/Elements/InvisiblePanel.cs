/*
 * A user control that adds one extended window style bit and paints no background, so a derived
 * control shows only what its own OnPaint draws.
 */
using System.Windows.Forms;

namespace ChartLib.Elements
{
    public class InvisiblePanel : UserControl
    {
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x20;
                return cp;
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        { }
    }
}
