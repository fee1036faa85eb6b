/*
 * Drives the licence tool's main window in-process through its controls. The first test checks the
 * tab captions in order and that the product picker matches the cached registration database: one
 * top-level node per distinct product name among licence-requiring, non-deprecated products, with
 * one child item per product ID. The second test edits the Settings panel, has a path under a file
 * refused, then reads the saved profile back from disk. The static constructor sets
 * XDG_CONFIG_HOME before any form is built, so the profile is written to this class's temporary
 * folder.
 */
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
        /// <summary>
        /// The Guid gives each test run its own folder; the reload test checks that the profile
        /// path lies under it.
        /// </summary>
        static readonly string UserHome = Path.Combine(Path.GetTempPath(), "lm-tests-" + Guid.NewGuid().ToString("N"));

        static LicenseManagerTests()
        {
            // Set in the static constructor so that it takes effect before the first form loads
            // the profile.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", UserHome);
        }

        [Fact]
        public void MainWindowShowsAllTabsAndTheSeedProducts()
        {
            using (var form = new LicenseManagerForm())
            {
                var tabs = TestSetup.Find<RadPageView>(form).TabPages.Cast<TabPage>().Select(p => p.Text).ToArray();
                Assert.Equal(new[] { "Generate Serial Key", "Renew License", "Generate License File", "DB Browser", "Usage Statistics", "Product Management", "Email Editor", "Settings" }, tabs);

                var picker = TestSetup.Find<GuiTemplates.TemplateDropDownTreeBox>(form);
                var expected = RegDbDAO_LocalCacheWrapper.Instance.getAllProducts().Where(p => p.RequiresLicense && !p.IsDeprecated).ToArray();
                Assert.NotEmpty(expected);
                // Top-level nodes are compared as a sorted set of distinct names, since several
                // product IDs can share one name and one node.
                Assert.Equal(expected.Select(p => p.ProductName).Distinct().OrderBy(n => n), picker.Nodes.Cast<RadTreeNode>().Select(n => n.Text).OrderBy(n => n));
                // The second tree level holds SoftwareItem nodes whose id is the product ID; both
                // sides are sorted, so the order in the tree does not matter.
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
                var panel = TestSetup.Find<PropertiesProfilePanel>(form);
                var folderBox = TestSetup.Find<TextBox>(panel);
                folderBox.Text = folder;
                // OnValidated is protected, so it is invoked by reflection to run the validation a
                // focus change would trigger.
                typeof(Control).GetMethod("OnValidated", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(folderBox, new object[] { EventArgs.Empty });
                TestSetup.Find<CheckBox>(panel).Checked = false;

                // A folder below a file cannot be made: the old value stays (its message box is closed).
                folderBox.Text = Path.Combine(typeof(LicenseManagerTests).Assembly.Location, "x");
                // The path cannot become a folder because the assembly path is a file; Answering
                // closes the message box this raises, and the box reverts.
                TestSetup.Answering(f => f.Close(), () => typeof(Control).GetMethod("OnValidated", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(folderBox, new object[] { EventArgs.Empty }));
                Assert.Equal(folder, folderBox.Text);
            }

            // The next start reads the saved profile.
            var reloaded = (LicenseManagerProperties)AbstractPropertiesProfile.load(LicenseManagerProperties.getInstance().defaultDestination());
            // The profile is loaded from the file at defaultDestination, so these values come from
            // what the form saved.
            Assert.Equal(folder, reloaded.getReplayEmailFolder());
            Assert.False(reloaded.showUpdateMessage.get());
            Assert.StartsWith(UserHome, reloaded.defaultDestination());
        }
    }
}
