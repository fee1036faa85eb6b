namespace LicenseManager
{
    partial class ZohoConnectionForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZohoConnectionForm));
            this.radLabel1 = new Telerik.WinControls.UI.RadLabel();
            this.messageText = new Telerik.WinControls.UI.RadLabel();
            this.yesButton = new Telerik.WinControls.UI.RadButton();
            this.noButton = new Telerik.WinControls.UI.RadButton();
            this.cancelButton = new Telerik.WinControls.UI.RadButton();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.messageText)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.yesButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.noButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cancelButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // radLabel1
            // 
            this.radLabel1.AutoSize = false;
            this.radLabel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("radLabel1.BackgroundImage")));
            this.radLabel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.radLabel1.Location = new System.Drawing.Point(12, 12);
            this.radLabel1.Size = new System.Drawing.Size(115, 106);
            this.radLabel1.TabIndex = 0;
            // 
            // messageText
            // 
            this.messageText.AutoSize = false;
            this.messageText.Location = new System.Drawing.Point(133, 12);
            this.messageText.Size = new System.Drawing.Size(216, 75);
            this.messageText.TabIndex = 1;
            this.messageText.Text = "Do you want to connect this license to ZOHO CRM?";
            this.messageText.TextAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // yesButton
            // 
            this.yesButton.Location = new System.Drawing.Point(133, 93);
            this.yesButton.Size = new System.Drawing.Size(69, 24);
            this.yesButton.TabIndex = 2;
            this.yesButton.Text = "Yes";
            // 
            // noButton
            // 
            this.noButton.Location = new System.Drawing.Point(208, 93);
            this.noButton.Size = new System.Drawing.Size(69, 24);
            this.noButton.TabIndex = 3;
            this.noButton.Text = "No";
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(283, 93);
            this.cancelButton.Size = new System.Drawing.Size(69, 24);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            // 
            // ZohoConnectionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(361, 131);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.noButton);
            this.Controls.Add(this.yesButton);
            this.Controls.Add(this.messageText);
            this.Controls.Add(this.radLabel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.RootElement.ApplyShapeToControl = true;
            this.Text = "ZohoConnectionForm";
            ((System.ComponentModel.ISupportInitialize)(this.radLabel1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.messageText)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.yesButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.noButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cancelButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private Telerik.WinControls.UI.RadLabel radLabel1;
        private Telerik.WinControls.UI.RadLabel messageText;
        private Telerik.WinControls.UI.RadButton yesButton;
        private Telerik.WinControls.UI.RadButton noButton;
        private Telerik.WinControls.UI.RadButton cancelButton;
    }
}
