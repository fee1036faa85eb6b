namespace LicenseManager.Plotting
{
    partial class ExportUsageDataGridForm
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
            this.rawDataChoice = new Telerik.WinControls.UI.RadRadioButton();
            this.removeDuplicatesChoice = new Telerik.WinControls.UI.RadRadioButton();
            this.addDuplicatesChoice = new Telerik.WinControls.UI.RadRadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.rawDataChoice)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.removeDuplicatesChoice)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.addDuplicatesChoice)).BeginInit();
            this.SuspendLayout();
            // 
            // rawDataChoice
            // 
            this.rawDataChoice.CheckState = System.Windows.Forms.CheckState.Checked;
            this.rawDataChoice.Location = new System.Drawing.Point(12, 12);
            this.rawDataChoice.Size = new System.Drawing.Size(67, 18);
            this.rawDataChoice.TabIndex = 0;
            this.rawDataChoice.Text = "Raw Data";
            this.rawDataChoice.ToggleState = Telerik.WinControls.Enumerations.ToggleState.On;
            // 
            // removeDuplicatesChoice
            // 
            this.removeDuplicatesChoice.Location = new System.Drawing.Point(12, 46);
            this.removeDuplicatesChoice.Size = new System.Drawing.Size(130, 18);
            this.removeDuplicatesChoice.TabIndex = 1;
            this.removeDuplicatesChoice.TabStop = false;
            this.removeDuplicatesChoice.Text = "Remove Double Pings";
            // 
            // addDuplicatesChoice
            // 
            this.addDuplicatesChoice.Location = new System.Drawing.Point(12, 79);
            this.addDuplicatesChoice.Size = new System.Drawing.Size(165, 18);
            this.addDuplicatesChoice.TabIndex = 2;
            this.addDuplicatesChoice.TabStop = false;
            this.addDuplicatesChoice.Text = "Induce Double Pings (> SN8)";
            // 
            // ExportUsageDataGridForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(193, 136);
            this.Controls.Add(this.addDuplicatesChoice);
            this.Controls.Add(this.removeDuplicatesChoice);
            this.Controls.Add(this.rawDataChoice);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Text = "Export Usage Data";
            ((System.ComponentModel.ISupportInitialize)(this.rawDataChoice)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.removeDuplicatesChoice)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.addDuplicatesChoice)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Telerik.WinControls.UI.RadRadioButton rawDataChoice;
        private Telerik.WinControls.UI.RadRadioButton removeDuplicatesChoice;
        private Telerik.WinControls.UI.RadRadioButton addDuplicatesChoice;
    }
}
