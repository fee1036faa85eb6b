namespace ChartLib.Elements
{
	partial class ImageExportPanel
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.keepRatioCheck = new Telerik.WinControls.UI.RadCheckBox();
			this.heightTextBox = new Telerik.WinControls.UI.RadTextBox();
			this.widthTextBox = new Telerik.WinControls.UI.RadTextBox();
			this.radLabel1 = new Telerik.WinControls.UI.RadLabel();
			this.radLabel2 = new Telerik.WinControls.UI.RadLabel();
			this.saveAsLink = new GuiTemplates.LinkLabelTemplate();
			this.cancelLink = new GuiTemplates.LinkLabelTemplate();
			this.groupBoxTemplate1 = new GuiTemplates.GroupBoxTemplate();
			this.fontScaleTracker = new System.Windows.Forms.TrackBar();
			this.radLabel3 = new Telerik.WinControls.UI.RadLabel();
			((System.ComponentModel.ISupportInitialize)(this.keepRatioCheck)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.heightTextBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.widthTextBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabel1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabel2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.groupBoxTemplate1)).BeginInit();
			this.groupBoxTemplate1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.fontScaleTracker)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabel3)).BeginInit();
			this.SuspendLayout();
			// 
			// keepRatioCheck
			// 
			this.keepRatioCheck.CheckAlignment = System.Drawing.ContentAlignment.MiddleRight;
			this.keepRatioCheck.Location = new System.Drawing.Point(6, 88);
			this.keepRatioCheck.Size = new System.Drawing.Size(74, 18);
			this.keepRatioCheck.TabIndex = 0;
			this.keepRatioCheck.Text = "Keep Ratio";
			this.keepRatioCheck.ToggleState = Telerik.WinControls.Enumerations.ToggleState.On;
			// 
			// heightTextBox
			// 
			this.heightTextBox.Location = new System.Drawing.Point(66, 62);
			this.heightTextBox.NullText = "Height in Pixel";
			this.heightTextBox.Size = new System.Drawing.Size(81, 20);
			this.heightTextBox.TabIndex = 1;
			// 
			// widthTextBox
			// 
			this.widthTextBox.Location = new System.Drawing.Point(66, 36);
			this.widthTextBox.NullText = "Width in Pixel";
			this.widthTextBox.Size = new System.Drawing.Size(81, 20);
			this.widthTextBox.TabIndex = 2;
			// 
			// radLabel1
			// 
			this.radLabel1.Location = new System.Drawing.Point(6, 36);
			this.radLabel1.Size = new System.Drawing.Size(36, 18);
			this.radLabel1.TabIndex = 3;
			this.radLabel1.Text = "Width";
			// 
			// radLabel2
			// 
			this.radLabel2.Location = new System.Drawing.Point(6, 64);
			this.radLabel2.Size = new System.Drawing.Size(40, 18);
			this.radLabel2.TabIndex = 4;
			this.radLabel2.Text = "Height";
			// 
			// saveAsLink
			// 
			this.saveAsLink.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(194)))), ((int)(((byte)(41)))), ((int)(((byte)(42)))));
			this.saveAsLink.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.saveAsLink.AutoSize = true;
			this.saveAsLink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(43)))), ((int)(((byte)(152)))), ((int)(((byte)(212)))));
			this.saveAsLink.Location = new System.Drawing.Point(91, 158);
			this.saveAsLink.Size = new System.Drawing.Size(56, 13);
			this.saveAsLink.TabIndex = 5;
			this.saveAsLink.TabStop = true;
			this.saveAsLink.Text = "Save As...";
			// 
			// cancelLink
			// 
			this.cancelLink.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(194)))), ((int)(((byte)(41)))), ((int)(((byte)(42)))));
			this.cancelLink.AutoSize = true;
			this.cancelLink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(43)))), ((int)(((byte)(152)))), ((int)(((byte)(212)))));
			this.cancelLink.Location = new System.Drawing.Point(2, 158);
			this.cancelLink.Size = new System.Drawing.Size(40, 13);
			this.cancelLink.TabIndex = 6;
			this.cancelLink.TabStop = true;
			this.cancelLink.Text = "Cancel";
			// 
			// groupBoxTemplate1
			// 
			this.groupBoxTemplate1.BackColor = System.Drawing.Color.White;
			this.groupBoxTemplate1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(59)))), ((int)(((byte)(90)))), ((int)(((byte)(130)))));
			this.groupBoxTemplate1.Controls.Add(this.radLabel3);
			this.groupBoxTemplate1.Controls.Add(this.fontScaleTracker);
			this.groupBoxTemplate1.Controls.Add(this.cancelLink);
			this.groupBoxTemplate1.Controls.Add(this.heightTextBox);
			this.groupBoxTemplate1.Controls.Add(this.saveAsLink);
			this.groupBoxTemplate1.Controls.Add(this.keepRatioCheck);
			this.groupBoxTemplate1.Controls.Add(this.radLabel2);
			this.groupBoxTemplate1.Controls.Add(this.widthTextBox);
			this.groupBoxTemplate1.Controls.Add(this.radLabel1);
			this.groupBoxTemplate1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxTemplate1.HeaderImage = null;
			this.groupBoxTemplate1.Location = new System.Drawing.Point(0, 0);
			this.groupBoxTemplate1.Padding = new System.Windows.Forms.Padding(1, 26, 1, 1);
			// 
			// 
			// 
			this.groupBoxTemplate1.RootElement.Padding = new System.Windows.Forms.Padding(1, 26, 1, 1);
			this.groupBoxTemplate1.Size = new System.Drawing.Size(151, 180);
			this.groupBoxTemplate1.TabIndex = 7;
			this.groupBoxTemplate1.Title = "Export Settings";
			// 
			// fontScaleTracker
			// 
			this.fontScaleTracker.Location = new System.Drawing.Point(66, 110);
			this.fontScaleTracker.Maximum = 20;
			this.fontScaleTracker.Minimum = 1;
			this.fontScaleTracker.Size = new System.Drawing.Size(81, 45);
			this.fontScaleTracker.TabIndex = 7;
			this.fontScaleTracker.Value = 10;
			this.fontScaleTracker.ValueChanged += new System.EventHandler(this.fontScaleTracker_ValueChanged);
			// 
			// radLabel3
			// 
			this.radLabel3.Location = new System.Drawing.Point(6, 112);
			this.radLabel3.Size = new System.Drawing.Size(55, 18);
			this.radLabel3.TabIndex = 5;
			this.radLabel3.Text = "Line Scale";
			// 
			// ImageExportPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(151, 180);
			this.Controls.Add(this.groupBoxTemplate1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			((System.ComponentModel.ISupportInitialize)(this.keepRatioCheck)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.heightTextBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.widthTextBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabel1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabel2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.groupBoxTemplate1)).EndInit();
			this.groupBoxTemplate1.ResumeLayout(false);
			this.groupBoxTemplate1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.fontScaleTracker)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabel3)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

        private Telerik.WinControls.UI.RadCheckBox keepRatioCheck;
        private Telerik.WinControls.UI.RadTextBox heightTextBox;
        private Telerik.WinControls.UI.RadTextBox widthTextBox;
        private Telerik.WinControls.UI.RadLabel radLabel1;
        private Telerik.WinControls.UI.RadLabel radLabel2;
        private GuiTemplates.LinkLabelTemplate saveAsLink;
        private GuiTemplates.LinkLabelTemplate cancelLink;
        private GuiTemplates.GroupBoxTemplate groupBoxTemplate1;
		private Telerik.WinControls.UI.RadLabel radLabel3;
		private System.Windows.Forms.TrackBar fontScaleTracker;

	}
}
