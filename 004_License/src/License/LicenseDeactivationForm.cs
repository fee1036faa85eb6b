/*
 * Shows the current license key read-only and lets the user deactivate that license on this
 * machine. The constructor fills the text box from the shared license singleton. Clicking the link
 * asks for confirmation, then for a save path, and passes that path to the singleton's
 * deactivation call, which stores a receipt there. On success the form tells the user which file
 * to send and closes; on failure it shows an error and stays open.
 */
using System.Drawing;
using System.Windows.Forms;
using LicenseNS;
using Telerik.WinControls;
using System.IO;

namespace License
{
	/// <summary>
	/// Summary description for LicenseDeactivationForm.
	/// </summary>
	public class LicenseDeactivationForm : Form
	{

        #region GUI Variables

        private Telerik.WinControls.UI.RadTextBox licenseKeyField;
        private GuiTemplates.LinkLabelTemplate deactivateLink;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
        #endregion

        public LicenseDeactivationForm()
		{
			InitializeComponent();
            // The key is read once, here, so the field shows the license as it was when the form
            // opened.
            licenseKeyField.Text = LicenseNS.License.Instance.getLicenseKey();
            MinimizeBox = false;
            MaximizeBox = false;
        }

        #region Event Handlers

		private void deactivateLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
            // Open message box asking to deactivate the license key on this computer
            if (RadMessageBox.Show(this, "You are about to deactive this product license from your machine.\nThis can not be reverted, are you sure you want to continue?", 
				"License Deactivation", MessageBoxButtons.YesNo, RadMessageIcon.Question) == DialogResult.Yes)
            {
                // Choosing No in the confirmation or cancelling this dialog leaves the license
                // untouched and the form open.
                var saveDialog = System.Windows.Forms.SmartFileDialog.getSaveFileDialog("LicenseDeactivation");
                saveDialog.FileName = "deactivation.info";
                if (saveDialog.ShowDialog(this) == DialogResult.OK)
                {
                    if (LicenseNS.License.Instance.DeactivateLicenseAndSafeReceipt(saveDialog.FileName))
                    {
                        // Only the file name, not the full chosen path, is put into the message.
                        var file = new FileInfo(saveDialog.FileName);
                        RadMessageBox.Show(this, "Deactivation successful.\nPlease send the file '" + file.Name + "' to support@licensing.example for confirmation.", 
                            "License Deactivation", MessageBoxButtons.OK, RadMessageIcon.Info);
                        // The form closes only after a successful deactivation, so after a failure
                        // the user can retry from the same window.
                        Close();
                    }
                    else
                        RadMessageBox.Show(this, "Something went wrong.\nLicense key could not be deactivated.", "License Deactivation", MessageBoxButtons.OK, RadMessageIcon.Error);
                }
            }
		}

        #endregion

        #region Dispose and InitializeComponent

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Owned components are released only on an explicit Dispose call, not from the
            // finalizer path.
            if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
        }

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.licenseKeyField = new Telerik.WinControls.UI.RadTextBox();
            this.deactivateLink = new GuiTemplates.LinkLabelTemplate();
            ((System.ComponentModel.ISupportInitialize)(this.licenseKeyField)).BeginInit();
            this.SuspendLayout();
            // 
            // licenseKeyField
            // 
            this.licenseKeyField.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.licenseKeyField.AutoSize = false;
            this.licenseKeyField.Location = new System.Drawing.Point(8, 7);
            this.licenseKeyField.Multiline = true;
            this.licenseKeyField.ReadOnly = true;
            this.licenseKeyField.Size = new System.Drawing.Size(318, 136);
            this.licenseKeyField.TabIndex = 0;
            // 
            // deactivateLink
            // 
            this.deactivateLink.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(194)))), ((int)(((byte)(41)))), ((int)(((byte)(42)))));
            this.deactivateLink.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.deactivateLink.AutoSize = true;
            this.deactivateLink.Cursor = System.Windows.Forms.Cursors.Hand;
            this.deactivateLink.DisabledLooksLikeLabel = false;
            this.deactivateLink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(43)))), ((int)(((byte)(152)))), ((int)(((byte)(212)))));
            this.deactivateLink.Location = new System.Drawing.Point(5, 154);
            this.deactivateLink.Size = new System.Drawing.Size(99, 13);
            this.deactivateLink.TabIndex = 1;
            this.deactivateLink.TabStop = true;
            this.deactivateLink.Text = "Deactivate License";
            this.deactivateLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.deactivateLink_LinkClicked);
            // 
            // LicenseDeactivationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(334, 176);
            this.Controls.Add(this.deactivateLink);
            this.Controls.Add(this.licenseKeyField);
            this.Text = "License";
            ((System.ComponentModel.ISupportInitialize)(this.licenseKeyField)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        } 

        #endregion

    }
}
