/*
 * Wraps a RenewLicensePanel in a page-view page titled "Renew License" so it can be shown as a
 * tab.
 */
using Telerik.WinControls.UI;

namespace LicenseManager.Perspectives
{
    public class RenewLicensePage : RadPageViewPage
    {
        public RenewLicensePage()
        {
            Text = "Renew License";
            RenewLicensePanel panel = new RenewLicensePanel();
            this.Controls.Add(panel);
        }
    }

}
