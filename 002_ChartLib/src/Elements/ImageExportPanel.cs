/*
 * Shows a small borderless window near the cursor that renders a ZedGraphControl's pane to a
 * bitmap at a chosen pixel size and line scale, then saves it as PNG, JPG or BMP. The constructor
 * copies the control's size into the width and height boxes and records their ratio. TextChanging
 * refuses anything but a whole positive number, and TextChanged rewrites the other box from the
 * ratio while Keep Ratio is on. Save As calls getPlotAsImage, which changes the pane's size, fill
 * and scaling only for the render and then sets them back. Cancel or losing focus disposes the
 * window; the Deactivate handler is detached while the save dialog is open.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ZedGraph;

namespace ChartLib.Elements
{
	public partial class ImageExportPanel : Form
	{
		/// <summary>
		/// Static, so every panel opens with the slider position from the last Save As; only
		/// saveAsLink_Click writes it.
		/// </summary>
		private static int ScaleFactorValue = 9;
	
		/// <summary>
		/// The pane that is rendered; control is the ZedGraphControl it came from and supplies the
		/// initial pixel size.
		/// </summary>
		private GraphPane graphPane;
		private ZedGraphControl control;
		private string exportName = "";

		/// <summary>
		/// Width divided by height, used by textChanged while Keep Ratio is on; for an 800 x 600
		/// control it is 1.333.
		/// </summary>
		private double originalRatio = 1;

		/// <summary>
		/// Shows the slider value while it moves; disposed together with the form in
		/// ImageExportPanel_Deactivate.
		/// </summary>
		private ToolTip toolTip = new GuiTemplates.TooltipTemplate(null);

		/// <summary>
		/// Reached only through the public constructor. Placing the window 100 px up and left of
		/// the cursor takes effect because the designer sets StartPosition to Manual.
		/// </summary>
		private ImageExportPanel()
		{
			InitializeComponent();
			// Replaces the designer's default of 10 with the position remembered from the last
			// save.
			fontScaleTracker.Value = ScaleFactorValue;
			Location = new Point(Cursor.Position.X - 100, Cursor.Position.Y - 100);
		}

		/// <summary>
		/// A null exportName becomes an empty string, which is later the initial file name in the
		/// save dialog.
		/// </summary>
		public ImageExportPanel(ZedGraphControl c,String exportName=null) : this()
		{
			graphPane = c.GraphPane;
			control = c;
			this.exportName = exportName ?? "";
			heightTextBox.Text = c.Size.Height.ToString();
			widthTextBox.Text = c.Size.Width.ToString();
			originalRatio = (double) c.Size.Width / (double) c.Size.Height;

			// Handlers are attached only after the boxes are filled, so writing the initial size
			// is neither validated nor mirrored into the other box.
			keepRatioCheck.ToggleStateChanged += keepRatioCheck_ToggleStateChanged;
			heightTextBox.TextChanging += textChanging;
			widthTextBox.TextChanging += textChanging;
			widthTextBox.TextChanged += textChanged;
			heightTextBox.TextChanged += textChanged;

			// Cancel and losing focus share one handler, so clicking anywhere outside the window
			// also closes it.
			cancelLink.Click += ImageExportPanel_Deactivate;

			this.Deactivate += ImageExportPanel_Deactivate;
			saveAsLink.Click += saveAsLink_Click;
		}

		/// <summary>
		/// Disposes the tooltip and then the form itself, which closes the window.
		/// </summary>
		void ImageExportPanel_Deactivate(object sender, EventArgs e)
		{
			toolTip.Dispose();
			Dispose();
		}
	
		void saveAsLink_Click(object sender, EventArgs e)
		{

			try
			{
				// Opening the modal save dialog deactivates this form, and the handler would
				// dispose it in the middle of the save; it is detached first.
				this.Deactivate -= ImageExportPanel_Deactivate;
				ScaleFactorValue = fontScaleTracker.Value;
				// Turns the slider value into BaseDimension in reverse: slider 1..20 becomes
				// 20..1, so the default slider value of 10 gives 11. A smaller BaseDimension makes
				// ZedGraph scale fonts and pens up, so a higher slider value gives thicker lines.
				float fontScale = (float) (fontScaleTracker.Maximum + 1 - fontScaleTracker.Value);

				// The image is rendered before the dialog opens, at the width and height in the
				// boxes when the link is clicked.
				Image img = getPlotAsImage(graphPane, (float)EnvironmentVariables.Util.SafeParse(widthTextBox.Text), (float)EnvironmentVariables.Util.SafeParse(heightTextBox.Text),fontScale);
				SaveFileDialog sfd = System.Windows.Forms.SmartFileDialog.getSaveFileDialog("ImageExportPanel");
				sfd.Filter = "PNG (*.png)|*.png|JPG (*.jpg)|*.jpg|BMP (*.bmp)|*.bmp";
				sfd.FileName = this.exportName;
				// FilterIndex counts from 1, hence the - 1 when picking the format. On OK the file
				// is written and the panel disposed; on Cancel the Deactivate handler is attached
				// again so the panel once more closes when it loses focus.
				if (sfd.ShowDialog(this.FindForm()) == DialogResult.OK)
				{
					// The format follows the chosen filter: PNG, JPG or BMP.
					img.Save(sfd.FileName, new[] { System.Drawing.Imaging.ImageFormat.Png, System.Drawing.Imaging.ImageFormat.Jpeg, System.Drawing.Imaging.ImageFormat.Bmp }[sfd.FilterIndex - 1]);
					this.Dispose();
				}
				else
				{
					this.Deactivate += ImageExportPanel_Deactivate;
				}
				sfd.Dispose();

			}
			catch (Exception ex)
			{
				// Catches failures from rendering, from the dialog and from writing the file, and
				// shows the exception message.
				Telerik.WinControls.RadMessageBox.Show(this, "Image could not be saved due to unknown reason!\n" + ex.Message, "Export Error", MessageBoxButtons.OK, Telerik.WinControls.RadMessageIcon.Error);
			}
		}


		/// <summary>
		/// Draws the whole source image scaled into a new width x height bitmap that keeps the
		/// source DPI. SourceCopy replaces destination pixels instead of blending them, and
		/// TileFlipXY mirrors edge pixels when the bicubic filter samples past the border, which
		/// keeps a faint frame from appearing around the result.
		/// </summary>
		public static Bitmap ResizeImage(Image image, int width, int height)
		{
			var destRect = new Rectangle(0, 0, width, height);
			var destImage = new Bitmap(width, height);

			destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

			using (var graphics = Graphics.FromImage(destImage))
			{
				graphics.CompositingMode = CompositingMode.SourceCopy;
				graphics.CompositingQuality = CompositingQuality.HighQuality;
				graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
				graphics.SmoothingMode = SmoothingMode.HighQuality;
				graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

				using (var wrapMode = new System.Drawing.Imaging.ImageAttributes())
				{
					wrapMode.SetWrapMode(WrapMode.TileFlipXY);
					graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
				}
			}

			return destImage;
		}


		/// <summary>
		/// Renders the pane at width x height pixels on a white background with fonts and pens
		/// scaled by scaleFactor, then sets the size, fill and scaling flags back. The pane is
		/// changed during the call. Afterwards BaseDimension is set to 8, whatever it held before.
		/// </summary>
		public static Image getPlotAsImage(GraphPane graphPane, float width, float height, float scaleFactor=9)
		{
			Color oldFill = graphPane.Fill.Color;

			graphPane.Fill.Color = Color.White;

			graphPane.IsPenWidthScaled = true;
			graphPane.IsFontsScaled = true;

			float oldWidth = graphPane.Rect.Width;
			float oldHeight = graphPane.Rect.Height;

			graphPane.Rect = new RectangleF(graphPane.Rect.X, graphPane.Rect.Y, width, height);
			graphPane.BaseDimension = scaleFactor;

			// Recomputes the pane's scale factor from the new Rect and BaseDimension, so GetImage
			// draws at the export size.
			graphPane.CalcScaleFactor();

			Bitmap img = graphPane.GetImage();

			graphPane.Rect = new RectangleF(graphPane.Rect.X, graphPane.Rect.Y, oldWidth, oldHeight);
			graphPane.BaseDimension = 8;
			graphPane.IsPenWidthScaled = false;
			graphPane.IsFontsScaled = false;

			graphPane.Fill.Color = oldFill;

			return img;
		}

		/// <summary>
		/// Turning Keep Ratio on reads the ratio again from the current boxes, so later edits keep
		/// the proportions the user typed rather than the control's; 400 and 200 give 2.
		/// </summary>
		void keepRatioCheck_ToggleStateChanged(object sender, Telerik.WinControls.UI.StateChangedEventArgs args)
		{
			if (keepRatioCheck.Checked)
			{
				originalRatio = EnvironmentVariables.Util.SafeParse(widthTextBox.Text) / EnvironmentVariables.Util.SafeParse(heightTextBox.Text);
			}
		}


		/// <summary>
		/// When one box changes, the other is recomputed from originalRatio and truncated to an
		/// int; with a ratio of 1.5, a width of 1000 gives a height of 666. The other box's
		/// TextChanged handler is detached around the write, so that write does not set off a
		/// rewrite of the first box and start a loop.
		/// </summary>
		void textChanged(object sender, EventArgs e)
		{
			if (keepRatioCheck.Checked)
			{
				if (sender == widthTextBox)
				{
					heightTextBox.TextChanged -= textChanged;
					heightTextBox.Text = ((int) (EnvironmentVariables.Util.SafeParse(widthTextBox.Text) /originalRatio)).ToString();
					heightTextBox.TextChanged += textChanged;
				}
				else if (sender == heightTextBox)
				{
					widthTextBox.TextChanged -= textChanged;
					widthTextBox.Text = ((int)(EnvironmentVariables.Util.SafeParse(heightTextBox.Text) * originalRatio)).ToString();
					widthTextBox.TextChanged += textChanged;
				}
			}

		}

		/// <summary>
		/// Both checks must pass. The first keeps the value between 0 and 10000 exclusive; the
		/// second allows only whole positive numbers. So "12.5", "-3", "0" and an empty box are
		/// refused, and the edit that would produce them is cancelled.
		/// </summary>
		void textChanging(object sender, Telerik.WinControls.TextChangingEventArgs e)
		{
			double result = 0;
			uint uresult = 0;
			e.Cancel = !(EnvironmentVariables.Util.TrySafeParse(e.NewValue, false, out result) && result > 0 && result < 10000);
			e.Cancel = e.Cancel || !uint.TryParse(e.NewValue, out uresult) || uresult == 0;
		}

		/// <summary>
		/// Shows the slider value in the tooltip 15 px to the right of the current cursor position,
		/// converted to this form's client coordinates.
		/// </summary>
		private void fontScaleTracker_ValueChanged(object sender, EventArgs e)
		{
			Point p = PointToClient(Cursor.Position);
			toolTip.Show(this.fontScaleTracker.Value.ToString(), this, new Point(p.X+15,p.Y));
		}

	}
}
