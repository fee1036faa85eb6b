namespace LicenseManager.Sys
{
    /// <summary>
    /// Helpers around the Telerik controls, shared by the perspectives.
    /// </summary>
    public static class TelerikExtensionMethods
    {
        /// <summary>
        /// Same as LicenseManagerForm.ResetMessageBox: drops the shared RadMessageBox form, so the
        /// controls a caller added to it are gone at the next Show.
        /// </summary>
        public static void ResetMessageBox()
        {
            LicenseManagerForm.ResetMessageBox();
        }
    }
}
