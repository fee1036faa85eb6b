using System.Drawing;

namespace GuiTemplates
{
    /// <summary>
    /// The colours shared by all templates and charts.
    /// </summary>
    public static class TemplateColors
    {
        /// <summary>
        /// Red of warnings, mean markers and active links.
        /// </summary>
        public static readonly Color TELVOTRO_RED = Color.FromArgb(194, 41, 42);
        /// <summary>
        /// Green of selections.
        /// </summary>
        public static readonly Color TELVOTRO_GREEN = Color.FromArgb(115, 170, 45);
        public static readonly Color TELVOTRO_LIGHT_GREEN = Color.FromArgb(170, 210, 110);
        public static readonly Color TELVOTRO_GREY = Color.FromArgb(128, 128, 128);
        public static readonly Color TELVOTRO_TURQOISE = Color.FromArgb(0, 160, 170);
        /// <summary>
        /// Light colour of thin separating borders.
        /// </summary>
        public static readonly Color BORDER_LIGHT = Color.FromArgb(209, 209, 209);
    }
}
