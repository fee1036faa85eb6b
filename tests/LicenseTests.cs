using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using CryptoStream_NS;
using LicenseNS;
using Xunit;

namespace Tests
{
    using License = LicenseNS.License;

    public class LicenseTests : IDisposable
    {
        const string SOFTWARE = "TEST_PRODUCT";
        readonly string dir = Path.Combine(Path.GetTempPath(), "LicenseTests" + Guid.NewGuid().ToString("N"));

        public LicenseTests() { Directory.CreateDirectory(dir); }

        public void Dispose()
        {
            License.CHECK_LICENSE_EXPIRATION = false;
            Directory.Delete(dir, true);
        }

        // The AES key (32 bytes) and vector (16 bytes) License builds from its seeds.
        static byte[] seeded(int seed, int length)
        {
            var r = new Random(seed);
            var bytes = new byte[length];
            for (int i = 0; i < length; i++) bytes[i] = (byte)r.Next(255);
            return bytes;
        }

        static CryptoReader read(string file) { return new CryptoReader(seeded(License.SEED1, 32), seeded(License.SEED2, 16), file); }

        // A licence file with a fresh key ending in keySuffix; its checksum and machine id fit no machine.
        License withForeignLicenseFile(string keySuffix, out string file)
        {
            file = Path.Combine(dir, "product.lic");
            var writer = new CryptoWriter(seeded(License.SEED1, 32), seeded(License.SEED2, 16), file);
            foreach (var line in new[] { "K" + Guid.NewGuid().ToString("N") + keySuffix, "WRONGCHECKSUM", "OTHERMACHINE", EnvironmentVariables.Util.getTimeStampString() })
                writer.WriteLine(line);
            writer.Close();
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
            Assert.Matches("^[A-Za-z0-9]+$", reader.ReadLine());
            reader.Close();
        }

        [Fact]
        public void CheckLicenseWithoutFileIsMissingFile()
        {
            Assert.Equal(LicenseResult.MISSING_FILE, new License(SOFTWARE, Path.Combine(dir, "none.lic"), "1.0").checkLicense());
        }

        [Fact]
        public void CheckLicenseRejectsFileOfAnotherMachine()
        {
            Assert.Equal(LicenseResult.SYSTEM, withForeignLicenseFile("", out _).checkLicense());
        }

        [Fact]
        public void RegisterRefusedByStandInReturnsFalseAndWritesNoFile()
        {
            var machineID = typeof(License).GetField("SYSID1", BindingFlags.NonPublic | BindingFlags.Static);
            var url = "http://127.0.0.1:" + TestSetup.FreePort() + "/RegistrationService";
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RegistrationServer.exe");
            var server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + url + " http://127.0.0.1:" + TestSetup.FreePort() + "/crm/ \"" + Path.Combine(dir, "crm.tsv") + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                server.StandardOutput.ReadLine();
                // Mono has no WMI, so the machine id is empty and register would refuse before asking: give it one.
                machineID.SetValue(null, "TESTMACHINE");
                var file = Path.Combine(dir, "product.lic");
                var register = typeof(License).GetMethod("register", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.False((bool)register.Invoke(new License(SOFTWARE, file, "1.0"), new object[] { "ABCD1234", SOFTWARE, null, true, null, url }));
                Assert.False(File.Exists(file));
            }
            finally
            {
                machineID.SetValue(null, null);
                server.Kill();
            }
        }

        [Fact]
        public void TrialDurationSuffixEndsLicenseDaysAfterActivation()
        {
            var license = withForeignLicenseFile("LD0030", out _);
            Assert.Equal(license.getActivationDate().AddDays(30), license.LicenseEndDate);
            Assert.False(license.IsPerpetual);
        }

        [Fact]
        public void FixedEndDateSuffixEndsLicenseOnThatDate()
        {
            Assert.Equal(new DateTime(2026, 12, 31), withForeignLicenseFile("LD220261231LD0000", out _).LicenseEndDate);
        }

        [Fact]
        public void UpdateEndDateSuffixEndsUpdatesOnThatDate()
        {
            var license = withForeignLicenseFile("UD20271231LD0000", out _);
            Assert.Equal(new DateTime(2027, 12, 31), license.UpdatesEndDate);
            Assert.True(license.IsPerpetual);
        }

        [Fact]
        public void UpdateDurationSuffixEndsUpdatesDaysAfterActivation()
        {
            var license = withForeignLicenseFile("UD0365LD0000", out _);
            Assert.Equal(license.getActivationDate().AddDays(365), license.UpdatesEndDate);
        }

        [Fact]
        public void DeactivationWritesReceiptAndRemovesLicenseFile()
        {
            var license = withForeignLicenseFile("", out var file);
            var receipt = Path.Combine(dir, "deactivation.info");
            Assert.True(license.DeactivateLicenseAndSafeReceipt(receipt));
            Assert.False(File.Exists(file));
            var reader = read(receipt);
            Assert.Equal("License Deactivation", reader.ReadLine());
            Assert.StartsWith("Serial Key: K", reader.ReadLine());
            reader.Close();
        }

        [Fact]
        public void InvalidatedLicenseIsExpiredWhenExpirationIsChecked()
        {
            var license = withForeignLicenseFile("LD0030", out _);
            license.InvalidateLicense();
            License.CHECK_LICENSE_EXPIRATION = true;
            Assert.Equal(LicenseResult.EXPIRED, license.checkLicense());
        }
    }
}
