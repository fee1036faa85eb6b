/*
 * Shows a modal Yes/No/Cancel prompt. The result defaults to Cancel, so closing the window any
 * other way reports Cancel. Each button stores its answer in DialogResult and then disposes the
 * form.
 */
using System;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace LicenseManager
{
    public partial class ZohoConnectionForm : RadForm
    {
        public ZohoConnectionForm()
        {
            InitializeComponent();

            Text = "Connecting to ZOHO?";
            // This is the default answer if no button is pressed.
            DialogResult = DialogResult.Cancel;

            yesButton.Click += new EventHandler(YesButton_Click);
            noButton.Click += new EventHandler(NoButton_Click);
            cancelButton.Click += new EventHandler(CancelButton_Click);

            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
        }

        /// <summary>
        /// Reads and replaces the prompt text; set it before showing the form.
        /// </summary>
        public string Message
        {
            get { return messageText.Text; }
            set { messageText.Text = value; }
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            // The result is stored before Dispose, and the form cannot be shown again after any
            // button press.
            Dispose();
        }

        private void NoButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.No;
            Dispose();
        }

        private void YesButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Yes;
            Dispose();
        }
    }
}
