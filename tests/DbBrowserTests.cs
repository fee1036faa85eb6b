/*
 * Tests the DB Browser tab of LicenseManagerForm against the test registration database. Each test
 * adds a registration with a fresh random key through RegDbDAO_MKII and opens the form with its
 * Shown handler removed. It then reloads the grid with updateRegistrationDB and drives the grid or
 * its command columns. The private dataGrid is reached by reflection, and rows are found by the
 * LicenseKey of their bound LicenseInfo. Any dialog a command opens is answered through
 * TestSetup.Answering while the triggering call runs. Results are checked both in the grid and in
 * the database, so each test sees what a user would and what was stored.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EnvironmentVariables;
using LicenseManager;
using Mono.Data.Sqlite;
using RegistrationDataLayer;
using RegistrationServer;
using Telerik.WinControls.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Job 6 of LicenseManager.exe, the DB Browser, on registrations of its own in the test database.
    /// </summary>
    public class DbBrowserTests
    {
        /// <summary>
        /// Shared by all tests in this class. The tests rely on the form loading what this DAO
        /// writes, and on this DAO reading back what the form stores.
        /// </summary>
        static readonly RegDbDAO_MKII Dao = new RegDbDAO_MKII();

        /// <summary>
        /// Runs LicenseManagerTests' static constructor first, so this class uses the user folder
        /// it prepares whichever test class starts first. A static constructor runs at most once
        /// per domain, so a repeated call does nothing.
        /// </summary>
        static DbBrowserTests()
        {
            // The same fresh user folder as LicenseManagerTests (the column choice is saved there).
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(LicenseManagerTests).TypeHandle);
        }

        static RadGridView grid(Form form)
        {
            // Reads the form's private dataGrid field. If the field is renamed, GetField returns
            // null and GetValue throws, so every helper below fails at once.
            return (RadGridView)typeof(LicenseManagerForm).GetField("dataGrid", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        static DataGridViewRow row(Form form, string key)
        {
            // Returns null when no row is bound to a LicenseInfo with this key.
            // RemoveOnlyAfterDeleteIsTyped relies on that null to see a removed registration leave
            // the grid.
            return grid(form).Rows.Cast<DataGridViewRow>().FirstOrDefault(r => ((LicenseInfo)r.DataBoundItem).LicenseKey == key);
        }

        // The window (without its update check) on the DB Browser, after a registration of a new key was added.
        static LicenseManagerForm browser(out string key)
        {
            // The GUID in hex "N" form makes the key unique per call, so tests sharing one
            // database only ever look at their own row.
            key = "DBB-" + Guid.NewGuid().ToString("N") + "-LD0365";
            Dao.addLicenseInfo(key, "SN-STD", "Spectronaut", "db@lab.example");
            var form = new LicenseManagerForm();
            // Builds a delegate bound to this form and its private LicenseManagerForm_Shown
            // method. Delegates with the same target and method are equal, so -= removes the
            // handler the form added and Show does not run it.
            form.Shown -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), form, "LicenseManagerForm_Shown");
            form.Show();
            // Loads the grid after the registration exists; the tests reload the same way whenever
            // they change the database behind the form.
            form.updateRegistrationDB(true);
            return form;
        }

        // A click on the command button with this header in the row of key.
        static void click(Form form, string key, string header, Action<Form> answer)
        {
            DataGridView g = grid(form);
            // First throws if no column has this header, so a renamed header fails the test here
            // rather than clicking the wrong cell.
            int column = g.Columns.Cast<DataGridViewColumn>().First(c => c.HeaderText == header).Index;
            // Leaves exactly this row selected before the click, as a user's click on it would.
            g.ClearSelection();
            row(form, key).Selected = true;
            // Calls DataGridView's protected OnCellContentClick as a real click on that cell
            // would, so the form's cell-content handlers run. The row is looked up again to get
            // its current index, and answer handles whatever dialog the command opens.
            TestSetup.Answering(answer, () => typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(g, new object[] { new DataGridViewCellEventArgs(column, row(form, key).Index) }));
        }

        [Fact]
        public void ExportWritesHeaderAndOneLinePerRow()
        {
            // A unique folder per run keeps the exported file apart from any other; name stays
            // null until the save dialog has been answered.
            string dir = Path.Combine(Path.GetTempPath(), "DbBrowserTests" + Guid.NewGuid().ToString("N")), name = null;
            Directory.CreateDirectory(dir);
            using (var form = browser(out string key))
            {
                // The save dialog is found by the ComboBox whose text ends in "_DB.xls", the name
                // the form proposes. That text is kept for the pattern check, then prefixed with
                // the temp folder before Save is clicked, so the file lands there.
                TestSetup.Answering(f => {
                    var box = TestSetup.Find<ComboBox>(f, c => c.Text.EndsWith("_DB.xls"));
                    name = box.Text;
                    box.Text = Path.Combine(dir, name);
                    TestSetup.Find<Button>(f, b => b.Text == "Save").PerformClick();
                }, () => typeof(LicenseManagerForm).GetMethod("exportButton_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, null }));
                // The proposed name is a date and time, with parts joined by '-' and '_', followed
                // by "_DB.xls".
                Assert.Matches(@"^\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d_DB\.xls$", name);
                var lines = File.ReadAllLines(Path.Combine(dir, name));
                Assert.StartsWith("LicenseKey\tEmail\t", lines[0]);
                // One header line plus one line per grid row: with n rows loaded, the file has n +
                // 1 lines.
                Assert.Equal(grid(form).Rows.Count + 1, lines.Length);
                // The new key's line starts with the key and its e-mail, the first two columns
                // named in the header.
                Assert.Contains(lines, l => l.StartsWith(key + "\tdb@lab.example\t"));
            }
            // Runs only after the form is disposed; a failed assert leaves the folder behind.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void EditedCellIsSaved()
        {
            using (var form = browser(out string key))
            {
                // As a user types: the cell must be editable.
                grid(form).CurrentCell = row(form, key).Cells["Institute"];
                // BeginEdit returns false when the cell cannot enter edit mode, so a read-only
                // Institute column fails here.
                Assert.True(grid(form).BeginEdit(true));
                grid(form).EditingControl.Text = "Edited Lab";
                // The database is read right after EndEdit, so the form must store the value while
                // the edit is committed, not on some later save.
                grid(form).EndEdit();
                Assert.Equal("Edited Lab", Dao.getLicenseInfo(key, "").Institute);
                // Reloading from the database shows that the stored value, not just the grid's
                // copy, holds the edit.
                form.updateRegistrationDB(true);
                Assert.Equal("Edited Lab", row(form, key).Cells["Institute"].Value);
            }
        }

        [Fact]
        public void RemoveOnlyAfterDeleteIsTyped()
        {
            using (var form = browser(out string key))
            {
                // Cancel, a wrong word (its "Wrong Keyword!" box is closed), then DELETE.
                foreach (string typed in new[] { null, "delete", "DELETE" })
                {
                    // Each round clicks the remove column on the key's row. The confirmation is
                    // closed as a cancel for null; otherwise its text box gets the word and OK is
                    // set. A dialog without a RadTextBox, the wrong-word message, is simply
                    // closed.
                    click(form, key, "Remove From DB", f => {
                        var box = TestSetup.Find<RadTextBox>(f);
                        if (box == null || typed == null) { f.Close(); return; }
                        box.Text = typed;
                        f.DialogResult = DialogResult.OK;
                    });
                    // Only the exact uppercase word removes anything. After null and after
                    // "delete", both the registration and the grid row remain; after "DELETE",
                    // both are gone.
                    Assert.Equal(typed != "DELETE", Dao.getLicenseInfo(key, "") != null);
                    Assert.Equal(typed != "DELETE", row(form, key) != null);
                }
            }
        }

        [Fact]
        public void ColumnChoiceSurvivesARestart()
        {
            using (var form = browser(out string key))
            {
                // Hides the Phone and CRM link columns, shows the remove column and moves Note to
                // first place. Closing the form then saves this choice in the user folder.
                grid(form).Columns["Phone"].IsVisible = false;
                grid(form).Columns.First(c => c.HeaderText == "Link with ZOHO").IsVisible = false;
                grid(form).Columns.First(c => c.HeaderText == "Remove From DB").IsVisible = true;
                grid(form).Columns.Move(grid(form).Columns["Note"].Index, 0);
                form.Close();
            }
            // A second window, with another new key, must read the saved choice when it loads.
            using (var form = browser(out string key))
            {
                Assert.False(grid(form).Columns["Phone"].IsVisible);
                Assert.True(grid(form).Columns.First(c => c.HeaderText == "Remove From DB").IsVisible);
                Assert.False(grid(form).Columns.First(c => c.HeaderText == "Link with ZOHO").IsVisible);
                // This test never touches MachineID, so its hidden state must come from the saved
                // or default layout.
                Assert.False(grid(form).Columns["MachineID"].IsVisible);
                Assert.Equal("Note", grid(form).Columns.First().Name);
            }
        }

        [Fact]
        public void LinkWithZohoStoresKeyAndActivationPeriodInTheCrm()
        {
            // The CRM is served at a free local port, and setting CrmAddress points the form's CRM
            // calls there.
            string crm = "http://127.0.0.1:" + TestSetup.FreePort() + "/crm/";
            // The CRM keeps its records in a temp file with a fresh name for each run.
            CrmStandIn.Start(crm, Path.Combine(Path.GetTempPath(), "crm-store-" + Guid.NewGuid().ToString("N") + ".tsv"));
            ZohoFunctions.CrmAddress = crm;
            using (var form = browser(out string key))
            {
                // Writes an activation date straight into the registrations table of the SQLite
                // file named by the RegistrationDatabaseFile setting, with the key passed as a
                // parameter. The form is then reloaded so the row carries the date.
                using (var con = new SqliteConnection("Data Source=" + ConfigurationManager.AppSettings["RegistrationDatabaseFile"] + ";Version=3"))
                {
                    con.Open();
                    var cmd = new SqliteCommand("UPDATE registrations SET ActivationDate = '2024-03-01 10:00:00' WHERE LicenseKey = @p0", con);
                    cmd.Parameters.AddWithValue("@p0", key);
                    cmd.ExecuteNonQuery();
                }
                form.updateRegistrationDB(true);
                // The click's dialog is closed at once. The listing is then fetched every 100 ms,
                // up to 50 times (about 5 s), until it holds a line with the key, the e-mail, the
                // activation date and the date one year later.
                click(form, key, "Link with ZOHO", f => f.Close());
                string listing = "";
                for (int i = 0; i < 50 && !listing.Contains(key + "\tdb@lab.example\t2024-03-01\t2025-03-01\n"); i++)
                {
                    Thread.Sleep(100);
                    using (var client = new WebClient()) listing = client.DownloadString(crm);
                }
                Assert.Contains(key + "\tdb@lab.example\t2024-03-01\t2025-03-01\n", listing);
                // Both the database flag and the grid's cell are set, and the grid shows this
                // without another reload.
                Assert.True(Dao.getLicenseInfo(key, "").IsZohoLinked);
                Assert.True((bool)row(form, key).Cells["IsZohoLinked"].Value);
            }
        }
    }
}
