using System;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace GuiTemplates
{
    /// <summary>
    /// A text box that raises TextChanged only once the text has stayed unchanged for DelayInMS,
    /// so a handler doing slow work runs once per burst of typing.
    /// </summary>
    public class TextBoxWithTimeDelay : RadTextBox
    {
        private Timer delay = new Timer();

        /// <summary>
        /// Raised DelayInMS after the last change of the text.
        /// </summary>
        public new event EventHandler TextChanged;

        public TextBoxWithTimeDelay()
        {
            delay.Interval = 500;
            delay.Tick += delay_Tick;
            base.TextChanged += (s, e) => { delay.Stop(); delay.Start(); };
        }

        public int DelayInMS
        {
            get { return delay.Interval; }
            set { delay.Interval = value; }
        }

        private void delay_Tick(object sender, EventArgs e)
        {
            delay.Stop();
            if (TextChanged != null)
                TextChanged(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                delay.Dispose();
            base.Dispose(disposing);
        }
    }
}
