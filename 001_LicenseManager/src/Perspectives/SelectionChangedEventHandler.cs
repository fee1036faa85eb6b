using System.ComponentModel;
using System.Windows.Forms;

namespace LicenseManager.Perspectives
{
    // -----------------------------------------------------------------------------------------------------------
    // use this delegate in perspective for selection changed
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

}
