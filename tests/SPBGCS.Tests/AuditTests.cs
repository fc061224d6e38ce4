using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace SPBGCS.Tests
{
    public class AuditTests
    {
        private const string Domain = "https://contoso.sharepoint.com";
        private const string TenantId = "contoso.onmicrosoft.com";

        /// <summary>
        /// Runs one round of the form's audit worker for the tenant, read behind the licence check,
        /// and waits until its audit thread has finished.
        /// </summary>
        private static ProgramParts AuditOnce()
        {
            TestRegistry.Set(Domain, "AG_COMM", "AG_COMM", "");
            ProgramParts program = new ProgramParts();
            program.SiteQueue.Enqueue(RegistryUtility.GetSourceDomainInfo(Domain, program.Log, true));
            program.StartWorker("bgWPAuditSpOnline_DoWork");
            // The audit writes its status last, then its final completion takes the tenant off the list.
            ProgramParts.WaitFor(() => TestRegistry.Get(Domain, "AG_COMM", "AG_COMM") != "" && !program.TenantsUnderAudit.Contains(Domain), 120, "the audit");
            return program;
        }

        /// <summary>
        /// Audit collection and dumps against the Office 365 stand-in: every blob of both feeds
        /// across the pages, the records the rules keep, named, dumped and queued for the SQL
        /// worker; nothing new the second time.
        /// </summary>
        [Fact]
        public void AuditDumpsTheKeptRecordsOnce()
        {
            if (InProgram.Started(this)) return;
            TestRegistry.SampleTenant("sample-client-secret");
            string processed = Path.Combine(InProgram.BinFolder, "ProcessedDb");
            foreach (string file in Directory.Exists(processed) ? Directory.GetFiles(processed, TenantId + "*") : new string[0])
            {
                File.Delete(file);
            }
            string dumps = Path.Combine(ProgramParts.TenantFolder(Domain), "DT_INST_FAILD");
            if (Directory.Exists(dumps))
            {
                Directory.Delete(dumps, true);
            }

            ProgramParts program = AuditOnce();

            Assert.StartsWith("Connection successful on : ", TestRegistry.Get(Domain, "AG_COMM", "AG_COMM"));
            string[] files = Directory.GetFiles(dumps, "*.xml");
            // One dump for each record type the audit posts: 14, 6, 4 and 11.
            Assert.Equal(4, files.Length);
            // Each post queues the tenant's settings, whose file list holds every dump of the audit.
            Assert.Equal(4, program.AuditFinishQueue.Count);
            Assert.Equal(files.OrderBy(f => f), program.AuditFinishQueue.Dequeue().BackupDumpFilePath.OrderBy(f => f));
            string[] records = files.SelectMany(file => XDocument.Load(file).Root.Elements("AuditInfo"))
                .Select(r => string.Join(" | ", new[] { "Operation", "ItemType", "SourceFileName", "CustomEvent", "DomainName" }.Select(name => (string)r.Element(name))))
                .OrderBy(r => r).ToArray();
            Assert.Equal(new[]
            {
                "AddedToGroup | Group | HR Members |  | " + Domain,
                "DLPRuleMatch | File | Salaries.xlsx |  | " + Domain,
                "FileDeleted | File | Old Handbook.pdf |  | " + Domain,
                "FileDownloaded | File | Budget 2027.xlsx |  | " + Domain,
                "FileUploaded | File | Policies.docx |  | " + Domain,
                "SharingSet | File | Budget 2027.xlsx | PermissionsGranted : Contribute | " + Domain,
                "SiteCollectionCreated | Site Collection | projects |  | " + Domain,
            }, records);

            AuditOnce();
            Assert.Equal(4, Directory.GetFiles(dumps, "*.xml").Length);
            Assert.StartsWith("Connection successful on : ", TestRegistry.Get(Domain, "AG_COMM", "AG_COMM"));
        }

        /// <summary>
        /// Sign-in refused (a wrong secret): the connection fails and nothing is dumped. (A process of
        /// its own: ADAL keeps a token for the app once it has one.)
        /// </summary>
        [Fact]
        public void AuditWithAWrongSecretFailsTheConnection()
        {
            if (InProgram.Started(this)) return;
            TestRegistry.SampleTenant("not-the-secret");

            ProgramParts program = AuditOnce();

            Assert.Matches(@"^Connection failed on : .*\.Reason : Make sure you are connected to the internet and the credentials provided are valid for a global administrator account\. : .*AADSTS7000215", TestRegistry.Get(Domain, "AG_COMM", "AG_COMM"));
            Assert.Equal(0, program.AuditFinishQueue.Count);
        }
    }
}
