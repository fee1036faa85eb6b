// Stands in for Telerik UI for WinForms (commercial, served by no registry): RadMessageBox, a small
// modal message form. Its one form (Instance) is kept between calls, so controls that callers add
// to it stay until the private field radMessageBoxForm is reset.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls
{
    public static class RadMessageBox
    {
        private static RadMessageBoxForm radMessageBoxForm;

        public static RadMessageBoxForm Instance => radMessageBoxForm ?? (radMessageBoxForm = new RadMessageBoxForm());

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, RadMessageIcon icon) => Show(null, text, caption, buttons, icon);
        public static DialogResult Show(IWin32Window parent, string text, string caption, MessageBoxButtons buttons) => Show(parent, text, caption, buttons, RadMessageIcon.None);
        public static DialogResult Show(IWin32Window parent, string text, string caption, MessageBoxButtons buttons, RadMessageIcon icon)
            => Instance.ShowMessage(parent, text, caption, buttons, icon);
    }

    public class RadMessageBoxForm : Form
    {
        readonly Label message = new Label { AutoSize = true, Location = new Point(50, 8) };
        readonly PictureBox picture = new PictureBox { Location = new Point(10, 10), Size = new Size(32, 32), SizeMode = PictureBoxSizeMode.CenterImage };
        readonly FlowLayoutPanel buttonPanel = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, Height = 38, Padding = new Padding(6) };

        public RadMessageBoxForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            Controls.Add(message);
            Controls.Add(picture);
            Controls.Add(buttonPanel);
        }

        internal DialogResult ShowMessage(IWin32Window parent, string text, string caption, MessageBoxButtons buttons, RadMessageIcon icon)
        {
            Text = caption;
            message.Text = text;
            message.SendToBack();
            Icon i;
            if (icon == RadMessageIcon.Info)
                i = SystemIcons.Information;
            else if (icon == RadMessageIcon.Question)
                i = SystemIcons.Question;
            else if (icon == RadMessageIcon.Exclamation)
                i = SystemIcons.Exclamation;
            else if (icon == RadMessageIcon.Error)
                i = SystemIcons.Error;
            else
                i = null;
            picture.Image = i?.ToBitmap();
            picture.Visible = i != null;
            DialogResult[] results;
            // Only OKCancel and YesNo get their own buttons here; YesNoCancel, AbortRetryIgnore,
            // RetryCancel and any other value show a single OK button, whereas Telerik's
            // RadMessageBox shows the buttons asked for.
            if (buttons == MessageBoxButtons.OKCancel)
                results = new[] { DialogResult.OK, DialogResult.Cancel };
            else if (buttons == MessageBoxButtons.YesNo)
                results = new[] { DialogResult.Yes, DialogResult.No };
            else
                results = new[] { DialogResult.OK };
            buttonPanel.Controls.Clear();
            for (int k = results.Length - 1; k >= 0; k--)
                buttonPanel.Controls.Add(new Button { Text = results[k].ToString(), DialogResult = results[k], Width = 80 });
            AcceptButton = (IButtonControl)buttonPanel.Controls[results.Length - 1];
            CancelButton = (IButtonControl)buttonPanel.Controls[0];
            Size s = TextRenderer.MeasureText(text, message.Font);
            ClientSize = new Size(Math.Max(380, s.Width + 80), Math.Max(50, s.Height + 24) + buttonPanel.Height);
            StartPosition = parent == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
            return ShowDialog(parent);
        }
    }
}
