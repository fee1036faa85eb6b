/*
 * Paints a horizontal color-gradient legend strip for a color gradient generator. OnPaint walks
 * the padded width one pixel column at a time, asks the generator for the color of a value stepped
 * evenly from Min toward Max, and draws a one-pixel vertical line in that color. A black frame,
 * two end ticks and the Min and Max labels follow below the strip. Only the base background is
 * painted while no generator is set, and setting a new generator through the property repaints at
 * once.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EnvironmentVariables.Drawing;
using ZedGraph;

namespace ChartLib.Coloring
{
    public class ColorGradientLegendPanel : UserControl
    {
        private AColorGradientGenerator colorGenerator;

        public ColorGradientLegendPanel(AColorGradientGenerator colorGenerator)
            : this()
        {        
            this.colorGenerator = colorGenerator;
        }

        public ColorGradientLegendPanel()
        {
            this.MinimumSize = new System.Drawing.Size(120,30);
            this.Padding = new Padding(10,2,10,2);
        }

        public AColorGradientGenerator GradientGenerator
        {
            get{
                return this.colorGenerator;
            }
            set{
                this.colorGenerator = value;
                this.Refresh();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (this.colorGenerator != null)
            {
                int horizontalSpace = this.Padding.Left;
                int verticalSpace = this.Padding.Top;


                int width = this.Width - horizontalSpace - this.Padding.Right;
                // Nineteen pixels below the strip are kept free for the end ticks and the value
                // labels; at the minimum height of 30 with 2 pixels of padding top and bottom, the
                // strip is 7 pixels tall.
                int height = this.Height - (this.Padding.Top + this.Padding.Bottom + 19);

                // Example: 100 columns from Min 0 to Max 200 give a step of 2, so the columns take
                // the values 0, 2, ... 198 and Max itself is never sampled.
                double stepValue = (this.colorGenerator.Max - this.colorGenerator.Min) / width;

                double current = this.colorGenerator.Min;

                for (int i = 0; i < width; i++)
                {
                    float currentX = horizontalSpace + i;

                    using (Pen pen = new Pen(this.colorGenerator.getColor(current), 1)) e.Graphics.DrawLine(pen, currentX, verticalSpace, currentX, verticalSpace + height);

                    current += stepValue;
                }

                e.Graphics.DrawRectangle(Pens.Black, horizontalSpace - 1, verticalSpace - 1, width + 1, height + 1);

                e.Graphics.DrawLine(Pens.Black, horizontalSpace -1, verticalSpace, horizontalSpace -1, verticalSpace + height+3);
                e.Graphics.DrawLine(Pens.Black, horizontalSpace + width, verticalSpace, horizontalSpace + width, verticalSpace + height + 3);


                string startValue = colorGenerator.Min.ToString("0.0#");
                string endValue = colorGenerator.Max.ToString("0.0#");

                float tWidth = e.Graphics.MeasureString(endValue, this.Font).Width;

                e.Graphics.DrawString(startValue, this.Font, Brushes.Black, horizontalSpace - 4, verticalSpace + height + 5);
                // The end label is shifted left by its measured width, so its right edge sits near
                // the right end of the strip.
                e.Graphics.DrawString(endValue, this.Font,
                    Brushes.Black, horizontalSpace + width - tWidth + 4, verticalSpace + height + 5);
            }
        }
    }
}
