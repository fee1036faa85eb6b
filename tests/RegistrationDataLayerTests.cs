using System;
using System.Configuration;
using System.Linq;
using LicenseManager;
using Mono.Data.Sqlite;
using RegistrationDataLayer;
using TELVOTRORegistrationUtil;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The registration database through the program's own cache (RegDbDAO_LocalCacheWrapper) on
    /// the file the "RegistrationDatabaseFile" setting names. Every test uses keys of its own.
    /// </summary>
    public class RegistrationDataLayerTests
    {
        static RegDbDAO_LocalCacheWrapper Dao { get { return RegDbDAO_LocalCacheWrapper.Instance; } }

        static string NewKey(string suffix = "") { return "TEST-" + Guid.NewGuid().ToString("N") + suffix; }

        /// <summary>Test setup: rows that only the licence server writes.</summary>
        static void Sql(string sql, params object[] values)
        {
            using (var con = new SqliteConnection("Data Source=" + ConfigurationManager.AppSettings["RegistrationDatabaseFile"] + ";Version=3"))
            {
                con.Open();
                var cmd = new SqliteCommand(sql, con);
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                cmd.ExecuteNonQuery();
            }
        }

        [Fact]
        public void DatabaseHoldsTheSeedProducts()
        {
            var products = Dao.getAllProducts();
            Assert.Contains(products, p => p.ProductName == "Spectronaut" && p.RequiresLicense && !p.IsDeprecated && p.DefaultDurationInDays > 0);
            Assert.True(products.Select(p => p.ProductName).Distinct().Count() >= 10);
        }

        [Fact]
        public void AddedLicenseIsReadBackByKey()
        {
            string key = NewKey();
            Assert.NotNull(Dao.addLicenseInfo(key, "SN-STD", "Spectronaut", "ann@lab.example"));
            var info = Dao.getLicenseInfo(key, "", true);
            Assert.Equal("ann@lab.example", info.Email);
            Assert.Equal("Spectronaut", info.Product);
            Assert.False(info.Activated);
            Assert.Contains(Dao.getAllRegistrations(true), i => i.LicenseKey == key);
            Assert.Null(Dao.addLicenseInfo(key, "SN-STD", "Spectronaut", "ann@lab.example"));
        }

        [Fact]
        public void EditIsSavedAndDeleteRemoves()
        {
            string key = NewKey();
            var info = Dao.addLicenseInfo(key, "SM-STD", "SpectroMine", "bob@lab.example");
            info.FirstName = "Bob";
            info.Note = "edited";
            info.setLicenseInvalid();
            Assert.True(Dao.setLicenseInfo(info));
            var saved = Dao.getAllRegistrations(true).Single(i => i.LicenseKey == key);
            Assert.Equal("Bob", saved.FirstName);
            Assert.Equal("edited", saved.Note);
            Assert.NotEqual("", saved.ExpirationDate);

            Assert.True(Dao.delete(key));
            Assert.Null(Dao.getLicenseInfo(key, "", true));
            Assert.DoesNotContain(Dao.getAllRegistrations(true), i => i.LicenseKey == key);
            Assert.False(Dao.delete(key));
        }

        [Fact]
        public void RegistrationWithoutOwnerIsLeftOut()
        {
            string key = NewKey();
            Sql("INSERT INTO registrations (LicenseKey, ProductID, OwnerID) VALUES (@p0, 'SN-STD', -7)", key);
            Assert.DoesNotContain(Dao.getAllRegistrations(true), i => i.LicenseKey == key);
            Assert.Null(Dao.getLicenseInfo(key, "", true));
        }

        [Fact]
        public void LatestReleaseWithAndWithoutUnofficial()
        {
            string product = NewKey();
            Dao.AddRelease(new ProductRelease(product, "u1", "", "2.0.9", DateTime.Now, true, true));
            Dao.AddRelease(new ProductRelease(product, "u2", "", "10.0.1", DateTime.Now, false, true));
            Dao.AddRelease(new ProductRelease(product, "u3", "", "2.0.10", DateTime.Now, true, true));
            Assert.Equal("2.0.10", Dao.getLatestRelease(product, true).VersionNumber);
            Assert.Equal("10.0.1", Dao.getLatestRelease(product, false).VersionNumber);

            var edited = Dao.getLatestRelease(product, true);
            Dao.UpdateRelease(new ProductRelease(edited.ReleaseID, product, "u4", "notes", "2.0.11", edited.ReleaseDate, true, true));
            Dao.ClearReleasesCache();
            Assert.Equal("u4", Dao.getLatestRelease(product, true).UpdateURL);
            Assert.Null(Dao.getLatestRelease(NewKey(), true));
        }

        [Fact]
        public void UsageIsGroupedByKeyAndDroppedForUnknownProduct()
        {
            string known = NewKey(), unknown = NewKey();
            Dao.addLicenseInfo(known, "PUL-STD", "Pulsar", "cy@lab.example");
            Dao.addLicenseInfo(unknown, "NO-SUCH-PRODUCT", "Gone", "cy@lab.example");
            Sql("INSERT INTO usage (LicenseKey, VersionNr, PingTime) VALUES (@p0, '9.5.1', '2021-03-04 10:00:00'), (@p0, '9.4', '2020-01-02 09:00:00'), (@p1, '1.0', '2020-01-02 09:00:00')", known, unknown);
            Dao.getAllRegistrations(true);
            Dao.getAllUsageStatistics(true);

            var usage = Dao.getUsageStatistic(known);
            Assert.Equal(new[] { "9.4", "9.5.1" }, usage.Select(u => u.SoftwareVersion));
            Assert.Equal("2021-03-04 10:00:00", Dao.getLatestUsage(known).TimeStamp);
            Assert.Equal("PUL-STD", usage[0].ProductID);
            Assert.Empty(Dao.getUsageStatistic(unknown));
        }

        [Fact]
        public void ExportRowMatchesHeaderAndParseInvertsToString()
        {
            var info = new LicenseInfo(NewKey("UD20300101LD0365"), "SN-STD", "d@lab.example", "m1", "c1") { FirstName = "Di", Note = "n", IsTrial = true, ActivationDate = "2024-05-06 07:08:09" };
            info.setIP("127.0.0.1");
            Assert.Equal(LicenseInfo.getExportHeader(';').Split(';').Length, info.getExportString(';').Split(';').Length);
            var parsed = LicenseInfo.Parse(info.ToString());
            Assert.Equal(info.ToString(), parsed.ToString());
            Assert.Equal("127.0.0.1", parsed.IP);
            Assert.True(parsed.IsPerpetual);
        }

        [Fact]
        public void EmailValidity()
        {
            Assert.True(Util.IsValidEmail("first.last@lab.example.org"));
            Assert.False(Util.IsValidEmail("first.last@lab"));
            Assert.False(Util.IsValidEmail("no at sign.example"));
            Assert.False(Util.IsValidEmail("a b@lab.example"));
        }

        [Fact]
        public void KeySuffixRules()
        {
            var activation = new DateTime(2024, 1, 10);
            Assert.Equal(activation.AddDays(30), Util.parseLicenseEndDateFromKey("ABC-LD0030", activation));
            Assert.Equal(30, Util.getDynamicTrialDuration("ABC-LD0030"));
            Assert.Null(Util.parseLicenseEndDateFromKey("ABC-LD0000", activation));
            Assert.Null(Util.parseLicenseEndDateFromKey("ABC-123", activation));

            Assert.True(Util.LICENSEENDDATEREGEX.IsMatch("ABC-LD220251231LD0365"));
            Assert.Equal(new DateTime(2025, 12, 31), Util.parseLicenseEndDateFromKey("ABC-LD220251231LD0365", activation));

            Assert.Equal(new DateTime(2026, 6, 30), Util.parseUpdateEndDate("ABC-UD20260630LD0365", activation));
            Assert.Equal(activation.AddDays(500), Util.parseUpdateEndDate("ABC-UD0500LD0365", activation));
            Assert.Null(Util.parseUpdateEndDate("ABC-LD0365", activation));

            var perpetual = new LicenseInfo("ABC-UD0500LD0365", "", "", "", "") { ActivationDate = "2024-01-10 00:00:00" };
            Assert.True(perpetual.IsPerpetual);
            Assert.Equal("2025-05-24", perpetual.PerpetualExpiration);
            Assert.Equal(365, perpetual.TrialDuration);
        }
    }
}
