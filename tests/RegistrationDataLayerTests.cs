/*
 * Exercises the registration data layer through its process-wide cached DAO, against the SQLite
 * file named by the RegistrationDatabaseFile app setting. Each test makes its own Guid-based keys,
 * so tests share one database without clashing. Sql inserts rows directly where the DAO offers no
 * writer, and tests then clear or reload the caches to see those rows. One test swaps the cache's
 * private licence dictionary while holding its load lock, to check that a reader started during a
 * load waits for the load to end.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using LicenseManager;
using Mono.Data.Sqlite;
using RegistrationDataLayer;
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

        /// <summary>
        /// The Guid in N format keeps every key unique; suffix lets a test append date codes.
        /// </summary>
        static string NewKey(string suffix = "") { return "TEST-" + Guid.NewGuid().ToString("N") + suffix; }

        /// <summary>Test setup: rows that only the licence server writes.</summary>
        static void Sql(string sql, params object[] values)
        {
            // A new connection is opened per call; the values bind to @p0, @p1 and so on, in
            // argument order.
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
            // At least 10 distinct product names must be seeded.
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
            // Adding an existing key returns null instead of creating a second record.
            Assert.Null(Dao.addLicenseInfo(key, "SN-STD", "Spectronaut", "ann@lab.example"));

            // Addresses asked for while a load still fills the licence dictionary come once it is full.
            var any = BindingFlags.Instance | BindingFlags.NonPublic;
            // The private dictionary and the lock object are fetched by field name.
            var dictField = typeof(RegDbDAO_LocalCacheWrapper).GetField("allLicenseInfosByLicenseKey", any);
            var full = (Dictionary<string, LicenseInfo>)dictField.GetValue(Dao);
            Task<HashSet<string>> emails;
            // Holding the DAO's load lock with an empty dictionary in place makes it look as if a
            // load is under way while getAllEmailAdresses starts on another task.
            lock (typeof(RegDbDAO_LocalCacheWrapper).GetField("LICENSES_LOAD_LOCK", any).GetValue(Dao))
            {
                var filling = new Dictionary<string, LicenseInfo>();
                dictField.SetValue(Dao, filling);
                emails = Task.Run(() => Dao.getAllEmailAdresses());
                // Gives the task time to reach the lock before the dictionary is filled and the
                // lock released.
                Thread.Sleep(300);
                // Copies the real entries back into the dictionary, so the cache holds every
                // licence again once the lock is released.
                foreach (var kv in full) filling[kv.Key] = kv.Value;
            }
            Assert.Contains("ann@lab.example", emails.Result);
        }

        [Fact]
        public void EditIsSavedAndDeleteRemoves()
        {
            string key = NewKey();
            var info = Dao.addLicenseInfo(key, "SM-STD", "SpectroMine", "bob@lab.example");
            info.FirstName = "Bob";
            info.Note = "edited";
            // Invalidation sets an expiration date, which the saved record must then carry.
            info.setLicenseInvalid();
            Assert.True(Dao.setLicenseInfo(info));
            var saved = Dao.getAllRegistrations(true).Single(i => i.LicenseKey == key);
            Assert.Equal("Bob", saved.FirstName);
            Assert.Equal("edited", saved.Note);
            Assert.NotEqual("", saved.ExpirationDate);

            Assert.True(Dao.delete(key));
            Assert.Null(Dao.getLicenseInfo(key, "", true));
            Assert.DoesNotContain(Dao.getAllRegistrations(true), i => i.LicenseKey == key);
            // Deleting a key that is already gone returns false.
            Assert.False(Dao.delete(key));
        }

        [Fact]
        public void RegistrationWithoutOwnerIsLeftOut()
        {
            string key = NewKey();
            // OwnerID -7 matches no owner, so the row must be hidden from both the list and the
            // lookup by key.
            Sql("INSERT INTO registrations (LicenseKey, ProductID, OwnerID) VALUES (@p0, 'SN-STD', -7)", key);
            Assert.DoesNotContain(Dao.getAllRegistrations(true), i => i.LicenseKey == key);
            Assert.Null(Dao.getLicenseInfo(key, "", true));
        }

        [Fact]
        public void LatestReleaseWithAndWithoutUnofficial()
        {
            string product = NewKey();
            // The fifth argument is the flag that getLatestRelease(product, true) filters on; u2
            // has it cleared.
            Dao.AddRelease(new ProductRelease(product, "u1", "", "2.0.9", DateTime.Now, true, true));
            Dao.AddRelease(new ProductRelease(product, "u2", "", "10.0.1", DateTime.Now, false, true));
            Dao.AddRelease(new ProductRelease(product, "u3", "", "2.0.10", DateTime.Now, true, true));
            // With true, only flagged releases count, and 2.0.10 beats 2.0.9 because the parts are
            // compared as numbers.
            Assert.Equal("2.0.10", Dao.getLatestRelease(product, true).VersionNumber);
            // With false, the unflagged 10.0.1 is included and wins.
            Assert.Equal("10.0.1", Dao.getLatestRelease(product, false).VersionNumber);

            var edited = Dao.getLatestRelease(product, true);
            Dao.UpdateRelease(new ProductRelease(edited.ReleaseID, product, "u4", "notes", "2.0.11", edited.ReleaseDate, true, true));
            // Clears the release cache, so the next read comes back from the database.
            Dao.ClearReleasesCache();
            Assert.Equal("u4", Dao.getLatestRelease(product, true).UpdateURL);
            // An unknown product yields null.
            Assert.Null(Dao.getLatestRelease(NewKey(), true));
        }

        [Fact]
        public void UsageIsGroupedByKeyAndDroppedForUnknownProduct()
        {
            string known = NewKey(), unknown = NewKey();
            Dao.addLicenseInfo(known, "PUL-STD", "Pulsar", "cy@lab.example");
            Dao.addLicenseInfo(unknown, "NO-SUCH-PRODUCT", "Gone", "cy@lab.example");
            // Two pings go to the known key and one to the key whose product ID matches no
            // product.
            Sql("INSERT INTO usage (LicenseKey, VersionNr, PingTime) VALUES (@p0, '9.5.1', '2021-03-04 10:00:00'), (@p0, '9.4', '2020-01-02 09:00:00'), (@p1, '1.0', '2020-01-02 09:00:00')", known, unknown);
            // Both caches are reloaded, so the rows inserted by Sql are seen and matched against
            // the registrations.
            Dao.getAllRegistrations(true);
            Dao.getAllUsageStatistics(true);

            var usage = Dao.getUsageStatistic(known);
            // Results come in ascending order; here the order by version and the order by ping
            // time agree.
            Assert.Equal(new[] { "9.4", "9.5.1" }, usage.Select(u => u.SoftwareVersion));
            Assert.Equal("2021-03-04 10:00:00", Dao.getLatestUsage(known).TimeStamp);
            // Each usage row takes its product ID from the registration of its key.
            Assert.Equal("PUL-STD", usage[0].ProductID);
            // Pings of a key whose product is unknown are dropped.
            Assert.Empty(Dao.getUsageStatistic(unknown));

            // A key added since the load keeps its pings when the usage cache is reloaded.
            string added = NewKey();
            Dao.addLicenseInfo(added, "PUL-STD", "Pulsar", "cy@lab.example");
            Sql("INSERT INTO usage (LicenseKey, VersionNr, PingTime) VALUES (@p0, '9.6', '2022-01-01 09:00:00')", added);
            // Only the usage cache is reloaded; a key registered after the last registrations load
            // must still get its pings.
            Dao.ClearUsageCache();
            Assert.Single(Dao.getUsageStatistic(added));
        }
    }
}
