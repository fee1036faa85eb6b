using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TELVOTRORegistrationUtil;

namespace RegistrationDataLayer
{
    /// <summary>
    /// Reads and writes the SQLite registration database. The file is the "RegistrationDatabaseFile"
    /// setting, or registration.db in Util.getRegUserPath() when that is empty. An empty file gets
    /// the tables and seed products of the shipped schema.sql on the first open. Each call opens
    /// its own connection, so callers on several threads do not share one.
    /// </summary>
    public class RegDbDAO_MKII
    {
        /// <summary>
        /// A row of the owners table.
        /// </summary>
        public class BaseLicenseOwnerEntry
        {
            public int ID;
            public string Email, FirstName, LastName, Institute, Address, City, ZIP, Country, Phone;
            public bool KitOrdered, SentTester, HasQExactive, HasTripleTof;
        }

        /// <summary>
        /// A row of the registrations table.
        /// </summary>
        public class BaseRegistrationEntry
        {
            public int OwnerID;
            public string LicenseKey, ProductID, MachineID, CheckSum, SoftwareVersionNr, RegistrationDate, ActivationDate, ExpirationDate, LicenseType, IP, IssuedBy, Note;
            public bool IsTrial, Enabled, ZohoLinked;
        }

        /// <summary>
        /// A row of the usage table.
        /// </summary>
        public class BaseUsageInfo
        {
            public string LicenseKey, VersionNr, IP;
            public DateTime PingTime;
        }

        private readonly string connectionString;

        public RegDbDAO_MKII()
        {
            string file = ConfigurationManager.AppSettings["RegistrationDatabaseFile"];
            if (String.IsNullOrEmpty(file))
                file = Util.getRegUserPath() + "/registration.db";
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            // The timeout lets a writer wait while the background preload reads.
            connectionString = "Data Source=" + file + ";Version=3;Default Timeout=30";
            using (SqliteConnection con = open())
            {
                if (Convert.ToInt32(command(con, "SELECT count(*) FROM sqlite_master WHERE type='table'").ExecuteScalar()) == 0)
                {
                    using (StreamReader schema = new StreamReader(typeof(RegDbDAO_MKII).Assembly.GetManifestResourceStream("RegistrationDataLayer.schema.sql")))
                        command(con, schema.ReadToEnd()).ExecuteNonQuery();
                }
            }
        }

        private SqliteConnection open()
        {
            SqliteConnection con = new SqliteConnection(connectionString);
            con.Open();
            return con;
        }

        /// <summary>
        /// Values are bound as @p0, @p1, ... in the order given.
        /// </summary>
        private static SqliteCommand command(SqliteConnection con, string sql, params object[] values)
        {
            SqliteCommand cmd = new SqliteCommand(sql, con);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            return cmd;
        }

        private int execute(string sql, params object[] values)
        {
            using (SqliteConnection con = open())
                return command(con, sql, values).ExecuteNonQuery();
        }

        /// <summary>
        /// Fills one T per row, each column into the field or property of the same name; columns T
        /// has no member for are skipped. NULL text reads as "".
        /// </summary>
        private T[] query<T>(string sql, params object[] values)
        {
            List<T> rows = new List<T>();
            using (SqliteConnection con = open())
            using (SqliteDataReader reader = command(con, sql, values).ExecuteReader())
            {
                while (reader.Read())
                {
                    T row = (T)Activator.CreateInstance(typeof(T), true);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        object value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        FieldInfo field = typeof(T).GetField(reader.GetName(i));
                        PropertyInfo property = typeof(T).GetProperty(reader.GetName(i));
                        if (field != null)
                            field.SetValue(row, convert(value, field.FieldType));
                        else if (property != null)
                            property.SetValue(row, convert(value, property.PropertyType));
                    }
                    rows.Add(row);
                }
            }
            return rows.ToArray();
        }

        private static object convert(object value, Type type)
        {
            if (type == typeof(string))
                return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
            if (type == typeof(bool))
                return value != null && Convert.ToInt64(value) != 0;
            if (type == typeof(DateTime))
                return DateTime.Parse(Convert.ToString(value), CultureInfo.InvariantCulture);
            return Convert.ChangeType(value ?? 0, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Every product, with the version and download address of its newest official release.
        /// </summary>
        public Product[] getAllProducts()
        {
            Product[] products = query<Product>("SELECT * FROM products");
            ProductRelease[] releases = getAllReleases();
            foreach (Product product in products)
            {
                ProductRelease latest = releases.Where(r => r.ProductID == product.ProductID && r.IsOfficialRelease).Max();
                if (latest != null)
                {
                    product.LatestVersion = latest.VersionNumber;
                    product.UpdateURL = latest.UpdateURL;
                }
            }
            return products;
        }

        public ProductRelease[] getAllReleases()
        {
            return query<ProductRelease>("SELECT * FROM releases");
        }

        public List<ProductRelease> getAllReleases(string productID)
        {
            return query<ProductRelease>("SELECT * FROM releases WHERE ProductID = @p0", productID).ToList();
        }

        /// <summary>
        /// Stores a new release and gives it the ReleaseID the database chose.
        /// </summary>
        public void AddRelease(ProductRelease release)
        {
            using (SqliteConnection con = open())
            {
                command(con, "INSERT INTO releases (ProductID, UpdateURL, ReleaseNotes, VersionNumber, ReleaseDate, IsOfficialRelease, Enabled) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                    release.ProductID, release.UpdateURL, release.ReleaseNotes, release.VersionNumber, release.ReleaseDate.ToString(Util.DATEFORMAT), release.IsOfficialRelease, release.Enabled).ExecuteNonQuery();
                release.ReleaseID = Convert.ToInt32(command(con, "SELECT last_insert_rowid()").ExecuteScalar());
            }
        }

        /// <summary>
        /// Overwrites the release with the same ReleaseID.
        /// </summary>
        public void UpdateRelease(ProductRelease release)
        {
            execute("UPDATE releases SET ProductID = @p1, UpdateURL = @p2, ReleaseNotes = @p3, VersionNumber = @p4, ReleaseDate = @p5, IsOfficialRelease = @p6, Enabled = @p7 WHERE ReleaseID = @p0",
                release.ReleaseID, release.ProductID, release.UpdateURL, release.ReleaseNotes, release.VersionNumber, release.ReleaseDate.ToString(Util.DATEFORMAT), release.IsOfficialRelease, release.Enabled);
        }

        public BaseLicenseOwnerEntry[] getAllBaseLicenseOwnerEntries()
        {
            return query<BaseLicenseOwnerEntry>("SELECT * FROM owners");
        }

        public BaseRegistrationEntry[] getAllBaseRegistrationEntries()
        {
            return query<BaseRegistrationEntry>("SELECT * FROM registrations");
        }

        public BaseUsageInfo[] getAllEntriesFromUsageTable()
        {
            return query<BaseUsageInfo>("SELECT * FROM usage");
        }

        /// <summary>
        /// The registration of a key, joined with its owner and product; an empty softwareID
        /// matches any product. Null when the key, its owner or its product is missing.
        /// </summary>
        public LicenseInfo getLicenseInfo(string licenseKey, string softwareID)
        {
            BaseRegistrationEntry reg = query<BaseRegistrationEntry>("SELECT * FROM registrations WHERE LicenseKey = @p0 AND (@p1 = '' OR ProductID = @p1)", licenseKey, softwareID ?? "").FirstOrDefault();
            if (reg == null)
                return null;
            BaseLicenseOwnerEntry owner = query<BaseLicenseOwnerEntry>("SELECT * FROM owners WHERE ID = @p0", reg.OwnerID).FirstOrDefault();
            Product product = query<Product>("SELECT * FROM products WHERE ProductID = @p0", reg.ProductID).FirstOrDefault();
            if (owner == null || product == null)
                return null;
            LicenseInfo info = new LicenseInfo(reg.LicenseKey, reg.ProductID, owner.Email, reg.MachineID, reg.CheckSum)
            {
                City = owner.City,
                ZIP = owner.ZIP,
                Institute = owner.Institute,
                Address = owner.Address,
                Country = owner.Country,
                Phone = owner.Phone,
                FirstName = owner.FirstName,
                Name = owner.LastName,
                KitOrdered = owner.KitOrdered,
                SentTester = owner.SentTester,
                QExactive = owner.HasQExactive,
                TripleTof = owner.HasTripleTof,
                SoftwareVersionNr = reg.SoftwareVersionNr,
                ProductVersionType = product.SoftwareVersionType,
                Product = product.ProductName,
                RegistrationDate = reg.RegistrationDate,
                ExpirationDate = reg.ExpirationDate,
                ActivationDate = reg.ActivationDate,
                RegistrationGroup = reg.LicenseType,
                IsTrial = reg.IsTrial,
                UpdatesEnabled = reg.Enabled,
                Note = reg.Note,
                IsZohoLinked = reg.ZohoLinked
            };
            info.setIP(reg.IP);
            info.setIssuedBy(reg.IssuedBy);
            fixDate(info);
            return info;
        }

        /// <summary>
        /// Saves the editable values of a registration and of its owner (the owner's values count
        /// for all of that owner's keys). False when the key is not in the database.
        /// </summary>
        public bool setLicenseInfo(LicenseInfo info)
        {
            int changed = execute("UPDATE registrations SET MachineID = @p1, CheckSum = @p2, ExpirationDate = @p3, IsTrial = @p4, Enabled = @p5, Note = @p6, ZohoLinked = @p7 WHERE LicenseKey = @p0",
                info.LicenseKey, info.MachineID, info.CheckSum, info.ExpirationDate, info.IsTrial, info.UpdatesEnabled, info.Note, info.IsZohoLinked);
            execute("UPDATE owners SET Email = @p1, FirstName = @p2, LastName = @p3, Institute = @p4, Address = @p5, City = @p6, ZIP = @p7, Country = @p8, Phone = @p9, KitOrdered = @p10, SentTester = @p11, HasQExactive = @p12, HasTripleTof = @p13 WHERE ID = (SELECT OwnerID FROM registrations WHERE LicenseKey = @p0)",
                info.LicenseKey, info.Email, info.FirstName, info.Name, info.Institute, info.Address, info.City, info.ZIP, info.Country, info.Phone, info.KitOrdered, info.SentTester, info.QExactive, info.TripleTof);
            return changed > 0;
        }

        public bool delete(string licenseKey)
        {
            return execute("DELETE FROM registrations WHERE LicenseKey = @p0", licenseKey) > 0;
        }

        /// <summary>
        /// Registers a key to the owner with this e-mail address (a new owner if there is none),
        /// dated now. Null when the key is already registered.
        /// </summary>
        public LicenseInfo addLicenseInfo(string license, string softwareID, string productName, string email)
        {
            execute("INSERT INTO owners (Email) SELECT @p0 WHERE NOT EXISTS (SELECT 1 FROM owners WHERE Email = @p0)", email);
            if (execute("INSERT OR IGNORE INTO registrations (LicenseKey, ProductID, OwnerID, RegistrationDate) SELECT @p0, @p1, min(ID), @p2 FROM owners WHERE Email = @p3",
                license, softwareID, DateTime.Now.ToString(Util.DATEFORMAT), email) == 0)
                return null;
            return getLicenseInfo(license, softwareID);
        }

        /// <summary>
        /// Brings the dates of each licence into the one text form the database writes
        /// ("yyyy-MM-dd HH:mm:ss"), whatever form the server stored them in. Text that is no date
        /// is left as it is.
        /// </summary>
        public static void fixDateParallel(List<LicenseInfo> infos)
        {
            Parallel.ForEach(infos, fixDate);
        }

        private static void fixDate(LicenseInfo info)
        {
            info.RegistrationDate = fixDate(info.RegistrationDate);
            info.ActivationDate = fixDate(info.ActivationDate);
            info.ExpirationDate = fixDate(info.ExpirationDate);
        }

        private static string fixDate(string date)
        {
            DateTime parsed;
            if (DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed) || DateTime.TryParse(date, out parsed))
                return parsed.ToString(Util.DATEFORMAT);
            return date;
        }
    }
}
