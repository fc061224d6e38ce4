/*
 * Drives the program's SQL side against a SqlServerStandIn, whose Journal lists the calls each
 * database received. The first test passes records made by Record through the form's completion
 * handler into XML dumps under the tenant's DT_INST_FAILD folder. The form's SQL worker then loads
 * those dumps, and the test reads the INSERT calls back from the journal by parameter name.
 * Further tests cover the retry worker moving leftover dumps into SqlFailed, the two purge
 * procedures and DelRecDate, the repair or skipping of damaged dumps in WriteXmlToSql, and the
 * friendly name, criticality and description computed for each kind of operation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SPBGCS.Tests
{
    public class SqlLoadTests
    {
        private const string Domain = "https://contoso.sharepoint.com";
        /// <summary>
        /// This is the catalog the sample tenant's settings name; the tests expect it to be created
        /// and its calls journaled under this name.
        /// </summary>
        private const string Database = "SPBGCS_Audit";

        /// <summary>
        /// Builds one file record with a fixed creation time and user, a new Id on each call, and
        /// an ObjectId of the hr site's Shared Documents path plus sourceFileName. A null
        /// sourceFileName leaves the ObjectId ending in the folder's slash.
        /// </summary>
        private static AuditData Record(string operation, string sourceFileName, Action<AuditData> more = null)
        {
            AuditData record = new AuditData
            {
                Id = Guid.NewGuid(), CreationTime = new DateTime(2026, 12, 13, 9, 2, 11), Operation = operation, RecordType = "6",
                Workload = "SharePoint", DomainName = Domain, ItemType = "File", SourceFileName = sourceFileName,
                ObjectId = Domain + "/sites/hr/Shared Documents/" + sourceFileName, UserId = "adele@contoso.onmicrosoft.com"
            };
            // This runs after the defaults are set, so a case can replace any of them, such as
            // ItemType or DomainName.
            more?.Invoke(record);
            return record;
        }

        /// <summary>The sample tenant, read behind the licence check, with its audit database made ready.</summary>
        private static SourceDomainInfo TenantWithDatabase(SqlServerStandIn sql, ErrorAndLog log)
        {
            // The tenant's database settings point at sql.Port, so every connection made for this
            // tenant reaches this server.
            TestRegistry.SampleTenant("sample-client-secret", sql.Port);
            SourceDomainInfo info = RegistryUtility.GetSourceDomainInfo(Domain, log, true);
            string error = "";
            // ValidateSqlConnection returns its failure text through the ref string, and that text
            // becomes the assertion message. This call leaves one entry in the database journal,
            // which the cleanup test skips.
            Assert.True(SqlUtility.ValidateSqlConnection(info.SqlConnectionString, ref error, log), error);
            return info;
        }

        /// <summary>
        /// The SQL load: a dump made by the form's completion handler is loaded by the form's SQL
        /// worker: the database created once, the schema sent, one insert batch a record with its
        /// friendly name, criticality and description, the file deleted, DT_INST set; with the
        /// database stopped the next dump moves to SqlFailed, as does the dump of a tenant with no
        /// database settings.
        /// </summary>
        [Fact]
        public void WorkerLoadsDumpsIntoTheAuditDatabase()
        {
            if (InProgram.Started(this)) return;
            // A fresh server is made for each test, so each journal starts empty.
            SqlServerStandIn sql = new SqlServerStandIn();
            TestRegistry.SampleTenant("sample-client-secret", sql.Port);
            // Dumps are written to DT_INST_FAILD inside the tenant folder. Clearing that folder
            // first lets Assert.Single find only this run's dump.
            string dumps = Path.Combine(ProgramParts.TenantFolder(Domain), "DT_INST_FAILD");
            if (Directory.Exists(dumps))
            {
                Directory.Delete(dumps, true);
            }
            // Only the form's state is built here and no worker runs yet, so the dump stays on
            // disk long enough to be found.
            ProgramParts program = new ProgramParts();
            List<AuditData> records = new List<AuditData>
            {
                Record("FileUploaded", "Policies.docx"),
                Record("AddedToGroup", "HR Members", r => { r.ItemType = "Group"; r.EventData = "<Group>HR Members</Group>"; r.TargetUserOrGroupType = "Member"; r.TargetUserOrGroupName = "megan@contoso.onmicrosoft.com"; }),
                Record("DLPRuleMatch", "Salaries.xlsx", r => r.ClientIP = "198.51.100.7"),
            };

            // The completion handler is called directly with a successful partial audit. It is
            // expected to write one XML dump holding all three records.
            program.Call("AuditSite_SiteAuditingComplete", RegistryUtility.GetSourceDomainInfo(Domain, program.Log, true),
                new AuditFinishEventArgs { Success = true, IsPartial = true, AuditDataList = records });
            string dump = Assert.Single(Directory.GetFiles(dumps, "*.xml"));
            // The SQL worker is started only after the dump exists, so it has a file to pick up.
            program.StartWorker("bgWPAddToSql_DoWork");
            // The load counts as done once the dump is deleted and the DT_INST status value
            // exists.
            ProgramParts.WaitFor(() => !File.Exists(dump) && TestRegistry.Get(Domain, "Changes", "DT_INST") != null, 60, "the load");

            Assert.StartsWith("Data insertion successful on : ", TestRegistry.Get(Domain, "Changes", "DT_INST"));
            // The created database appears in the server's databases.json, yet master's journal
            // stays empty.
            Assert.Contains("\"" + Database + "\"", File.ReadAllText(Path.Combine(sql.DataFolder, "databases.json")));
            Assert.Empty(sql.Journal("master"));
            List<Dictionary<string, object>> journal = sql.Journal(Database);
            // The first call on the database switches to it and creates the tables in a single
            // batch. Every call after that is one INSERT carrying one record.
            Assert.StartsWith("USE [" + Database + "];", (string)journal[0]["text"]);
            Assert.Contains("CREATE TABLE", (string)journal[0]["text"], StringComparison.OrdinalIgnoreCase);
            string[] inserts = journal.Skip(1).Select(call =>
            {
                Assert.Contains("INSERT INTO SPOA_EVENT_DETAILS", (string)call["text"]);
                // Nine parameters are picked by name. Judging by the expected rows, they are the
                // client IP, event time, domain, item type, object id, operation, friendly name,
                // criticality and description.
                return string.Join(" | ", new[] { "@p0", "@p1", "@p6", "@p10", "@p16", "@p17", "@p36", "@p37", "@p38" }.Select(name => SqlServerStandIn.Parameter(call, name)));
            }).ToArray();
            // In the expected rows, a missing client IP reads N/A. AddedToGroup is stored as
            // Members Added with High criticality and a description naming the member and the
            // group. DLPRuleMatch is stored with item type Tenant and the bare domain as its
            // object id.
            string docs = Domain + "/sites/hr/Shared Documents/";
            // The event time in the ISO 8601 form that SQL Server reads alike in every login language.
            Assert.Equal(new[]
            {
                "N/A | 2026-12-13T09:02:11 | " + Domain + " | File | " + docs + "Policies.docx | FileUploaded | Uploaded | Low | File \"Policies.docx\" : Uploaded",
                "N/A | 2026-12-13T09:02:11 | " + Domain + " | Group | " + docs + "HR Members | Members Added | Members Added | High | Member \"megan@contoso.onmicrosoft.com\" added to group \"HR Members\"",
                "198.51.100.7 | 2026-12-13T09:02:11 | " + Domain + " | Tenant | " + Domain + " | DLPRuleMatch | DLP Rule Match | High | Salaries.xlsx : DLP Rule Match",
            }, inserts);

            // Disposing the server makes the next load fail, while the worker started above keeps
            // running.
            sql.Dispose();
            program.Call("AuditSite_SiteAuditingComplete", RegistryUtility.GetSourceDomainInfo(Domain, program.Log, true),
                new AuditFinishEventArgs { Success = true, IsPartial = true, AuditDataList = new List<AuditData> { Record("FileDeleted", "Old.pdf") } });
            // The failed dump is expected to move into a SqlFailed folder under the dump folder,
            // so the wait counts the XML files there.
            ProgramParts.WaitFor(() => Directory.Exists(Path.Combine(dumps, "SqlFailed")) && Directory.GetFiles(Path.Combine(dumps, "SqlFailed"), "*.xml").Length == 1, 60, "the failed load");
            // After the move, no XML dump is left in the dump folder itself.
            Assert.Empty(Directory.GetFiles(dumps, "*.xml"));

            // A tenant without database settings keeps its records: dumped, then kept in SqlFailed
            // by the same worker.
            const string noDatabase = "https://fabrikam.sharepoint.com";
            // Only a subscription type is stored for this tenant, so it has no Auditdatabaseinfo
            // key and no connection settings.
            TestRegistry.Set(noDatabase, "Globaladmininfo", "SubscriptionType", "Enterprise plan");
            // Only SqlFailed is cleared, because the wait below needs exactly one XML file there.
            string failed = Path.Combine(ProgramParts.TenantFolder(noDatabase), "DT_INST_FAILD", "SqlFailed");
            if (Directory.Exists(failed))
            {
                Directory.Delete(failed, true);
            }
            program.Call("AuditSite_SiteAuditingComplete", RegistryUtility.GetSourceDomainInfo(noDatabase, program.Log, true),
                new AuditFinishEventArgs { Success = true, IsPartial = true, AuditDataList = new List<AuditData> { Record("FileDeleted", "Old.pdf", r => r.DomainName = noDatabase) } });
            // The same SQL worker is expected to move this tenant's dump into SqlFailed as well.
            ProgramParts.WaitFor(() => Directory.Exists(failed) && Directory.GetFiles(failed, "*.xml").Length == 1, 60, "the dump without a database");
        }

        /// <summary>
        /// The retry: at its start the retry worker moves leftover dumps into SqlFailed; an
        /// unlicensed tenant's files then stay there.
        /// </summary>
        [Fact]
        public void RetryWorkerMovesLeftoverDumpsToSqlFailed()
        {
            if (InProgram.Started(this)) return;
            const string domain = "https://fabrikam.sharepoint.com";
            // Only a subscription type is stored, so this tenant has no licence values and no
            // database settings.
            TestRegistry.Set(domain, "Globaladmininfo", "SubscriptionType", "Enterprise plan");
            string dumps = Path.Combine(ProgramParts.TenantFolder(domain), "DT_INST_FAILD");
            if (Directory.Exists(dumps))
            {
                Directory.Delete(dumps, true);
            }
            Directory.CreateDirectory(dumps);
            // Two XML dumps and one text file are created; only the *.xml files are expected to
            // move.
            foreach (string name in new[] { "a.xml", "b.xml", "notes.txt" })
            {
                File.WriteAllText(Path.Combine(dumps, name), "<AuditData />");
            }

            new ProgramParts().StartWorker("bgWPAddFromFile_DoWork");

            string failed = Path.Combine(dumps, "SqlFailed");
            // After both files arrive, the one-second sleep gives any later step by the worker
            // time to act, so the assertions see the settled folders.
            ProgramParts.WaitFor(() => Directory.Exists(failed) && Directory.GetFiles(failed).Length == 2, 30, "the move");
            Thread.Sleep(1000);
            // The names are sorted because the order from GetFiles is not relied on.
            Assert.Equal(new[] { "a.xml", "b.xml" }, Directory.GetFiles(failed).Select(Path.GetFileName).OrderBy(n => n));
            // The text file is expected to stay in the dump folder.
            Assert.Equal(new[] { "notes.txt" }, Directory.GetFiles(dumps).Select(Path.GetFileName));
        }

        /// <summary>
        /// The cleanup of old records (behind the licence): both purge procedures are sent and
        /// DelRecDate is set; with the database unreachable DelRecDate stays.
        /// </summary>
        [Fact]
        public void CleanupSendsBothProceduresAndRecordsItsTime()
        {
            if (InProgram.Started(this)) return;
            SqlServerStandIn sql = new SqlServerStandIn();
            ErrorAndLog log = new ErrorAndLog(DateTime.Now, true);
            // This sets up the tenant and its database. The validation's single journal entry is
            // the one skipped when reading the calls below.
            SourceDomainInfo info = TenantWithDatabase(sql, log);

            SqlUtility.ExecuteCleanUpProcedures(info.SqlConnectionString, Domain, log);

            string[] sent = sql.Journal(Database).Skip(1).Select(call => (string)call["text"]).ToArray();
            Assert.Equal(2, sent.Length);
            // The Dashboard procedure is expected first and the THA procedure second, each sent as
            // its own call.
            Assert.Contains("EXEC dbo.SPOA_sysazo_suite_DelDays_Dashboard @cleanDays = 31;", sent[0]);
            Assert.Contains("EXEC dbo.SPOA_sysazo_suite_DelDays_THA @CleanDays = 1;", sent[1]);
            // DelRecDate is rewritten with the current time once both procedures have been sent.
            Assert.InRange(DateTime.Parse(TestRegistry.Get(Domain, "", "DelRecDate")), DateTime.Now.AddMinutes(-1), DateTime.Now);

            // DelRecDate is set to text that is not a date, so any rewrite during the failing run
            // would show.
            TestRegistry.Set(Domain, "", "DelRecDate", "before");
            sql.Dispose();
            // The connection string targets the disposed server's port, so connecting fails and
            // DelRecDate must keep the text stored above.
            SqlUtility.ExecuteCleanUpProcedures(Common.GetConnectionString("127.0.0.1," + sql.Port, Database, "spbgcs", "x", "true"), Domain, log);
            Assert.Equal("before", TestRegistry.Get(Domain, "", "DelRecDate"));
        }

        /// <summary>
        /// WriteXmlToSql with damaged dumps: a dump cut off inside a record is repaired and its whole
        /// records loaded; one without a whole record, an empty one, or one that is closed but not
        /// well formed loads nothing; each is deleted. A dump that cannot be saved is logged. An
        /// unreachable database moves the dump to SqlFailed and reports the failure.
        /// </summary>
        [Fact]
        public void DamagedDumpsAreRepairedOrSkipped()
        {
            if (InProgram.Started(this)) return;
            SqlServerStandIn sql = new SqlServerStandIn();
            ErrorAndLog log = new ErrorAndLog(DateTime.Now, true);
            SourceDomainInfo info = TenantWithDatabase(sql, log);
            // One loader is kept for the whole test, and every save and load below goes through
            // it.
            SqlUtility loader = new SqlUtility(log);
            string folder = Temp.NewFolder();
            // AddDataToXMLFile writes its dump under BackupDumpFileBaseName and adds the file's
            // path to BackupDumpFilePath, where index 0 is this first dump.
            info.BackupDumpFileBaseName = Path.Combine(folder, "whole");
            loader.AddDataToXMLFile(new AuditFinishData { SourceDomainInfo = info, AuditData = new List<AuditData> { Record("FileUploaded", "a.docx"), Record("FileDeleted", "b.docx") } });
            string whole = File.ReadAllText(info.BackupDumpFilePath[0]);
            // This is the start of the second record, and the cuts below are measured from it.
            // Adding 200 ends the text inside the second record, after the first has closed.
            // Taking 300 away ends the text before the first record is complete.
            int secondRecord = whole.LastIndexOf("<AuditInfo>", StringComparison.Ordinal);
            // The helper writes the text as a dump and loads it. It requires the file to be gone
            // whatever the outcome, and returns how many calls the database journal gained, which
            // is one per inserted record.
            Func<string, string, int> load = (name, text) =>
            {
                int before = sql.Journal(Database).Count;
                string file = Path.Combine(folder, name + ".xml");
                File.WriteAllText(file, text);
                loader.WriteXmlToSql(info, file, log);
                Assert.False(File.Exists(file), name + " is left");
                return sql.Journal(Database).Count - before;
            };

            // The cut dump keeps only its first, whole record, so exactly one insert is expected.
            Assert.Equal(1, load("cut", whole.Substring(0, secondRecord + 200)));
            // That single insert carries the first record's operation, FileUploaded.
            Assert.Equal("FileUploaded", SqlServerStandIn.Parameter(sql.Journal(Database).Last(), "@p17"));
            // No record is whole, so the repair leaves nothing to insert.
            Assert.Equal(0, load("no-record", whole.Substring(0, secondRecord - 300)));
            // An empty file loads nothing, and the file is still deleted.
            Assert.Equal(0, load("empty", ""));
            // The AuditInfo element is never closed, so the text cannot be parsed even though the
            // root element ends.
            Assert.Equal(0, load("closed", "<AuditData><AuditInfo><Id>1</Id></AuditData>"));
            // The uncut dump loads both records, one insert each.
            Assert.Equal(2, load("whole", whole));

            // Another loader disposed: this one still logs a dump it cannot save.
            new SqlUtility(log).Dispose();
            // The "missing" subfolder is never created, so saving this dump fails. The test
            // expects the loader to log the failure rather than throw.
            info.BackupDumpFileBaseName = Path.Combine(folder, "missing", "dump");
            loader.AddDataToXMLFile(new AuditFinishData { SourceDomainInfo = info, AuditData = new List<AuditData> { Record("FileUploaded", "c.docx") } });

            // Port 1 on the loopback address is expected to refuse the connection.
            info.SqlConnectionString = Common.GetConnectionString("127.0.0.1,1", Database, "spbgcs", "x", "true");
            string unreachable = Path.Combine(folder, "unreachable.xml");
            File.WriteAllText(unreachable, whole);
            loader.WriteXmlToSql(info, unreachable, log);
            // On a failed connection the dump is moved into a SqlFailed folder beside it rather
            // than deleted, and the DT_INST value reports the failure.
            Assert.True(File.Exists(Path.Combine(folder, "SqlFailed", "unreachable.xml")));
            Assert.StartsWith("Connection failed on : ", TestRegistry.Get(Domain, "Changes", "DT_INST"));
        }

        /// <summary>The event name, criticality and description of each kind of record, and the columns some rewrite.</summary>
        [Fact]
        public void EventsGetFriendlyNamesAndCriticality()
        {
            if (InProgram.Started(this)) return;
            string docs = Domain + "/sites/hr/Shared Documents/";
            string nl = Environment.NewLine;
            // Builds one ModifiedProperties entry from a name and its old and new values.
            Func<string, object, object, ModifiedProperties> property = (name, oldValue, newValue) => new ModifiedProperties { Name = name, OldValue = oldValue, NewValue = newValue };
            // Each case pairs a record with the expected name, criticality and description joined
            // by " | ", or "(none)" when the method returns null. It also gives the Operation,
            // ObjectId and ItemType the dump holds for that record. FileRecycled is stored as
            // FileDeleted and PermissionLevelAdded as PermissionLevelGranted. An empty old value
            // is shown as N/A, and an ObjectId starting with // gets https: in front of it.
            var cases = new[]
            {
                new { Record = Record("FileCheckedIn", "a.docx"), Expected = "Checked In | Medium | File \"a.docx\" : Checked In", Row = "FileCheckedIn | " + docs + "a.docx | File" },
                new { Record = Record("FileCopied", "a.docx", r => r.EventData = "<SourceFileUrl>sites/hr/a.docx</SourceFileUrl><TargetFileUrl>sites/fin/a.docx</TargetFileUrl>"), Expected = "Copied | High | File \"sites/hr/a.docx\" : Copied from \"sites/hr/a.docx\"" + nl + "\t\t\tTo \"sites/fin/a.docx\"", Row = "FileCopied | " + docs + "a.docx | File" },
                new { Record = Record("FileMoved", "b.docx", r => { r.SourceRelativeUrl = "Shared Documents"; r.DestinationRelativeUrl = "Archive"; }), Expected = "Moved | High | File \"b.docx\" : Moved From \"Shared Documents\"" + nl + "\t\t\tTo \"Archive\"", Row = "FileMoved | " + docs + "b.docx | File" },
                new { Record = Record("FileRecycled", "c.docx"), Expected = "Deleted | High | File \"c.docx\" : Deleted", Row = "FileDeleted | " + docs + "c.docx | File" },
                new { Record = Record("FolderMoved", "Docs/Reports", r => r.DestinationRelativeUrl = "Archive/Docs"), Expected = "Moved | High | Folder \"Docs\" : Moved From \"" + docs + "Docs/Reports\"" + nl + "\t\t\tTo \"Archive\"", Row = "FolderMoved | " + docs + "Docs/Reports | File" },
                new { Record = Record("SharingSet", "d.docx", r => { r.EventData = "<PermissionsGranted>Edit</PermissionsGranted>"; r.TargetUserOrGroupName = "grady@contoso.onmicrosoft.com"; }), Expected = "Permissions Granted | High | d.docx; PermissionsGranted to grady@contoso.onmicrosoft.com : \"Edit\"", Row = "SharingSet | " + docs + "d.docx | File" },
                new { Record = Record("SharingSet", "d.docx", r => r.EventData = "<Group>HR</Added to group>"), Expected = "(none)", Row = "SharingSet | " + docs + "d.docx | File" },
                new { Record = Record("AnonymousLinkCreated", "e.docx", r => r.EventData = "<Permission>View</Permission>"), Expected = "Anonymous Link Created | High | Anonymous Link to " + docs + "e.docx created with permission \"View\"", Row = "AnonymousLinkCreated | " + docs + "e.docx | File" },
                new { Record = Record("GroupAdded", "Finance Owners", r => r.ModifiedProperties = new[] { property("Name", "", "Finance Owners") }), Expected = "Group Created | Low | Group \"Finance Owners\" : Created", Row = "GroupAdded | " + docs + "Finance Owners | File" },
                new { Record = Record("IRMEnabledSet", "Tenant", r => r.ModifiedProperties = new[] { property("IrmEnabled", "False", "True") }), Expected = "IRM Enabled Set | Medium | IRM Enabled Set" + nl + "\"Irm Enabled\" Changed from \"False\" " + nl + "To \"True\"", Row = "IRMEnabledSet | " + docs + "Tenant | File" },
                new { Record = Record("NetworkAccessPolicyChanged", "Tenant", r => r.ModifiedProperties = new[] { property("IPAddressAllowList", "10.0.0.0/8", "10.1.0.0/16") }), Expected = "Network Access Policy Changed | High | Network Access Policy Changed" + nl + "\"IPAddressAllowList\" Changed from \"10.0.0.0/8\" " + nl + "To \"10.1.0.0/16\"", Row = "NetworkAccessPolicyChanged | " + docs + "Tenant | File" },
                new { Record = Record("PermissionLevelAdded", null), Expected = "Permission Level Granted | High | " + docs + " : Permission Level Granted", Row = "PermissionLevelGranted | " + docs + " | File" },
                new { Record = Record("DLPRuleMatch", "f.xlsx"), Expected = "DLP Rule Match | High | f.xlsx : DLP Rule Match", Row = "DLPRuleMatch | " + Domain + " | Tenant" },
                new { Record = Record("WACTokenShared", "g.docx"), Expected = "WAC Token Shared | Medium | g.docx : WAC Token Shared", Row = "WACTokenShared | " + docs + "g.docx | File" },
                new { Record = Record("SiteUpdated", null, r => r.ObjectId = "//contoso.sharepoint.com/sites/hr"), Expected = "Site Updated | High | https://contoso.sharepoint.com/sites/hr : Site Updated", Row = "SiteUpdated | //contoso.sharepoint.com/sites/hr | File" },
                new { Record = Record("ListUpdated", "Tasks", r => r.ModifiedProperties = new[] { property("Title", "", "Tasks") }), Expected = "List Updated | High | " + docs + "Tasks : \"Title\" Changed from \"N/A\" " + nl + "To \"Tasks\"" + nl, Row = "ListUpdated | " + docs + "Tasks | File" },
                new { Record = Record("AccessInvitationCreated", "h.docx"), Expected = "Access Invitation Created | High | ", Row = "AccessInvitationCreated | " + docs + "h.docx | File" },
            };
            SqlUtility sql = new SqlUtility(new ErrorAndLog());
            // BackupDumpFilePath starts empty for AddDataToXMLFile to fill in. The new temp folder
            // keeps the dump's name free.
            SourceDomainInfo info = new SourceDomainInfo { BackupDumpFileBaseName = Path.Combine(Temp.NewFolder(), "names"), BackupDumpFilePath = new List<string>() };
            // One more SharingSet record, whose EventData has no tags, is added after the cases.
            // It is the row used for the exception check at the end.
            sql.AddDataToXMLFile(new AuditFinishData { SourceDomainInfo = info, AuditData = cases.Select(c => c.Record).Concat(new[] { Record("SharingSet", "i.docx", r => r.EventData = "no tags") }).ToList() });
            DataSet dump = new DataSet();
            // The dump is read back as a DataSet so each record becomes a DataRow, which is the
            // type the private method takes.
            dump.ReadXml(info.BackupDumpFilePath[0]);
            for (int i = 0; i < cases.Length; i++)
            {
                DataRow row = dump.Tables[0].Rows[i];
                // The private method is called by reflection. CallPrivate unwraps
                // TargetInvocationException, so the method's own exception reaches the assertions.
                Tuple<string, string, string> named = (Tuple<string, string, string>)ProgramParts.CallPrivate(sql, "GetEventFriendlyNameAndCriticality", row);
                Assert.Equal(cases[i].Expected, named == null ? "(none)" : named.Item1 + " | " + named.Item2 + " | " + named.Item3);
                Assert.Equal(cases[i].Row, row["Operation"] + " | " + row["ObjectId"] + " | " + row["ItemType"]);
            }
            // EventData with no tags at all is expected to throw IndexOutOfRangeException, whereas
            // the mismatched tags in an earlier case returned null.
            Assert.ThrowsAny<IndexOutOfRangeException>(() => ProgramParts.CallPrivate(sql, "GetEventFriendlyNameAndCriticality", dump.Tables[0].Rows[cases.Length]));
        }
    }
}
