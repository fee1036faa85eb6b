/*
 * Keeps a lazily filled in-memory copy of the registration database in front of RegDbDAO_MKII,
 * behind one shared instance. Creating the instance starts a background task that loads products,
 * releases, licence keys and usage in that order. Every public read calls the matching poll first,
 * and a poll loads only when its dictionary is null or a refresh is requested. Licence loading
 * needs the product map, and usage loading needs the key-to-product map, so those polls call into
 * each other. Writes go to the database first, then patch the matching dictionary or trigger a
 * load if it is not built yet.
 */
using RegistrationDataLayer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LicenseManager
{
    public class RegDbDAO_LocalCacheWrapper
    {
        private RegDbDAO_MKII dao;

        /// <summary>
        /// Releases grouped by product ID, in the order the database returned them; AddRelease
        /// appends to these lists.
        /// </summary>
        Dictionary<string, List<ProductRelease>> allReleasesByProductID;
        Dictionary<string, LicenseInfo> allLicenseInfosByLicenseKey;
        Dictionary<string, List<UsageInfo>> allUsageInfoByLicenseKey;
        Dictionary<string, Product> allProductsByProductID;
        /// <summary>
        /// Product of each licence key, built together with allLicenseInfosByLicenseKey. Usage
        /// loading uses it to drop rows whose key has no known product.
        /// </summary>
        Dictionary<string, Product> allProductsByLicenseKey;

        static RegDbDAO_LocalCacheWrapper instance;
        /// <summary>
        /// Created lazily without locking, and the constructor's background load starts on first
        /// access.
        /// </summary>
        public static RegDbDAO_LocalCacheWrapper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new RegDbDAO_LocalCacheWrapper();
                }
                return instance;
            }
        }

        RegDbDAO_LocalCacheWrapper()
        {
            dao = new RegDbDAO_MKII();
            // The load runs on a thread-pool task and the constructor returns at once. A reader
            // that arrives earlier runs the same poll itself, waiting on that poll's lock and then
            // skipping the load if the map is filled.
            Task.Factory.StartNew(() =>
            {
                threadLoad();
            });
        }

        private void threadLoad()
        {
            // Products come first because converting licence rows looks up each product. Usage
            // comes after licences because it maps keys to products.
            pollAllProductsFromDB(false);
            pollAllReleasesFromDB(false);
            pollAllLicenseKeysFromDB(false);
            pollAllUsageInfoFromDB(false);
        }

        /// <summary>
        /// Setting the map to null makes the next usage read reload every row from the database.
        /// </summary>
        public void ClearUsageCache()
        {
            lock (USAGE_LOAD_LOCK)
            {
                allUsageInfoByLicenseKey = null;
            }
        }

        /// <summary>
        /// Uses PRODUCTS_LOAD_LOCK, which is shared with the product poll.
        /// </summary>
        public void ClearReleasesCache()
        {
            lock (PRODUCTS_LOAD_LOCK)
            {
                allReleasesByProductID = null;
            }
        }

        /// <summary>
        /// PRODUCTS_LOAD_LOCK guards both products and releases, so those loads never overlap. LICENSES_LOAD_LOCK
        /// guards licence keys and USAGE_LOAD_LOCK guards usage.
        /// </summary>
        private object PRODUCTS_LOAD_LOCK = new object();
        private object LICENSES_LOAD_LOCK = new object();
        private object USAGE_LOAD_LOCK = new object();

        private void pollAllProductsFromDB( bool refresh)
        {
            lock (PRODUCTS_LOAD_LOCK)
            {
                // Products sharing a ProductID overwrite each other, so the last one returned is
                // kept.
                if (allProductsByProductID == null || refresh)
                {
                    var products = dao.getAllProducts();
                    allProductsByProductID = new Dictionary<string, Product>();
                    foreach (var product in products)
                    {
                        allProductsByProductID[product.ProductID] = product;
                    }
                }
            }
        }

        private void pollAllLicenseKeysFromDB( bool refresh )
        {
            lock (LICENSES_LOAD_LOCK)
            {
                // If either licence map is null, both are rebuilt, which keeps them in step.
                if (allLicenseInfosByLicenseKey == null || allProductsByLicenseKey == null || refresh)
                {
                    var ownerEntries = dao.getAllBaseLicenseOwnerEntries();
                    var regEntries = dao.getAllBaseRegistrationEntries();

                    // Owners are indexed by ID. A registration whose OwnerID has no owner is
                    // skipped, and so is one whose product is unknown, because ToLicenseInfo then
                    // returns null.
                    Dictionary<int, RegDbDAO_MKII.BaseLicenseOwnerEntry> owners = new Dictionary<int, RegDbDAO_MKII.BaseLicenseOwnerEntry>();
                    foreach (var owner in ownerEntries)
                        owners[owner.ID] = owner;

                    List<LicenseInfo> licInfo = new List<LicenseInfo>(regEntries.Length);
                    foreach (var reg in regEntries)
                    {
                        RegDbDAO_MKII.BaseLicenseOwnerEntry owner;
                        if (owners.TryGetValue(reg.OwnerID, out owner))
                        {
                            LicenseInfo info = ToLicenseInfo(owner, reg);
                            if (info != null)
                                licInfo.Add(info);
                        }
                    }


                    RegDbDAO_MKII.fixDateParallel(licInfo);

                    // Both maps are replaced only after every row is converted, and a repeated
                    // licence key keeps its last row. getProduct here takes PRODUCTS_LOAD_LOCK
                    // while LICENSES_LOAD_LOCK is held.
                    allProductsByLicenseKey = new Dictionary<string, Product>();
                    allLicenseInfosByLicenseKey = new Dictionary<string, LicenseInfo>();
                    foreach (var info in licInfo)
                    {
                        allLicenseInfosByLicenseKey[info.LicenseKey] = info;
                        allProductsByLicenseKey[info.LicenseKey] = this.getProduct(info.SoftwareID);
                    }
                }
            }
        }

        private void pollAllReleasesFromDB( bool refresh)
        {
            lock (PRODUCTS_LOAD_LOCK)
            {
                if (allReleasesByProductID == null || refresh)
                {
                    allReleasesByProductID = new Dictionary<string, List<ProductRelease>>();
                    ProductRelease[] all = dao.getAllReleases();
                    foreach (var release in all)
                    {
                        List<ProductRelease> list = null;
                        if (!allReleasesByProductID.TryGetValue(release.ProductID, out list))
                        {
                            list = new List<ProductRelease>();
                            allReleasesByProductID[release.ProductID] = list;
                        }
                        list.Add(release);
                    }
                }
            }
        }

        private void pollAllUsageInfoFromDB( bool refresh )
        {
            lock (USAGE_LOAD_LOCK)
            {
                if (allUsageInfoByLicenseKey == null || refresh)
                {
                    // Rows are bucketed by licence key. A row whose key has no product is not
                    // added, but its key still gets a list, possibly an empty one, which
                    // getLatestUsage handles with its Count check.
                    RegDbDAO_MKII.BaseUsageInfo[] all = dao.getAllEntriesFromUsageTable();
                    allUsageInfoByLicenseKey = new Dictionary<string, List<UsageInfo>>();
                    foreach (RegDbDAO_MKII.BaseUsageInfo baseUsage in all)
                    {
                        List<UsageInfo> list = null;
                        if (!allUsageInfoByLicenseKey.TryGetValue(baseUsage.LicenseKey, out list))
                        {
                            list = new List<UsageInfo>(1000);
                            allUsageInfoByLicenseKey[baseUsage.LicenseKey] = list;
                        }
                        // This call takes LICENSES_LOAD_LOCK while USAGE_LOAD_LOCK is held, and it
                        // may load all licences first.
                        var product = this.getProductByLicenseKey(baseUsage.LicenseKey);
                        if(product != null)
                            list.Add(new UsageInfo(baseUsage.LicenseKey, product.ProductID, baseUsage.VersionNr, baseUsage.PingTime, baseUsage.IP));
                    }
                    // Each list is sorted by UsageInfo's own ordering, and getLatestUsage returns
                    // the last element after this sort.
                    foreach (var list in allUsageInfoByLicenseKey.Values)
                        list.Sort();
                }
            }
        }



        private Product getProductByLicenseKey(string licenseKey)
        {
            this.pollAllLicenseKeysFromDB(false);
            Product found = null;
            if (allProductsByLicenseKey.TryGetValue(licenseKey, out found))
            {
                return found;
            }
            return null;
        }

        /// <summary>
        /// Serves from the cache unless refresh is true or the key is missing; in those cases it
        /// queries the database and caches a non-null result. With refresh set, the cache is not
        /// consulted, so a null database answer returns null even when a cached entry exists.
        /// softwaredID is used only in that database query.
        /// </summary>
        public LicenseInfo getLicenseInfo(string licenseKey, string softwaredID, bool refresh = false)
        {
            pollAllLicenseKeysFromDB(false);
            LicenseInfo info = null;
            if (refresh || !allLicenseInfosByLicenseKey.TryGetValue(licenseKey, out info))
            {
                info = dao.getLicenseInfo(licenseKey, softwaredID);
                if (info != null)
                    allLicenseInfosByLicenseKey[licenseKey] = info;
            }
            return info;
        }

        public ProductRelease getLatestRelease(string productID, bool onlyOfficial)
        {
            var list = this.getAllReleases(productID);
            if (list == null)
                return null;
            if (onlyOfficial)
            {
                list = list.Where(r => r.IsOfficialRelease).ToList();
            }
            if (list.Count > 0)
            {
                // Without the filter, list is the cached list itself, so this Sort reorders the
                // cache in place. With the filter, a new copy is sorted instead.
                list.Sort();
                return list[list.Count - 1];
            }
            return null;
        }

        /// <summary>
        /// A product ID missing from the cache triggers a database query for that product alone. A
        /// non-null result is cached, so later calls do not repeat the query.
        /// </summary>
        public List<ProductRelease> getAllReleases(string productID)
        {
            pollAllReleasesFromDB(false);
            List<ProductRelease> all = null;
            if (!allReleasesByProductID.TryGetValue(productID, out all))
            {
                all = dao.getAllReleases(productID);
                if (all != null)
                    allReleasesByProductID[productID] = all;
            }
            return all;
        }

        /// <summary>
        /// The cache entry is replaced whatever the database call returns. If the cache is not
        /// built yet, a full load runs instead and picks up whatever the database now holds.
        /// </summary>
        public bool setLicenseInfo(LicenseInfo info)
        {
            var dbRet = dao.setLicenseInfo(info);
            if (allLicenseInfosByLicenseKey == null)
            {
                pollAllLicenseKeysFromDB(false);
                return dbRet;
            }
            allLicenseInfosByLicenseKey[info.LicenseKey] = info;
            return dbRet;
        }

        public HashSet<string> getAllEmailAdresses()
        {
            // The lock waits for a load that is still filling the dictionary.
            lock (LICENSES_LOAD_LOCK)
            {
                if (allLicenseInfosByLicenseKey == null)
                {
                    pollAllLicenseKeysFromDB(false);
                }

                HashSet<string> emails = new HashSet<string>();
                foreach (var lic in allLicenseInfosByLicenseKey.Values)
                {
                    emails.Add(lic.Email);
                }
                return emails;
            }
        }

        public LicenseInfo[] getAllRegistrations(bool refresh)
        {
            pollAllLicenseKeysFromDB(refresh);
            return allLicenseInfosByLicenseKey.Values.ToArray();
        }

        /// <summary>
        /// Only the licence-info map loses the key; allProductsByLicenseKey keeps its entry.
        /// </summary>
        public bool delete(string licenseKey)
        {
            bool dbRes = dao.delete(licenseKey);
            if (allLicenseInfosByLicenseKey == null)
            {
                pollAllLicenseKeysFromDB(false);
                return dbRes;
            }
            allLicenseInfosByLicenseKey.Remove(licenseKey);
            return dbRes;
        }

        /// <summary>
        /// Unlike setLicenseInfo, this touches the cache only when the database returns a record,
        /// and it updates both licence maps.
        /// </summary>
        public LicenseInfo addLicenseInfo(string license, string softwareID, string productName, string email)
        {

            LicenseInfo info = dao.addLicenseInfo(license, softwareID, productName, email);
            if (info != null)
            {
                if (allLicenseInfosByLicenseKey == null)
                {
                    pollAllLicenseKeysFromDB(false);
                }
                else
                {
                    allLicenseInfosByLicenseKey[license] = info;
                    allProductsByLicenseKey[license] = this.getProduct(info.SoftwareID);
                }
            }
            return info;
        }

        /// <summary>
        /// The release is appended unsorted, and getLatestRelease sorts before it picks the last
        /// entry.
        /// </summary>
        public void AddRelease(ProductRelease release)
        {
            dao.AddRelease(release);
            if (allReleasesByProductID == null)
            {
                pollAllReleasesFromDB(false);
                return;
            }

            List<ProductRelease> list = null;
            if (!allReleasesByProductID.TryGetValue(release.ProductID, out list))
            {
                list = new List<ProductRelease>();
                allReleasesByProductID[release.ProductID] = list;
            }

            list.Add(release);
        }

        public void UpdateRelease(ProductRelease release)
        {
            dao.UpdateRelease(release);
            if (allReleasesByProductID == null)
            {
                pollAllReleasesFromDB(false);
                return;
            }

            List<ProductRelease> list = null;
            if (!allReleasesByProductID.TryGetValue(release.ProductID, out list))
            {
                list = new List<ProductRelease>();
                allReleasesByProductID[release.ProductID] = list;
            }

            // This finds the first cached release with the same ReleaseID. If none matches, the
            // database is still updated, but the cache is left with at most an empty list for that
            // product.
            int id = -1;
            for (int i = 0; i < list.Count && id<0; i++)
            {
                if (list[i].ReleaseID == release.ReleaseID)
                    id = i;
            }
            if (id >= 0)
                list[id] = release;
        }


        /// <summary>
        /// Returns a copy of the key's list, or an empty array for a key that has no usage rows.
        /// </summary>
        public UsageInfo[] getUsageStatistic(string licenseKey)
        {
            this.pollAllUsageInfoFromDB(false);
            List<UsageInfo> found = null;
            if (allUsageInfoByLicenseKey.TryGetValue(licenseKey, out found))
            {
                return found.ToArray();
            }
            return new UsageInfo[0];
        }

        /// <summary>
        /// Merges every key's list and sorts the result, so rows from different keys interleave by
        /// UsageInfo's ordering.
        /// </summary>
        public UsageInfo[] getAllUsageStatistics(bool refresh)
        {
            pollAllUsageInfoFromDB(refresh);
            List<UsageInfo> allLst = new List<UsageInfo>(10000);
            foreach (var lst in allUsageInfoByLicenseKey.Values)
            {
                allLst.AddRange(lst);
            }
            allLst.Sort();
            return allLst.ToArray();
        }

        public UsageInfo getLatestUsage(string licenseKey)
        {
            pollAllUsageInfoFromDB(false);
            List<UsageInfo> found = null;
            if (allUsageInfoByLicenseKey.TryGetValue(licenseKey, out found) && found.Count > 0 )
            {
                return found[found.Count - 1];
            }
            return null;
        }

        /// <summary>
        /// Concatenates per-key results in the given order without sorting across keys, and a key
        /// listed twice contributes its rows twice.
        /// </summary>
        public UsageInfo[] getUsageStatistic(string[] licenseKeys)
        {
            List<UsageInfo> all = new List<UsageInfo>(1000);
            foreach (string licenseKey in licenseKeys)
            {
                all.AddRange(getUsageStatistic(licenseKey));
            }
            return all.ToArray();
        }

        /// <summary>
        /// Unlike getAllUsageStatistics, this never refreshes and does not sort across keys.
        /// </summary>
        public UsageInfo[] getUsageStatistic()
        {
            List<UsageInfo> all = new List<UsageInfo>(10000);
            this.pollAllUsageInfoFromDB(false);
            foreach (List<UsageInfo> list in allUsageInfoByLicenseKey.Values)
            {
                all.AddRange(list);
            }
            return all.ToArray();
        }


        public Product[] getAllProducts()
        {
            pollAllProductsFromDB(false);
            return allProductsByProductID.Values.ToArray();
        }

        /// <summary>
        /// Returns null for an unknown product ID instead of throwing.
        /// </summary>
        public Product getProduct(string productID)
        {
            pollAllProductsFromDB(false);
            Product found = null;
            if (allProductsByProductID.TryGetValue(productID, out found))
            {
                return found;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the registration's product is not in the product cache, which is how
        /// the licence poll skips such rows. Owner details come from the owner entry; key, machine,
        /// dates and flags come from the registration entry.
        /// </summary>
        private LicenseInfo ToLicenseInfo(RegDbDAO_MKII.BaseLicenseOwnerEntry owner, RegDbDAO_MKII.BaseRegistrationEntry regEntry)
        {
            Product p = getProduct(regEntry.ProductID);
            if (p != null)
            {
                LicenseInfo lizInfo = new LicenseInfo(regEntry.LicenseKey, regEntry.ProductID, owner.Email, regEntry.MachineID, regEntry.CheckSum)
                {
                    City = owner.City,
                    ZIP = owner.ZIP,
                    Institute = owner.Institute,
                    Address = owner.Address,
                    Country = owner.Country,
                    Phone = owner.Phone,
                    FirstName = owner.FirstName,
                    SoftwareVersionNr = regEntry.SoftwareVersionNr,
                    ProductVersionType = p.SoftwareVersionType,
                    Product = p.ProductName,
                    RegistrationDate = regEntry.RegistrationDate,
                    ExpirationDate = regEntry.ExpirationDate,
                    ActivationDate = regEntry.ActivationDate,
                    RegistrationGroup = regEntry.LicenseType
                };
                lizInfo.setIP(regEntry.IP);
                lizInfo.Name = owner.LastName;
                lizInfo.KitOrdered = owner.KitOrdered;
                lizInfo.SentTester = owner.SentTester;
                lizInfo.IsTrial = regEntry.IsTrial;
                lizInfo.UpdatesEnabled = regEntry.Enabled;
                lizInfo.QExactive = owner.HasQExactive;
                lizInfo.TripleTof = owner.HasTripleTof;
                lizInfo.Note = regEntry.Note;
                lizInfo.IsZohoLinked = regEntry.ZohoLinked;
                lizInfo.setIssuedBy(regEntry.IssuedBy);
                return lizInfo;
            }
            return null;
        }
    }
}
