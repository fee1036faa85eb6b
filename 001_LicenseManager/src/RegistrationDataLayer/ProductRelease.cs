using System;

namespace RegistrationDataLayer
{
    /// <summary>
    /// One published build of a product. Releases order by their dotted version number, compared
    /// part by part as numbers, then by release date.
    /// </summary>
    public class ProductRelease : IComparable<ProductRelease>
    {
        /// <summary>
        /// A release not yet in the database: AddRelease gives it its ReleaseID.
        /// </summary>
        public ProductRelease(string productID, string updateURL, string releaseNotes, string versionNumber, DateTime releaseDate, bool isOfficialRelease, bool enabled)
            : this(-1, productID, updateURL, releaseNotes, versionNumber, releaseDate, isOfficialRelease, enabled)
        {
        }

        public ProductRelease(int releaseID, string productID, string updateURL, string releaseNotes, string versionNumber, DateTime releaseDate, bool isOfficialRelease, bool enabled)
        {
            ReleaseID = releaseID;
            ProductID = productID;
            UpdateURL = updateURL ?? "";
            ReleaseNotes = releaseNotes ?? "";
            VersionNumber = versionNumber ?? "";
            ReleaseDate = releaseDate;
            IsOfficialRelease = isOfficialRelease;
            Enabled = enabled;
        }

        private ProductRelease()
        {
        }

        public int ReleaseID { get; internal set; }
        public string ProductID { get; private set; }
        public string UpdateURL { get; private set; }
        public string ReleaseNotes { get; private set; }
        public string VersionNumber { get; private set; }
        public DateTime ReleaseDate { get; private set; }
        public bool IsOfficialRelease { get; private set; }
        public bool Enabled { get; private set; }

        /// <summary>
        /// The first part of the version number ("9" of "9.5.1"), 0 when it is no number.
        /// </summary>
        public int MajorVersion
        {
            get { return versionParts()[0]; }
        }

        private int[] versionParts()
        {
            return Array.ConvertAll(VersionNumber.Trim().Split('.'), s => { int v; int.TryParse(s, out v); return v; });
        }

        public int CompareTo(ProductRelease other)
        {
            int[] mine = versionParts(), theirs = other.versionParts();
            for (int i = 0; i < Math.Max(mine.Length, theirs.Length); i++)
            {
                int c = (i < mine.Length ? mine[i] : 0).CompareTo(i < theirs.Length ? theirs[i] : 0);
                if (c != 0)
                    return c;
            }
            return ReleaseDate.CompareTo(other.ReleaseDate);
        }
    }
}
