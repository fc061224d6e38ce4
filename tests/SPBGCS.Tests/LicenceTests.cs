using CommonLicenseMgrCs;
using Xunit;

namespace SPBGCS.Tests
{
    public class LicenceTests
    {
        /// <summary>
        /// The licence check: with no values from the suite's licence manager the licence is
        /// refused, the tenant's settings are not read, and the support check (licence library
        /// stand-in) reports expired.
        /// </summary>
        [Fact]
        public void LicenceChecksRefuseWithoutALicence()
        {
            if (InProgram.Started(this)) return;
            const string domain = "https://contoso.sharepoint.com";
            TestRegistry.Set(domain, "Globaladmininfo", "m_strTenantUrl", "contoso.onmicrosoft.com", "m_strClientID", "id", "m_strSecretValue", Common.EncryptString("secret"));
            ErrorAndLog log = new ErrorAndLog(System.DateTime.Now, true);

            Assert.False(RegistryUtility.HasValidLicense(domain, log, out LicenseStatus status));
            Assert.Equal(LicenseStatus.NoLicenseFound, status);

            SourceDomainInfo info = RegistryUtility.GetSourceDomainInfo(domain, log);
            Assert.False(info.LicenseExists);
            Assert.Equal(LicenseStatus.NoLicenseFound, info.LicenseStatus);
            Assert.Null(info.ClientID);

            Assert.True(RegistryUtility.GetIfSupportExpired(new LicenseAccessor()));
        }
    }
}
