using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace GuiTemplates
{
    /// <summary>
    /// Small dialog asking for one line of text. OK is refused (the box turns red) while the
    /// input does not satisfy the given Regex.
    /// </summary>
    public class SimpleTextInputForm : Form
    {
        private readonly Regex validator;
        private readonly bool wholeMatch, trim;
        private RadTextBox input = new RadTextBox();
        private Button okButton = new Button(), cancelButton = new Button();

        /// <param name="title">window title</param>
        /// <param name="text">initial input</param>
        /// <param name="validator">pattern the input must match</param>
        /// <param name="wholeMatch">the pattern must match the whole input, not only a part of it</param>
        /// <param name="trim">leading and trailing white space is removed from the input</param>
        public SimpleTextInputForm(string title, string text, Regex validator, bool wholeMatch, bool trim) : this(title, text, null, validator, wholeMatch, trim)
        {
        }

        /// <param name="label">text shown above the input box, none when null</param>
        public SimpleTextInputForm(string title, string text, string label, Regex validator, bool wholeMatch, bool trim)
        {
            this.validator = validator;
            this.wholeMatch = wholeMatch;
            this.trim = trim;
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, label == null ? 70 : 90);
            Padding = new Padding(8);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 32 };
            okButton.Text = "OK";
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            okButton.Click += okButton_Click;
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(okButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;

            input.Dock = DockStyle.Top;
            input.Text = text;
            input.TextChanged += (s, e) => input.BackColor = isInputValid() ? SystemColors.Window : Color.MistyRose;
            Controls.Add(input);
            if (label != null)
                Controls.Add(new Label { Text = label, Dock = DockStyle.Top, AutoSize = true });
            Controls.Add(buttons);
        }

        /// <summary>
        /// Cue shown in the empty input box.
        /// </summary>
        public string NullText
        {
            get { return input.NullText; }
            set { input.NullText = value; }
        }

        /// <summary>
        /// The entered text (trimmed when asked for).
        /// </summary>
        public string getUserInputText()
        {
            return trim ? input.Text.Trim() : input.Text;
        }

        private bool isInputValid()
        {
            string s = getUserInputText();
            if (validator == null)
                return true;
            Match m = validator.Match(s);
            return m.Success && (!wholeMatch || (m.Index == 0 && m.Length == s.Length));
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (!isInputValid())
            {
                input.BackColor = Color.MistyRose;
                input.Focus();
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
