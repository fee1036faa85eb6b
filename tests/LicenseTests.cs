/*
 * Tests the client-side licence class and its dialogs against encrypted files in a temporary
 * folder made for each test. Files are read and written with CryptoReader and CryptoWriter, using
 * the bytes License derives from its seeds. This lets a test forge a licence file whose key suffix
 * carries date codes but whose checksum and machine id match no machine. The network tests start
 * RegistrationServer.exe under mono on a free port and set License's private static machine id by
 * reflection. A finally block resets the id and kills the server. Dialogs opened by handlers are
 * answered through TestSetup.Answering.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CryptoStream_NS;
using LicenseNS;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using Xunit;

namespace Tests
{
    using License = LicenseNS.License;

    public class LicenseTests : IDisposable
    {
        const string SOFTWARE = "TEST_PRODUCT";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder; Dispose
        /// deletes it recursively.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "LicenseTests" + Guid.NewGuid().ToString("N"));

        public LicenseTests() { Directory.CreateDirectory(dir); }

        public void Dispose()
        {
            // This flag is static, so it is switched back off here; otherwise a test that turns it
            // on would change the results of later tests.
            License.CHECK_LICENSE_EXPIRATION = false;
            Directory.Delete(dir, true);
        }

        // The AES key (32 bytes) and vector (16 bytes) License builds from its seeds.
        static byte[] seeded(int seed, int length)
        {
            // A Random with a fixed seed repeats its sequence, so these bytes equal the ones
            // License derives from the same seed.
            var r = new Random(seed);
            var bytes = new byte[length];
            for (int i = 0; i < length; i++) bytes[i] = (byte)r.Next(255);
            return bytes;
        }

        /// <summary>
        /// Each call opens a new reader; callers read the lines in the order they were written and
        /// then Close it.
        /// </summary>
        static CryptoReader read(string file) { return new CryptoReader(seeded(License.SEED1, 32), seeded(License.SEED2, 16), file); }

        // A licence file with a fresh key ending in keySuffix; its checksum and machine id fit no machine.
        License withForeignLicenseFile(string keySuffix, out string file)
        {
            file = Path.Combine(dir, "product.lic");
            var writer = new CryptoWriter(seeded(License.SEED1, 32), seeded(License.SEED2, 16), file);
            // Lines go in the order key, checksum, machine id, time stamp; the Guid keeps each key
            // unique, and keySuffix carries the date codes the tests below check.
            foreach (var line in new[] { "K" + Guid.NewGuid().ToString("N") + keySuffix, "WRONGCHECKSUM", "OTHERMACHINE", EnvironmentVariables.Util.getTimeStampString() })
                writer.WriteLine(line);
            writer.Close();
            // Constructing License reads this file, so the returned object already reflects the
            // key and its activation time stamp.
            return new License(SOFTWARE, file, "1.0");
        }

        [Fact]
        public void CreateRegistrationFileWritesKeyProductAndMachineId()
        {
            var file = Path.Combine(dir, "activation.info");
            License.createRegistrationFile("ABCD1234", SOFTWARE, file);
            var reader = read(file);
            Assert.Equal("ABCD1234", reader.ReadLine());
            Assert.Equal(SOFTWARE, reader.ReadLine());
            // The third line is the machine id, which differs per machine, so only its shape is
            // checked.
            Assert.Matches("^[A-Za-z0-9]+$", reader.ReadLine());
            reader.Close();
        }

        [Fact]
        public void CheckLicenseWithoutFileIsMissingFile()
        {
            // The path holds no file, so checkLicense reports MISSING_FILE.
            Assert.Equal(LicenseResult.MISSING_FILE, new License(SOFTWARE, Path.Combine(dir, "none.lic"), "1.0").checkLicense());
        }

        [Fact]
        public void CheckLicenseRejectsFileOfAnotherMachine()
        {
            // The file decrypts, but its checksum and machine id fit no machine, giving SYSTEM
            // rather than MISSING_FILE.
            Assert.Equal(LicenseResult.SYSTEM, withForeignLicenseFile("", out _).checkLicense());
        }

        /// <summary>
        /// Private static field of License; the tests set it and reset it to null in their finally
        /// blocks, so later tests see it empty.
        /// </summary>
        static readonly FieldInfo MachineID = typeof(License).GetField("SYSID1", BindingFlags.NonPublic | BindingFlags.Static);

        // The licence-server stand-in on url, once it listens.
        Process startServer(string url)
        {
            // The executable must sit beside the test assembly; it gets the service URL, a /crm/
            // URL on a second free port and a .tsv path inside the test folder.
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RegistrationServer.exe");
            var server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + url + " http://127.0.0.1:" + TestSetup.FreePort() + "/crm/ \"" + Path.Combine(dir, "crm.tsv") + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server prints its first line; the request is sent only after that.
            server.StandardOutput.ReadLine();
            return server;
        }

        [Fact]
        public void RegisterRefusedByStandInReturnsFalseAndWritesNoFile()
        {
            var url = "http://127.0.0.1:" + TestSetup.FreePort() + "/RegistrationService";
            var server = startServer(url);
            try
            {
                // Mono has no WMI, so the machine id is empty and register would refuse before asking: give it one.
                MachineID.SetValue(null, "TESTMACHINE");
                var file = Path.Combine(dir, "product.lic");
                var register = typeof(License).GetMethod("register", BindingFlags.NonPublic | BindingFlags.Instance);
                // register is private and is invoked by reflection with the key, the product and
                // the started server's URL; a refusal must return false and not throw.
                Assert.False((bool)register.Invoke(new License(SOFTWARE, file, "1.0"), new object[] { "ABCD1234", SOFTWARE, null, true, null, url }));
                // A refused registration must leave no licence file behind.
                Assert.False(File.Exists(file));
            }
            finally
            {
                MachineID.SetValue(null, null);
                server.Kill();
            }
        }

        /// <summary>
        /// Invokes a private instance event handler, passing null for both the sender and the event
        /// arguments.
        /// </summary>
        static void handle(Form form, string handler)
        {
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, null });
        }

        [Fact]
        public void RegisterFormOffersOfflineActivationWhenTheServerRefuses()
        {
            // The form takes its service address from the RegServiceAddresses app setting, so the
            // server is started on exactly that URL.
            var server = startServer(ConfigurationManager.AppSettings["RegServiceAddresses"]);
            var file = Path.Combine(dir, "product.lic");
            string offer = null;
            try
            {
                MachineID.SetValue(null, "TESTMACHINE");
                using (var form = new global::License.RegisterForm(SOFTWARE, file, "1.0"))
                {
                    form.Show();
                    // The key ends in LD0030, the 30-day term suffix checked in the suffix tests
                    // below.
                    TestSetup.Find<RadTextBox>(form).Text = "ABCD1234EFGH5678LD0030";
                    // Private flag of the form; the loop below polls it until the registration
                    // attempt has finished.
                    var working = typeof(global::License.RegisterForm).GetField("working", BindingFlags.NonPublic | BindingFlags.Instance);
                    // Records the offer text and declines it with No.
                    TestSetup.Answering(f => { offer = TestSetup.Find<Label>(f).Text; f.DialogResult = DialogResult.No; }, () =>
                    {
                        handle(form, "registerButton_Click");
                        // Waits at most 600 × 50 ms, about 30 s, pumping messages so that the
                        // form's completion code and the offer dialog can run on this thread.
                        for (int i = 0; i < 600 && (bool)working.GetValue(form); i++) { Application.DoEvents(); Thread.Sleep(50); }
                    });
                    Assert.StartsWith("Online activation not possible", offer);
                    Assert.False((bool)working.GetValue(form));
                    Assert.True(TestSetup.Find<RadTextBox>(form).Visible);
                    // After the offer is declined, the key box stays visible and the Activate link
                    // stays enabled, so the user can try again.
                    Assert.True(TestSetup.Find<LinkLabel>(form, l => l.Text == "Activate").Enabled);
                }
                Assert.False(File.Exists(file));
            }
            finally
            {
                MachineID.SetValue(null, null);
                server.Kill();
            }
        }

        [Fact]
        public void RegisterFormRefusesALicenseFileOfAnotherMachine()
        {
            // The forged file fits no machine; installed is the path the form is given, and it
            // must stay absent.
            withForeignLicenseFile("", out string file);
            var installed = Path.Combine(dir, "installed.lic");
            string told = null;
            using (var form = new global::License.RegisterForm(SOFTWARE, installed, "1.0"))
            {
                form.Show();
                TestSetup.Answering(f =>
                {
                    // The open-file dialog gets the forged path and Open; the message box that
                    // follows has its text recorded and is then closed.
                    if (f is RadMessageBoxForm)
                    {
                        told = TestSetup.Find<Label>(f).Text;
                        f.Close();
                        return;
                    }
                    TestSetup.Find<ComboBox>(f, c => c.Text == "license").Text = file;
                    TestSetup.Find<Button>(f, b => b.Text == "Open").PerformClick();
                }, () => handle(form, "browseButton_Click"));
                // The refusal text must equal the form's public
                // ActivationFailedLicenseWrongMessage.
                Assert.Equal(form.ActivationFailedLicenseWrongMessage, told);
                Assert.NotEqual(DialogResult.OK, form.DialogResult);
            }
            // The chosen file stays where it was, and nothing is written to the installed path.
            Assert.True(File.Exists(file));
            Assert.False(File.Exists(installed));
        }

        [Fact]
        public void DeactivationFormWritesTheReceiptAndEndsTheLicense()
        {
            // The key of the forged file is written into activation.info as well, only to learn
            // the machine id this process reports.
            string key = withForeignLicenseFile("", out string file).getLicenseKey();
            var activation = Path.Combine(dir, "activation.info");
            License.createRegistrationFile(key, SOFTWARE, activation);
            var reader = read(activation);
            reader.ReadLine();
            reader.ReadLine();
            // The third line is the machine id, later compared with the receipt's own.
            string machine = reader.ReadLine();
            reader.Close();
            var receipt = Path.Combine(dir, "deactivation.info");
            using (var form = new global::License.LicenseDeactivationForm())
            {
                form.Show();
                // The confirmation box is accepted through its AcceptButton; the save dialog gets
                // the receipt path and Save.
                TestSetup.Answering(f =>
                {
                    if (f is RadMessageBoxForm)
                    {
                        ((Button)f.AcceptButton).PerformClick();
                        return;
                    }
                    TestSetup.Find<ComboBox>(f, c => c.Text == "deactivation.info").Text = receipt;
                    TestSetup.Find<Button>(f, b => b.Text == "Save").PerformClick();
                }, () => handle(form, "deactivateLink_LinkClicked"));
            }
            // Deactivation deletes the licence file forged above.
            Assert.False(File.Exists(file));
            reader = read(receipt);
            // The receipt is encrypted with the same key and vector and holds four lines: a title,
            // the key, the machine id and a time stamp.
            Assert.Equal("License Deactivation", reader.ReadLine());
            Assert.Equal("Serial Key: " + key, reader.ReadLine());
            Assert.Equal("Machine ID: " + machine, reader.ReadLine());
            var stamp = DateTime.ParseExact(reader.ReadLine().Substring("Time Stamp: ".Length), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            reader.Close();
            // The stamp is local time with no seconds fraction; five minutes of slack allow for a
            // slow run.
            Assert.InRange(stamp, DateTime.Now.AddMinutes(-5), DateTime.Now);
        }

        [Fact]
        public void TrialDurationSuffixEndsLicenseDaysAfterActivation()
        {
            var license = withForeignLicenseFile("LD0030", out _);
            // LD plus four digits is a term in days from the activation stamp: LD0030 ends the
            // licence 30 days later, and such a licence is not perpetual.
            Assert.Equal(license.getActivationDate().AddDays(30), license.LicenseEndDate);
            Assert.False(license.IsPerpetual);
        }

        [Fact]
        public void FixedEndDateSuffixEndsLicenseOnThatDate()
        {
            // LD2 plus eight digits is read as a fixed end date in year, month and day order; the
            // LD0000 that follows in the same key does not replace it.
            Assert.Equal(new DateTime(2026, 12, 31), withForeignLicenseFile("LD220261231LD0000", out _).LicenseEndDate);
        }

        [Fact]
        public void UpdateEndDateSuffixEndsUpdatesOnThatDate()
        {
            // UD plus eight digits sets a fixed end date for updates; with LD0000 the licence
            // itself counts as perpetual.
            var license = withForeignLicenseFile("UD20271231LD0000", out _);
            Assert.Equal(new DateTime(2027, 12, 31), license.UpdatesEndDate);
            Assert.True(license.IsPerpetual);
        }

        [Fact]
        public void UpdateDurationSuffixEndsUpdatesDaysAfterActivation()
        {
            var license = withForeignLicenseFile("UD0365LD0000", out _);
            // UD plus four digits counts update days from activation: UD0365 gives the activation
            // date plus 365 days.
            Assert.Equal(license.getActivationDate().AddDays(365), license.UpdatesEndDate);
        }

        [Fact]
        public void InvalidatedLicenseIsExpiredWhenExpirationIsChecked()
        {
            var license = withForeignLicenseFile("LD0030", out _);
            license.InvalidateLicense();
            // Invalidation shows up in checkLicense only once expiration checking is on; Dispose
            // turns the checking off again.
            License.CHECK_LICENSE_EXPIRATION = true;
            Assert.Equal(LicenseResult.EXPIRED, license.checkLicense());
        }
    }
}
