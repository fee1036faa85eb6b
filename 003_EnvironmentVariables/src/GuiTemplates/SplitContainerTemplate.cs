using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace GuiTemplates
{
    /// <summary>
    /// Split container whose orientation is given on construction.
    /// </summary>
    public class SplitContainerTemplate : RadSplitContainer
    {
        /// <param name="orientation">Vertical lays the split panels side by side, Horizontal one above the other</param>
        public SplitContainerTemplate(Orientation orientation)
        {
            Orientation = orientation;
        }
    }
}
