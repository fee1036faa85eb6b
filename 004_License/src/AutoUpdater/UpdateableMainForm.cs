using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using EnvironmentVariables;
using License.TELVOTRORegistrationService;

namespace AutoUpdater
{
    /// <summary>
    /// A main window that asks the registration service whether a newer version of its product is available.
    /// Subclasses name the product, its version and licence key, and keep the "check for updates on startup" setting.
    /// </summary>
    public abstract class UpdateableMainForm : Form
    {
        protected abstract bool doCheckForUpdatesOnStartup();

        protected abstract string getLicenseKey();

        protected abstract string getSoftwareID();

        /// <summary>
        /// The installed version, e.g. "1.2.3".
        /// </summary>
        protected abstract string getMainExecutableVersion();

        /// <summary>
        /// A DEV version is also offered the releases that are not official.
        /// </summary>
        protected abstract SoftwareVersionType getSoftwareVersion();

        protected abstract string getSimpleSoftwareName();

        /// <summary>
        /// Called when the user changes the "Check for Updates on Startup" choice in the update message.
        /// </summary>
        protected abstract void setUpdateOnStartupChange(bool checkForUpdates);

        /// <summary>
        /// Asks the registration services (addresses from the settings, first answer counts) in the background, then tells the user.
        /// On startup the check runs only if doCheckForUpdatesOnStartup allows it, stays quiet unless a newer version is available,
        /// and is the check that the server counts as a usage ping.
        /// </summary>
        protected void checkForUpdates(IWin32Window owner, bool onStartup)
        {
            if (onStartup && !doCheckForUpdatesOnStartup())
                return;

            var licenseKey = getLicenseKey();
            var softwareID = getSoftwareID();
            var version = getMainExecutableVersion();
            var onlyOfficialVersions = getSoftwareVersion() != SoftwareVersionType.DEV;

            Task.Factory.StartNew(() =>
            {
                string newVersion = null, message = null, error = null;
                foreach (var address in Util.getAvailableRegServiceIPS())
                {
                    var client = new TELVOTRORegistrationServiceClient("BasicHttpBinding_IBGSRegistrationService", address);
                    try
                    {
                        newVersion = client.updateAvailableNew(licenseKey, softwareID, version, onlyOfficialVersions, false, !onStartup);
                        if (!String.IsNullOrEmpty(newVersion))
                            message = client.getUpdateMessageNew(licenseKey, softwareID, onlyOfficialVersions, false);
                        client.Close();
                        error = null;
                        break;
                    }
                    catch (Exception ex)
                    {
                        client.Abort();
                        error = ex.Message;
                    }
                }

                if ((!onStartup || !String.IsNullOrEmpty(newVersion)) && IsHandleCreated && !IsDisposed)
                    BeginInvoke(new Action(() => showUpdateResult(owner, newVersion, message, error)));
            });
        }

        void showUpdateResult(IWin32Window owner, string newVersion, string message, string error)
        {
            var text = error != null ? "Could not ask for updates:\n" + error
                : String.IsNullOrEmpty(newVersion) ? getSimpleSoftwareName() + " is up to date."
                : "Version " + newVersion + " of " + getSimpleSoftwareName() + " is available.\n\n" + message;

            using (var form = new Form())
            {
                var textBox = new TextBox();
                textBox.Text = text.Replace("\n", Environment.NewLine);
                textBox.Multiline = true;
                textBox.ReadOnly = true;
                textBox.TabStop = false;
                textBox.ScrollBars = ScrollBars.Vertical;
                textBox.Dock = DockStyle.Fill;
                var startupCheckBox = new CheckBox();
                startupCheckBox.Text = "Check for Updates on Startup";
                startupCheckBox.Checked = doCheckForUpdatesOnStartup();
                startupCheckBox.Dock = DockStyle.Bottom;
                var okButton = new Button();
                okButton.Text = "OK";
                okButton.DialogResult = DialogResult.OK;
                okButton.Dock = DockStyle.Bottom;
                form.Controls.AddRange(new Control[] { textBox, startupCheckBox, okButton });
                form.AcceptButton = okButton;
                form.ClientSize = new Size(400, 220);
                form.StartPosition = FormStartPosition.CenterParent;
                form.Text = getSimpleSoftwareName() + " Update";
                form.ShowDialog(owner ?? this);

                if (startupCheckBox.Checked != doCheckForUpdatesOnStartup())
                    setUpdateOnStartupChange(startupCheckBox.Checked);
            }
        }
    }
}
