using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace GuiTemplates
{
    /// <summary>
    /// Multi-line text box for longer texts such as release notes.
    /// </summary>
    public class MultiLineTextEditorTemplate : RadTextBox
    {
        public MultiLineTextEditorTemplate() : this(false)
        {
        }

        /// <param name="readOnly">whether the text can only be read</param>
        public MultiLineTextEditorTemplate(bool readOnly)
        {
            Multiline = true;
            WordWrap = true;
            ScrollBars = ScrollBars.Vertical;
            ReadOnly = readOnly;
        }
    }
}
