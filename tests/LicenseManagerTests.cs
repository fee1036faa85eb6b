using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LicenseManager;
using PropertiesManagerNS;
using PropertiesManagerNS.GUIElements;
using RegistrationDataLayer;
using Telerik.WinControls.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// LicenseManager.exe's main window (jobs 1 and 10). The tool's user folder (settings, reply
    /// e-mails) is a fresh folder of this class, so a user's own settings are never touched.
    /// </summary>
    public class LicenseManagerTests
    {
        static readonly string UserHome = Path.Combine(Path.GetTempPath(), "lm-tests-" + Guid.NewGuid().ToString("N"));

        static LicenseManagerTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", UserHome);
        }

        static T Find<T>(Control root) where T : Control
        {
            return root is T ? (T)root : root.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(c => c != null);
        }

        [Fact]
        public void MainWindowShowsAllTabsAndTheSeedProducts()
        {
            using (var form = new LicenseManagerForm())
            {
                var tabs = Find<RadPageView>(form).TabPages.Cast<TabPage>().Select(p => p.Text).ToArray();
                Assert.Equal(new[] { "Generate Serial Key", "Renew License", "Generate License File", "DB Browser", "Usage Statistics", "Product Management", "Email Editor", "Settings" }, tabs);

                var picker = Find<GuiTemplates.TemplateDropDownTreeBox>(form);
                var expected = RegDbDAO_LocalCacheWrapper.Instance.getAllProducts().Where(p => p.RequiresLicense && !p.IsDeprecated).ToArray();
                Assert.NotEmpty(expected);
                Assert.Equal(expected.Select(p => p.ProductName).Distinct().OrderBy(n => n), picker.Nodes.Cast<RadTreeNode>().Select(n => n.Text).OrderBy(n => n));
                var items = picker.Nodes.Cast<RadTreeNode>().SelectMany(n => n.Nodes.Cast<RadTreeNode>()).OfType<LicenseManagerForm.SoftwareItem>();
                Assert.Equal(expected.Select(p => p.ProductID).OrderBy(i => i), items.Select(i => i.id).OrderBy(i => i));
                Assert.NotNull(picker.Nodes[0].Image);
            }
        }

        [Fact]
        public void SettingsTabChangesSurviveARestartAndABadFolderIsRefused()
        {
            string folder = Path.Combine(UserHome, "replies");
            using (var form = new LicenseManagerForm())
            {
                var panel = Find<PropertiesProfilePanel>(form);
                var folderBox = Find<TextBox>(panel);
                folderBox.Text = folder;
                typeof(Control).GetMethod("OnValidated", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(folderBox, new object[] { EventArgs.Empty });
                Find<CheckBox>(panel).Checked = false;

                // A folder below a file cannot be made: the old value stays (its message box is closed by the timer).
                var timer = new Timer { Interval = 300 };
                timer.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList()) f.Close(); };
                timer.Start();
                folderBox.Text = Path.Combine(typeof(LicenseManagerTests).Assembly.Location, "x");
                typeof(Control).GetMethod("OnValidated", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(folderBox, new object[] { EventArgs.Empty });
                timer.Dispose();
                Assert.Equal(folder, folderBox.Text);
            }

            // The next start reads the saved profile.
            var reloaded = (LicenseManagerProperties)AbstractPropertiesProfile.load(LicenseManagerProperties.getInstance().defaultDestination());
            Assert.Equal(folder, reloaded.getReplayEmailFolder());
            Assert.False(reloaded.showUpdateMessage.get());
            Assert.StartsWith(UserHome, reloaded.defaultDestination());
        }
    }
}
