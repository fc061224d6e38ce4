/*
 * Checks how RegistryUtility turns a tenant's registry keys into a SourceDomainInfo, and how it
 * reads the suite-wide limits. The first test fills every settings key of one tenant and reads
 * them all back through GetSourceDomainInfo. The second test writes five tenants that differ only
 * in subscription type and checks the management host each one gets. It then reads the domain
 * list, the thread count with and without a TOTAL_THREADS value, and the audit interval for
 * several stored texts.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace SPBGCS.Tests
{
    public class RegistrySettingsTests
    {
        /// <summary>
        /// A single log object is shared by both tests, built with the default constructor.
        /// </summary>
        private static readonly ErrorAndLog Log = new ErrorAndLog();

        /// <summary>
        /// Tenant settings: a full tenant, read behind the licence check: endpoint by subscription
        /// type, decoded credentials, selection rules and lists, the connection string and the
        /// dates.
        /// </summary>
        [Fact]
        public void SourceDomainInfoHoldsTheTenantsSettings()
        {
            if (InProgram.Started(this)) return;
            const string domain = "https://fabrikam.sharepoint.com";
            // DelRecDate is stored as DateTime.ToString text and is expected back unchanged as
            // LastOldRecordsCleanupTime.
            TestRegistry.Set(domain, "", "DelRecDate", new DateTime(2026, 3, 4, 5, 6, 7).ToString());
            // The subscription type carries leading and trailing spaces. The expected GCC host
            // shows that it is trimmed before it is matched. The password and the secret are
            // stored through EncryptString and come back decoded.
            TestRegistry.Set(domain, "Globaladmininfo",
                "SubscriptionType", " GCC government plan ",
                "m_strUserID", "admin@fabrikam.onmicrosoft.com", "m_strPass", Common.EncryptString("p@ss word"),
                "m_strTenantUrl", "fabrikam.onmicrosoft.com", "m_strClientID", "client-1", "m_strSecretValue", Common.EncryptString("s3cr#t~"));
            // List values are separated by '*'. The empty pieces made by the outer and doubled
            // stars are dropped, so "*Document**Site Collection*" gives exactly two entries. The
            // combo text "Selected Only" maps to AuditSelectionRule.SelectedOnly.
            TestRegistry.Set(domain, "ObjectstoAudit", "m_strMBCombo", "Selected Only", "strListValues", "*Document**Site Collection*");
            TestRegistry.Set(domain, "OperationstoAudit", "m_strMBCombo", "All but Excluding Selected", "strListValues", "Deleted*Members Added");
            // An strSQLAuthn value of "true" selects a SQL login, so the assertions expect the
            // user and decoded password in the connection string and IntegratedSecurity false.
            TestRegistry.Set(domain, "Auditdatabaseinfo", "strServerName", "db.example,1433", "strDBName", "Audit", "strLogin", "auditor",
                "strPassword", Common.EncryptString("db-pass"), "strSQLAuthn", "true");

            SourceDomainInfo info = RegistryUtility.GetSourceDomainInfo(domain, Log, true);

            Assert.True(info.LicenseExists);
            Assert.Equal("manage-gcc.office.com", info.ManagementApiHost);
            Assert.Equal("admin@fabrikam.onmicrosoft.com", info.UserName);
            Assert.Equal("p@ss word", info.Password);
            Assert.Equal("fabrikam.onmicrosoft.com", info.TenantURL);
            Assert.Equal("client-1", info.ClientID);
            Assert.Equal("s3cr#t~", info.SecretValue);
            Assert.Equal(AuditSelectionRule.SelectedOnly, info.ObjectToAuditSelectionRule);
            Assert.Equal(new[] { "Document", "Site Collection" }, info.ObjectsToAudit);
            Assert.Equal(AuditSelectionRule.AllButExcludingSelected, info.OperationsToAuditSelectionRule);
            Assert.Equal(new[] { "Deleted", "Members Added" }, info.OperationsToAudit);
            SqlConnectionStringBuilder connection = new SqlConnectionStringBuilder(info.SqlConnectionString);
            Assert.Equal("db.example,1433", connection.DataSource);
            Assert.Equal("Audit", connection.InitialCatalog);
            Assert.Equal("auditor", connection.UserID);
            Assert.Equal("db-pass", connection.Password);
            Assert.False(connection.IntegratedSecurity);
            // The stored text round-trips to the same time, down to the second.
            Assert.Equal(new DateTime(2026, 3, 4, 5, 6, 7), info.LastOldRecordsCleanupTime);
            // No UserUpdateTime yet: the user count is due at once.
            Assert.InRange(info.LicensedUsersCheckTime, DateTime.Now.AddDays(-1).AddMinutes(-1), DateTime.Now.AddDays(-1));
        }

        /// <summary>
        /// The rules the settings rest on: each subscription type's endpoint, unknown selection
        /// texts, Windows authentication, the interval clamp and the thread count.
        /// </summary>
        [Fact]
        public void SettingsRulesAndLimits()
        {
            if (InProgram.Started(this)) return;
            // Each row pairs a subscription type with the management host it should get. The last
            // row shows that an unknown type falls back to the enterprise host.
            string[,] endpoints =
            {
                { "Enterprise plan", "manage.office.com" },
                { "GCC government plan", "manage-gcc.office.com" },
                { "GCC High government plan", "manage.office365.us" },
                { "DoD government plan", "protection.apps.mil" },
                { "Some other plan", "manage.office.com" },
            };
            // Each row gets its own tenant key, so all five tenants show up in GetDomainList
            // afterwards.
            for (int i = 0; i < endpoints.GetLength(0); i++)
            {
                string domain = "https://tenant" + i + ".sharepoint.com";
                TestRegistry.Set(domain, "Globaladmininfo", "SubscriptionType", endpoints[i, 0]);
                // "Anything" is not a known selection text, so it is expected to read as
                // AuditSelectionRule.All, and an empty list value is expected to read as an empty
                // array.
                TestRegistry.Set(domain, "ObjectstoAudit", "m_strMBCombo", "Anything", "strListValues", "");
                TestRegistry.Set(domain, "OperationstoAudit", "m_strMBCombo", "All", "strListValues", "");
                // An strSQLAuthn value of "false" means Windows authentication, so the connection
                // string is expected to carry Integrated Security=SSPI.
                TestRegistry.Set(domain, "Auditdatabaseinfo", "strServerName", "db", "strDBName", "Audit", "strLogin", "auditor",
                    "strPassword", Common.EncryptString("x"), "strSQLAuthn", "false");
                SourceDomainInfo info = RegistryUtility.GetSourceDomainInfo(domain, Log, true);
                Assert.Equal(endpoints[i, 1], info.ManagementApiHost);
                Assert.Equal(AuditSelectionRule.All, info.ObjectToAuditSelectionRule);
                Assert.Empty(info.ObjectsToAudit);
                Assert.Contains("Integrated Security=SSPI", info.SqlConnectionString);
                // No m_strClientID value was stored, so ClientID is expected to stay null rather
                // than become empty.
                Assert.Null(info.ClientID);
            }
            // The list is sorted before comparing because the test does not rely on the order
            // GetDomainList returns.
            Assert.Equal(new[] { "https://tenant0.sharepoint.com", "https://tenant1.sharepoint.com", "https://tenant2.sharepoint.com", "https://tenant3.sharepoint.com", "https://tenant4.sharepoint.com" },
                RegistryUtility.GetDomainList(Log).OrderBy(domain => domain));

            // With no TOTAL_THREADS value the thread count is 2. Storing the text "4" under the
            // Wow6432Node key raises it to 4, so the value is read as a string and parsed.
            Assert.Equal(2, RegistryUtility.GetMaxDegreeOfParallelism(Log));
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\SysazoAuditor Suite\SysazoAuditor Suite\TOTAL_THREADS").SetValue("TOTAL_THREADS", "4");
            Assert.Equal(4, RegistryUtility.GetMaxDegreeOfParallelism(Log));

            // Each pair is the stored m_strTimeIntervel text and the interval expected back. 2 is
            // raised to 5, 12 is kept, 45 is lowered to 30, and text that is not a number gives 5.
            foreach (var interval in new[] { Tuple.Create("2", 5), Tuple.Create("12", 12), Tuple.Create("45", 30), Tuple.Create("soon", 5) })
            {
                Registry.LocalMachine.CreateSubKey(Common.RegistryDefaultSpDomainsList).SetValue("m_strTimeIntervel", interval.Item1);
                Assert.Equal(interval.Item2, RegistryUtility.GetWaitInterval(Log));
            }
        }
    }
}
