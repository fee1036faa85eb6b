/*
 * Drives the renew, release and e-mail template panels by invoking their private handlers and
 * reading their private controls by field name. Callbacks given to TestSetup.Answering answer the
 * dialogs those handlers open, setting results or clicking buttons. Licences and releases are
 * added through the shared cached DAO; a separate RegDbDAO_MKII reads what was stored or adds rows
 * the cache has not seen. The e-mail test prefixes PATH with a directory beside the test sources
 * and then checks the log named by WINWORD_LOG for the template path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using GuiTemplates;
using LicenseManager;
using LicenseManager.Perspectives;
using RegistrationDataLayer;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Renew License, Product Management and Email Editor tabs (jobs 4, 8 and 9), driven through
    /// their own handlers; the dialogs they open are answered by a timer.
    /// </summary>
    public class RenewProductEmailTests
    {
        /// <summary>
        /// A static constructor runs before the class is first used, so whichever class sets the
        /// variable first decides the folder for the whole process.
        /// </summary>
        static RenewProductEmailTests()
        {
            // Settings and reply e-mails go to a fresh folder unless another test class chose one first.
            if (Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") == null)
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "lm-tests-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>
        /// The CallerFilePath attribute fills in the path of this source file, from which a sibling
        /// directory is found.
        /// </summary>
        static string SourceFile([CallerFilePath] string path = "")
        {
            return path;
        }

        static T Get<T>(object o, string field)
        {
            // Reads a private instance field by its exact name; a wrong name makes GetField return
            // null and this call throw.
            return (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        static void Call(object o, string handler)
        {
            // Handlers receive a null sender and EventArgs.Empty.
            o.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, new object[] { null, EventArgs.Empty });
        }

        static IEnumerable<RadTreeNode> All(IEnumerable nodes)
        {
            // Flattens a tree depth-first, each node before its children, so a search can cover
            // every level at once.
            return nodes.Cast<RadTreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));
        }

        /// <summary>Selects a node as a click does (the tree raises its selection event only once it has a handle).</summary>
        static void Select(RadTreeView tree, RadTreeNode node)
        {
            // Creating the control and reading Handle below makes sure the window handle exists
            // before the selection changes.
            tree.CreateControl();
            IntPtr handle = tree.Handle;
            tree.SelectedNode = node;
        }

        static void LookUp(RenewLicensePanel panel, string key)
        {
            // Calls the TextChanged handler directly instead of waiting for the box's delay.
            Get<TextBoxWithTimeDelay>(panel, "licenseTextBox").Text = key;
            Call(panel, "licenseTextBox_TextChanged");
        }

        [Fact]
        public void RenewLicenseShowsTheKeysOwnerAndDatesAndExtendsThem()
        {
            // The key ends in a UD fixed date for updates and LD0400, a 400-day term.
            string key = "T14-" + Guid.NewGuid().ToString("N") + "-UD20300115LD0400";
            RegDbDAO_LocalCacheWrapper.Instance.addLicenseInfo(key, "SN-STD", "Spectronaut", "renew@test.example");
            using (var panel = new RenewLicensePanel())
            {
                LookUp(panel, key);
                Assert.Contains("renew@test.example", Get<RadTextBox>(panel, "licenseInfoBox").Text);
                Assert.Contains("Spectronaut Standard", Get<RadTextBox>(panel, "licenseInfoBox").Text);
                var terminal = Get<RadDateTimePicker>(panel, "terminalDatePicker");
                // Perpetual (update end date in the key): 400 days from activation, capped at 365.
                Assert.Equal(DateTime.Now.AddDays(365).Date, terminal.Value.Date);
                Assert.Equal(new DateTime(2030, 1, 15), Get<RadDateTimePicker>(panel, "updateEndDatePicker").Value.Date);

                // Extending adds 365 days to the shown end date, moving it from 365 to 730 days
                // from today.
                Call(panel, "ExtendLicenseButton_Click");
                Assert.Equal(DateTime.Now.AddDays(730).Date, terminal.Value.Date);
                // Either 729 or 730 is accepted, allowing a one-day difference between the label's
                // count and the date.
                Assert.Matches("^(729|730) Days remaining$", Get<RadLabel>(panel, "terminalRemainingLabel").Text);

                // An unknown key shows the not-found text and disables Generate.
                LookUp(panel, "NO-SUCH-KEY-" + Guid.NewGuid().ToString("N"));
                Assert.Equal("License not found in Database", Get<RadTextBox>(panel, "licenseInfoBox").Text);
                Assert.False(Get<RadButton>(panel, "generateButton").Enabled);
            }
        }

        [Fact]
        public void GenerateNewKeyTellsTheUserThatTheServiceIssuedNoKey()
        {
            string key = "T14-" + Guid.NewGuid().ToString("N") + "-LD0400";
            RegDbDAO_LocalCacheWrapper.Instance.addLicenseInfo(key, "SN-STD", "Spectronaut", "renew@test.example");
            using (var form = new LicenseManagerForm())
            {
                var panel = TestSetup.Find<RenewLicensePanel>(form);
                LookUp(panel, key);
                string told = null;
                // Message boxes have their caption recorded and get OK; the connection form gets
                // No, and every other dialog gets OK.
                TestSetup.Answering(f => { if (f is RadMessageBoxForm) told = f.Text; f.DialogResult = f is ZohoConnectionForm ? DialogResult.No : DialogResult.OK; },
                    () => Call(panel, "GenerateButton_Click"));
                // The caption is checked, not the body; the new-key box stays empty.
                Assert.Equal("No Key Issued", told);
                Assert.Equal("", Get<RadTextBox>(panel, "newLicenseTextBox").Text);
            }
        }

        [Fact]
        public void ReleaseTreeGroupsByTypeAndMajorVersionNewestFirstAndIsReread()
        {
            // A random major version keeps these releases apart from those left in the shared
            // database by earlier runs.
            int m = new Random().Next(1000, 1000000);
            foreach (var v in new[] { m + ".1.0", m + ".10.0", (m + 1) + ".0.0" })
                RegDbDAO_LocalCacheWrapper.Instance.AddRelease(new ProductRelease("PUL-STD", "", "", v, DateTime.Now, true, true));
            // With its first flag cleared, this release falls under R&D Releases, as groups()[1]
            // below shows.
            RegDbDAO_LocalCacheWrapper.Instance.AddRelease(new ProductRelease("PUL-STD", "", "", (m + 1) + ".1.0", DateTime.Now, false, true));
            using (var page = new ProductManagementPage())
            {
                // Returns the group nodes of the PUL-STD product node, which is found by its
                // caption.
                Func<RadTreeNode[]> groups = () => All(Get<RadTreeView>(page, "productsTree").Nodes).OfType<ProductManagementPage.ProductReleaseNode>()
                    .First(n => n.Text == "Pulsar Standard").Nodes.Cast<RadTreeNode>().ToArray();
                // Takes a group node and a major-version caption, and returns the version captions
                // under that major in display order.
                Func<RadTreeNode, string, string[]> versions = (g, major) => g.Nodes.Cast<RadTreeNode>().First(n => n.Text == major).Nodes.Cast<RadTreeNode>().Select(n => n.Text).ToArray();
                Assert.Equal(new[] { "Official Releases", "R&D Releases" }, groups().Select(g => g.Text));
                var majors = groups()[0].Nodes.Cast<RadTreeNode>().Select(n => n.Text).ToList();
                // The newer major must appear before the older one.
                Assert.InRange(majors.IndexOf("Pulsar " + (m + 1)), 0, majors.IndexOf("Pulsar " + m) - 1);
                // Within a major, the newest version comes first.
                Assert.Equal(new[] { m + ".10.0", m + ".1.0" }, versions(groups()[0], "Pulsar " + m));

                // A release stored elsewhere shows after the 3-minute refresh.
                new RegDbDAO_MKII().AddRelease(new ProductRelease("PUL-STD", "", "", (m + 1) + ".2.0", DateTime.Now, false, true));
                // Runs the refresh handler at once, so the release written through the second DAO
                // appears without waiting for the timer.
                Call(page, "Timer_Tick");
                Assert.Equal(new[] { (m + 1) + ".2.0", (m + 1) + ".1.0" }, versions(groups()[1], "Pulsar " + (m + 1)));
            }
        }

        [Fact]
        public void CommitChangesUpdatesTheReleaseOnlyAfterThePassword()
        {
            var rel = new ProductRelease("PUL-STD", "", "old notes", new Random().Next(1000, 1000000) + ".0.0", DateTime.Now, true, true);
            RegDbDAO_LocalCacheWrapper.Instance.AddRelease(rel);
            // Reads the stored notes through a separate DAO, so the value comes from the database
            // rather than from this page.
            Func<string> stored = () => new RegDbDAO_MKII().getAllReleases("PUL-STD").Single(r => r.ReleaseID == rel.ReleaseID).ReleaseNotes;
            // Builds an answer that types the given password into the prompt's text box and
            // confirms with OK.
            Func<string, Action<Form>> password = pw => f => { TestSetup.Find<RadTextBox>(f).Text = pw; f.DialogResult = DialogResult.OK; };
            using (var page = new ProductManagementPage())
            {
                var tree = Get<RadTreeView>(page, "productsTree");
                // Selects the leaf node of this release, which loads its notes into the editor and
                // enables Commit.
                Select(tree, All(tree.Nodes).OfType<ProductManagementPage.ProductReleaseNode>().First(n => n.Nodes.Count == 0 && n.Release.ReleaseID == rel.ReleaseID));
                Get<Control>(page, "releaseNotesTextBox").Text = "new notes";
                Assert.True(Get<RadButton>(page, "commitChangesButton").Enabled);

                // A wrong password leaves the stored notes unchanged.
                TestSetup.Answering(password("wrong"), () => Call(page, "CommitChangesButton_Click"));
                Assert.Equal("old notes", stored());
                // A cancelled prompt takes its password field off the shared message box.
                TestSetup.Answering(f => f.DialogResult = DialogResult.Cancel, () => Call(page, "CommitChangesButton_Click"));
                Assert.Empty(RadMessageBox.Instance.Controls.OfType<RadTextBox>());
                // The right password is read from the page's private constant.
                TestSetup.Answering(password((string)typeof(ProductManagementPage).GetField("COMMIT_PW", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)),
                    () => Call(page, "CommitChangesButton_Click"));
                Assert.Equal("new notes", stored());
            }
        }

        [Fact]
        public void NewReleaseIsAddedOnlyWhenFilledInAndPublishedWithThePassword()
        {
            string version = new Random().Next(1000, 1000000) + ".0.0";
            Func<int> stored = () => new RegDbDAO_MKII().getAllReleases("PUL-STD").Count(r => r.VersionNumber == version);
            // The page keeps an accepted password in this static field; it is cleared first, so
            // the prompt appears.
            var passwordField = typeof(ProductManagementPage).GetField("enteredPassword", BindingFlags.Static | BindingFlags.NonPublic);
            passwordField.SetValue(null, null);
            using (var form = new Form())
            {
                var page = new ProductManagementPage();
                form.Controls.Add(page);
                form.Show();
                // The first pass publishes an empty form, which must raise Missing Input and store
                // nothing; the second publishes a filled-in form, which must store exactly one
                // release.
                foreach (bool filledIn in new[] { false, true })
                {
                    bool published = false;
                    string missing = null;
                    TestSetup.Answering(f =>
                    {
                        // published lets only the form's first appearance be filled and published;
                        // once Missing Input has been seen, the form is closed the next time it
                        // comes up.
                        if (f is NewReleaseForm && !published)
                        {
                            published = true;
                            if (filledIn)
                            {
                                var products = Get<TemplateDropDownTreeBox>(f, "productDropDown");
                                // The product is chosen by the SoftwareItem whose id is PUL-STD.
                                products.SelectedItem = All(products.Nodes).OfType<LicenseManagerForm.SoftwareItem>().First(i => i.id == "PUL-STD");
                                Get<RadRadioButton>(f, "officialReleaseRadioButton").IsChecked = true;
                                Get<RadTextBoxControl>(f, "versionTextBox").Text = version;
                            }
                            // Clicked after this answer returns: a message box it opens must be answered too.
                            f.BeginInvoke(new Action(Get<RadButton>(f, "publishButton").PerformClick));
                        }
                        else if (f is NewReleaseForm && missing != null)
                            f.Close();
                        else if (f.Text == "Missing Input")
                        {
                            missing = f.Text;
                            f.Close();
                        }
                        else if (f.Text == "Update Product")
                        {
                            // The commit prompt is answered with the page's password.
                            TestSetup.Find<RadTextBox>(f).Text = (string)typeof(ProductManagementPage).GetField("COMMIT_PW", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                            f.DialogResult = DialogResult.OK;
                        }
                    }, () => Call(page, "NewReleaseButton_Click"));
                    Assert.Equal(filledIn ? null : "Missing Input", missing);
                    Assert.Equal(filledIn ? 1 : 0, stored());
                }
            }
            // The page keeps a right password for the whole process: other tests must be asked again.
            passwordField.SetValue(null, null);
        }

        [Fact]
        public void FirstTemplateOfAProductGetsTheSkeletonAndEditEmailStartsTheWordProcessor()
        {
            // A product's reply folder is named after its product name and version type under the
            // reply e-mail folder.
            string dir = LicenseManagerProperties.getInstance().getReplayEmailFolder() + "/PTPChecker Standard";
            // Guards the deletions below: the folder must lie in the temporary folder chosen
            // through XDG_CONFIG_HOME.
            Assert.StartsWith(Path.GetTempPath(), Path.GetFullPath(dir));
            // Old templates are removed, so the first template of this product is being created.
            if (Directory.Exists(dir))
                foreach (string f in Directory.GetFiles(dir, "*.html")) File.Delete(f);
            string log = Path.GetTempFileName();
            // WINWORD_LOG names the log that the test later reads; PATH is prefixed with a
            // directory beside the test sources, so the program launched for editing is taken from
            // there.
            Environment.SetEnvironmentVariable("WINWORD_LOG", log);
            Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(Path.GetDirectoryName(SourceFile()), "..", "stubs")) + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            using (var form = new Form())
            {
                var panel = new EmailEditorPanel();
                form.Controls.Add(panel);
                form.Show();
                var tree = Get<RadTreeView>(panel, "productsTree");
                Select(tree, All(tree.Nodes).OfType<EmailEditorPanel.ProductNode>().First(n => n.Product.ProductID == "PTP-STD"));
                Assert.True(Get<RadButton>(panel, "newTemplateButton").Enabled);

                // A name the form's pattern refuses keeps the dialog open; the next answer is taken.
                var names = new Queue<string>(new[] { "bad name!", "welcome" });
                // The first name fails the dialog's pattern and the dialog stays open, so the
                // callback runs again with the second name; both names must be used up.
                TestSetup.Answering(f => { TestSetup.Find<RadTextBox>(f).Text = names.Dequeue(); ((Button)f.AcceptButton).PerformClick(); }, () => Call(panel, "newTemplateButton_Click"));
                Assert.Empty(names);
                Assert.Equal(new[] { "welcome.html" }, Directory.GetFiles(dir, "*.html").Select(Path.GetFileName));
                Assert.StartsWith("<html>", File.ReadAllText(dir + "/welcome.html"));
                Assert.Contains("<body text=\"#000000\" bgcolor=\"#FFFFFF\"></body></html>", File.ReadAllText(dir + "/welcome.html"));
                Assert.True(Get<Control>(panel, "emailInvalidOverlayLabel").Visible);
                // A new template of a taken name leaves the old one's text; the user is told.
                File.WriteAllText(dir + "/welcome.html", "<html>kept</html>");
                // The name dialog is given the taken name again; the warning box that follows has
                // its caption recorded and is closed.
                string told = null;
                TestSetup.Answering(f => { if (f is RadMessageBoxForm) { told = f.Text; f.Close(); } else { TestSetup.Find<RadTextBox>(f).Text = "welcome"; ((Button)f.AcceptButton).PerformClick(); } },
                    () => Call(panel, "newTemplateButton_Click"));
                Assert.Equal("Create New Template", told);
                Assert.Equal("<html>kept</html>", File.ReadAllText(dir + "/welcome.html"));

                Call(panel, "openInWordButton_Click");
                // Waits up to 50 × 100 ms for the launched program to log the template path.
                for (int i = 0; i < 50 && !File.ReadAllText(log).Contains("welcome.html"); i++) Thread.Sleep(100);
                Assert.Contains(dir + "/welcome.html", File.ReadAllText(log));

                // The word processor holds the template open for others to read only: the preview still loads.
                using (new FileStream(dir + "/welcome.html", FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
                    panel.GetType().GetMethod("productsTree_SelectedNodeChanged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { null, null });
                // A product without templates shows nothing of the last one's.
                var other = All(tree.Nodes).OfType<EmailEditorPanel.ProductNode>().First(n => n.Product.ProductID != "PTP-STD");
                // Reply folders are named product name, a space, then version type.
                string otherDir = LicenseManagerProperties.getInstance().getReplayEmailFolder() + "/" + other.Product.ProductName + " " + other.Product.SoftwareVersionType;
                if (Directory.Exists(otherDir))
                    foreach (string f in Directory.GetFiles(otherDir, "*.html")) File.Delete(f);
                // Its templates were deleted above, so selecting it must hide the overlay and
                // disable the response combo.
                Select(tree, other);
                Assert.False(Get<Control>(panel, "emailInvalidOverlayLabel").Visible);
                Assert.False(Get<Control>(panel, "responseEmailCombo").Enabled);
            }
        }
    }
}
