using Telerik.WinControls.UI;

namespace GuiTemplates
{
    /// <summary>
    /// One view a GuiPlottingPanel offers in its drop-downs: it draws the current selection into
    /// a panel.
    /// </summary>
    public abstract class PlottingSelectionItem
    {
        /// <summary>
        /// Returns the panel that shows selectedObject (null when there is nothing to show).
        /// </summary>
        public abstract RadPanel getPanel(object selectedObject);

        /// <summary>
        /// Name shown in the drop-down.
        /// </summary>
        public abstract string getName();

        /// <summary>
        /// Called when the drop-down switches away from this item.
        /// </summary>
        protected internal virtual void doUnselect()
        {
        }

        public override string ToString()
        {
            return getName();
        }
    }
}
