namespace LicenseNS
{
    /// <summary>
    /// The outcome of an online registration in RegisterForm.
    /// </summary>
    public enum RegistrationResult
    {
        SUCCESSFUL,
        /// <summary>The registration service did not accept the key.</summary>
        FAILED,
        WRONGSERIAL,
        /// <summary>The registration could not be completed, e.g. the server was unreachable.</summary>
        TIMEOUT
    }
}
