using System.ComponentModel;
using System.Windows.Forms;

namespace GuiTemplates
{
    /// <summary>
    /// Tooltip with the common settings; the container may be null.
    /// </summary>
    public class TooltipTemplate : ToolTip
    {
        public TooltipTemplate(IContainer container)
        {
            if (container != null)
                container.Add(this);
            AutoPopDelay = 10000;
            InitialDelay = 400;
        }

        /// <summary>
        /// Shows text as the tooltip of control.
        /// </summary>
        public void attachTo(Control control, string text)
        {
            SetToolTip(control, text);
        }
    }
}
