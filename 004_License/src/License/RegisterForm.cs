/*
 * Collects a license key and activates it online on a background task, or accepts a license file
 * picked from disk. While activation runs, the working flag blocks closing and the input panels
 * are swapped for a waiting label. The task hands its outcome to showRegResult, which moves itself
 * onto the UI thread, reports the result and restores the input panels. After a failed or
 * timed-out attempt it offers offline activation by writing a registration file for email.
 * DialogResult starts as Abort and becomes OK only after a successful activation or a valid
 * license file.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LicenseNS;
using System.Threading.Tasks;
using System.IO;
using System.Linq;
using Telerik.WinControls;

namespace License
{
	/// <summary>
	/// Summary description for RegisterForm.
	/// </summary>
	public class RegisterForm : Form
	{
		/// <summary>
		/// Receives, as an out argument, the license file produced by either register or
		/// checkLicenseFile.
		/// </summary>
		LicenseNS.License.LicenseFile licenseFile;

        string licensePath;
		
		/// <summary>
		/// Set when online activation starts and cleared by showRegResult; FormClosing reads it to
		/// refuse closing in between.
		/// </summary>
		bool working = false;
        private string productVersionNr;

        #region Gui Variables

        private Telerik.WinControls.UI.RadLabel radLabel2;
        private GuiTemplates.BorderlessPanel buttonPanel;
        private Telerik.WinControls.UI.RadLabel radLabel3;
        private GuiTemplates.LinkLabelTemplate button2;
        private GuiTemplates.LinkLabelTemplate button1;
        private Telerik.WinControls.UI.RadLabel idleLabel;
        private Telerik.WinControls.UI.RadTextBox licenseTextBox;
        private Telerik.WinControls.UI.RadLabel radLabel1;
        private GuiTemplates.BorderlessPanel mainPanel;
        private System.ComponentModel.IContainer components;

        #endregion

        /// <summary>
        /// Public so a caller can replace these texts before showing the form.
        /// </summary>
        public string ActivationAcceptedMessage = "Activation Accepted";
        public string ActivationFailedLicenseWrongMessage = "Activation failed\nLicense key is not valid!";
        public string ReplyEmail = "info@licensing.example";

        string softwareID = "";
        /// <summary>
        /// When false, a valid browsed file is not moved to licensePath; the value is also passed
        /// to register.
        /// </summary>
        bool createLicenseFile = true;

        public RegisterForm(String softwareID, string licensePath, string productVersionNr, bool createLicenseFile = true)
        {
            InitializeComponent();
            this.softwareID = softwareID;
            this.createLicenseFile = createLicenseFile;
            this.licensePath = licensePath;
            this.productVersionNr = productVersionNr;
            FormClosing += RegisterForm_FormClosing;
            idleLabel.Image = GuiTemplates.Properties.Resources.gen_fensatix_waiting;
            // Closing the form without activating therefore returns Abort to whoever called
            // ShowDialog.
            DialogResult = DialogResult.Abort;
            licenseTextBox.KeyDown += licenseTextBox_KeyDown;
            licenseTextBox.ShortcutsEnabled = true;
        }

        #region Events

        private void licenseTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Uses the non-short-circuit & on two bools, which gives the same result as && here.
            if (e.Control & e.KeyCode == Keys.A)
            {
                // Select All Text
                licenseTextBox.SelectAll();
            }
            else if (e.Control & e.KeyCode == Keys.Back)
            {
                // Delete Left of Cursor
                SendKeys.SendWait("^+{LEFT}{BACKSPACE}");
            }
        }

        /// <summary>
        /// Cancels every close attempt, including the title-bar button, while a background
        /// activation is still running.
        /// </summary>
        private void RegisterForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			e.Cancel = working;
		}

		private void registerButton_Click(object sender, EventArgs e)
        {
			licenseTextBox.Text = licenseTextBox.Text.Trim();
            // After trimming, every remaining whitespace character is removed, e.g. "AB12 CD34\n"
            // becomes "AB12CD34". The cleaned text is written back, so both the precheck and the
            // later online call use it.
            licenseTextBox.Text = new string(licenseTextBox.Text.Where(c => !Char.IsWhiteSpace(c)).ToArray());
			if (!String.IsNullOrEmpty(licenseTextBox.Text) && LicenseNS.License.precheckKey(licenseTextBox.Text))
			{
				Cursor = Cursors.WaitCursor;
				working = true;
				// Both links are disabled and the panels removed before the task starts, so a
				// second activation cannot begin while one is running.
				button1.Enabled = false;
				button2.Enabled = false;
				Controls.Remove(mainPanel);
				Controls.Remove(buttonPanel);
				Controls.Add(idleLabel);
				licenseTextBox.Visible = false;
				idleLabel.Visible = true;
				idleLabel.BringToFront();

				// LongRunning asks the scheduler for a dedicated thread, since the online call may
				// block for some time.
				Task.Factory.StartNew(register, TaskCreationOptions.LongRunning | TaskCreationOptions.AttachedToParent);
			}
			else
			{
				RadMessageBox.Show(this, "Please enter a valid license key first.", Text, MessageBoxButtons.OK, RadMessageIcon.Info);
			}
		}

        private void register()
        {
            try
            {
                var licenseHandler = new LicenseNS.License(softwareID, licensePath, productVersionNr);
                // A true return maps to SUCCESSFUL and false to FAILED, while any exception maps
                // to TIMEOUT. Both FAILED and TIMEOUT lead to the offline-activation prompt in
                // showRegResult.
                showRegResult(licenseHandler.register(licenseTextBox.Text, softwareID, out licenseFile, createLicenseFile) ? RegistrationResult.SUCCESSFUL : RegistrationResult.FAILED);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                showRegResult(RegistrationResult.TIMEOUT);
            }
        }

		private void showRegResult(RegistrationResult result)
		{
			// When called from the background task, Invoke re-enters this method on the UI thread
			// and blocks the task until that call, including any message boxes, returns.
			if (InvokeRequired)
				Invoke(new Action<RegistrationResult>(showRegResult), result);
			else
			{
				Cursor = Cursors.Default;

                if (result == RegistrationResult.SUCCESSFUL)
                {
                    // DialogResult is set to OK before Dispose tears the form down, so ShowDialog
                    // returns OK.
                    DialogResult = DialogResult.OK;
                    Dispose();
                }
                else
                if (result == RegistrationResult.WRONGSERIAL)
                {
                    // Message Box stating wrong key
                    RadMessageBox.Show(this, ActivationFailedLicenseWrongMessage, Text, MessageBoxButtons.OK, RadMessageIcon.Error);
                }
                else
                if (result == RegistrationResult.TIMEOUT || result == RegistrationResult.FAILED)
                {
                    // Message Box stating no internet -> ask for offline activation
                    if (RadMessageBox.Show(this, "Online activation not possible: Unable to reach activation server.\nDo you want to activate via email?", Text, MessageBoxButtons.YesNo, RadMessageIcon.Info) == System.Windows.Forms.DialogResult.Yes)
                    {
                        // Ask for path to save response file
                        var saveDialog = new SaveFileDialog();
                        saveDialog.FileName = "activation.info";
                        // Cancelling the save dialog skips writing the registration file but still
                        // restores the input panels below.
                        if (saveDialog.ShowDialog(this.FindForm()) == DialogResult.OK)
                        {
                            string path = saveDialog.FileName;
                            // Builds the offline registration file from the cleaned key and
                            // softwareID at the chosen path.
                            LicenseNS.License.createRegistrationFile(licenseTextBox.Text, softwareID, path);
                            RadMessageBox.Show(this, "Please send this file to " + ReplyEmail, Text, MessageBoxButtons.OK, RadMessageIcon.Info);
                        }
                        saveDialog.Dispose();
                    }
                }

				// Runs after every result, so the user gets the input panels back and can try
				// again.
				Controls.Remove(idleLabel);
				Controls.Add(mainPanel);
				Controls.Add(buttonPanel);
				idleLabel.Visible = false;
				licenseTextBox.Visible = true;
				button1.Enabled = true;
				button2.Enabled = true;
				working = false;
			}
		}

		private void browseButton_Click(object sender, EventArgs e)
        {
			var openDialog = new OpenFileDialog();
			openDialog.FileName = "license";
			if (openDialog.ShowDialog(this.FindForm()) == DialogResult.OK)
			{
                var licenseHandler = new LicenseNS.License(softwareID, licensePath, productVersionNr);
                // Only VALID is accepted; every other LicenseResult shows the wrong-key message.
                LicenseResult LCR = licenseHandler.checkLicenseFile(softwareID, openDialog.FileName, out licenseFile);
				if (LCR == LicenseResult.VALID)
				{
					if (createLicenseFile)
					{
						// File.Move throws if the destination exists, so an older license file at
						// licensePath is deleted first. The chosen file is moved, not copied, so
						// it disappears from where the user picked it.
						if (File.Exists(licensePath))
						{
							File.Delete(licensePath);
						}
						File.Move(openDialog.FileName, licensePath);
					}

					// DialogResult is set before the message box and Close, so the caller sees OK.
					DialogResult = DialogResult.OK;
					RadMessageBox.Show(this, ActivationAcceptedMessage, Text, MessageBoxButtons.OK, RadMessageIcon.None);

					Close();
				}
				else
				{
					RadMessageBox.Show(this, ActivationFailedLicenseWrongMessage, Text, MessageBoxButtons.OK, RadMessageIcon.Error);
				}
			}

			// Reached whether or not a file was chosen and whether or not it was valid.
			openDialog.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RegisterForm));
            this.radLabel2 = new Telerik.WinControls.UI.RadLabel();
            this.buttonPanel = new GuiTemplates.BorderlessPanel();
            this.radLabel3 = new Telerik.WinControls.UI.RadLabel();
            this.button2 = new GuiTemplates.LinkLabelTemplate();
            this.button1 = new GuiTemplates.LinkLabelTemplate();
            this.idleLabel = new Telerik.WinControls.UI.RadLabel();
            this.licenseTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.radLabel1 = new Telerik.WinControls.UI.RadLabel();
            this.mainPanel = new GuiTemplates.BorderlessPanel();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).BeginInit();
            this.buttonPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.idleLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.licenseTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mainPanel)).BeginInit();
            this.mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // radLabel2
            // 
            this.radLabel2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.radLabel2.Location = new System.Drawing.Point(18, 19);
            this.radLabel2.Size = new System.Drawing.Size(17, 18);
            this.radLabel2.TabIndex = 3;
            this.radLabel2.Text = "or";
            // 
            // buttonPanel
            // 
            this.buttonPanel.BackColor = System.Drawing.Color.White;
            this.buttonPanel.Controls.Add(this.radLabel3);
            this.buttonPanel.Controls.Add(this.radLabel2);
            this.buttonPanel.Controls.Add(this.button2);
            this.buttonPanel.Controls.Add(this.button1);
            this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonPanel.Location = new System.Drawing.Point(0, 110);
            this.buttonPanel.Padding = new System.Windows.Forms.Padding(12, 5, 12, 5);
            this.buttonPanel.Size = new System.Drawing.Size(333, 64);
            this.buttonPanel.TabIndex = 1;
            // 
            // radLabel3
            // 
            this.radLabel3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.radLabel3.Location = new System.Drawing.Point(126, 39);
            this.radLabel3.Size = new System.Drawing.Size(106, 18);
            this.radLabel3.TabIndex = 4;
            this.radLabel3.Text = "for offline activation";
            // 
            // button2
            // 
            this.button2.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(194)))), ((int)(((byte)(41)))), ((int)(((byte)(42)))));
            this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button2.AutoSize = true;
            this.button2.Cursor = System.Windows.Forms.Cursors.Hand;
            this.button2.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(43)))), ((int)(((byte)(152)))), ((int)(((byte)(212)))));
            this.button2.Location = new System.Drawing.Point(15, 40);
            this.button2.Size = new System.Drawing.Size(110, 13);
            this.button2.TabIndex = 3;
            this.button2.TabStop = true;
            this.button2.Text = "Browse License File...";
            this.button2.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // button1
            // 
            this.button1.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(194)))), ((int)(((byte)(41)))), ((int)(((byte)(42)))));
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button1.AutoSize = true;
            this.button1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.button1.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(43)))), ((int)(((byte)(152)))), ((int)(((byte)(212)))));
            this.button1.Location = new System.Drawing.Point(15, 2);
            this.button1.Size = new System.Drawing.Size(46, 13);
            this.button1.TabIndex = 2;
            this.button1.TabStop = true;
            this.button1.Text = "Activate";
            this.button1.Click += new System.EventHandler(this.registerButton_Click);
            // 
            // idleLabel
            // 
            this.idleLabel.AutoSize = false;
            this.idleLabel.BackColor = System.Drawing.Color.Transparent;
            this.idleLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.idleLabel.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.idleLabel.Location = new System.Drawing.Point(0, 0);
            this.idleLabel.Size = new System.Drawing.Size(275, 270);
            this.idleLabel.TabIndex = 0;
            this.idleLabel.Text = "Connecting...\nThis might take a few seconds.\n\n\n";
            this.idleLabel.TextAlignment = System.Drawing.ContentAlignment.BottomCenter;
            this.idleLabel.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.idleLabel.Visible = false;
            // 
            // licenseTextBox
            // 
            this.licenseTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.licenseTextBox.AutoSize = false;
            this.licenseTextBox.Location = new System.Drawing.Point(15, 37);
            this.licenseTextBox.Multiline = true;
            this.licenseTextBox.Size = new System.Drawing.Size(303, 67);
            this.licenseTextBox.TabIndex = 1;
            // 
            // radLabel1
            // 
            this.radLabel1.Location = new System.Drawing.Point(15, 12);
            this.radLabel1.Size = new System.Drawing.Size(193, 18);
            this.radLabel1.TabIndex = 2;
            this.radLabel1.Text = "Paste license key for online activation";
            // 
            // mainPanel
            // 
            this.mainPanel.BackColor = System.Drawing.Color.White;
            this.mainPanel.Controls.Add(this.radLabel1);
            this.mainPanel.Controls.Add(this.licenseTextBox);
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Location = new System.Drawing.Point(0, 0);
            this.mainPanel.Padding = new System.Windows.Forms.Padding(12);
            this.mainPanel.Size = new System.Drawing.Size(333, 110);
            this.mainPanel.TabIndex = 0;
            // 
            // RegisterForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(333, 174);
            this.Controls.Add(this.mainPanel);
            this.Controls.Add(this.buttonPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Register";
            ((System.ComponentModel.ISupportInitialize)(this.radLabel2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).EndInit();
            this.buttonPanel.ResumeLayout(false);
            this.buttonPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.idleLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.licenseTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mainPanel)).EndInit();
            this.mainPanel.ResumeLayout(false);
            this.mainPanel.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

    }
}
