/*
 * Holds the settings for one source domain: credentials, licence state, audit selection rules and
 * lists, SQL connection, date range, backup dump locations and tenant client settings. Two
 * read-only properties build SecureString copies of the plaintext password and secret on demand.
 * Dispose resets the credential, connection, date, path and tenant values to null and forces a
 * garbage collection, and the finalizer runs the same reset.
 */
using System;
using System.Security;
using System.Collections.Generic;

namespace SPBGCS
{
    public class SourceDomainInfo : IDisposable
    {
        /// <summary>
        /// Because the finalizer calls Dispose, the reset and forced collection also happen when an
        /// undisposed instance is collected.
        /// </summary>
        ~SourceDomainInfo()
        {
            this.Dispose();
        }

        public string UserName { get; set; }
        public string Password { get; set; }

        public SecureString SecurePassword
        {
            get
            {
                // Each read builds a new SecureString that the caller owns and should dispose; a
                // null or empty Password gives an empty SecureString, never null.
                var securePassword = new SecureString();
                if (!string.IsNullOrEmpty(Password))
                {
                    foreach (char c in Password)
                        securePassword.AppendChar(c);
                }
                return securePassword;
            }
        }

        public bool LicenseExists { get; set; }
        public LicenseStatus LicenseStatus { get; set; }
        public DateTime LicensedUsersCheckTime { get; set; }
        public bool DataIsPartial { get; set; }
        public string DomainName { get; set; }
        public AuditSelectionRule ObjectToAuditSelectionRule { get; set; }
        public AuditSelectionRule OperationsToAuditSelectionRule { get; set; }
        public List<string> ObjectsToAudit { get; set; }
        public List<string> OperationsToAudit { get; set; }
        public string SqlConnectionString { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string BackupDumpFileBaseName { get; set; }
        public List<string> BackupDumpFilePath { get; set; }
        public DateTime LastOldRecordsCleanupTime { get; set; }
        public string ManagementApiHost { get; set; }
        public string TenantURL { get; set; }
        public string ClientID { get; set; }
        public string SecretValue { get; set; }

        public SecureString SecureSecretValue
        {
            get
            {
                // Works like SecurePassword but copies SecretValue, so it is also empty after
                // Dispose.
                var secureValue = new SecureString();
                if (!string.IsNullOrEmpty(SecretValue))
                {
                    foreach (char c in SecretValue)
                        secureValue.AppendChar(c);
                }
                return secureValue;
            }
        }

        /// <summary>
        /// Licence flags, audit rules and lists, BackupDumpFileBaseName and ManagementApiHost keep
        /// their values; only the properties set below are cleared.
        /// </summary>
        public void Dispose()
        {
            UserName = null;
            Password = null;
            DomainName = null;
            BackupDumpFilePath = null;
            SqlConnectionString = null;
            StartDate = null;
            EndDate = null;
            TenantURL = null;
            ClientID = null;
            SecretValue = null;
            GC.Collect();
        }
    }
}
