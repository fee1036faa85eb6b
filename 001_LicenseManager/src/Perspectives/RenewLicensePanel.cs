/*
 * Lets an operator look up an existing activation key, adjust its end dates and issue a
 * replacement key. Text typed into the key box goes through licenseTextBox_TextChanged to
 * setSelectedLicense, which loads the record from the shared dao, fills the summary box, enables
 * the date controls and fills the pickers with default dates. The pickers' ValueChanged handlers
 * keep the remaining-days labels current, and the extend buttons move a picker forward by 365
 * days. GenerateButton_Click then builds a generator from the picker values and selectedLicense,
 * stores the returned license through dao and appends its key to the output box.
 */
using EnvironmentVariables;
using LicenseManager;
using RegistrationDataLayer;
using System;
using System.Drawing;
using System.Text;
using Telerik.WinControls.UI;

namespace LicenseManager.Perspectives
{
	public class RenewLicensePanel : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
		private Telerik.WinControls.UI.RadTextBox licenseInfoBox;
		private Telerik.WinControls.UI.RadDateTimePicker terminalDatePicker;
		private Telerik.WinControls.UI.RadDateTimePicker updateEndDatePicker;
		private Telerik.WinControls.UI.RadButton generateButton;
		private Telerik.WinControls.UI.RadLabel radLabel1;
		private Telerik.WinControls.UI.RadLabel updateEndLabel;
		private Telerik.WinControls.UI.RadButton extendUpdatesButton;
		private Telerik.WinControls.UI.RadButton extendLicenseButton;
		private GuiTemplates.TextBoxWithTimeDelay licenseTextBox;
		private Telerik.WinControls.UI.RadTextBox newLicenseTextBox;
		/// <summary>
		/// Shared singleton instance, used both to look up keys and to store newly generated
		/// licenses.
		/// </summary>
		private RegDbDAO_LocalCacheWrapper dao = RegDbDAO_LocalCacheWrapper.Instance;
		/// <summary>
		/// Null until a key matches a record; generateButton is enabled only while this is set,
		/// which is what lets GenerateButton_Click and buildLicenseGenerator read it without a null
		/// check.
		/// </summary>
		private LicenseInfo selectedLicense = null;
		private GuiTemplates.TooltipTemplate tooltip = new GuiTemplates.TooltipTemplate(null);
		private Telerik.WinControls.UI.RadLabel updateRemainingLabel;
		private Telerik.WinControls.UI.RadLabel terminalRemainingLabel;

		public RenewLicensePanel()
        {
            InitializeComponent();
            Dock = System.Windows.Forms.DockStyle.Fill;
            licenseTextBox.TextChanged += licenseTextBox_TextChanged;
            // Runs after InitializeComponent, so this 200 replaces the 800 set there.
            licenseTextBox.DelayInMS = 200;
            generateButton.Click += GenerateButton_Click;
            extendUpdatesButton.Click += ExtendUpdatesButton_Click;
            extendLicenseButton.Click += ExtendLicenseButton_Click;

            // Nothing can be extended or re-dated until a license is selected; setSelectedLicense
            // enables these controls again.
            extendLicenseButton.Enabled = false;
            extendUpdatesButton.Enabled = false;
            terminalDatePicker.Enabled = false;
            extendLicenseButton.Enabled = false;

            terminalDatePicker.ValueChanged += TerminalDatePicker_ValueChanged;
            updateEndDatePicker.ValueChanged += UpdateEndDatePicker_ValueChanged;

            tooltip.attachTo(extendLicenseButton, "Adds 365 days to the currently selected date");
            tooltip.attachTo(extendUpdatesButton, "Adds 365 days to the currently selected date");

        }

		/// <summary>
		/// Casting TotalDays to int truncates toward zero, so a date 36.7 days ahead shows 36, and
		/// anything less than one full day either side of now shows 0 and turns the label red.
		/// </summary>
		private void UpdateEndDatePicker_ValueChanged(object sender, System.EventArgs e)
        {
            int days = (int)updateEndDatePicker.Value.Subtract(DateTime.Now).TotalDays;
            updateRemainingLabel.Text = days.ToFormattedString() + " Days remaining";
            updateRemainingLabel.ForeColor = days <= 0 ? GuiTemplates.TemplateColors.TELVOTRO_RED : Color.Black;
        }

		private void TerminalDatePicker_ValueChanged(object sender, System.EventArgs e)
        {
            int days = (int)terminalDatePicker.Value.Subtract(DateTime.Now).TotalDays;
            terminalRemainingLabel.Text = days.ToFormattedString() + " Days remaining";
            terminalRemainingLabel.ForeColor = days <= 0 ? GuiTemplates.TemplateColors.TELVOTRO_RED : Color.Black;
        }

		/// <summary>
		/// Adds to the picker's current value, not to today, so two clicks on a date 10 days out
		/// give 740 days out; TerminalDatePicker_ValueChanged then updates the remaining-days
		/// label.
		/// </summary>
		private void ExtendLicenseButton_Click(object sender, EventArgs e)
        {
            terminalDatePicker.Value = terminalDatePicker.Value.AddDays(365);
        }

		private void ExtendUpdatesButton_Click(object sender, EventArgs e)
        {
            updateEndDatePicker.Value = updateEndDatePicker.Value.AddDays(365);
        }

		/// <summary>
		/// Requires at least one whole day ahead: a terminal date 0.9 days out truncates to 0 and
		/// is rejected with a message box. After the link prompt, Cancel aborts, Yes registers the
		/// new key through AddLicenseKey and marks it linked, and any other answer issues the key
		/// without linking.
		/// </summary>
		private void GenerateButton_Click(object sender, System.EventArgs e)
        {
            bool activeUntilInFuture = (int)terminalDatePicker.Value.Subtract(DateTime.Now).TotalDays > 0;

            if (activeUntilInFuture)
            {
                System.Windows.Forms.DialogResult zohoLink = LicenseManagerForm.Instance.askForZohoConnection();
                if ((zohoLink != System.Windows.Forms.DialogResult.Cancel))
                {

                    bool linkWithZoho = (zohoLink == System.Windows.Forms.DialogResult.Yes);
                    LicenseInfo newLicense = buildLicenseGenerator().generate(selectedLicense.Email, selectedLicense.SoftwareID);
                    if (newLicense == null)
                    {
                        Telerik.WinControls.RadMessageBox.Show(this, "The license service issued no new key!", "No Key Issued", System.Windows.Forms.MessageBoxButtons.OK, Telerik.WinControls.RadMessageIcon.Error);
                        return;
                    }
                    if (newLicense != null && linkWithZoho)
                    {
                        EnvironmentVariables.ZohoFunctions.AddLicenseKey(newLicense.Email, newLicense.LicenseKey, true);
                        newLicense.setZohoLinked(true);
                    }

                    // Reached only with a non-null license. It is stored before its key is shown,
                    // and the output box is appended to rather than replaced, so several keys
                    // generated for one selection pile up until setSelectedLicense clears the box.
                    dao.setLicenseInfo(newLicense);
                    newLicenseTextBox.Text += Environment.NewLine + "New License Key:" + Environment.NewLine + newLicense.LicenseKey;
                }
            }
            else
            {
                Telerik.WinControls.RadMessageBox.Show(this, "The activation end date (terminal date) must be in the future!", "Invalid Input", System.Windows.Forms.MessageBoxButtons.OK, Telerik.WinControls.RadMessageIcon.Error);
            }
        }

        /// <summary>
        /// Picks the generator by precedence: perpetual licenses first, whatever
        /// ALLOW_FINAL_DATE_LICENSES says, then a fixed end date when that flag is set, otherwise a
        /// day count. The day count is clamped at 0, so a terminal date in the past gives 0 rather
        /// than a negative number.
        /// </summary>
        private ALicenseGenerator buildLicenseGenerator()
        {
            int maxDaysAllowable = Math.Max(0, (int)terminalDatePicker.Value.Subtract(DateTime.Now).TotalDays);
            ALicenseGenerator generator = null;

            if (this.selectedLicense.IsPerpetual)
            {
                generator = new PerpetualLicense(LicenseManagerForm.LicenseClient, maxDaysAllowable, updateEndDatePicker.Value);
            }
            else if (LicenseManagerForm.ALLOW_FINAL_DATE_LICENSES)
            {
                generator = new AnnualLicenseByDate(LicenseManagerForm.LicenseClient, terminalDatePicker.Value);
            }
            else
            {
                generator = new AnnualLicenseByDays(LicenseManagerForm.LicenseClient, maxDaysAllowable);
            }

            return generator;
        }

        private void licenseTextBox_TextChanged(object sender, EventArgs e)
        {
            // Whitespace-only input counts as empty, so it clears the selection instead of
            // querying.
            string trimmedKey = licenseTextBox.Text.Trim();
            if (!string.IsNullOrEmpty(trimmedKey))
            {
                LicenseInfo license = dao.getLicenseInfo(trimmedKey, "", false);
                // A key with no record passes null on, which shows the not-found message and
                // disables generation.
                setSelectedLicense(license);
            }
            else
            {
                setSelectedLicense(null);
            }
        }

        /// <summary>
        /// Resets the controls first and then enables only what the selected license supports; the
        /// update-end controls are visible only for perpetual licenses. The output box is cleared
        /// on every call, including for a null license.
        /// </summary>
        private void setSelectedLicense(RegistrationDataLayer.LicenseInfo license)
        {
            this.selectedLicense = license;

            extendLicenseButton.Enabled = false;
            terminalDatePicker.Enabled = false;
            extendLicenseButton.Enabled = false;

            bool isPerpetual = license != null && license.IsPerpetual;
            extendUpdatesButton.Visible = isPerpetual;
            updateEndDatePicker.Visible = isPerpetual;
            updateEndLabel.Visible = isPerpetual;
            updateRemainingLabel.Visible = isPerpetual;
            generateButton.Enabled = license != null;

            this.newLicenseTextBox.Text = "";

            if (license != null)
            {
                StringBuilder str = new StringBuilder();

                str.Append("Email:\t" + license.Email);
                Product prod = dao.getProduct(license.SoftwareID);
                str.Append(Environment.NewLine + "Name:\t" + license.FirstName + " " + license.Name);
                str.Append(Environment.NewLine + "Institute:\t" + license.Institute);
                str.Append(Environment.NewLine + "Product:\t" + prod.ProductName + " " + prod.DisplayName + Environment.NewLine);

                terminalDatePicker.Enabled = true;
                extendLicenseButton.Enabled = true;
                extendUpdatesButton.Enabled = license.IsPerpetual;
                updateEndDatePicker.Enabled = license.IsPerpetual;
                if (license.IsPerpetual)
                {
                    // The pickers are assigned before their Text is read into the summary, so the
                    // summary shows the new defaults; when the date changes, these assignments
                    // also refresh the remaining-days labels through the ValueChanged handlers.
                    updateEndDatePicker.Value = this.parseUpdateEndDate(license.LicenseKey);
                    terminalDatePicker.Value = this.getTerminalDateDefaultValue(license);
                    str.Append(Environment.NewLine + "Update End Date:\t" + updateEndDatePicker.Text);
                }
                else
                {
                    terminalDatePicker.Value = this.getTerminalDateDefaultValue(license);
                }
                str.Append(Environment.NewLine + "Active Until:\t" + terminalDatePicker.Text);


                this.licenseInfoBox.Text = str.ToString();
            }
            else
            {
                this.licenseInfoBox.Text = "License not found in Database";
            }
        }

        /// <summary>
        /// Returns today plus the days left before the end date read from the key, clamped to
        /// 0..365 for perpetual licenses and 0..9999 otherwise. For example, 500 days left gives
        /// 365 days out for a perpetual license and 500 for any other; a license that has already
        /// ended, or a key with no end date, gives today.
        /// </summary>
        private DateTime getTerminalDateDefaultValue(RegistrationDataLayer.LicenseInfo info)
        {
            TELVOTRORegistrationUtil.Util.getDynamicTrialDuration(info.LicenseKey);
            TELVOTRORegistrationUtil.Util.LICENSEENDDATEREGEX.IsMatch(info.LicenseKey);
            DateTime activationDate = TELVOTRORegistrationUtil.Util.parseActivationDateString(info.ActivationDate);
            DateTime? licenseEnd = TELVOTRORegistrationUtil.Util.parseLicenseEndDateFromKey(info.LicenseKey, activationDate);

            int maxDaysOut = 0;
            int dayCap = info.IsPerpetual ? 365 : 9999;
            if (licenseEnd.HasValue)
            {
                maxDaysOut = Math.Min(dayCap, Math.Max(0, (int)licenseEnd.Value.Subtract(DateTime.Now).TotalDays));
            }
            return DateTime.Now.AddDays(maxDaysOut);
        }

        /// <summary>
        /// Falls back to now when the key yields no update end date, so the picker always gets a
        /// value.
        /// </summary>
        private DateTime parseUpdateEndDate(string key)
        {
            DateTime? endDate = TELVOTRORegistrationUtil.Util.parseUpdateEndDate(key, DateTime.Now);
            if (!endDate.HasValue) endDate = DateTime.Now;
            return endDate.Value;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }



        /// <summary>
        /// Designer layout. The constructor runs after this and overrides some of these settings,
        /// such as the text box delay and the enabled state of the extend buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.licenseTextBox = new GuiTemplates.TextBoxWithTimeDelay();
            this.licenseInfoBox = new Telerik.WinControls.UI.RadTextBox();
            this.terminalDatePicker = new Telerik.WinControls.UI.RadDateTimePicker();
            this.updateEndDatePicker = new Telerik.WinControls.UI.RadDateTimePicker();
            this.generateButton = new Telerik.WinControls.UI.RadButton();
            this.radLabel1 = new Telerik.WinControls.UI.RadLabel();
            this.updateEndLabel = new Telerik.WinControls.UI.RadLabel();
            this.extendUpdatesButton = new Telerik.WinControls.UI.RadButton();
            this.extendLicenseButton = new Telerik.WinControls.UI.RadButton();
            this.newLicenseTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.updateRemainingLabel = new Telerik.WinControls.UI.RadLabel();
            this.terminalRemainingLabel = new Telerik.WinControls.UI.RadLabel();
            ((System.ComponentModel.ISupportInitialize)(this.licenseTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.licenseInfoBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.terminalDatePicker)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.updateEndDatePicker)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.generateButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.updateEndLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.extendUpdatesButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.extendLicenseButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.newLicenseTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.updateRemainingLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.terminalRemainingLabel)).BeginInit();
            this.SuspendLayout();
            // 
            // licenseTextBox
            // 
            this.licenseTextBox.AutoSize = false;
            this.licenseTextBox.DelayInMS = 800;
            this.licenseTextBox.Location = new System.Drawing.Point(17, 19);
            this.licenseTextBox.Multiline = true;
            this.licenseTextBox.Name = "licenseTextBox";
            this.licenseTextBox.NullText = "Enter Existing Avtivation Key...";
            this.licenseTextBox.Size = new System.Drawing.Size(634, 75);
            this.licenseTextBox.TabIndex = 0;
            // 
            // licenseInfoBox
            // 
            this.licenseInfoBox.AutoSize = false;
            this.licenseInfoBox.Location = new System.Drawing.Point(17, 100);
            this.licenseInfoBox.Multiline = true;
            this.licenseInfoBox.Name = "licenseInfoBox";
            this.licenseInfoBox.ReadOnly = true;
            this.licenseInfoBox.Size = new System.Drawing.Size(634, 172);
            this.licenseInfoBox.TabIndex = 1;
            // 
            // terminalDatePicker
            // 
            this.terminalDatePicker.Enabled = false;
            this.terminalDatePicker.Location = new System.Drawing.Point(130, 318);
            this.terminalDatePicker.Name = "terminalDatePicker";
            this.terminalDatePicker.Size = new System.Drawing.Size(184, 20);
            this.terminalDatePicker.TabIndex = 2;
            this.terminalDatePicker.TabStop = false;
            this.terminalDatePicker.Text = "Thursday, 28 February 2019";
            this.terminalDatePicker.Value = new System.DateTime(2019, 2, 28, 12, 50, 20, 914);
            // 
            // updateEndDatePicker
            // 
            this.updateEndDatePicker.Enabled = false;
            this.updateEndDatePicker.Location = new System.Drawing.Point(130, 283);
            this.updateEndDatePicker.Name = "updateEndDatePicker";
            this.updateEndDatePicker.Size = new System.Drawing.Size(184, 20);
            this.updateEndDatePicker.TabIndex = 4;
            this.updateEndDatePicker.TabStop = false;
            this.updateEndDatePicker.Text = "Thursday, 28 February 2019";
            this.updateEndDatePicker.Value = new System.DateTime(2019, 2, 28, 12, 50, 20, 914);
            // 
            // generateButton
            // 
            this.generateButton.Location = new System.Drawing.Point(522, 356);
            this.generateButton.Name = "generateButton";
            this.generateButton.Size = new System.Drawing.Size(129, 24);
            this.generateButton.TabIndex = 6;
            this.generateButton.Text = "Generate New Key";
            // 
            // radLabel1
            // 
            this.radLabel1.Location = new System.Drawing.Point(17, 319);
            this.radLabel1.Name = "radLabel1";
            this.radLabel1.Size = new System.Drawing.Size(105, 18);
            this.radLabel1.TabIndex = 7;
            this.radLabel1.Text = "Activation End Date";
            // 
            // updateEndLabel
            // 
            this.updateEndLabel.Location = new System.Drawing.Point(17, 284);
            this.updateEndLabel.Name = "updateEndLabel";
            this.updateEndLabel.Size = new System.Drawing.Size(91, 18);
            this.updateEndLabel.TabIndex = 8;
            this.updateEndLabel.Text = "Update End Date";
            // 
            // extendUpdatesButton
            // 
            this.extendUpdatesButton.Location = new System.Drawing.Point(477, 283);
            this.extendUpdatesButton.Name = "extendUpdatesButton";
            this.extendUpdatesButton.Size = new System.Drawing.Size(174, 22);
            this.extendUpdatesButton.TabIndex = 9;
            this.extendUpdatesButton.Text = "Extend Update Subscription";
            // 
            // extendLicenseButton
            // 
            this.extendLicenseButton.Location = new System.Drawing.Point(477, 318);
            this.extendLicenseButton.Name = "extendLicenseButton";
            this.extendLicenseButton.Size = new System.Drawing.Size(174, 22);
            this.extendLicenseButton.TabIndex = 10;
            this.extendLicenseButton.Text = "Extend Software Activation";
            // 
            // newLicenseTextBox
            // 
            this.newLicenseTextBox.AutoSize = false;
            this.newLicenseTextBox.Location = new System.Drawing.Point(17, 396);
            this.newLicenseTextBox.Multiline = true;
            this.newLicenseTextBox.Name = "newLicenseTextBox";
            this.newLicenseTextBox.ReadOnly = true;
            this.newLicenseTextBox.Size = new System.Drawing.Size(634, 76);
            this.newLicenseTextBox.TabIndex = 11;
            // 
            // updateRemainingLabel
            // 
            this.updateRemainingLabel.Location = new System.Drawing.Point(320, 285);
            this.updateRemainingLabel.Name = "updateRemainingLabel";
            this.updateRemainingLabel.Size = new System.Drawing.Size(96, 18);
            this.updateRemainingLabel.TabIndex = 12;
            this.updateRemainingLabel.Text = "0 Days Remaining";
            // 
            // terminalRemainingLabel
            // 
            this.terminalRemainingLabel.Location = new System.Drawing.Point(320, 319);
            this.terminalRemainingLabel.Name = "terminalRemainingLabel";
            this.terminalRemainingLabel.Size = new System.Drawing.Size(96, 18);
            this.terminalRemainingLabel.TabIndex = 13;
            this.terminalRemainingLabel.Text = "0 Days Remaining";
            // 
            // RenewLicensePanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.terminalRemainingLabel);
            this.Controls.Add(this.updateRemainingLabel);
            this.Controls.Add(this.newLicenseTextBox);
            this.Controls.Add(this.extendLicenseButton);
            this.Controls.Add(this.extendUpdatesButton);
            this.Controls.Add(this.updateEndLabel);
            this.Controls.Add(this.radLabel1);
            this.Controls.Add(this.generateButton);
            this.Controls.Add(this.updateEndDatePicker);
            this.Controls.Add(this.terminalDatePicker);
            this.Controls.Add(this.licenseInfoBox);
            this.Controls.Add(this.licenseTextBox);
            this.Name = "RenewLicensePanel";
            this.Size = new System.Drawing.Size(763, 543);
            ((System.ComponentModel.ISupportInitialize)(this.licenseTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.licenseInfoBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.terminalDatePicker)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.updateEndDatePicker)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.generateButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.updateEndLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.extendUpdatesButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.extendLicenseButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.newLicenseTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.updateRemainingLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.terminalRemainingLabel)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
