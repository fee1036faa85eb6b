using System.ComponentModel;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace GuiTemplates
{
    /// <summary>
    /// A RadPanel without a border.
    /// </summary>
    public class BorderlessPanel : RadPanel, ISupportInitialize
    {
        public BorderlessPanel()
        {
            PanelElement.PanelBorder.Width = 0;
        }

        public BorderlessPanel(DockStyle dock) : this()
        {
            Dock = dock;
        }

        /// <summary>
        /// Layout waits until EndInit while the designer code sets the panel up.
        /// </summary>
        void ISupportInitialize.BeginInit()
        {
            SuspendLayout();
        }

        void ISupportInitialize.EndInit()
        {
            ResumeLayout(true);
        }
    }
}
