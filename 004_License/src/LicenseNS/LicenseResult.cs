namespace LicenseNS
{
    /// <summary>
    /// The outcome of a licence check.
    /// </summary>
    public enum LicenseResult
    {
        /// <summary>The licence file belongs to this product and machine.</summary>
        VALID,
        /// <summary>No licence file could be read.</summary>
        MISSING_FILE,
        /// <summary>The licence file is not for this product or machine, or its checksum is wrong.</summary>
        SYSTEM,
        /// <summary>The licence period is over.</summary>
        EXPIRED,
        /// <summary>The licence was not checked successfully.</summary>
        WRONG
    }
}
