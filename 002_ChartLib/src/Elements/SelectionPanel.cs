/*
 * Draws a draggable selection box over a picture of its parent control and reports the box when
 * the mouse is released. The owner first calls setBoundries to set the area the mouse may act in;
 * this resets the box. setSelection then places the box, chooses whether dragging one edge mirrors
 * the other, and picks which axis is adjusted. It clears the cached background, and the next
 * repaint captures the parent again. A mouse move with no drag in progress and the pointer away
 * from every edge hides the panel. A mouse up raises SelectionChanged and hides the panel.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace ChartLib.Elements
{
    /// <summary>
    /// Carries the rectangle from getSelection and the axis mode that was being adjusted.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public Rectangle selection { get; set; }
        public AdjustmentMode adjustmentMode { get; set; }

        public SelectionChangedEventArgs(Rectangle selection, AdjustmentMode adjustmentMode)
        {
            this.selection = selection;
            this.adjustmentMode = adjustmentMode;
        }
    }


    public class SelectionPanel : InvisiblePanel
    {
        #region Events
        public event SelectionChangedEventHandler SelectionChanged;

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (SelectionChanged != null)
                SelectionChanged(this, e);
        }
        #endregion
        /// <summary>
        /// Half-width of the grab zone. Both ends are inclusive, so a value of 10 gives a zone 21
        /// pixels wide around an edge.
        /// </summary>
        public readonly int grabWidth = 10;
        /// <summary>
        /// x1 and x2 may cross during a drag. OnPaint orders both pairs, while getSelection orders
        /// only x.
        /// </summary>
        private int x1, y1, x2, y2; //boundries of the box
        /// <summary>
        /// Inclusive limits for mouse handling, stored by setBoundries with its offsets applied.
        /// </summary>
        private int maxX, maxY; //limit of box...can not be bigger
        private int minX, minY;

        /// <summary>
        /// When true, dragging one edge moves the opposite edge by the same amount in the other
        /// direction.
        /// </summary>
        private bool symetric; //whether size change is symetrical.

        /// <summary>
        /// Set when a drag grabs an edge and kept until mouse up, so the drag follows the mouse
        /// even after it leaves the grab zone.
        /// </summary>
        private bool adjustLeft, adjustRight, adjustTop, adjustBottom;
        /// <summary>
        /// Whether the last update changed an edge; repaint does nothing while it is false.
        /// </summary>
        private bool change;
        private AdjustmentMode adjustmentMode;

        private Bitmap parentBackgroundImage;
        /// <summary>
        /// True while repaint runs; MouseMove ignores moves that arrive during that time.
        /// </summary>
        private bool inProgress;


        public SelectionPanel()
            : base()
        {
            this.MouseMove += new MouseEventHandler(SelectionPanel_MouseMove);
            this.MouseDown += new MouseEventHandler(SelectionPanel_MouseDown);
            this.MouseUp+=new MouseEventHandler(SelectionPanel_MouseUp);
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.SetStyle(ControlStyles.Opaque, false);
            this.SetStyle(ControlStyles.UserPaint, true);
        }

        
        public void confirm()
        {
            OnSelectionChanged(new SelectionChangedEventArgs(getSelection(), adjustmentMode));
            this.Visible = false;
        }

        /// <summary>
        /// Releasing any button ends the drag and confirms, so SelectionChanged fires and the panel
        /// hides even if nothing moved.
        /// </summary>
        void SelectionPanel_MouseUp(object sender, MouseEventArgs e)
        {
            adjustLeft = false;
            adjustRight = false;
            adjustTop = false;
            adjustBottom = false;
            Cursor = Cursors.Default;
            confirm();
        }

        void SelectionPanel_MouseDown(object sender, MouseEventArgs e)
        {
            
            if (this.Visible == true && e.Button == MouseButtons.Left)
            {
                if (inBound(e.X, e.Y))
                {
                    if (e.X >= x1 - grabWidth && e.X <= x1 + grabWidth)
                    {

                    }
                    else if (e.X >= x2 - grabWidth && e.X <= x2 + grabWidth)
                    {

                    }
                    else
                    {
                        // Collapses the box to a zero-width line at the press, but only while a
                        // horizontal drag flag is still set.
                        if (adjustLeft == true || adjustRight == true)
                        {
                            x1 = e.X;
                            x2 = e.X;
                            y1 = minY;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Near an edge on the chosen axis, the cursor changes to a split cursor. With the left
        /// button down inside the bounds, the grabbed edge follows the mouse. The x1 zone is tested
        /// before x2. Once a flag is set, the other edge cannot take over until mouse up, even if
        /// the zones overlap.
        /// </summary>
        void SelectionPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.Visible == false || inProgress == true)
                return;

            if (adjustmentMode == AdjustmentMode.X_Axis)
            {
                if ((e.X >= x1 - grabWidth && e.X <= x1 + grabWidth)
                    || (e.X >= x2 - grabWidth && e.X <= x2 + grabWidth)
                    || adjustLeft == true
                    || adjustRight == true)
                {
                    Cursor = Cursors.VSplit;
                    if (e.Button == MouseButtons.Left && inBound(e.X, e.Y))
                    {
                        if ((e.X >= x1 - grabWidth && e.X <= x1 + grabWidth && adjustRight == false)
                            || adjustLeft == true)
                        {
                            change = (x1 != e.X);

                            // With x1 = 100, x2 = 300 and the mouse at 110, diff is 10 and x2
                            // becomes 290, so both edges move inward by 10.
                            if (symetric == true)
                            {
                                int diff = e.X - x1;
                                x2 -= diff;
                            }

                            x1 = e.X;
                            // A horizontal drag always keeps the box at full height, from minY to
                            // maxY.
                            y1 = minY;
                            y2 = maxY;
                            adjustLeft = true;
                        }
                        else if ((e.X >= x2 - grabWidth && e.X <= x2 + grabWidth && adjustLeft == false)
                            || adjustRight == true)
                        {
                            change = (x2 != e.X);
                            if (symetric == true)
                            {
                                int diff = e.X - x2;
                                x1 -= diff;
                            }

                            x2 = e.X;
                            y1 = minY;
                            y2 = maxY;
                            adjustRight = true;
                        }

                        repaint();
                    }
                }
                else
                {
                    this.Visible = false;
                    Cursor = Cursors.Default;
                }
            }
            else if (adjustmentMode == AdjustmentMode.Y_Axis)
            {
                if ((e.Y >= y1 - grabWidth && e.Y <= y1 + grabWidth)
                    || (e.Y >= y2 - grabWidth && e.Y <= y2 + grabWidth)
                    || adjustTop == true
                    || adjustBottom == true)
                {
                    Cursor = Cursors.HSplit;
                    if (e.Button == MouseButtons.Left && inBound(e.X, e.Y))
                    {
                        // The y1 edge is tracked with adjustBottom and the y2 edge with adjustTop;
                        // this mirrors the X case.
                        if ((e.Y >= y1 - grabWidth && e.Y <= y1 + grabWidth && adjustTop == false)
                            || adjustBottom == true)
                        {
                            change = (y1 != e.Y);

                            if (symetric == true)
                            {
                                int diff = e.Y - y1;
                                y2 -= diff;
                            }
                            y1 = e.Y;
                            // A vertical drag always keeps the box at full width, from minX to
                            // maxX.
                            x1 = minX;
                            x2 = maxX;
                            adjustBottom = true;
                        }
                        else if ((e.Y >= y2 - grabWidth && e.Y <= y2 + grabWidth && adjustBottom == false)
                            || adjustTop == true)
                        {
                            change = (y2 != e.Y);
                            if (symetric == true)
                            {
                                int diff = e.Y - y2;
                                y1 -= diff;
                            }
                            y2 = e.Y;
                            x1 = minX;
                            x2 = maxX;
                            adjustTop = true;
                        }

                        repaint();
                    }
                }
                else
                {
                    this.Visible = false;
                    this.Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// All four limits are inclusive.
        /// </summary>
        private bool inBound(int x, int y)
        {
            return x >= minX && x <= maxX &&
                y >= minY && y <= maxY;
        }

        /// <summary>
        /// Nothing is redrawn unless the last move or setSelection changed an edge. The parent is
        /// captured only once per selection, so the overlay paints over a fixed picture of the chart.
        /// </summary>
        private void repaint()
        {
            if (change == true)
            {
                if (this.Parent != null)
                {
                    inProgress = true;
                    if (parentBackgroundImage == null)
                    {
                        // The bitmap has the parent's size at capture time and is reused until
                        // setSelection disposes it.
                        parentBackgroundImage = new Bitmap(this.Parent.Width, this.Parent.Height);
                        this.Parent.DrawToBitmap(parentBackgroundImage, new Rectangle(0, 0, this.Parent.Width, this.Parent.Height));
                    }


                    Invalidate(this.Bounds, true);
                    inProgress = false;

                }
            }
        }

        /// <summary>
        /// Draws nothing until a background has been captured. After that it draws the parent
        /// picture, a faint yellow fill and a dashed black outline. Any exception while painting is
        /// swallowed.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            try
            {
                if (parentBackgroundImage != null)
                {
                    Graphics g = e.Graphics;
                    //don't know why it's offset by -5,-1.  
                    g.DrawImage(parentBackgroundImage, new Point(-5, -1));

                    Pen pen = new Pen(Color.Black);
                    pen.DashStyle = DashStyle.Dash;


                    // Ordering the corners draws the same box whichever way the edges crossed: x1
                    // = 300 and x2 = 120 give left 120 and width 180.
                    int xmin = Math.Min(x1, x2);
                    int ymin = Math.Min(y1, y2);
                    int width = Math.Max(x1, x2) - xmin;
                    int height = Math.Max(y1, y2) - ymin;

                    Rectangle rect = new Rectangle(xmin, ymin, width, height);
                    SolidBrush brush = new SolidBrush(Color.FromArgb(10, Color.Yellow));
                    g.FillRectangle(brush, rect);
                    g.DrawRectangle(pen, rect);

                    pen.Dispose();
                    brush.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only the x edges are ordered here. Top is y1 as stored, and height is y2 - y1.
        /// </summary>
        public Rectangle getSelection()
        {
            return new Rectangle(Math.Min(x1, x2), y1, Math.Max(x1, x2) - Math.Min(x1, x2), y2 - y1);
        }
        /// <summary>
        /// Width and height become far-edge coordinates: r = (50, 10, 200, 80) gives x1 50, x2 250,
        /// y1 10, y2 90. change is forced true so the repaint runs even when the box is unchanged.
        /// </summary>
        public void setSelection(Rectangle r, bool symetric = false, AdjustmentMode adustmentMode = AdjustmentMode.X_Axis)
        {
            x1 = r.X;
            x2 = r.X + r.Width;
            y1 = r.Y;
            y2 = r.Y + r.Height;
            this.symetric = symetric;
            adjustmentMode = adustmentMode;

            // Clearing the cached background makes the repaint below capture the parent again with
            // the new selection.
            if (parentBackgroundImage != null) parentBackgroundImage.Dispose();
            parentBackgroundImage = null;
            change = true;
            repaint();
        }

        /// <summary>
        /// Sets the inclusive mouse area and resets the box to zero at the origin, so it must be
        /// called before setSelection. maxX is widened by 1 and both y limits move down by 2:
        /// arguments (0, 0, 400, 300) store x 0..401 and y 2..302.
        /// </summary>
        public void setBoundries(int minX, int minY, int maxX, int maxY)
        {
            this.minX = minX;
            this.maxX = maxX + 1;
            this.minY = minY + 2;
            this.maxY = maxY + 2;
            x1 = 0;
            x2 = 0;
            y1 = 0;
            y2 = 0;
        }
    }
}
