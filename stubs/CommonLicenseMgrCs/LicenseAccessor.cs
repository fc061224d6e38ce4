// Stand-in for the suite's licence library (CommonLicenseMgrCs), which can't be had here.
// It always refuses: it knows no licence, so it gives no support expiry date and
// RegistryUtility.GetIfSupportExpired reports the support as expired.

namespace CommonLicenseMgrCs
{
    public class LicenseAccessor
    {
        /// <summary>
        /// The support expiry date of the installed licence; with no licence there is none, so
        /// the text is empty and parses as no date.
        /// </summary>
        public string SupportExpiry()
        {
            return string.Empty;
        }
    }
}
