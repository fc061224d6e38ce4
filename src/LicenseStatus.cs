namespace SPBGCS
{
    /// <summary>
    /// Licence state of a tenant, as RegistryUtility.HasValidLicense reads it from the suite's
    /// licence manager values.
    /// </summary>
    public enum LicenseStatus
    {
        LicenseValid,
        LicenseExpired,
        NoLicenseFound,
        EnabledUsersExceedLicCount,
        SupportExpired
    }
}
