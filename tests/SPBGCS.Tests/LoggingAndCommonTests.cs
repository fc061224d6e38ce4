/*
 * Checks the program's logging and its shared helpers. The first test builds one ErrorAndLog at a
 * fixed time, writes one error entry and one info entry, and reads back the XML file under the
 * programdata folder. It then checks that the tenant activity log is written only when the
 * tenant's ErrorLogs folder already exists. Finally it checks that WriteLogToRegistry sets a
 * status value only on a key that exists. The second test checks URL-to-file-name conversion,
 * language names, the casing helpers, both encryption round trips and the two SQL connection
 * string builders.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace SPBGCS.Tests
{
    public class LoggingAndCommonTests
    {
        /// <summary>
        /// Logging: the XML error log under programdata (one file a log object, entries named by
        /// type and time, stack traces of errors encoded), the tenant's activity log only where its
        /// ErrorLogs folder exists, and status values only on existing keys.
        /// </summary>
        [Fact]
        public void LogsGoWhereTheSuiteReadsThem()
        {
            if (InProgram.Started(this)) return;
            ErrorAndLog log = new ErrorAndLog(new DateTime(2026, 12, 13, 14, 5, 6), true);
            log.ErrorString = "pending";
            // The stack trace holds angle brackets so the test can show they are stored encoded.
            // The StackTrace assertion below expects the parsed element text still to read &lt;
            // and &gt;, which means the text is escaped once before XML's own escaping.
            log.WriteLog(LogType.Error, "SqlUtility", "WriteXmlToSql", new DateTime(2026, 12, 13, 14, 5, 7), "boom <1>", "at X<y>");
            // This info entry also passes a stack trace. The assertions below expect no StackTrace
            // element for it, so only error entries keep one.
            log.WriteLog(LogType.Info, "SPBGCS", "Start", new DateTime(2026, 12, 13, 14, 5, 8), "started", "unused");

            // Writing an entry is expected to clear ErrorString, which was set to "pending" just
            // above.
            Assert.Equal("", log.ErrorString);
            // The file name comes from the time given to the log object's constructor, not from
            // any entry's time. It is year-month-day digits, an underscore, then 24-hour digits,
            // so 14:05:06 ends the name in 140506.
            string file = Path.Combine(Environment.GetEnvironmentVariable("programdata"), "SysazoAuditSuite", "ErrorLog", "SPBGCS", "20261213_140506.log");
            Assert.Equal(file, log.CurrentLogFilePath);
            XElement root = XDocument.Load(file).Root;
            Assert.Equal("Error", root.Name.LocalName);
            // An entry element is named by its type and then
            // month_day_year_hour_minute_second_AM/PM on a 12-hour clock. For example, the error
            // written at 14:05:07 gets the suffix 02_05_07_PM.
            XElement error = root.Element("Error_12_13_2026_02_05_07_PM");
            Assert.Equal("SqlUtility", (string)error.Element("Location").Attribute("From"));
            Assert.Equal("WriteXmlToSql", (string)error.Element("Location"));
            Assert.Equal("boom <1>", (string)error.Element("ErrorOrMsg"));
            Assert.Equal("Error", (string)error.Element("ErrorOrMsg").Attribute("Type"));
            Assert.Equal("at X&lt;y&gt;", (string)error.Element("StackTrace"));
            XElement info = root.Element("Info_12_13_2026_02_05_08_PM");
            Assert.Equal("Info", (string)info.Element("ErrorOrMsg").Attribute("Type"));
            Assert.Null(info.Element("StackTrace"));

            const string domain = "https://contoso.sharepoint.com";
            string activity = Path.Combine(ProgramParts.TenantFolder(domain), "ErrorLogs");
            // This removes any ErrorLogs folder left over from an earlier run, so the first
            // WriteErrorLogs call below meets a tenant that has no such folder.
            if (Directory.Exists(activity))
            {
                Directory.Delete(activity, true);
            }
            log.WriteErrorLogs(domain, "not kept");
            // WriteErrorLogs is expected not to create the folder itself.
            Assert.False(Directory.Exists(activity));
            Directory.CreateDirectory(activity);
            log.WriteErrorLogs(domain, "kept");
            // Each activity entry is the word Error and a line of dashes, then the message, each
            // followed by a \n line end.
            Assert.Contains("Error------------------------\nkept\n", File.ReadAllText(Path.Combine(activity, "SPBGCSActivityLogs.txt")));

            log.WriteLogToRegistry("AG_COMM", domain, "AG_COMM", "no key yet");
            // Without an existing AG_COMM key the status is dropped rather than written by
            // creating the key.
            Assert.Null(TestRegistry.Get(domain, "AG_COMM", "AG_COMM"));
            TestRegistry.Set(domain, "AG_COMM");
            log.WriteLogToRegistry("AG_COMM", domain, "AG_COMM", "status");
            Assert.Equal("status", TestRegistry.Get(domain, "AG_COMM", "AG_COMM"));
        }

        /// <summary>The helpers the workers share.</summary>
        [Fact]
        public void CommonHelpers()
        {
            Assert.Equal("contoso.sharepoint.com", Common.AlterUrlToFileName("https://contoso.sharepoint.com/"));
            Assert.Equal("contoso.sharepoint.comsiteshr", Common.AlterUrlToFileName("contoso.sharepoint.com/sites/hr"));
            Assert.Equal("English", Common.GetLanguageNameFromLCID(1033));
            Assert.Equal("German", Common.GetLanguageNameFromLCID(1031));
            Assert.Equal("4242", Common.GetLanguageNameFromLCID(4242));
            Assert.Equal("Site Collection Admin Added", Common.SplitCamelCase("SiteCollectionAdminAdded"));
            Assert.Equal("SiteCollection", Common.ConvertToCamelCase("site collection"));
            foreach (string text in new[] { "", "sample-db-password", "P@ss w0rd!~" })
            {
                Assert.Equal(text, Common.DecyptString(Common.EncryptString(text)));
                Assert.Equal(text, Common.DecryptStringNew(Common.EncryptStringNew(text)));
            }
            SqlConnectionStringBuilder master = new SqlConnectionStringBuilder(Common.GetMasterConnectionString("db,1433", "auditor", "pw"));
            Assert.Equal("Master", master.InitialCatalog);
            Assert.Equal("auditor", master.UserID);
            Assert.True(new SqlConnectionStringBuilder(Common.GetConnectionString("db", "Audit", "", "", "true")).IntegratedSecurity);
        }
    }
}
