using System.Drawing;

namespace GuiTemplates.Properties
{
    /// <summary>
    /// Images of the templates. The images are not in the repository: each is a blank
    /// placeholder made in code.
    /// </summary>
    public static class Resources
    {
        private static Bitmap waiting;

        /// <summary>
        /// Shown while something loads (blank placeholder).
        /// </summary>
        public static Bitmap gen_fensatix_waiting
        {
            get
            {
                if (waiting == null)
                    waiting = new Bitmap(32, 32);
                return waiting;
            }
        }
    }
}
