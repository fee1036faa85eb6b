namespace LicenseManager.Perspectives
{
    partial class NewReleaseForm
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.productTypeLabel = new Telerik.WinControls.UI.RadLabel();
            this.productDropDown = new GuiTemplates.TemplateDropDownTreeBox();
            this.releaseTypeLabel = new Telerik.WinControls.UI.RadLabel();
            this.officialReleaseRadioButton = new Telerik.WinControls.UI.RadRadioButton();
            this.rdReleaseRadioButton = new Telerik.WinControls.UI.RadRadioButton();
            this.radLabel3 = new Telerik.WinControls.UI.RadLabel();
            this.versionTextBox = new Telerik.WinControls.UI.RadTextBoxControl();
            this.radLabel4 = new Telerik.WinControls.UI.RadLabel();
            this.urlTextBox = new Telerik.WinControls.UI.RadTextBoxControl();
            this.radLabel6 = new Telerik.WinControls.UI.RadLabel();
            this.releaseNotesPanel = new Telerik.WinControls.UI.RadPanel();
            this.publishButton = new Telerik.WinControls.UI.RadButton();
            this.SuspendLayout();
            // 
            // productTypeLabel
            // 
            this.productTypeLabel.Location = new System.Drawing.Point(20, 18);
            this.productTypeLabel.Size = new System.Drawing.Size(78, 18);
            this.productTypeLabel.TabIndex = 0;
            this.productTypeLabel.Text = "Product";
            // 
            // productDropDown
            // 
            this.productDropDown.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.productDropDown.Location = new System.Drawing.Point(125, 16);
            this.productDropDown.DropDownHeight = 400;
            this.productDropDown.Size = new System.Drawing.Size(440, 21);
            this.productDropDown.TabIndex = 1;
            // 
            // releaseTypeLabel
            // 
            this.releaseTypeLabel.Location = new System.Drawing.Point(20, 48);
            this.releaseTypeLabel.Size = new System.Drawing.Size(84, 18);
            this.releaseTypeLabel.TabIndex = 2;
            this.releaseTypeLabel.Text = "Release Type";
            // 
            // officialReleaseRadioButton
            // 
            this.officialReleaseRadioButton.Location = new System.Drawing.Point(125, 48);
            this.officialReleaseRadioButton.TabIndex = 3;
            this.officialReleaseRadioButton.Text = "Official";
            // 
            // rdReleaseRadioButton
            // 
            this.rdReleaseRadioButton.Location = new System.Drawing.Point(200, 48);
            this.rdReleaseRadioButton.TabIndex = 4;
            this.rdReleaseRadioButton.Text = "R&D";
            // 
            // radLabel3
            // 
            this.radLabel3.Location = new System.Drawing.Point(20, 78);
            this.radLabel3.Size = new System.Drawing.Size(76, 18);
            this.radLabel3.TabIndex = 5;
            this.radLabel3.Text = "Version";
            // 
            // versionTextBox
            // 
            this.versionTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.versionTextBox.Location = new System.Drawing.Point(125, 77);
            this.versionTextBox.Size = new System.Drawing.Size(440, 20);
            this.versionTextBox.TabIndex = 6;
            // 
            // radLabel4
            // 
            this.radLabel4.Location = new System.Drawing.Point(20, 108);
            this.radLabel4.Size = new System.Drawing.Size(98, 18);
            this.radLabel4.TabIndex = 7;
            this.radLabel4.Text = "Update URL";
            // 
            // urlTextBox
            // 
            this.urlTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.urlTextBox.Location = new System.Drawing.Point(125, 107);
            this.urlTextBox.Size = new System.Drawing.Size(440, 20);
            this.urlTextBox.TabIndex = 8;
            // 
            // radLabel6
            // 
            this.radLabel6.Location = new System.Drawing.Point(20, 138);
            this.radLabel6.Size = new System.Drawing.Size(77, 18);
            this.radLabel6.TabIndex = 9;
            this.radLabel6.Text = "Release Notes";
            // 
            // releaseNotesPanel
            // 
            this.releaseNotesPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.releaseNotesPanel.Location = new System.Drawing.Point(125, 137);
            this.releaseNotesPanel.Size = new System.Drawing.Size(440, 250);
            this.releaseNotesPanel.TabIndex = 10;
            // 
            // publishButton
            // 
            this.publishButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.publishButton.Location = new System.Drawing.Point(465, 399);
            this.publishButton.Size = new System.Drawing.Size(100, 24);
            this.publishButton.TabIndex = 11;
            this.publishButton.Text = "Publish";
            // 
            // NewReleaseForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(584, 436);
            this.Controls.Add(this.publishButton);
            this.Controls.Add(this.releaseNotesPanel);
            this.Controls.Add(this.radLabel6);
            this.Controls.Add(this.urlTextBox);
            this.Controls.Add(this.radLabel4);
            this.Controls.Add(this.versionTextBox);
            this.Controls.Add(this.radLabel3);
            this.Controls.Add(this.rdReleaseRadioButton);
            this.Controls.Add(this.officialReleaseRadioButton);
            this.Controls.Add(this.releaseTypeLabel);
            this.Controls.Add(this.productDropDown);
            this.Controls.Add(this.productTypeLabel);
            this.MinimumSize = new System.Drawing.Size(450, 350);
            this.Text = "New Release";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
