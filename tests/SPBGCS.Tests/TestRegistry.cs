using System.IO;
using System.Xml;
using Microsoft.Win32;

namespace SPBGCS.Tests
{
    /// <summary>Writes tenant settings the way the suite's other programs leave them in the registry.</summary>
    public static class TestRegistry
    {
        public const string SampleDomain = "https://contoso.sharepoint.com";

        /// <summary>
        /// The sample tenant of stubs/, as the suite's setup leaves it, with the given secret and the
        /// audit database on the SQL Server stand-in at that port.
        /// </summary>
        public static void SampleTenant(string secret, int sqlPort = 1)
        {
            Set(SampleDomain, "Globaladmininfo", "SubscriptionType", "Enterprise plan", "m_strTenantUrl", "contoso.onmicrosoft.com",
                "m_strClientID", "6f1c2a3b-0d4e-4f5a-8b6c-7d8e9f0a1b2c", "m_strSecretValue", Common.EncryptString(secret));
            Set(SampleDomain, "ObjectstoAudit", "m_strMBCombo", "All", "strListValues", "");
            Set(SampleDomain, "OperationstoAudit", "m_strMBCombo", "All", "strListValues", "");
            Set(SampleDomain, "Auditdatabaseinfo", "strServerName", "127.0.0.1," + sqlPort, "strDBName", "SPBGCS_Audit",
                "strLogin", "spbgcs", "strPassword", Common.EncryptString("sample-db-password"), "strSQLAuthn", "true");
            Set(SampleDomain, "AG_COMM");
            Set(SampleDomain, "Changes");
        }

        /// <summary>Sets name/value pairs on a key under the tenant's key (or on the tenant's key for "").</summary>
        public static void Set(string domain, string subKey, params string[] namesAndValues)
        {
            string path = Common.RegistryDefaultSpDomainsList + "\\" + domain + (subKey == "" ? "" : "\\" + subKey);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
            {
                for (int i = 0; i < namesAndValues.Length; i += 2)
                {
                    key.SetValue(namesAndValues[i], namesAndValues[i + 1]);
                }
            }
        }

        public static string Get(string domain, string subKey, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList + "\\" + domain + (subKey == "" ? "" : "\\" + subKey)))
            {
                return key == null ? null : key.GetValue(name) as string;
            }
        }

        /// <summary>
        /// A value as another process wrote it to a Mono registry folder (registry/ under home), read
        /// from its values.xml.
        /// </summary>
        public static string ReadFromFolder(string home, string domain, string subKey, string name)
        {
            string keyPath = (Common.RegistryDefaultSpDomainsList + "\\" + domain + "\\" + subKey).Replace('\\', '/').ToLowerInvariant();
            string file = Path.Combine(home, "registry", "LocalMachine", keyPath, "values.xml");
            if (!File.Exists(file))
            {
                return null;
            }
            XmlDocument document = new XmlDocument();
            try
            {
                document.Load(file);
            }
            catch (XmlException)
            {
                return null;
            }
            XmlNode value = document.SelectSingleNode("/values/value[@name='" + name + "']");
            return value == null ? null : value.InnerText;
        }

        public static void CopyFolder(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            }
            foreach (string folder in Directory.GetDirectories(source))
            {
                CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
            }
        }
    }
}
