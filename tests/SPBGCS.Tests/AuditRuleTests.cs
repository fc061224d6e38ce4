/*
 * Tests AuditSite, its webhook and SqlUtility against the rules that audit collection and dumping
 * rest on, reaching private members through ProgramParts.CallPrivate. Raw records are built as
 * JSON by Record for the webhook and for posting, or directly as AuditData for naming and
 * filtering. Site builds an AuditSite from a SourceDomainInfo that holds only the domain and the
 * selection rules and lists under test. The collection test and the dump test run their bodies
 * through InProgram.Started, so each runs in a child process with a fresh working folder, registry
 * and log root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using Xunit;

namespace SPBGCS.Tests
{
    /// <summary>The rules that audit collection and its dumps rest on.</summary>
    public class AuditRuleTests
    {
        /// <summary>
        /// Serves both as the site's domain and as the prefix of most ObjectIds, and the posted
        /// records are expected to come back with it as their DomainName.
        /// </summary>
        private const string Domain = "https://contoso.sharepoint.com";

        /// <summary>
        /// A list left null stays null rather than empty, which is how the last selection case
        /// gives a rule without its list.
        /// </summary>
        private static AuditSite Site(AuditSelectionRule objects, AuditSelectionRule operations, string[] objectList = null, string[] operationList = null)
        {
            return new AuditSite(new SourceDomainInfo
            {
                DomainName = Domain,
                ObjectToAuditSelectionRule = objects,
                OperationsToAuditSelectionRule = operations,
                ObjectsToAudit = objectList == null ? null : objectList.ToList(),
                OperationsToAudit = operationList == null ? null : operationList.ToList()
            }, new ErrorAndLog());
        }

        /// <summary>
        /// Builds one record as the JSON array element the webhook and PostCollectedData take: a
        /// fresh Id on every call, so two calls never give the same record, UserType 0 and
        /// RecordType 6 unless given.
        /// </summary>
        private static string Record(string operation, string objectId, string itemType = "File", string sourceFileName = null, int userType = 0, int recordType = 6)
        {
            // Entries whose value is null are removed, so a null operation, ObjectId or
            // SourceFileName leaves the key out of the JSON instead of writing it as null.
            return new JavaScriptSerializer().Serialize(new Dictionary<string, object>
            {
                { "Id", Guid.NewGuid().ToString() }, { "CreationTime", "2026-12-13T09:00:00" }, { "Operation", operation },
                { "ObjectId", objectId }, { "ItemType", itemType }, { "SourceFileName", sourceFileName }, { "UserType", userType },
                { "RecordType", recordType }, { "Workload", "SharePoint" }
            }.Where(pair => pair.Value != null).ToDictionary(pair => pair.Key, pair => pair.Value));
        }

        /// <summary>
        /// Collection drops the records of service and system users (UserType 3 and 4) and records
        /// seen before, and buckets the rest by record type; posting drops the noise (page views,
        /// invalid items, boilerplate pages, profile pictures, extended access events) and the
        /// records left without an object or a name.
        /// </summary>
        [Fact]
        public void CollectionDropsServiceUsersAndNoise()
        {
            // In the test host this starts the same method in a child process and returns true;
            // only in the child does the body below run.
            if (InProgram.Started(this)) return;
            ErrorAndLog log = new ErrorAndLog();
            // The webhook is made bare, with only its log set.
            AuditSite.CWebHook webHook = new AuditSite.CWebHook { m_errorAndLog = log };
            // A relative file name, so the database lands in the child's fresh working folder; the
            // Guid keeps the name unique as well.
            AuditSite.CWebHook.CSqlLiteHandler processed = new AuditSite.CWebHook.CSqlLiteHandler("rules" + Guid.NewGuid().ToString("N") + ".SPAUDIT", log, Domain);
            Dictionary<string, List<string>> buckets = new Dictionary<string, List<string>>();
            string kept = Record("FileUploaded", Domain + "/sites/hr/Shared Documents/a.docx", sourceFileName: "a.docx");
            // Four records: the kept upload, the same file modified by UserType 3 and by UserType
            // 4, and a SharingRevoked of UserType 2 with RecordType 14.
            string blob = "[" + string.Join(",", kept,
                Record("FileModified", Domain + "/sites/hr/Shared Documents/a.docx", sourceFileName: "a.docx", userType: 3),
                Record("FileModified", Domain + "/sites/hr/Shared Documents/a.docx", sourceFileName: "a.docx", userType: 4),
                Record("SharingRevoked", Domain + "/sites/hr/Shared Documents/a.docx", userType: 2, recordType: 14)) + "]";

            // Buckets and the handler go by ref; the handler persists across both calls so the
            // second call can see what the first stored.
            webHook.JsonPrettify(blob, ref buckets, ref processed);
            // The kept record again, with the same Id: bucket 6 must still hold one record
            // afterwards, so a record seen before is not added twice.
            webHook.JsonPrettify("[" + kept + "]", ref buckets, ref processed);
            // Closed only after both passes, since the second pass relies on the first pass's
            // entries.
            processed.CloseDatabase();

            // Keys are strings, so ordering puts "14" before "6"; the UserType 3 and 4 records
            // added no entries, and UserType 2 is kept.
            Assert.Equal(new[] { "14", "6" }, buckets.Keys.OrderBy(key => key));
            Assert.Single(buckets["6"]);
            Assert.Single(buckets["14"]);

            // Thirteen records, of which only the first two are plain views or uploads of a
            // document; the others are noise or lack an operation or a name.
            List<string> posted = new List<string>
            {
                kept,
                Record("FileAccessed", Domain + "/sites/hr/Shared Documents/b.docx", sourceFileName: "b.docx"),
                Record("PageViewed", Domain + "/sites/hr/Shared Documents/c.docx", sourceFileName: "c.docx"),
                Record("FileUploaded", Domain + "/sites/hr/Shared Documents/d.docx", itemType: "Invalid", sourceFileName: "d.docx"),
                Record("FileAccessed", Domain + "/sites/hr/SitePages/Home.aspx", sourceFileName: "Home.aspx"),
                Record("FileAccessed", Domain + "/sites/hr/_catalogs/masterpage/seattle.master", sourceFileName: "seattle.master"),
                Record("FileAccessed", Domain + "/sites/hr/Lists/Tasks/AllItems.aspx", sourceFileName: "AllItems.aspx"),
                Record("FileAccessed", "https://contoso-my.sharepoint.com/User Photos/Profile Pictures/adele.jpg", sourceFileName: "adele.jpg"),
                Record("FileAccessedExtended", Domain + "/sites/hr/Shared Documents/e.docx", sourceFileName: "e.docx"),
                Record("FileModifiedExtended", Domain + "/sites/hr/Shared Documents/f.docx", sourceFileName: "f.docx"),
                Record(null, Domain + "/sites/hr/Shared Documents/g.docx", sourceFileName: "g.docx"),
                Record("FileUploaded", null, sourceFileName: "h.docx"),
                Record("FileUploaded", Domain + "/sites/hr/Pages/i.aspx", itemType: "Page"),
            };
            // All and All, so the selection rules keep every type and operation and only the noise
            // rules of posting decide what is dropped.
            AuditSite site = Site(AuditSelectionRule.All, AuditSelectionRule.All);
            List<AuditFinishEventArgs> completions = new List<AuditFinishEventArgs>();
            site.AuditComplete += (sender, e) => completions.Add(e);

            // The collected list and true are handed to PostCollectedData; the completion below is
            // expected to report IsPartial.
            ProgramParts.CallPrivate(site, "PostCollectedData", posted, true);

            // Exactly one AuditComplete event is raised for the whole list.
            AuditFinishEventArgs completion = Assert.Single(completions);
            Assert.True(completion.Success);
            Assert.True(completion.IsPartial);
            // Order is kept: a.docx before b.docx, as posted.
            Assert.Equal(new[] { "FileUploaded a.docx", "FileAccessed b.docx" }, completion.AuditDataList.Select(r => r.Operation + " " + r.SourceFileName));
            // None of the JSON records carried a DomainName, so it is filled from the site on
            // posting.
            Assert.All(completion.AuditDataList, r => Assert.Equal(Domain, r.DomainName));
        }

        /// <summary>The display type and name that ModifyObjectType gives each kind of record.</summary>
        [Fact]
        public void RecordsAreNamedByKind()
        {
            // Naming is checked on a site with All rules, so selection plays no part.
            AuditSite site = Site(AuditSelectionRule.All, AuditSelectionRule.All);
            string docs = Domain + "/sites/hr/Shared Documents/";
            // Each expected string is display type, display name, ObjectId and CustomEvent joined
            // by " | ", in the form the assertion builds.
            var cases = new[]
            {
                new { Record = new AuditData { Operation = "IRMEnabledSet", ItemType = "Web", ObjectId = docs }, Expected = "Tenant | Information Rights Management (IRM) | " + Domain + " | " },
                new { Record = new AuditData { Operation = "SharingPolicyChanged", ItemType = "Tenant", ObjectId = docs }, Expected = "Tenant | Sharing Policy | " + Domain + " | " },
                new { Record = new AuditData { Operation = "AddedToGroup", ItemType = "Web", ObjectId = docs, ModifiedProperties = new[] { new ModifiedProperties { Name = "Group", NewValue = "Visitors" } } }, Expected = "Group | Visitors | " + docs + " | " },
                new { Record = new AuditData { Operation = "GroupAdded", ItemType = "Web", ObjectId = docs, EventData = "<Group>Owners</Group>" }, Expected = "Group | Owners | " + docs + " | " },
                new { Record = new AuditData { Operation = "AccessRequestCreated", ItemType = "Web", ObjectId = Domain + "/sites/hr" }, Expected = "Sharing and Access | " + Domain + "/sites/hr | " + Domain + "/sites/hr | " },
                new { Record = new AuditData { Operation = "AnonymousLinkCreated", ItemType = "File", ObjectId = docs + "a.docx" }, Expected = "Link | a.docx | " + docs + "a.docx | " },
                new { Record = new AuditData { Operation = "ListItemUpdated", ItemType = "File", ObjectId = Domain + "/sites/hr/Lists/Tasks/3_.000" }, Expected = "List Item | 3_.000 | " + Domain + "/sites/hr/Lists/Tasks/3_.000 | " },
                new { Record = new AuditData { Operation = "ListUpdated", ItemType = "List", ObjectId = Domain + "/sites/hr/Lists/Tasks" }, Expected = "List | Tasks | " + Domain + "/sites/hr/Lists/Tasks | " },
                new { Record = new AuditData { Operation = "ListCreated", ItemType = "List", ObjectId = Domain + "/sites/hr/Contracts" }, Expected = "List | Contracts | " + Domain + "/sites/hr/Contracts | " },
                new { Record = new AuditData { Operation = "SiteUpdated", ItemType = "Web", ObjectId = Domain + "/teams/sales%20team" }, Expected = "Site Collection | sales team | " + Domain + "/teams/sales%20team | " },
                new { Record = new AuditData { Operation = "SiteUpdated", ItemType = "Site", ObjectId = Domain + "/sites/hr/benefits|" }, Expected = "Site | hr/benefits | " + Domain + "/sites/hr/benefits| | " },
                new { Record = new AuditData { Operation = "SiteCollectionCreated", ItemType = "Site", ObjectId = Domain + "/Sites/Design" }, Expected = "Site Collection | Design | " + Domain + "/Sites/Design | " },
                new { Record = new AuditData { Operation = "SiteUpdated", ItemType = "Web", ObjectId = Domain + "/Teams/Sales/Sub" }, Expected = "Site | Sales/Sub | " + Domain + "/Teams/Sales/Sub | " },
                new { Record = new AuditData { Operation = "SiteUpdated", ItemType = "Web", ObjectId = "https://contoso-my.sharepoint.com/personal/adele" }, Expected = "Site Collection | adele | https://contoso-my.sharepoint.com/personal/adele | " },
                new { Record = new AuditData { Operation = "SiteUpdated", ItemType = "Site", ObjectId = Domain + "/search" }, Expected = "Site Collection | " + Domain + "/search | " + Domain + "/search | " },
                new { Record = new AuditData { Operation = "DocumentLibraryUpdated", ItemType = "DocumentLibrary", ObjectId = Domain + "/sites/hr/Shared%20Documents/" }, Expected = "DocumentLibrary | Shared Documents | " + Domain + "/sites/hr/Shared%20Documents/ | " },
                new { Record = new AuditData { Operation = "ContentTypeUpdated", ItemType = "ContentType", ObjectId = Domain + "/sites/hr/_cts/Invoice" }, Expected = "ContentType | Invoice | " + Domain + "/sites/hr/_cts/Invoice | " },
                new { Record = new AuditData { Operation = "SharingSet", ItemType = "File", ObjectId = docs + "b.docx", SourceFileName = "other", EventData = "<PermissionsGranted>Read</PermissionsGranted><UserGroupName>HR</UserGroupName>" }, Expected = "File | b.docx | " + docs + "b.docx | PermissionsGranted : Read" },
                new { Record = new AuditData { Operation = "SharingRevoked", ItemType = "File", ObjectId = docs + "c.docx", SourceFileName = "other" }, Expected = "File | c.docx | " + docs + "c.docx | " },
                new { Record = new AuditData { Operation = "SharingInheritanceBroken", ItemType = "Folder", ObjectId = docs + "Reports", SourceFileName = "Reports", SourceRelativeUrl = "sites/hr/Shared Documents" }, Expected = "Folder | sites/hr/Shared Documents | " + docs + "Reports | " },
                new { Record = new AuditData { Operation = "FolderCreated", ItemType = "Folder", ObjectId = docs + "Reports" }, Expected = "Folder | Reports | " + docs + "Reports | " },
                new { Record = new AuditData { Operation = "FileUploaded", ItemType = "File", ObjectId = docs + "d.docx" }, Expected = "File | " + docs + "d.docx | " + docs + "d.docx | " },
            };
            // The same site names every case in turn, so no case depends on state left by another.
            foreach (var item in cases)
            {
                // The domain goes in beside the record; the named record is read back from this
                // same array after the call.
                object[] arguments = { item.Record, Domain };
                ProgramParts.CallPrivate(site, "ModifyObjectType", arguments);
                AuditData named = (AuditData)arguments[0];
                // For example "/teams/sales%20team" as Web is named Site Collection "sales team",
                // while "/Teams/Sales/Sub" is Site "Sales/Sub", and an upload without
                // SourceFileName takes its whole ObjectId as name.
                Assert.Equal(item.Expected, named.ItemType + " | " + named.SourceFileName + " | " + named.ObjectId + " | " + named.CustomEvent);
            }
        }

        /// <summary>
        /// FilterAuditData under each selection rule of objects and operations: object types ("File"
        /// listed as "Document") and operations by display name; "All but Excluding Selected" keeps,
        /// as "Selected Only" does, what its list holds; a rule without its list reports nothing.
        /// </summary>
        [Fact]
        public void SelectionRulesChooseTheReportedRecords()
        {
            // ItemType is given already in display form ("Site Collection", "List Item"), as
            // records reach FilterAuditData after naming.
            AuditData[] records =
            {
                new AuditData { ItemType = "File", Operation = "FileDeleted" },
                new AuditData { ItemType = "Folder", Operation = "FileUploaded" },
                new AuditData { ItemType = "Site Collection", Operation = "SiteCollectionAdminAdded" },
                new AuditData { ItemType = "List Item", Operation = "ListItemViewed" },
            };
            // Kept lists the surviving operations in record order, joined by spaces, so the empty
            // string means nothing is reported.
            var rules = new[]
            {
                new { Site = Site(AuditSelectionRule.All, AuditSelectionRule.All), Kept = "FileDeleted FileUploaded SiteCollectionAdminAdded ListItemViewed" },
                new { Site = Site(AuditSelectionRule.All, AuditSelectionRule.SelectedOnly, null, new[] { "Deleted", "List Item Viewed" }), Kept = "FileDeleted ListItemViewed" },
                new { Site = Site(AuditSelectionRule.All, AuditSelectionRule.AllButExcludingSelected, null, new[] { "Deleted" }), Kept = "FileDeleted" },
                new { Site = Site(AuditSelectionRule.SelectedOnly, AuditSelectionRule.All, new[] { "Document", "List Item" }), Kept = "FileDeleted ListItemViewed" },
                new { Site = Site(AuditSelectionRule.SelectedOnly, AuditSelectionRule.SelectedOnly, new[] { "Document", "Folder" }, new[] { "Uploaded" }), Kept = "FileUploaded" },
                new { Site = Site(AuditSelectionRule.AllButExcludingSelected, AuditSelectionRule.All, new[] { "Folder", "Site Collection" }), Kept = "FileUploaded SiteCollectionAdminAdded" },
                new { Site = Site(AuditSelectionRule.AllButExcludingSelected, AuditSelectionRule.SelectedOnly, new[] { "Folder", "Site Collection" }, new[] { "Admin Added" }), Kept = "SiteCollectionAdminAdded" },
                new { Site = Site(AuditSelectionRule.SelectedOnly, AuditSelectionRule.All), Kept = "" },
            };
            // Each site is checked against all four records, every record on its own through
            // FilterAuditData.
            foreach (var rule in rules)
            {
                // E.g. objects AllButExcludingSelected with Folder and Site Collection, operations
                // All: the Folder upload and SiteCollectionAdminAdded pass, giving "FileUploaded
                // SiteCollectionAdminAdded".
                string kept = string.Join(" ", records.Where(r => (bool)ProgramParts.CallPrivate(rule.Site, "FilterAuditData", r)).Select(r => r.Operation));
                Assert.Equal(rule.Kept, kept);
            }
        }

        /// <summary>The display names of operations, shared by several raw names, else split from camel case.</summary>
        [Fact]
        public void OperationsHaveDisplayNames()
        {
            AuditSite site = Site(AuditSelectionRule.All, AuditSelectionRule.All);
            // Several raw names share one display name (FolderRecycled and
            // FileDeletedSecondStageRecycleBin both give "Deleted"); names not mapped are split at
            // capitals and digits, as SiteRenamed2 gives "Site Renamed 2".
            var names = new Dictionary<string, string>
            {
                { "FileCheckedIn", "Checked In" }, { "FolderRecycled", "Deleted" }, { "FileDeletedSecondStageRecycleBin", "Deleted" },
                { "FileFetched", "Viewed" }, { "FolderModified", "Updated" }, { "SharingSet", "Permissions Granted" },
                { "AccessInvitationUpdated", "Anonymous Link Updated" }, { "FileSyncUploadedPartial", "Uploaded Files To Document Library Partially" },
                { "SiteCollectionCreated", "Created" }, { "UserAddedToGroup", "Members Added" }, { "eDiscoveryHoldApplied", "eDiscovery Hold Applied" },
                { "AllowGroupCreationSet", "Permission Modified" }, { "PermissionLevelAdded", "Permission Level Added" }, { "SiteRenamed2", "Site Renamed 2" },
            };
            Assert.All(names, pair => Assert.Equal(pair.Value, (string)ProgramParts.CallPrivate(site, "GetOperationName", pair.Key)));
            // The null is wrapped in an array of its own so it is passed as the one argument; a
            // null operation gives a null name.
            Assert.Null(ProgramParts.CallPrivate(site, "GetOperationName", new object[] { null }));
        }

        /// <summary>
        /// AddDataToXMLFile: SharePoint records only, at most 500 a file, named base.xml, base_1.xml,
        /// ...; an exact multiple of 500 leaves a last empty dump; nothing to dump writes nothing; a
        /// record without a workload is left out and the rest dumped.
        /// </summary>
        [Fact]
        public void DumpsHoldAtMostFiveHundredRecords()
        {
            // A process of its own, with a log root of its own.
            if (InProgram.Started(this)) return;
            // One SqlUtility writes every dump in this test.
            SqlUtility sql = new SqlUtility(new ErrorAndLog());
            string folder = Temp.NewFolder();
            // Builds sharePoint + exchange records and dumps them under a base name in the temp
            // folder, returning the dump paths the call recorded.
            Func<string, int, int, List<string>> dump = (name, sharePoint, exchange) =>
            {
                // The path list starts empty, so what it holds afterwards is only what this dump
                // added.
                SourceDomainInfo info = new SourceDomainInfo { BackupDumpFileBaseName = Path.Combine(folder, name), BackupDumpFilePath = new List<string>() };
                // The counts are captured and decremented while ToList runs; with exchange 3,
                // records 2, 5 and 8 are Exchange and the other 1001 SharePoint, since && skips
                // the decrement when i % 3 is not 2.
                List<AuditData> records = Enumerable.Range(0, sharePoint + exchange)
                    .Select(i => new AuditData { Id = Guid.NewGuid(), Operation = "FileUploaded", Workload = i % 3 == 2 && exchange-- > 0 ? "Exchange" : (sharePoint-- > 0 ? "SharePoint" : "Exchange") })
                    .ToList();
                sql.AddDataToXMLFile(new AuditFinishData { SourceDomainInfo = info, AuditData = records });
                return info.BackupDumpFilePath;
            };
            // Counts the AuditInfo elements under a dump's root, the unit the 500 limit applies
            // to.
            Func<string, int> count = file => XDocument.Load(file).Root.Elements("AuditInfo").Count();

            // 1001 SharePoint records split as 500, 500 and 1 across base.xml, base_1.xml and
            // base_2.xml; the three Exchange records are left out.
            List<string> files = dump("a", 1001, 3);
            Assert.Equal(new[] { "a.xml", "a_1.xml", "a_2.xml" }, files.Select(Path.GetFileName));
            Assert.Equal(new[] { 500, 500, 1 }, files.Select(count));
            Assert.All(files.SelectMany(file => XDocument.Load(file).Root.Elements("AuditInfo")), r => Assert.Equal("SharePoint", (string)r.Element("Workload")));

            // Exactly 1000 records fill two dumps and leave a third one holding none.
            files = dump("b", 1000, 0);
            Assert.Equal(new[] { 500, 500, 0 }, files.Select(count));

            // No records at all: no path is returned and no file is written.
            Assert.Empty(dump("c", 0, 0));
            Assert.False(File.Exists(Path.Combine(folder, "c.xml")));
            // Two Exchange records and no SharePoint ones still give one dump, holding none.
            Assert.Equal(new[] { 0 }, dump("d", 0, 2).Select(count));

            SourceDomainInfo broken = new SourceDomainInfo { BackupDumpFileBaseName = Path.Combine(folder, "e"), BackupDumpFilePath = new List<string>() };
            // 600 records with no Id set, one of them, index 550, without a workload.
            List<AuditData> withoutWorkload = Enumerable.Range(0, 600).Select(i => new AuditData { Operation = "FileUploaded", Workload = i == 550 ? null : "SharePoint" }).ToList();
            sql.AddDataToXMLFile(new AuditFinishData { SourceDomainInfo = broken, AuditData = withoutWorkload });
            Assert.Equal(new[] { "e.xml", "e_1.xml" }, broken.BackupDumpFilePath.Select(Path.GetFileName));
            // 500 in the first dump and 99 in the second: the record without a workload is left
            // out and the other 599 still dumped.
            Assert.Equal(new[] { 500, 99 }, broken.BackupDumpFilePath.Select(count));
        }
    }
}
