namespace RegistrationDataLayer
{
    /// <summary>
    /// One row of the products table: a product in one version type (e.g. "Standard"), with its
    /// reply address and default licence duration. LatestVersion and UpdateURL come from the
    /// product's newest official release, empty while it has none.
    /// </summary>
    public class Product
    {
        public string ProductID { get; internal set; } = "";
        public string ProductName { get; internal set; } = "";
        public string SoftwareVersionType { get; internal set; } = "";
        public string DisplayName { get; internal set; } = "";
        public string ExternelName { get; internal set; } = "";
        public string ReplyAddress { get; internal set; } = "";
        public int DefaultDurationInDays { get; internal set; }
        public bool RequiresLicense { get; internal set; }
        public bool IsDeprecated { get; internal set; }
        public string LatestVersion { get; internal set; } = "";
        public string UpdateURL { get; internal set; } = "";
    }
}
