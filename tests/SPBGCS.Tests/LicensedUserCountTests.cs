using System;
using System.Globalization;
using Xunit;

namespace SPBGCS.Tests
{
    public class LicensedUserCountTests
    {
        /// <summary>
        /// The licensed-user count: the form's licence-count worker runs the PowerShell script
        /// (stand-in engine, pwsh) against the sign-in and Graph stand-in for a tenant with an app,
        /// and reports the missing app of another tenant.
        /// </summary>
        [Fact]
        public void WorkerCountsTheLicensedUsersOfEachTenant()
        {
            if (InProgram.Started(this)) return;
            TestRegistry.SampleTenant("sample-client-secret");
            const string withoutApp = "https://fabrikam.sharepoint.com";
            TestRegistry.Set(withoutApp, "Globaladmininfo", "SubscriptionType", "Enterprise plan");
            TestRegistry.Set(withoutApp, "AG_COMM");

            new ProgramParts().StartWorker("bgWPLicenseChecker_DoWork");

            ProgramParts.WaitFor(() => TestRegistry.Get("https://contoso.sharepoint.com", "LicInfo", "SPUserCount") != null
                && TestRegistry.Get(withoutApp, "AG_COMM", "AG_COMM") != null, 120, "the user counts");
            // Four of the six sample users hold a licence.
            Assert.Equal("4", Common.DecyptString(TestRegistry.Get("https://contoso.sharepoint.com", "LicInfo", "SPUserCount")));
            ProgramParts.WaitFor(() => TestRegistry.Get("https://contoso.sharepoint.com", "", "UserUpdateTime") != DateTime.MinValue.ToString(), 10, "the update time");
            DateTime updated = DateTime.ParseExact(TestRegistry.Get("https://contoso.sharepoint.com", "", "UserUpdateTime"), "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            Assert.InRange(updated, DateTime.Now.AddMinutes(-2), DateTime.Now);
            Assert.Matches(@"^Connection failed on : .*\.Reason : Client ID and Secret Key is not available, please validate with the same$", TestRegistry.Get(withoutApp, "AG_COMM", "AG_COMM"));
            Assert.Null(TestRegistry.Get(withoutApp, "LicInfo", "SPUserCount"));
        }
    }
}
