/*
 * Moves audit records from memory into SQL Server in two stages, and prepares the database they
 * land in. AddDataToXMLFile keeps only records whose Workload is "sharepoint", ignoring case,
 * writes them as AuditInfo elements into XML files of at most 500 records, and adds each kept path
 * to the domain's BackupDumpFilePath list. WriteXmlToSql later loads one such file into a DataSet,
 * turns each row's Operation into a display name, criticality and description through
 * GetEventFriendlyNameAndCriticality, inserts the row into four tables, and then deletes the file
 * or moves it aside. ValidateSqlConnection creates the database when it is missing and runs a
 * schema script that checks before creating each object, and ExecuteCleanUpProcedures deletes old
 * rows. Logging goes through a static ErrorAndLog that all instances and the static methods share.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Xml;

namespace SPBGCS
{
    /// <summary>
    /// Holds no instance fields; its only state is the static logger, so instances differ only in
    /// which logger the most recent constructor installed. The SQL texts below are get-only
    /// properties that build a new string on each read.
    /// </summary>
    public class SqlUtility : IDisposable
    {
        /// <summary>
        /// Overwrites the shared static logger, so constructing a second instance with a different
        /// ErrorAndLog redirects the logging of every existing instance and of the static methods.
        /// Passing null clears it. After that, CheckDatabaseExists and the public
        /// ExecuteCleanUpProcedures overload fill it from their own argument on their next logged
        /// error, while AddDataToXMLFile and the private clean-up overload use it as it stands.
        /// </summary>
        public SqlUtility(ErrorAndLog errorAndLog)
        {
            m_ErrorAndLog = errorAndLog;
        }

        /// <summary>
        /// Runs on the finalizer thread when an instance is collected without Dispose having been
        /// called. It only forces another collection, because the class keeps no handles,
        /// connections or files open between calls.
        /// </summary>
        ~SqlUtility()
        {
            Dispose();
        }

        /// <summary>
        /// Releases nothing of its own: connections, commands and files are opened and closed
        /// inside each method, so this only asks the runtime for a full garbage collection. Calling
        /// it more than once repeats that collection and changes no state, and the static logger
        /// stays set.
        /// </summary>
        public void Dispose()
        {
            GC.Collect();
        }

        /// <summary>
        /// Static, so it is shared by every instance and the static methods; each new instance sets
        /// it, and disposing an instance leaves it for the others.
        /// </summary>
        static ErrorAndLog m_ErrorAndLog { get; set; }

        #region SPONL_Main Methods

        #region Static Methods

        /// <summary>
        /// Makes sure the database named by the connection string exists and carries the current
        /// schema, and returns true only when the schema batch ran without an exception. It first
        /// looks the name up through the server's master database and creates the database when the
        /// lookup answers false. It then connects with the caller's own string and runs the script
        /// from GetDbCreationString. On failure errorMessage receives the exception message; on
        /// success it keeps whatever the caller passed in.
        /// </summary>
        public static bool ValidateSqlConnection(string connectionString, ref string errorMessage, ErrorAndLog errorAndLog)
        {
            bool validated = false;
            // A malformed connection string makes this constructor throw, and that exception lies
            // outside every try block here, so it reaches the caller instead of being reported
            // through errorMessage. InitialCatalog is read from this builder in all three SQL
            // steps below.
            SqlConnectionStringBuilder connBuilder = new SqlConnectionStringBuilder(connectionString);

            // Only the server, user and password are carried into the master connection. Any other
            // setting in the caller's string, such as a timeout, isn't passed to
            // Common.GetMasterConnectionString.
            string masterConnectionString = Common.GetMasterConnectionString(connBuilder.DataSource, connBuilder.UserID, connBuilder.Password);

            // CheckDatabaseExists logs its own exceptions and answers false, so a server that
            // can't be reached also leads into the CREATE DATABASE attempt below. That attempt
            // then fails, and the method returns false with that attempt's message.
            bool isDatabaseExists = CheckDatabaseExists(masterConnectionString, connBuilder.InitialCatalog, errorAndLog);
            if (!isDatabaseExists)
            {
                try
                {
                    using (SqlConnection sqlConnMaster = new SqlConnection(masterConnectionString))
                    {
                        sqlConnMaster.Open();

                        // The name is bracket-quoted with each closing bracket doubled, so a
                        // catalog called a]b is created as [a]]b] and can't end the identifier
                        // early. The collation is fixed to case-insensitive, accent-sensitive
                        // Latin1 whatever the server default is. Text columns that the schema
                        // script creates without naming a collation therefore get this one.
                        using (SqlCommand sqlCmdMaster = new SqlCommand("CREATE DATABASE [" + connBuilder.InitialCatalog.Replace("]", "]]") + "] " + "COLLATE SQL_Latin1_General_CP1_CI_AS;", sqlConnMaster))
                        {
                            sqlCmdMaster.ExecuteNonQuery();
                        }

                        sqlConnMaster.Close();
                        sqlConnMaster.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    // Returns before the schema step, so errorMessage holds the server's reason
                    // for refusing the creation and the caller gets false.
                    errorMessage = ex.Message;
                    return false;
                }
            }
            // From here on the caller's own string is used, so its login must be able to open the
            // target catalog. A database created just above can be reached by this point.
            using (SqlConnection sqlConn = new SqlConnection(connectionString))
            {
                try
                {
                    sqlConn.Open();

                    // USE makes the whole script run in the target catalog, so the full-text
                    // catalogs, tables, indexes and procedures are created there and the
                    // recovery-model check reads that database. The bracket escaping matches the
                    // one used for CREATE DATABASE, and GetDbCreationString escapes the name again
                    // for the places inside the script.
                    using (SqlCommand sqlCommand = new SqlCommand("USE [" + connBuilder.InitialCatalog.Replace("]", "]]") + "]; " + Environment.NewLine
                        + GetDbCreationString(connBuilder.InitialCatalog), sqlConn))
                    {
                        sqlCommand.ExecuteNonQuery();
                    }

                    sqlConn.Close();
                    // Set only after the batch has completed. An error the server reports for the
                    // batch surfaces as an exception, skips this line, and makes the method return
                    // false with errorMessage set.
                    validated = true;
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                }
                sqlConn.Dispose();
            }
            GC.Collect();
            return validated;
        }

        /// <summary>
        /// Answers whether a database with the given name is listed in sys.databases on the server
        /// that masterConnectionString points to. The name goes in as a parameter, so no quoting is
        /// needed. Any exception, such as a refused login, is logged and turns into false, so
        /// callers can't tell an unreachable server from a missing database.
        /// </summary>
        public static bool CheckDatabaseExists(string masterConnectionString, string databaseName, ErrorAndLog errorAndLog)
        {
            bool result = false;
            try
            {
                // open connection to the master database

                using (SqlConnection connMaster = new SqlConnection(masterConnectionString))
                {
                    using (SqlCommand cmdCheckDb = new SqlCommand("SELECT database_id FROM sys.databases WHERE Name  = @databaseName", connMaster))
                    {
                        // AddWithValue with a null value would leave the parameter without a value
                        // and make the query fail. A null name is therefore sent as an empty
                        // string, which matches no database and yields false.
                        cmdCheckDb.Parameters.AddWithValue("@databaseName", databaseName ?? string.Empty);
                        connMaster.Open();

                        // check if database specified by the connection string exists
                        object objDbid = cmdCheckDb.ExecuteScalar();
                        // ExecuteScalar gives null when no row matches, which leaves dbid at 0 and
                        // the result false. A row with database_id 7 gives dbid 7 and a result of
                        // true.
                        int dbid = 0;
                        if (objDbid != null)
                        {
                            int.TryParse(objDbid.ToString(), out dbid);
                        }
                        result = dbid > 0;

                        connMaster.Close();
                        cmdCheckDb.Dispose();
                    }
                    connMaster.Dispose();
                }
            }
            catch (Exception ex)
            {

                // No instance may have set the static logger yet, so the logger passed in is
                // used when none is set.
                if (m_ErrorAndLog == null)
                {
                    m_ErrorAndLog = errorAndLog;
                }

                m_ErrorAndLog.WriteLog(LogType.Error, "SqlUtility", "CheckDatabaseExists", DateTime.Now, ex.Message, ex.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Runs the two retention batches on a connection that the caller has already opened and
        /// still owns: the dashboard batch first, then the one for SPOA_THA. Each batch creates its
        /// deletion procedure when it is missing and then executes it. If the first batch throws,
        /// the second doesn't run and the clean-up time isn't recorded; the error goes only to the
        /// static logger.
        /// </summary>
        static void ExecuteCleanUpProcedures(SqlConnection sqlConn, string domainName)
        {
            try
            {
                // The dashboard batch deletes SPOA_DASHBOARD rows whose _When lies more than 31
                // calendar days back. m_strSPOA_sysazo_suite_DelDays_Dashboard shows how those
                // days are counted.
                using (SqlCommand sqlCmdDashboard = new SqlCommand(m_strSPOA_sysazo_suite_DelDays_Dashboard, sqlConn))
                {
                    sqlCmdDashboard.ExecuteNonQuery();
                    sqlCmdDashboard.Dispose();
                }
                // The THA batch keeps only rows from the current and the previous calendar day in
                // SPOA_THA.
                using (SqlCommand sqlCmdTHA = new SqlCommand(m_strSPOA_sysazo_suite_DelDays_THA, sqlConn))
                {
                    sqlCmdTHA.ExecuteNonQuery();
                    sqlCmdTHA.Dispose();
                }

                // Reached only when both batches succeeded, so the recorded time marks the last
                // complete clean-up. The time text uses the current culture's default format, so
                // its layout depends on the machine that runs this.
                RegistryUtility.SetLastCleanUpTime(domainName, DateTime.Now.ToString(), m_ErrorAndLog);
            }
            catch (Exception ex)
            {
                m_ErrorAndLog.WriteLog(LogType.Error, "SqlUtility", "ExecuteCleanUpProcedure", DateTime.Now, ex.Message, ex.StackTrace);
            }
            GC.Collect();
        }

        /// <summary>
        /// Opens a connection for the clean-up and closes it again afterwards. The private overload
        /// catches the errors of its own batches, so this catch sees failures to build or open the
        /// connection. It fills the static logger from errorAndLog when no instance has set one.
        /// </summary>
        public static void ExecuteCleanUpProcedures(string connectionString, string domainName, ErrorAndLog errorAndLog)
        {
            try
            {
                using (SqlConnection sqlConn = new SqlConnection(connectionString))
                {
                    sqlConn.Open();
                    ExecuteCleanUpProcedures(sqlConn, domainName);
                    sqlConn.Close();
                }
            }
            catch (Exception ex)
            {
                if (m_ErrorAndLog == null)
                {
                    m_ErrorAndLog = errorAndLog;
                }

                m_ErrorAndLog.WriteLog(LogType.Error, "SqlUtility", "ExecuteCleanUpProcedures(string, string)", DateTime.Now, ex.Message, ex.StackTrace);
            }
            GC.Collect();
        }

        #region Remote Changes Distinguish Methods
        /// <summary>
        /// Writes the records whose Workload equals "sharepoint", ignoring case, into XML files and
        /// appends each file it keeps to auditData.SourceDomainInfo.BackupDumpFilePath, where
        /// WriteXmlToSql picks them up later. Files are named from BackupDumpFileBaseName: the
        /// first chunk gets base.xml, the next base_1.xml, then base_2.xml and so on. Any exception
        /// is logged and swallowed; files saved before it stay listed, and the records of the
        /// unfinished chunk are lost.
        /// </summary>
        public void AddDataToXMLFile(AuditFinishData auditData)
        {
            try
            {
                // A null list throws here and is only logged. An empty list writes nothing at all,
                // but a non-empty list with no matching records still reaches the final save and
                // produces a file that holds only an empty AuditData element.
                if (auditData.AuditData.Count > 0)
                {
                    {
                        // Uses one XmlDocument per output file. Nodes belong to the document that
                        // created them, so after each save a new document and a new AuditData
                        // element are made, and later records go into those.
                        XmlDocument xmlDoc = new XmlDocument();
                        XmlNode auditDataNode = xmlDoc.CreateElement("AuditData");

                        // count is the number of records in the current chunk and goes back to 0
                        // after each save. fileNo is the suffix of the next file, where 0 means no
                        // suffix.
                        int count = 0;
                        int fileNo = 0;

                        foreach (AuditData data in auditData.AuditData)
                        {
                            // The match ignores case; a record without a Workload is left out.
                            if (string.Equals(data.Workload, "sharepoint", StringComparison.OrdinalIgnoreCase))
                            {
                                #region Save to XML File

                                // Every AuditInfo gets the same child elements in the same order,
                                // and each is appended even when its value is null and the element
                                // stays empty. DataSet.ReadXml in WriteXmlToSql infers one column
                                // per child element name, so this keeps every column that
                                // WriteXmlToSql reads by name present in the loaded table. Null
                                // and empty text both come back there as empty strings through
                                // ToString.
                                XmlNode singleNode = xmlDoc.CreateElement("AuditInfo");

                                XmlNode ClientIPNode = xmlDoc.CreateElement("ClientIP");
                                if (data.ClientIP != null)
                                {
                                    ClientIPNode.InnerText = data.ClientIP;
                                }
                                singleNode.AppendChild(ClientIPNode);

                                XmlNode CreationTimeNode = xmlDoc.CreateElement("CreationTime");
                                // A fixed invariant ISO 8601 format, so the text converts back to
                                // datetime on insert whatever the machine's culture or the SQL
                                // login's language. 2024 style: "2024-03-05T14:07:09".
                                CreationTimeNode.InnerText = data.CreationTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                                singleNode.AppendChild(CreationTimeNode);

                                XmlNode CustomEventNode = xmlDoc.CreateElement("CustomEvent");
                                if (data.CustomEvent != null)
                                {
                                    CustomEventNode.InnerText = data.CustomEvent;
                                }
                                singleNode.AppendChild(CustomEventNode);

                                XmlNode DestinationFileExtensionNode = xmlDoc.CreateElement("DestinationFileExtension");
                                if (data.DestinationFileExtension != null)
                                {
                                    DestinationFileExtensionNode.InnerText = data.DestinationFileExtension;
                                }
                                singleNode.AppendChild(DestinationFileExtensionNode);

                                XmlNode DestinationFileNameNode = xmlDoc.CreateElement("DestinationFileName");
                                if (data.DestinationFileName != null)
                                {
                                    DestinationFileNameNode.InnerText = data.DestinationFileName;
                                }
                                singleNode.AppendChild(DestinationFileNameNode);

                                XmlNode DestinationRelativeUrlNode = xmlDoc.CreateElement("DestinationRelativeUrl");
                                if (data.DestinationRelativeUrl != null)
                                {
                                    DestinationRelativeUrlNode.InnerText = data.DestinationRelativeUrl;
                                }
                                singleNode.AppendChild(DestinationRelativeUrlNode);

                                XmlNode DomainNameNode = xmlDoc.CreateElement("DomainName");
                                if (data.DomainName != null)
                                {
                                    DomainNameNode.InnerText = data.DomainName;
                                }
                                singleNode.AppendChild(DomainNameNode);

                                XmlNode EventDataNode = xmlDoc.CreateElement("EventData");
                                if (data.EventData != null)
                                {
                                    EventDataNode.InnerText = data.EventData;
                                }
                                singleNode.AppendChild(EventDataNode);

                                XmlNode EventSourceNode = xmlDoc.CreateElement("EventSource");
                                if (data.EventSource != null)
                                {
                                    EventSourceNode.InnerText = data.EventSource;
                                }
                                singleNode.AppendChild(EventSourceNode);

                                XmlNode IdNode = xmlDoc.CreateElement("Id");
                                // Id is written through ToString, with no null check unlike the
                                // text fields. WriteXmlToSql sends it as EventId, a
                                // uniqueidentifier primary key in three tables, so this text must
                                // convert to a GUID when the row is inserted.
                                IdNode.InnerText = data.Id.ToString();
                                singleNode.AppendChild(IdNode);

                                XmlNode ItemTypeNode = xmlDoc.CreateElement("ItemType");
                                if (data.ItemType != null)
                                {
                                    ItemTypeNode.InnerText = data.ItemType;
                                }
                                singleNode.AppendChild(ItemTypeNode);

                                XmlNode ListIdNode = xmlDoc.CreateElement("ListId");
                                // ListId, ListItemUniqueId and Site go into uniqueidentifier
                                // columns of SPOA_EVENT_DETAILS. If their text doesn't convert to
                                // a GUID on insert, that row's batch fails inside SQL and nothing
                                // further is stored for it.
                                ListIdNode.InnerText = data.ListId.ToString();
                                singleNode.AppendChild(ListIdNode);

                                XmlNode ListItemUniqueIdNode = xmlDoc.CreateElement("ListItemUniqueId");
                                ListItemUniqueIdNode.InnerText = data.ListItemUniqueId.ToString();
                                singleNode.AppendChild(ListItemUniqueIdNode);

                                XmlNode MachineDomainInfoNode = xmlDoc.CreateElement("MachineDomainInfo");
                                if (data.MachineDomainInfo != null)
                                {
                                    MachineDomainInfoNode.InnerText = data.MachineDomainInfo;
                                }
                                singleNode.AppendChild(MachineDomainInfoNode);

                                XmlNode MachineIdNode = xmlDoc.CreateElement("MachineId");
                                if (data.MachineId != null)
                                {
                                    MachineIdNode.InnerText = data.MachineId;
                                }
                                singleNode.AppendChild(MachineIdNode);

                                XmlNode ModifiedPropertiesNode = xmlDoc.CreateElement("ModifiedProperties");
                                // Flattens the changed properties into text, one line per
                                // property: name, old value and new value joined by the separator,
                                // with null parts left empty. Two properties A (1 to 2) and B
                                // (null to 3) give A##LEPSPOABREAK##1##LEPSPOABREAK##2, a newline,
                                // then B##LEPSPOABREAK####LEPSPOABREAK##3. The group cases in
                                // GetEventFriendlyNameAndCriticality split this text on the
                                // separator and read its third piece.
                                if (data.ModifiedProperties != null && data.ModifiedProperties.Length > 0)
                                {
                                    string modifiedProperty = string.Empty;
                                    string breakText = "##LEPSPOABREAK##";

                                    foreach (var modProp in data.ModifiedProperties)
                                    {
                                        if (modProp.Name != null)
                                        {
                                            modifiedProperty += modProp.Name.ToString();
                                        }

                                        modifiedProperty += breakText;
                                        if (modProp.OldValue != null)
                                        {
                                            modifiedProperty += modProp.OldValue.ToString();
                                        }

                                        modifiedProperty += breakText;
                                        if (modProp.NewValue != null)
                                        {
                                            modifiedProperty += modProp.NewValue.ToString();
                                        }

                                        modifiedProperty += Environment.NewLine;
                                    }
                                    // TrimEnd removes every trailing carriage return and line
                                    // feed. Besides the newline after the last property, it also
                                    // strips any such characters that end the final property's new
                                    // value.
                                    ModifiedPropertiesNode.InnerText = modifiedProperty.TrimEnd(Environment.NewLine.ToCharArray());
                                }
                                singleNode.AppendChild(ModifiedPropertiesNode);

                                XmlNode ModifiedPropertiesJsonNode = xmlDoc.CreateElement("ModifiedPropertiesJson");
                                // The same properties are serialised as a JSON array, which
                                // GetEventFriendlyNameAndCriticality deserialises back into
                                // ModifiedProperties objects. With no properties the element stays
                                // empty, and the default case there treats empty text as having
                                // nothing to list.
                                if (data.ModifiedProperties != null && data.ModifiedProperties.Length > 0)
                                {
                                    JavaScriptSerializer js = new JavaScriptSerializer();
                                    string resultName = js.Serialize(data.ModifiedProperties);
                                    ModifiedPropertiesJsonNode.InnerText = resultName;
                                }
                                singleNode.AppendChild(ModifiedPropertiesJsonNode);

                                XmlNode ObjectIdNode = xmlDoc.CreateElement("ObjectId");
                                if (data.ObjectId != null)
                                {
                                    ObjectIdNode.InnerText = data.ObjectId;
                                }
                                singleNode.AppendChild(ObjectIdNode);

                                XmlNode OperationNode = xmlDoc.CreateElement("Operation");
                                if (data.Operation != null)
                                {
                                    OperationNode.InnerText = data.Operation;
                                }
                                singleNode.AppendChild(OperationNode);

                                XmlNode OrganizationIdNode = xmlDoc.CreateElement("OrganizationId");
                                // Goes into the column spelled OrganisationId in
                                // SPOA_EVENT_DETAILS.
                                OrganizationIdNode.InnerText = data.OrganizationId.ToString();
                                singleNode.AppendChild(OrganizationIdNode);

                                XmlNode RecordTypeNode = xmlDoc.CreateElement("RecordType");
                                if (data.RecordType != null)
                                {
                                    RecordTypeNode.InnerText = data.RecordType;
                                }
                                singleNode.AppendChild(RecordTypeNode);

                                XmlNode ResultStatusNode = xmlDoc.CreateElement("ResultStatus");
                                if (data.ResultStatus != null)
                                {
                                    ResultStatusNode.InnerText = data.ResultStatus;
                                }
                                singleNode.AppendChild(ResultStatusNode);

                                XmlNode SharingTypeNode = xmlDoc.CreateElement("SharingType");
                                if (data.SharingType != null)
                                {
                                    SharingTypeNode.InnerText = data.SharingType;
                                }
                                singleNode.AppendChild(SharingTypeNode);

                                XmlNode SiteNode = xmlDoc.CreateElement("Site");
                                SiteNode.InnerText = data.Site.ToString();
                                singleNode.AppendChild(SiteNode);

                                XmlNode SourceFileExtensionNode = xmlDoc.CreateElement("SourceFileExtension");
                                if (data.SourceFileExtension != null)
                                {
                                    SourceFileExtensionNode.InnerText = data.SourceFileExtension;
                                }
                                singleNode.AppendChild(SourceFileExtensionNode);

                                XmlNode SourceFileNameNode = xmlDoc.CreateElement("SourceFileName");
                                if (data.SourceFileName != null)
                                {
                                    SourceFileNameNode.InnerText = data.SourceFileName;
                                }
                                singleNode.AppendChild(SourceFileNameNode);

                                XmlNode SourceNameNode = xmlDoc.CreateElement("SourceName");
                                if (data.SourceName != null)
                                {
                                    SourceNameNode.InnerText = data.SourceName;
                                }
                                singleNode.AppendChild(SourceNameNode);

                                XmlNode SourceRelativeUrlNode = xmlDoc.CreateElement("SourceRelativeUrl");
                                if (data.SourceRelativeUrl != null)
                                {
                                    SourceRelativeUrlNode.InnerText = data.SourceRelativeUrl;
                                }
                                singleNode.AppendChild(SourceRelativeUrlNode);

                                XmlNode TargetUserOrGroupNameNode = xmlDoc.CreateElement("TargetUserOrGroupName");
                                if (data.TargetUserOrGroupName != null)
                                {
                                    TargetUserOrGroupNameNode.InnerText = data.TargetUserOrGroupName;
                                }
                                singleNode.AppendChild(TargetUserOrGroupNameNode);

                                XmlNode TargetUserOrGroupTypeNode = xmlDoc.CreateElement("TargetUserOrGroupType");
                                if (data.TargetUserOrGroupType != null)
                                {
                                    TargetUserOrGroupTypeNode.InnerText = data.TargetUserOrGroupType;
                                }
                                singleNode.AppendChild(TargetUserOrGroupTypeNode);

                                XmlNode UserAgentNode = xmlDoc.CreateElement("UserAgent");
                                if (data.UserAgent != null)
                                {
                                    UserAgentNode.InnerText = data.UserAgent;
                                }
                                singleNode.AppendChild(UserAgentNode);

                                XmlNode UserIdNode = xmlDoc.CreateElement("UserId");
                                if (data.UserId != null)
                                {
                                    UserIdNode.InnerText = data.UserId;
                                }
                                singleNode.AppendChild(UserIdNode);

                                XmlNode UserKeyNode = xmlDoc.CreateElement("UserKey");
                                if (data.UserKey != null)
                                {
                                    UserKeyNode.InnerText = data.UserKey;
                                }
                                singleNode.AppendChild(UserKeyNode);

                                XmlNode UserSharedWithNode = xmlDoc.CreateElement("UserSharedWith");
                                if (data.UserSharedWith != null)
                                {
                                    UserSharedWithNode.InnerText = data.UserSharedWith;
                                }
                                singleNode.AppendChild(UserSharedWithNode);

                                XmlNode UserTypeNode = xmlDoc.CreateElement("UserType");
                                if (data.UserType != null)
                                {
                                    UserTypeNode.InnerText = data.UserType;
                                }
                                singleNode.AppendChild(UserTypeNode);

                                XmlNode VersionNode = xmlDoc.CreateElement("Version");
                                if (data.Version != null)
                                {
                                    VersionNode.InnerText = data.Version;
                                }
                                singleNode.AppendChild(VersionNode);


                                XmlNode WorkloadNode = xmlDoc.CreateElement("Workload");
                                if (data.Workload != null)
                                {
                                    WorkloadNode.InnerText = data.Workload;
                                }
                                singleNode.AppendChild(WorkloadNode);

                                auditDataNode.AppendChild(singleNode);
                                #endregion

                                // count grows only for records that passed the Workload check, so
                                // chunk boundaries count kept records, not input records.
                                count++;

                                // After 500 kept records the chunk is closed. The AuditData root
                                // is attached only now, so the saved document has a single root
                                // that holds exactly this chunk. With 1200 kept records, the loop
                                // saves base.xml after 500 and base_1.xml after 1000, and the
                                // final save below writes the last 200 to base_2.xml.
                                if (count != 0 && count % 500 == 0)
                                {
                                    xmlDoc.AppendChild(auditDataNode);
                                    string filePath = auditData.SourceDomainInfo.BackupDumpFileBaseName;
                                    if (fileNo != 0)
                                    {
                                        filePath = filePath + "_" + fileNo.ToString() + ".xml";
                                    }
                                    else
                                    {
                                        filePath = filePath + ".xml";
                                    }
                                    // Save replaces any existing file of the same name, so a
                                    // leftover file from an earlier run with the same base name is
                                    // overwritten, not extended.
                                    xmlDoc.Save(filePath);

                                    // The list is appended to and never reset, so paths added by
                                    // earlier calls for the same SourceDomainInfo stay in it. The
                                    // list must already exist; otherwise this throws and the catch
                                    // only logs it.
                                    auditData.SourceDomainInfo.BackupDumpFilePath.Add(filePath);
                                    count = 0;
                                    fileNo++;

                                    xmlDoc = new XmlDocument();
                                    auditDataNode = xmlDoc.CreateElement("AuditData");
                                }

                            }
                        }

                        // Names the last chunk the same way as the loop, giving base_2.xml when
                        // two files have already been saved. When fileNo is still 0 the suffix
                        // step is skipped, and .xml is added below only if the base name doesn't
                        // already end with it, ignoring case. Inside the loop .xml is added
                        // unconditionally, so a base name ending in .xml gives base.xml.xml for a
                        // chunk saved there.
                        string filePath2 = auditData.SourceDomainInfo.BackupDumpFileBaseName;
                        if (fileNo != 0)
                        {
                            filePath2 = filePath2 + "_" + fileNo.ToString() + ".xml";
                        }


                        // When the kept record count is an exact multiple of 500, or nothing
                        // matched, this root is empty and the saved file holds only an empty
                        // AuditData element.
                        xmlDoc.AppendChild(auditDataNode);

                        if (!filePath2.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                        {
                            filePath2 = filePath2 + ".xml";
                        }

                        xmlDoc.Save(filePath2);

                        // A file with content is listed for loading. A zero-length file is deleted
                        // and not listed.
                        FileInfo fileInfo = new FileInfo(filePath2);

                        if (fileInfo.Length > 0)
                        {
                            auditData.SourceDomainInfo.BackupDumpFilePath.Add(filePath2);
                        }
                        else
                        {
                            fileInfo.Delete();
                        }
                        fileNo = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                m_ErrorAndLog.WriteLog(LogType.Error, "SqlUtility", "AddDataToXmlFile", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Maps one loaded audit row to a tuple of display name, criticality and description,
        /// chosen by the row's Operation value; the criticality is Low, Medium or High. Several
        /// cases also rewrite columns of the row itself, and WriteXmlToSql reads the row after this
        /// call, so the rewritten values are what gets stored. The result is null only for a
        /// SharingSet row whose parsed action is Added to group. Exceptions, such as from a missing
        /// tag or bad JSON, propagate to WriteXmlToSql, which logs them and skips the row.
        /// </summary>
        private Tuple<string, string, string> GetEventFriendlyNameAndCriticality(DataRow auditData)
        {
            string operation = auditData["Operation"].ToString();

            Tuple<string, string, string> strToShow = null;
            string resultText;
            // The match is exact and case-sensitive, so an Operation that differs only in case
            // falls through to the default case.
            switch (operation)
            {
                // Covers settings changes. The name is the split Operation, and the description
                // starts with that name on its own line, followed by one quoted before-and-after
                // entry for each property in ModifiedPropertiesJson.
                case "PreviewModeEnabledSet":
                case "NewSubsiteInModernSetting":
                case "SPListNextUXSettings":
                case "ODBNextUXSettings":
                case "GroupSettingChanged":
                case "IRMEnabledSet":
                case "AzureStreamingEnabledSet":
                case "TeamSiteSyncButtonModeChanged":
                    {
                        string resultProperty = Common.SplitCamelCase(operation);
                        string modPrp = auditData["ModifiedPropertiesJson"].ToString();
                        string resultName = resultProperty + Environment.NewLine;
                        JavaScriptSerializer js = new JavaScriptSerializer();
                        // Deserialises the JSON array that AddDataToXMLFile wrote. A property with
                        // a null Name throws on the ToString call below.
                        ModifiedProperties[] tmpPropertiesModified = js.Deserialize<ModifiedProperties[]>(modPrp);
                        for (int j = 0; j < tmpPropertiesModified.Length; j++)
                        {
                            var singleData = tmpPropertiesModified[j];
                            // Each property adds a line such as "Name" Changed from "False", then
                            // a newline, then To "True" and another newline. The ?. reads let null
                            // old or new values show as empty quotes.
                            resultName += "\"" + Common.SplitCamelCase(singleData.Name.ToString()) + "\"" + " Changed from " + "\"" + singleData.OldValue?.ToString() + "\"" + " " + Environment.NewLine + "To " + "\"" + singleData.NewValue?.ToString() + "\"" + Environment.NewLine;
                        }
                        // Trim drops the newline left after the last entry, along with any leading
                        // whitespace.
                        resultName = resultName.Trim();

                        strToShow = new Tuple<string, string, string>(resultProperty, "Medium", resultName);
                    }
                    break;
                // The simple file and folder cases below share one pattern: a fixed display name,
                // a criticality, and a description that quotes SourceFileName, such as File
                // "a.docx" : Checked In.
                case "FileCheckedIn":
                    {
                        strToShow = new Tuple<string, string, string>("Checked In", "Medium", "File \"" + auditData["SourceFileName"].ToString() + "\" : Checked In");
                    }
                    break;
                case "FileCheckedOut":
                    {
                        strToShow = new Tuple<string, string, string>("Checked Out", "Medium", "File " + "\"" + auditData["SourceFileName"].ToString() + "\" : Checked Out");
                    }
                    break;
                case "FileCheckOutDiscarded":
                    {
                        strToShow = new Tuple<string, string, string>("Check Out Discarded", "Medium", "File " + "\"" + auditData["SourceFileName"].ToString() + "\" : Checked Out Discarded");
                    }
                    break;
                case "FileCopied":
                    {
                        // When a copy has neither relative URL, the source and target come from
                        // EventData instead, as the text between the SourceFileUrl and
                        // TargetFileUrl tags. With EventData
                        // <SourceFileUrl>/a/b.docx</SourceFileUrl>, index1 is 0 plus the tag
                        // length 15 and index2 is 24, so sourceFile becomes /a/b.docx.
                        if (string.IsNullOrEmpty(auditData["SourceRelativeUrl"].ToString()) && string.IsNullOrEmpty(auditData["DestinationRelativeUrl"].ToString()))
                        {
                            string sourceFile = "";
                            string targetFile = "";

                            string eventData = auditData["EventData"].ToString();
                            // A missing closing tag makes index2 -1 and leaves the name empty. A
                            // missing opening tag makes index1 14, so when a closing tag lies
                            // after position 14, the text from position 14 up to that tag is
                            // taken.
                            int index1 = eventData.IndexOf("<SourceFileUrl>") + "<SourceFileUrl>".Length;
                            int index2 = eventData.IndexOf("</SourceFileUrl>");

                            if (index2 >= 0)
                            {
                                if (index1 < index2)
                                {
                                    sourceFile = eventData.Substring(index1, index2 - index1);
                                }
                            }

                            index1 = eventData.IndexOf("<TargetFileUrl>") + "<TargetFileUrl>".Length;
                            index2 = eventData.IndexOf("</TargetFileUrl>");

                            if (index2 >= 0)
                            {
                                if (index1 < index2)
                                {
                                    targetFile = eventData.Substring(index1, index2 - index1);
                                }
                            }

                            // In this branch the source path fills both the object name and the
                            // from part, and the row's SourceFileName isn't used.
                            strToShow = new Tuple<string, string, string>("Copied", "High", "File " + "\"" + sourceFile + "\" : Copied from " + "\"" + sourceFile + "\"" + Environment.NewLine + "\t\t\tTo " + "\"" + targetFile + "\"");
                        }
                        else
                        {
                            // When either relative URL has text, the row's own columns are used,
                            // even if the other one is empty.
                            strToShow = new Tuple<string, string, string>("Copied", "High", "File " + "\"" + auditData["SourceFileName"].ToString() + "\" : Copied from " + "\"" + auditData["SourceRelativeUrl"].ToString() + "\"" + Environment.NewLine + "\t\t\tTo " + "\"" + auditData["DestinationRelativeUrl"].ToString() + "\"");
                        }
                    }
                    break;
                case "FileDeleted":
                    {
                        strToShow = new Tuple<string, string, string>("Deleted", "High", "File " + "\"" + auditData["SourceFileName"].ToString() + "\" : Deleted");
                    }
                    break;
                case "FileRecycled":
                    {
                        // The stored Operation becomes "FileDeleted", so recycled and deleted
                        // files appear under one operation in the tables.
                        auditData["Operation"] = "FileDeleted";
                        strToShow = new Tuple<string, string, string>("Deleted", "High", "File " + "\"" + auditData["SourceFileName"].ToString() + "\" : Deleted");
                    }
                    break;
                // Recycle-bin deletions keep the split Operation as their display name, while
                // plain deletions and recycling share the name Deleted.
                case "FileDeletedFirstStageRecycleBin":
                    {
                        strToShow = new Tuple<string, string, string>(Common.SplitCamelCase(operation), "High", "File " + "\"" + auditData["SourceFileName"].ToString() + "\" : Deleted From Recycle Bin");
                    }
                    break;
                case "FileDeletedSecondStageRecycleBin":
                    {
                        strToShow = new Tuple<string, string, string>(Common.SplitCamelCase(operation), "High", "File " + "\"" + auditData["SourceFileName"].ToString() + "\" : Deleted From Second-Stage Recycle Bin");
                    }
                    break;
                case "FileDownloaded":
                    {
                        strToShow = new Tuple<string, string, string>("Downloaded", "Medium", "File " + "\"" + auditData["SourceFileName"].ToString() + "\" : Downloaded");
                    }
                    break;

                // The three read operations share one display name and Low criticality. The row's
                // Operation isn't rewritten, so SPOA_EVENT_DETAILS keeps the original value, while
                // SPOA_MAIN and SPOA_THA receive Accessed in their Operation column.
                case "FileAccessed":
                case "FileFetched":
                case "FileViewed":
                    {
                        strToShow = new Tuple<string, string, string>("Accessed", "Low", "File " + "\"" + auditData["SourceFileName"].ToString() + "\" : Accessed");
                    }
                    break;
                // A folder change is Medium, while the same change on a file, in the next case, is
                // High.
                case "FolderModified":
                    {
                        strToShow = new Tuple<string, string, string>("Modified", "Medium", "Folder " + "\"" + auditData["SourceFileName"].ToString() + "\" : Modified");
                    }
                    break;
                case "FileModified":
                    {
                        strToShow = new Tuple<string, string, string>("Modified", "High", "File " + "\"" + auditData["SourceFileName"].ToString() + "\" : Modified");
                    }
                    break;
                case "FolderCreated":
                    {
                        strToShow = new Tuple<string, string, string>("Created", "Low", "Folder " + "\"" + auditData["SourceFileName"].ToString() + "\" : Created");
                    }
                    break;
                case "FolderDeleted":
                    {
                        strToShow = new Tuple<string, string, string>("Deleted", "High", "Folder " + "\"" + auditData["SourceFileName"].ToString() + "\" : Deleted");
                    }
                    break;
                case "FolderRecycled":
                    {
                        auditData["Operation"] = "FolderDeleted";
                        strToShow = new Tuple<string, string, string>("Deleted", "High", "Folder " + "\"" + auditData["SourceFileName"].ToString() + "\" : Deleted");
                    }
                    break;
                // Uses the same EventData fallback as FileCopied, with Moved From in the text.
                case "FileMoved":
                    {
                        if (string.IsNullOrEmpty(auditData["SourceRelativeUrl"].ToString()) && string.IsNullOrEmpty(auditData["DestinationRelativeUrl"].ToString()))
                        {
                            string sourceFile = "";
                            string targetFile = "";

                            string eventData = auditData["EventData"].ToString();
                            int index1 = eventData.IndexOf("<SourceFileUrl>") + "<SourceFileUrl>".Length;
                            int index2 = eventData.IndexOf("</SourceFileUrl>");

                            if (index2 >= 0)
                            {
                                if (index1 < index2)
                                {
                                    sourceFile = eventData.Substring(index1, index2 - index1);
                                }
                            }

                            index1 = eventData.IndexOf("<TargetFileUrl>") + "<TargetFileUrl>".Length;
                            index2 = eventData.IndexOf("</TargetFileUrl>");

                            if (index2 >= 0)
                            {
                                if (index1 < index2)
                                {
                                    targetFile = eventData.Substring(index1, index2 - index1);
                                }
                            }

                            strToShow = new Tuple<string, string, string>("Moved", "High", "File " + "\"" + sourceFile + "\" : Moved From " + "\"" + sourceFile + "\"" + Environment.NewLine + "\t\t\tTo " + "\"" + targetFile + "\"");
                        }
                        else
                        {
                            strToShow = new Tuple<string, string, string>("Moved", "High", "File " + "\"" + auditData["SourceFileName"].ToString() + "\" : Moved From " + "\"" + auditData["SourceRelativeUrl"].ToString() + "\"" + Environment.NewLine + "\t\t\tTo " + "\"" + auditData["DestinationRelativeUrl"].ToString() + "\"");
                        }
                    }
                    break;
                case "FolderRenamed":
                    {
                        strToShow = new Tuple<string, string, string>("Renamed", "High", "Folder " + "\"" + auditData["SourceFileName"].ToString() + "\" : Renamed to " + "\"" + auditData["DestinationFileName"].ToString() + "\"");
                    }
                    break;
                case "FolderMoved":
                    {
                        // Drops the last path segment of SourceFileName, so Docs/Reports becomes
                        // Docs. The Contains check guarantees a slash, so LastIndexOf can't return
                        // -1 here.
                        string fileName = auditData["SourceFileName"].ToString();
                        if (fileName.Contains("/"))
                        {
                            try
                            {
                                fileName = fileName.Substring(0, fileName.LastIndexOf("/")).TrimEnd('/');
                            }
                            catch (Exception) { }
                        }
                        // When the destination ends with that shortened name, its last segment is
                        // dropped as well: with fileName Docs, sites/x/Docs becomes sites/x. The
                        // from part of the text comes from ObjectId, not from SourceRelativeUrl.
                        string destinationUrl = auditData["DestinationRelativeUrl"].ToString();
                        if (destinationUrl.EndsWith(fileName) && destinationUrl.Contains("/"))
                        {
                            try
                            {
                                destinationUrl = destinationUrl.Substring(0, destinationUrl.LastIndexOf("/"));
                                destinationUrl = destinationUrl.TrimEnd('/');
                            }
                            catch (Exception) { }
                        }
                        string resultAfterSplt = "Folder " + "\"" + fileName + "\"" + " : Moved From " + "\"" + auditData["ObjectId"].ToString() + "\"" + Environment.NewLine + "\t\t\tTo " + "\"" + destinationUrl + "\"";
                        strToShow = new Tuple<string, string, string>("Moved", "High", resultAfterSplt);
                    }
                    break;
                // Unlike file copies, folder copies have no EventData fallback, so empty relative
                // URLs show as empty quotes.
                case "FolderCopied":
                    {
                        strToShow = new Tuple<string, string, string>("Copied", "High", "Folder " + "\"" + auditData["SourceFileName"].ToString() + "\" : Copied From " + "\"" + auditData["SourceRelativeUrl"].ToString() + "\"" + Environment.NewLine + "\t\t\tTo " + "\"" + auditData["DestinationRelativeUrl"].ToString() + "\"");
                    }
                    break;
                case "FileRenamed":
                    {
                        strToShow = new Tuple<string, string, string>("Renamed", "High", "File " + "\"" + auditData["SourceFileName"].ToString() + "\" : Renamed to " + "\"" + auditData["DestinationFileName"].ToString() + "\"");
                    }
                    break;
                case "FolderRestored":
                    {
                        strToShow = new Tuple<string, string, string>("Restored", "Medium", "Folder " + "\"" + auditData["SourceFileName"].ToString() + "\" : Restored");
                    }
                    break;
                case "FileRestored":
                    {
                        // The leading word is the row's ItemType, not a fixed File or Folder.
                        strToShow = new Tuple<string, string, string>("Restored", "Medium", auditData["ItemType"].ToString() + " " + "\"" + auditData["SourceFileName"].ToString() + "\" : Restored");
                    }
                    break;
                case "FileUploaded":
                    {
                        strToShow = new Tuple<string, string, string>("Uploaded", "Low", "File " + "\"" + auditData["SourceFileName"].ToString() + "\" : Uploaded");
                    }
                    break;
                case "SharingRevoked":
                    {
                        // The description starts with the bare SourceFileName, without quotes,
                        // followed by the user or group whose permissions were revoked.
                        strToShow = new Tuple<string, string, string>("Permissions Revoked", "High", auditData["SourceFileName"].ToString() + "; Permissions Revoked for " + "\"" + auditData["TargetUserOrGroupName"].ToString() + "\"");
                    }
                    break;
                case "SharingSet":
                    {
                        // Takes the text between the first and second > of EventData and splits it
                        // on </. For EventData <Role>Team</Role> that text is Team</Role, so
                        // tmp[0] is Team and tmp[1] is Role. With no > at all the indexing throws
                        // here, and with no </ in that text the tmp[1] read throws; either way the
                        // caller logs the error and skips the row.
                        string[] tmp = Regex.Split(auditData["EventData"].ToString().Split('>')[1], "</");
                        // Rows whose parsed action is Added to group get no tuple. strToShow stays
                        // null, and WriteXmlToSql stores nothing for them.
                        if (tmp[1] != "Added to group")
                        {
                            strToShow = new Tuple<string, string, string>("Permissions Granted", "High", auditData["SourceFileName"].ToString() + "; " + tmp[1] + " to " + auditData["TargetUserOrGroupName"].ToString() + " : \"" + tmp[0] + "\"");
                        }
                    }
                    break;
                // Works like the settings cases but with a fixed heading and High criticality.
                case "SharingPolicyChanged":
                    {
                        string modPrp = auditData["ModifiedPropertiesJson"].ToString();
                        resultText = "Sharing Policy Changed" + Environment.NewLine;
                        JavaScriptSerializer js = new JavaScriptSerializer();
                        ModifiedProperties[] tmpPropertiesModified = js.Deserialize<ModifiedProperties[]>(modPrp);
                        for (int j = 0; j < tmpPropertiesModified.Length; j++)
                        {
                            var singleData = tmpPropertiesModified[j];
                            resultText += "\"" + Common.SplitCamelCase(singleData.Name.ToString()) + "\"" + " Changed from " + "\"" + singleData.OldValue?.ToString() + "\"" + Environment.NewLine + "To " + "\"" + singleData.NewValue?.ToString() + "\"" + Environment.NewLine;
                        }
                        resultText = resultText.Trim();
                        strToShow = new Tuple<string, string, string>("Sharing Policy Changed", "High", resultText);
                    }
                    break;
                // No heading line here. TrimEnd strips only the trailing newline characters, not
                // spaces.
                case "OfficeOnDemandSet":
                    {
                        string modPrp = auditData["ModifiedPropertiesJson"].ToString();
                        resultText = "";
                        JavaScriptSerializer js = new JavaScriptSerializer();
                        ModifiedProperties[] tmpPropertiesModified = js.Deserialize<ModifiedProperties[]>(modPrp);
                        for (int j = 0; j < tmpPropertiesModified.Length; j++)
                        {
                            var singleData = tmpPropertiesModified[j];
                            resultText += "\"" + Common.SplitCamelCase(singleData.Name.ToString()) + "\"" + " Changed from " + "\"" + singleData.OldValue?.ToString() + "\"" + " " + Environment.NewLine + "To " + "\"" + singleData.NewValue?.ToString() + "\"" + Environment.NewLine;
                        }
                        resultText = resultText.TrimEnd(Environment.NewLine.ToCharArray());

                        strToShow = new Tuple<string, string, string>(Common.SplitCamelCase(operation), "High", resultText);
                    }
                    break;
                case "AnonymousLinkCreated":
                    {
                        // Reads the value of the first element in EventData: the text after the
                        // first > up to the next <, so <Scope>View</Scope> gives View. If that
                        // text holds no <, Substring throws, the empty catch keeps the untrimmed
                        // piece, and the description is still written. The link-removed and
                        // company-link cases parse the permission the same way.
                        string permission = auditData["EventData"].ToString().Split('>')[1];
                        try
                        {
                            permission = permission.Substring(0, permission.IndexOf('<'));
                        }
                        catch (Exception)
                        {
                        }
                        strToShow = new Tuple<string, string, string>("Anonymous Link Created", "High", "Anonymous Link to " + auditData["ObjectId"].ToString() + " created with permission " + "\"" + permission + "\"");
                    }
                    break;
                case "AnonymousLinkUsed":
                    {
                        strToShow = new Tuple<string, string, string>("Anonymous Link Used", "High", "Anonymous Link to " + auditData["ObjectId"].ToString() + " used");
                    }
                    break;
                case "AnonymousLinkRemoved":
                    {
                        string permission = auditData["EventData"].ToString().Split('>')[1];
                        try
                        {
                            permission = permission.Substring(0, permission.IndexOf('<'));
                        }
                        catch (Exception)
                        {
                        }
                        strToShow = new Tuple<string, string, string>("Anonymous Link Removed", "High", "Anonymous Link to " + auditData["ObjectId"].ToString() + " removed with permission " + "\"" + permission + "\"");
                    }
                    break;
                // These invitation and link cases give an empty description, and WriteXmlToSql
                // then stores the display name in its place as the _What text.
                case "AccessInvitationCreated":
                    {
                        strToShow = new Tuple<string, string, string>("Access Invitation Created", "High", "");
                    }
                    break;
                case "AccessInvitationAccepted":
                    {
                        strToShow = new Tuple<string, string, string>("Access Invitation Accepted", "High", "");
                    }
                    break;
                case "AccessInvitationRevoked":
                    {
                        strToShow = new Tuple<string, string, string>("Access Invitation Revoked", "High", "");
                    }
                    break;
                // The shared-link operations reuse the Anonymous Link display names, and
                // AccessInvitationUpdated shows as Anonymous Link Updated. These rows therefore
                // share display names with anonymous-link rows in SPOA_MAIN and SPOA_THA.
                case "SharedLinkCreated":
                    {
                        strToShow = new Tuple<string, string, string>("Anonymous Link Created", "High", "");
                    }
                    break;
                case "SharedLinkRemoved":
                    {
                        strToShow = new Tuple<string, string, string>("Anonymous Link Removed", "High", "");
                    }
                    break;
                case "SharedLinkDisabled":
                    {
                        strToShow = new Tuple<string, string, string>("Anonymous Link Disabled", "High", "");
                    }
                    break;
                case "AccessInvitationUpdated":
                    {
                        strToShow = new Tuple<string, string, string>("Anonymous Link Updated", "High", "");
                    }
                    break;
                case "CompanyLinkCreated":
                    {
                        string permission = auditData["EventData"].ToString().Split('>')[1];
                        try
                        {
                            permission = permission.Substring(0, permission.IndexOf('<'));
                        }
                        catch (Exception)
                        {
                        }
                        strToShow = new Tuple<string, string, string>("Company Link Created", "Medium", "Company Link to " + auditData["ObjectId"].ToString() + " created with permission " + "\"" + permission + "\"");
                    }
                    break;
                case "CompanyLinkUsed":
                    {
                        strToShow = new Tuple<string, string, string>("Company Link Used", "Medium", "Company Link to " + auditData["ObjectId"].ToString() + " used");
                    }
                    break;
                case "CompanyLinkRemoved":
                    {
                        string permission = auditData["EventData"].ToString().Split('>')[1];
                        try
                        {
                            permission = permission.Substring(0, permission.IndexOf('<'));
                        }
                        catch (Exception)
                        {
                        }
                        strToShow = new Tuple<string, string, string>("Company Link Removed", "Medium", "Company Link to " + auditData["ObjectId"].ToString() + " removed with permission " + "\"" + permission + "\"");
                    }
                    break;
                case "SharingInvitationAccepted":
                    {
                        strToShow = new Tuple<string, string, string>("Access Request Accepted", "High", "");
                    }
                    break;
                case "AccessRequestCreated":
                    {
                        // The access-request cases put ObjectId and the target user or group in
                        // the text. Here break sits inside the block, which has the same effect as
                        // placing it after the block.
                        strToShow = new Tuple<string, string, string>("Access Request Created", "Low", "Access request for \"" + auditData["ObjectId"].ToString() + "\" created by \"" + auditData["TargetUserOrGroupName"].ToString() + "\"");
                        break;
                    }
                case "AddedToSecureLink":
                    {
                        string sharingType = auditData["TargetUserOrGroupType"].ToString();
                        strToShow = new Tuple<string, string, string>("Added To Secure Link", "Low", auditData["SourceFileName"].ToString() + " Added To Secure Link " + sharingType + " : \"" + auditData["TargetUserOrGroupName"].ToString() + "\"");
                        break;
                    }
                case "AccessInvitationExpired":
                    {
                        strToShow = new Tuple<string, string, string>("Access Request Expired", "Low", "Access request on \"" + auditData["ObjectId"].ToString() + "\" expired for \"" + auditData["TargetUserOrGroupName"].ToString() + "\"");
                        break;
                    }
                case "AccessRequestRejected":
                    {
                        strToShow = new Tuple<string, string, string>("Access Request Rejected", "Low", "Access request on \"" + auditData["ObjectId"].ToString() + "\" rejected for \"" + auditData["TargetUserOrGroupName"].ToString() + "\" by \"" + auditData["UserId"]?.ToString() + "\"");
                        break;
                    }
                case "AccessRequestApproved":
                    {
                        strToShow = new Tuple<string, string, string>("Access Request Approved", "Low", "Access request on \"" + auditData["ObjectId"].ToString() + "\" approved for \"" + auditData["TargetUserOrGroupName"].ToString() + "\" by \"" + auditData["UserId"]?.ToString() + "\"");
                        break;
                    }
                // The sync operations get a fixed descriptive name, and the description is the
                // split Operation.
                case "ManagedSyncClientAllowed":
                    {
                        strToShow = new Tuple<string, string, string>("Allowed Computer To Sync Files", "High", Common.SplitCamelCase(operation));
                    }
                    break;
                case "UnmanagedSyncClientBlocked":
                    {
                        strToShow = new Tuple<string, string, string>("Blocked Computer To Sync Files", "High", Common.SplitCamelCase(operation));
                    }
                    break;
                case "FileSyncDownloadedFull":
                    {
                        strToShow = new Tuple<string, string, string>("Downloaded Files To Computer", "High", Common.SplitCamelCase(operation));
                    }
                    break;
                case "SyncGetChanges":
                    {
                        strToShow = new Tuple<string, string, string>("Downloaded File Changes To Computer", "High", Common.SplitCamelCase(operation));
                    }
                    break;
                case "FileSyncUploadedFull":
                    {
                        strToShow = new Tuple<string, string, string>("Uploaded Files To Document Library", "High", Common.SplitCamelCase(operation));
                    }
                    break;
                case "FileSyncDownloadedPartial":
                    {
                        strToShow = new Tuple<string, string, string>("Downloaded Files To Computer Partially", "High", Common.SplitCamelCase(operation));
                    }
                    break;
                case "FileSyncUploadedPartial":
                    {
                        strToShow = new Tuple<string, string, string>("Uploaded Files To Document Library Partially", "High", Common.SplitCamelCase(operation));
                    }
                    break;
                case "GroupAdded":
                    {
                        // Reads the flattened ModifiedProperties text, not the JSON: the third
                        // piece after splitting on the separator is the first property's new
                        // value. With the single property
                        // Title##LEPSPOABREAK##Old##LEPSPOABREAK##New, tmp[2] is New. With more
                        // properties, the following lines stay attached to that piece, because
                        // only the separator splits it. Text with fewer than two separators throws
                        // on tmp[2].
                        string[] tmp = Regex.Split(auditData["ModifiedProperties"].ToString(), "##LEPSPOABREAK##");
                        strToShow = new Tuple<string, string, string>("Group Created", "Low", "Group " + "\"" + tmp[2] + "\"" + " : Created");
                    }
                    break;
                // Parsed like GroupAdded; removal is High and update is Medium.
                case "GroupRemoved":
                    {
                        string[] tmp = Regex.Split(auditData["ModifiedProperties"].ToString(), "##LEPSPOABREAK##");
                        strToShow = new Tuple<string, string, string>("Group Removed", "High", "Group " + "\"" + tmp[2] + "\"" + " : Removed");
                    }
                    break;
                case "GroupUpdated":
                    {
                        string[] tmp = Regex.Split(auditData["ModifiedProperties"].ToString(), "##LEPSPOABREAK##");
                        strToShow = new Tuple<string, string, string>("Group Updated", "Medium", "Group " + "\"" + tmp[2] + "\"" + " : Updated");
                    }
                    break;
                case "SiteCollectionAdminAdded":
                    {
                        // Admin additions and removals name the site collection by ObjectId and
                        // the admin by TargetUserOrGroupName.
                        strToShow = new Tuple<string, string, string>("Admin Added", "High", "Admin to site collection " + "\"" + auditData["ObjectId"].ToString() + "\"" + " added : \"" + auditData["TargetUserOrGroupName"].ToString() + "\"");
                    }
                    break;
                case "SiteCollectionCreated":
                    {
                        strToShow = new Tuple<string, string, string>("Created", "Low", "Site Collection " + "\"" + auditData["ObjectId"].ToString() + "\"" + " Created");
                    }
                    break;
                case "SiteCollectionAdminRemoved":
                    {
                        strToShow = new Tuple<string, string, string>("Admin Removed", "High", "Admin to site collection " + "\"" + auditData["ObjectId"].ToString() + "\"" + " removed : \"" + auditData["TargetUserOrGroupName"].ToString() + "\"");
                    }
                    break;
                case "AddedToGroup":
                case "UserAddedToGroup":
                    {
                        // Parsed like SharingSet: tmp[0] is the first EventData element's value,
                        // and tmp[1] is its tag name, lower-cased in the text. The Operation
                        // column is rewritten to Members Added, so both operation names are stored
                        // as that one value.
                        string[] tmp = Regex.Split(auditData["EventData"].ToString().Split('>')[1], "</");
                        auditData["Operation"] = "Members Added";
                        strToShow = new Tuple<string, string, string>("Members Added", "High", Common.SplitCamelCase(auditData["TargetUserOrGroupType"].ToString()) + " " + "\"" + auditData["TargetUserOrGroupName"].ToString() + "\"" + " added to " + tmp[1].ToLower() + " " + "\"" + tmp[0] + "\"");
                    }
                    break;
                case "RemovedFromGroup":
                case "UserRemovedFromGroup":
                    {
                        // Works like the member additions, with the Operation stored as Members
                        // Removed.
                        string[] tmp = Regex.Split(auditData["EventData"].ToString().Split('>')[1], "</");
                        auditData["Operation"] = "Members Removed";
                        strToShow = new Tuple<string, string, string>("Members Removed", "High", Common.SplitCamelCase(auditData["TargetUserOrGroupType"].ToString()) + " " + "\"" + auditData["TargetUserOrGroupName"].ToString() + "\"" + " removed from " + tmp[1].ToLower() + " " + "\"" + tmp[0] + "\"");
                    }
                    break;
                case "eDiscoveryHoldApplied":
                    {
                        strToShow = new Tuple<string, string, string>("eDiscovery Hold Applied", "High", "eDiscovery Hold Applied");
                    }
                    break;
                case "eDiscoveryHoldRemoved":
                    {
                        strToShow = new Tuple<string, string, string>("eDiscovery Hold Removed", "High", "eDiscovery Hold Removed");
                    }
                    break;
                case "LanguageAddedToTermStore":
                    {
                        // Each property's NewValue is read as an integer language id and passed to
                        // Common.GetLanguageNameFromLCID; text that doesn't parse gives 0, and a
                        // null NewValue throws. The names are appended after a heading line that
                        // ends in a colon, with nothing between one name and the next.
                        string modPrp = auditData["ModifiedPropertiesJson"].ToString();
                        resultText = Common.SplitCamelCase(operation) + ":" + Environment.NewLine;
                        JavaScriptSerializer js = new JavaScriptSerializer();
                        ModifiedProperties[] tmpPropertiesModified = js.Deserialize<ModifiedProperties[]>(modPrp);
                        for (int j = 0; j < tmpPropertiesModified.Length; j++)
                        {
                            var singleData = tmpPropertiesModified[j];
                            int temp = 0;
                            int.TryParse(singleData.NewValue.ToString(), out temp);
                            resultText += Common.GetLanguageNameFromLCID(temp);
                        }
                        strToShow = new Tuple<string, string, string>("Language Added to Term Store", "High", resultText);
                    }
                    break;
                case "LanguageRemovedFromTermStore":
                    {
                        // Works like the added case but reads OldValue, the value before the
                        // removal.
                        string modPrp = auditData["ModifiedPropertiesJson"].ToString();
                        resultText = Common.SplitCamelCase(operation) + ":" + Environment.NewLine;
                        JavaScriptSerializer js = new JavaScriptSerializer();
                        ModifiedProperties[] tmpPropertiesModified = js.Deserialize<ModifiedProperties[]>(modPrp);
                        for (int j = 0; j < tmpPropertiesModified.Length; j++)
                        {
                            var singleData = tmpPropertiesModified[j];
                            int temp = 0;
                            int.TryParse(singleData.OldValue.ToString(), out temp);
                            resultText += Common.GetLanguageNameFromLCID(temp);
                        }
                        strToShow = new Tuple<string, string, string>("Language Removed From Term Store", "High", resultText);
                    }
                    break;
                case "RemovedFromSiteCollection":
                    {
                        // TargetUserOrGroupType is used here as stored, while the member cases
                        // pass it through Common.SplitCamelCase first.
                        strToShow = new Tuple<string, string, string>("Removed From Site Collection", "High", auditData["TargetUserOrGroupType"].ToString() + " " + "\"" + auditData["TargetUserOrGroupName"].ToString() + "\"" + " removed from " + "site collection " + "\"" + auditData["ObjectId"].ToString() + "\"");
                    }
                    break;

                // These settings carry no detail, so the split Operation is both the name and the
                // description, at High criticality.
                case "ExemptUserAgentSet":
                case "LegacyWorkflowEnabledSet":
                case "PeopleResultsScopeSet":
                case "SendToConnectionAdded":
                case "SendToConnectionRemoved":
                case "SitePermissionsModified":
                case "SiteRenamed":
                case "MaxQuotaModified":
                case "MaxResourceUsageModified":
                case "QuotaWarningEnabledModified":
                case "MySitePublicEnabledSet":
                case "NewsFeedEnabledSet":
                case "RenderingEnabled":
                case "ResourceWarningEnabledModified":
                case "SearchCenterUrlSet":
                case "SecondaryMySiteOwnerSet":
                case "AuditPolicyRemoved":
                case "AuditPolicyUpdate":
                    {
                        string resultProperty = Common.SplitCamelCase(operation);
                        strToShow = new Tuple<string, string, string>(resultProperty, "High", resultProperty);
                    }
                    break;
                case "AppCatalogCreated":
                    {
                        string resultProperty = Common.SplitCamelCase(operation);
                        strToShow = new Tuple<string, string, string>(resultProperty, "Medium", resultProperty);
                    }
                    break;
                // Names the site from SourceFileName and the requester from UserId.
                case "SiteAdminChangeRequest":
                    {
                        string resultProperty = Common.SplitCamelCase(operation);
                        string result = "Site Admin Change Requested for Site : \"" + auditData["SourceFileName"].ToString() + "\" by \"" + auditData["UserId"].ToString() + "\"";
                        strToShow = new Tuple<string, string, string>(resultProperty, "High", result);
                    }
                    break;
                case "AdministratorDeletedFromTermStore":
                    {
                        // Takes the first property's OldValue and, when it contains |, keeps the
                        // text after the last |, so x|y|name gives name. Without a | the
                        // description ends after the colon with no user. An empty property array
                        // throws on the [0] read.
                        string result = Common.SplitCamelCase(operation) + " : ";
                        string targetUser = "";
                        string modPrp = auditData["ModifiedPropertiesJson"].ToString();
                        JavaScriptSerializer js = new JavaScriptSerializer();
                        ModifiedProperties[] tmpPropertiesModified = js.Deserialize<ModifiedProperties[]>(modPrp);
                        if (tmpPropertiesModified[0].OldValue.ToString().Contains("|"))
                        {
                            targetUser = tmpPropertiesModified[0].OldValue.ToString();
                            try
                            {
                                targetUser = targetUser.Substring(targetUser.LastIndexOf("|") + 1);
                            }
                            catch (Exception) { }
                        }
                        result += targetUser;
                        strToShow = new Tuple<string, string, string>(Common.SplitCamelCase(operation), "High", result);
                    }
                    break;
                case "AdministratorAddedToTermStore":
                    {
                        // Works like the deleted case, but reads the first property's NewValue.
                        string result = Common.SplitCamelCase(operation) + " : ";
                        string targetUser = "";
                        string modPrp = auditData["ModifiedPropertiesJson"].ToString();
                        JavaScriptSerializer js = new JavaScriptSerializer();
                        ModifiedProperties[] tmpPropertiesModified = js.Deserialize<ModifiedProperties[]>(modPrp);
                        if (tmpPropertiesModified[0].NewValue.ToString().Contains("|"))
                        {
                            targetUser = tmpPropertiesModified[0].NewValue.ToString();
                            try
                            {
                                targetUser = targetUser.Substring(targetUser.LastIndexOf("|") + 1);
                            }
                            catch (Exception) { }
                        }

                        result += targetUser;
                        strToShow = new Tuple<string, string, string>(Common.SplitCamelCase(operation), "High", result);
                    }
                    break;
                case "DefaultLanguageChangedInTermStore":
                    {
                        string modPrp = auditData["ModifiedPropertiesJson"].ToString();
                        JavaScriptSerializer js = new JavaScriptSerializer();
                        ModifiedProperties[] tmpPropertiesModified = js.Deserialize<ModifiedProperties[]>(modPrp);
                        // Only the first property is used. Its NewValue is read as a language id,
                        // 0 when it doesn't parse, and the language name follows a heading line.
                        string result = Common.SplitCamelCase(operation) + Environment.NewLine;
                        int intVar = 0;
                        int.TryParse(tmpPropertiesModified[0].NewValue.ToString(), out intVar);
                        result += Common.GetLanguageNameFromLCID(intVar);
                        result = result.Trim();
                        strToShow = new Tuple<string, string, string>(Common.SplitCamelCase(operation), "High", result);
                    }
                    break;

                case "NetworkAccessPolicyChanged":
                    {
                        string resultProperty = Common.SplitCamelCase(operation);
                        string resultName = resultProperty + Environment.NewLine;
                        string modPrp = auditData["ModifiedPropertiesJson"].ToString();
                        JavaScriptSerializer js = new JavaScriptSerializer();
                        ModifiedProperties[] tmpPropertiesModified = js.Deserialize<ModifiedProperties[]>(modPrp);
                        for (int j = 0; j < tmpPropertiesModified.Length; j++)
                        {
                            var singleData = tmpPropertiesModified[j];
                            // An empty old value is shown as "N/A". Name is read with ?. here,
                            // unlike the other cases.
                            resultName += "\"" + singleData.Name?.ToString() + "\"" + " Changed from " + "\"" + (string.IsNullOrEmpty(singleData.OldValue.ToString()) ? "N/A" : singleData.OldValue?.ToString()) + "\" " + Environment.NewLine + "To " + "\"" + singleData.NewValue?.ToString() + "\"" + Environment.NewLine;
                        }
                        resultName = resultName.Trim();
                        strToShow = new Tuple<string, string, string>(resultProperty, "High", resultName);
                        break;
                    }
                case "AllowGroupCreationSet":
                    {
                        // Fixed name and empty description, so the name is also stored as the
                        // _What text.
                        strToShow = new Tuple<string, string, string>("Permission Modified", "High", "");
                    }
                    break;
                // Handles every other Operation. The name is the split Operation, except that two
                // names are renamed along with their stored Operation, and DLP Rule Match rows are
                // pointed at the tenant. The description lists the JSON properties when there are
                // any; otherwise it names the object from ObjectId or SourceFileName.
                default:
                    {
                        string resultProperty = Common.SplitCamelCase(operation);
                        // These compare the output of Common.SplitCamelCase, so they take effect
                        // only when that output is exactly these strings. The rewritten Operation
                        // is stored in SPOA_EVENT_DETAILS, and the renamed display name goes to
                        // SPOA_MAIN and SPOA_THA.
                        if (resultProperty == "Permission Level Added")
                        {
                            resultProperty = "Permission Level Granted";
                            auditData["Operation"] = "PermissionLevelGranted";
                        }
                        if (resultProperty == "Permission Level Removed")
                        {
                            resultProperty = "Permission Level Revoked";
                            auditData["Operation"] = "PermissionLevelRevoked";
                        }
                        if (resultProperty == "DLP Rule Match")
                        {
                            // For DLP Rule Match rows the object becomes the DomainName, with item
                            // type Tenant. These values feed ObjectName, ObjectPath and
                            // ObjectClass in SPOA_MAIN and SPOA_THA.
                            auditData["ObjectId"] = auditData["DomainName"].ToString();
                            auditData["ItemType"] = "Tenant";
                        }

                        // A missing or empty JSON element reads back as empty text, which sends
                        // the row to the branches below.
                        if (auditData["ModifiedPropertiesJson"].ToString() != "")
                        {
                            string resultName = string.Empty;
                            string modPrp = auditData["ModifiedPropertiesJson"].ToString();
                            JavaScriptSerializer js = new JavaScriptSerializer();
                            ModifiedProperties[] tmpPropertiesModified = js.Deserialize<ModifiedProperties[]>(modPrp);
                            for (int j = 0; j < tmpPropertiesModified.Length; j++)
                            {
                                var singleData = tmpPropertiesModified[j];
                                // Empty old or new values show as N/A, and the new-value N/A
                                // carries a leading space that the other forms don't. A property
                                // Quota with an empty old value and new value 10 gives "Quota"
                                // Changed from "N/A", a newline, then To "10". A null OldValue or
                                // NewValue throws on ToString here.
                                resultName += "\"" + Common.SplitCamelCase(singleData.Name.ToString()) + "\" Changed from ";
                                if (string.IsNullOrEmpty(singleData.OldValue.ToString()))
                                {
                                    resultName += "\"N/A\" " + Environment.NewLine + "To ";
                                }
                                else
                                {
                                    resultName += "\"" + singleData.OldValue.ToString() + "\" " + Environment.NewLine + "To ";
                                }
                                if (string.IsNullOrEmpty(singleData.NewValue.ToString()))
                                {
                                    resultName += " \"N/A\"" + Environment.NewLine;
                                }
                                else
                                {
                                    resultName += "\"" + singleData.NewValue.ToString() + "\"" + Environment.NewLine;
                                }
                            }
                            // The list follows ObjectId and a colon. This branch doesn't trim, so
                            // the trailing newline stays.
                            strToShow = new Tuple<string, string, string>(resultProperty, "High", auditData["ObjectId"].ToString() + " : " + resultName);
                        }
                        else if (string.IsNullOrEmpty(auditData["SourceFileName"].ToString()))
                        {
                            // Without properties, the object is named by ObjectId when
                            // SourceFileName is empty, and by SourceFileName otherwise.
                            string result = auditData["ObjectId"].ToString() + " : " + resultProperty;
                            if (result.StartsWith("//"))
                            {
                                result = "https:" + result;
                            }
                            strToShow = new Tuple<string, string, string>(resultProperty, "High", result);
                        }
                        else
                        {
                            string result = auditData["SourceFileName"].ToString() + " : " + resultProperty;
                            if (result.StartsWith("//"))
                            {
                                result = "https:" + result;
                            }
                            strToShow = new Tuple<string, string, string>(resultProperty, "High", result);
                        }

                        // Applied after whichever branch ran, so a WACTokenShared row keeps its
                        // name and description but drops to Medium.
                        if (operation == "WACTokenShared")
                        {
                            strToShow = new Tuple<string, string, string>(strToShow.Item1, "Medium", strToShow.Item3);
                        }
                    }
                    break;
            }
            return strToShow;
        }
        #endregion

        #endregion

        #region Queries
       
        /// <summary>
        /// A batch that creates VK_LEP_EXCH_AUDIT_RADAR only when sys.tables has no table of that
        /// name, so a second run changes nothing. Its columns match VK_LEP_EXCH_AUDIT below.
        /// </summary>
        string m_strCREATETABLE_VK_LEP_EXCH_AUDIT_RADAR
        {
            get
            {
                return " IF  NOT EXISTS (SELECT * FROM sys.tables WHERE name = N'VK_LEP_EXCH_AUDIT_RADAR') \r\n" +
                                @"BEGIN   
                                    CREATE TABLE VK_LEP_EXCH_AUDIT_RADAR ( 
                                            LDomain nvarchar(max), 
                                            LWho nvarchar(max), 
                                            _When datetime,
                                            LWhere nvarchar(max),
                                            LWhat nvarchar(max),
                                            LCmdletName nvarchar(300),
                                            LOperation nvarchar(300),        
                                            LObjectClass nvarchar(300),  
                                            LObjectPath nvarchar(max),   
                                            LFrom nvarchar(max),
                                            Criticality nvarchar(300),
                                            Lnvar1 nvarchar(max),Lnvar2 nvarchar(max),
                                            Lnvar3 nvarchar(max),Lnvar4 nvarchar(max),
                                            Lint1 int,Lint2 int,
                                            Lint3 int,Lint4 int,LIdentity nvarchar(max)) 
                                            END";
            }
        }

        /// <summary>
        /// The same guarded creation, with the same columns as the RADAR table, under the name
        /// VK_LEP_EXCH_AUDIT.
        /// </summary>
        string m_strCREATETABLE_VK_LEP_EXCH_AUDIT
        {
            get
            {
                return " IF  NOT EXISTS (SELECT * FROM sys.tables WHERE name = N'VK_LEP_EXCH_AUDIT') \r\n" +
                                @"BEGIN   
                                    CREATE TABLE VK_LEP_EXCH_AUDIT ( 
                                            LDomain nvarchar(max), 
                                            LWho nvarchar(max), 
                                            _When datetime,
                                            LWhere nvarchar(max),
                                            LWhat nvarchar(max),
                                            LCmdletName nvarchar(300),
                                            LOperation nvarchar(300),        
                                            LObjectClass nvarchar(300),  
                                            LObjectPath nvarchar(max),   
                                            LFrom nvarchar(max),
                                            Criticality nvarchar(300),
                                            Lnvar1 nvarchar(max),Lnvar2 nvarchar(max),
                                            Lnvar3 nvarchar(max),Lnvar4 nvarchar(max),
                                            Lint1 int,Lint2 int,
                                            Lint3 int,Lint4 int,LIdentity nvarchar(max)) 
                                            END";
            }
        }

        /// <summary>
        /// Guarded creation of a table that holds identity, object class and path, and
        /// attribute-value pairs per domain, plus spare text and integer columns.
        /// </summary>
        string m_strCREATETABLE_VK_LEP_EXCH_AUDIT_OLD
        {
            get
            {
                return @"IF  NOT EXISTS (SELECT * FROM sys.tables WHERE name = N'VK_LEP_EXCH_AUDIT_OLD') 
                                BEGIN   
                                    CREATE TABLE VK_LEP_EXCH_AUDIT_OLD ( 
                                            LDomain nvarchar(max), 
                                            LIdentity nvarchar(max),
                                            LObjectClass nvarchar(max),    
                                            LObjectPath nvarchar(max),   
                                            LAttribute nvarchar(max),
                                            LValue nvarchar(max),
                                            Lnvar1 nvarchar(max),Lnvar2 nvarchar(max),Lnvar3 nvarchar(max),Lnvar4 nvarchar(max),
                                            Lint1 int,Lint2 int,Lint3 int,Lint4 int) 
                                            END";

            }
        }
        /// <summary>
        /// Guarded creation like the audit table, but without LCmdletName and Criticality, and with
        /// AlertStatus and status_alert columns.
        /// </summary>
        string m_strCREATETABLE_VK_LEP_EXCH_AUDIT_THA
        {
            get
            {
                return " IF  NOT EXISTS (SELECT * FROM sys.tables WHERE name = N'VK_LEP_EXCH_AUDIT_THA') \r\n" +
                                @"BEGIN   
                                    CREATE TABLE VK_LEP_EXCH_AUDIT_THA ( 
                                            LDomain nvarchar(max), 
                                            LWho nvarchar(max), 
                                            _When datetime,
                                            LWhere nvarchar(max),
                                            LWhat nvarchar(max),
                                            LOperation nvarchar(300),    
                                            LObjectClass nvarchar(300),  
                                            LObjectPath nvarchar(max),   
                                            LFrom nvarchar(max),
                                            Lnvar1 nvarchar(max),Lnvar2 nvarchar(max),
                                            Lnvar3 nvarchar(max),Lnvar4 nvarchar(max),
                                            Lint1 int,Lint2 int,
                                            Lint3 int,Lint4 int,LIdentity nvarchar(max),AlertStatus nvarchar(max),status_alert nvarchar(1024)) 
                                            END";
            }
        }

        /// <summary>
        /// Creates the dashboard retention procedure when sys.objects has no object of that name,
        /// then runs it with 31 days. CREATE PROCEDURE must be the first statement of its batch, so
        /// it goes through EXEC of a string. DATEDIFF with DAY counts midnights crossed, not hours
        /// elapsed: a row from 23:59 counts as one day old at 00:01, and rows more than 31 such
        /// days back are deleted.
        /// </summary>
        static string m_strSPOA_sysazo_suite_DelDays_Dashboard
        {
            get
            {
                return @"IF NOT EXISTS (Select * from sys.objects where Object_ID = OBJECT_ID('dbo.SPOA_sysazo_suite_DelDays_Dashboard'))
                                BEGIN EXEC ('CREATE PROCEDURE dbo.SPOA_sysazo_suite_DelDays_Dashboard (@CleanDays INT)
                                        AS BEGIN DELETE FROM SPOA_DASHBOARD WHERE DATEDIFF(DAY,_When,GETDATE()) > @CleanDays END')
                                END
                        EXEC dbo.SPOA_sysazo_suite_DelDays_Dashboard @cleanDays = 31;";
            }
        }

        /// <summary>
        /// Follows the same pattern for SPOA_THA with 1 day. Rows from today or yesterday stay, and
        /// rows from two or more calendar days back are deleted.
        /// </summary>
        static string m_strSPOA_sysazo_suite_DelDays_THA
        {
            get
            {
                return @"IF NOT EXISTS (Select * from sys.objects where object_id = OBJECT_ID('SPOA_sysazo_suite_DelDays_THA'))
                                BEGIN EXEC ('CREATE PROCEDURE[dbo].[SPOA_sysazo_suite_DelDays_THA] (@CleanDays INT)
                                        AS BEGIN DELETE FROM SPOA_THA WHERE DATEDIFF(DAY,_When,GETDATE()) > @CleanDays END')
                                END
                        EXEC dbo.SPOA_sysazo_suite_DelDays_THA @CleanDays = 1;";
            }
        }
        #endregion

        #endregion
        #region Static Methods

        /// <summary>
        /// This method writes data from xml to SQL DB
        /// </summary>        
        /// <param name="sourceDomainInfo">Domain information holding the connection string for the SQL Server</param>
        /// 
        /// <param name="backupDumpFilePath">Path of the Backup Dump File</param>
        /// 
        /// <param name="errorAndLog">Instance of <see cref="ErrorAndLog"/> class to be used for showing error and logging</param>
        /// 
        public void WriteXmlToSql(SourceDomainInfo sourceDomainInfo, string backupDumpFilePath, ErrorAndLog errorAndLog)
        {

            // Loads one dump file written by AddDataToXMLFile into a DataSet, inserts each row
            // into SPOA_EVENT_DETAILS, SPOA_MAIN, SPOA_DASHBOARD and SPOA_THA, and then deletes
            // the file. A file that doesn't parse is repaired when its end is missing; otherwise
            // it is marked corrupt, logged and deleted without inserts. An error on one row is
            // logged and the loop goes on, while an exception escaping the rest moves the file
            // into a SqlFailed subfolder. Logging and registry status go through the errorAndLog
            // argument, not the static logger.
            try
            {
                errorAndLog.WriteErrorLogs(sourceDomainInfo.DomainName, "Writing data to SQL for file: " + backupDumpFilePath);

                using (DataSet ds = new DataSet())
                {
                    bool IsFileCorrupt = false;
                    try
                    {
                        // ReadXml infers the schema: each AuditInfo element becomes a row of
                        // Tables[0] and each child element a string column, so CreationTime keeps
                        // the text that AddDataToXMLFile wrote.
                        ds.ReadXml(backupDumpFilePath);
                    }
                    catch (Exception)
                    {
                        // After a failed read the raw text is examined, to tell an empty file from
                        // one whose end is missing. A failure to read the text escapes to the
                        // outer catch and moves the file aside.
                        string fileText = File.ReadAllText(backupDumpFilePath);

                        if (fileText.Length == 0)
                        {
                            IsFileCorrupt = true;
                        }                        
                        // Only a file that doesn't end exactly with </AuditData> is repaired, and
                        // trailing whitespace after that tag counts as not ending with it. A file
                        // that does end with </AuditData> but failed to parse isn't marked corrupt
                        // and goes on with whatever the DataSet holds.
                        if (!IsFileCorrupt && !fileText.EndsWith("</AuditData>"))
                        {
                            try
                            {
                                // Keeps the text up to the end of the last complete </AuditInfo>
                                // and closes the root, dropping the partial record. With no
                                // complete record, LastIndexOf gives -1 and the cut keeps the
                                // first 11 characters, exactly the length of <AuditData>. A file
                                // shorter than that throws here and is marked corrupt.
                                fileText = fileText.Substring(0, fileText.LastIndexOf("</AuditInfo>") + "</AuditInfo>".Length);
                                fileText = fileText + Environment.NewLine + "</AuditData>";

                                // The repaired text replaces the file on disk before the second
                                // read, so the dropped tail is gone even if the file later ends up
                                // in SqlFailed.
                                File.WriteAllText(backupDumpFilePath, fileText);

                                ds.ReadXml(backupDumpFilePath);
                            }
                            catch (Exception)
                            {
                                IsFileCorrupt = true;
                            }
                        }
                    }

                    if (IsFileCorrupt)
                    {
                        errorAndLog.WriteErrorLogs(sourceDomainInfo.DomainName, "File Found Corrupt: " + backupDumpFilePath);
                    }

                    // A corrupt file skips the inserts but still reaches the delete below, so it
                    // isn't kept anywhere.
                    if (!IsFileCorrupt && ds.Tables.Count > 0)
                    {
                        // One connection and one command serve every row of the file; the command
                        // text and parameters are reset for each row.
                        using (SqlConnection sqlConnection = new SqlConnection(sourceDomainInfo.SqlConnectionString))
                        {
                            sqlConnection.Open();

                            string query = "";
                            int intRowsAffected = 0;

                            using (SqlCommand cmd = new SqlCommand(query, sqlConnection))
                            {
                                // Only the first table is read, which for the files
                                // AddDataToXMLFile writes is the AuditInfo table.
                                foreach (DataRow singleData in ds.Tables[0].Rows)
                                {

                                    try
                                    {
                                        Tuple<string, string, string> strToShow;
                                        try
                                        {
                                            // Called before the values are collected, because it
                                            // can rewrite Operation, ObjectId and ItemType in the
                                            // row, and the rewritten values are what gets
                                            // inserted. A failure here skips the row with a log
                                            // entry but writes no registry status.
                                            strToShow = GetEventFriendlyNameAndCriticality(singleData);
                                        }
                                        catch (Exception ex)
                                        {
                                            errorAndLog.WriteErrorLogs(sourceDomainInfo.DomainName, "Error while getting event friendly names and criticality for data row of file: " + backupDumpFilePath + ". Error: " + ex.ToString());
                                            continue;
                                        }
                                        // A null tuple, returned for SharingSet rows whose action
                                        // is Added to group, skips the row without any log entry.
                                        if (strToShow != null)
                                        {
                                            // A scheme-relative SourceFileName gets https: in
                                            // front, and the new value is stored in
                                            // SPOA_EVENT_DETAILS, SPOA_MAIN and SPOA_THA alike.
                                            if (singleData["SourceFileName"].ToString().StartsWith("//"))
                                            {
                                                singleData["SourceFileName"] = "https:" + singleData["SourceFileName"].ToString();
                                            }
                                            // An empty ClientIP becomes N/A, which also fills the
                                            // _Where column of SPOA_MAIN and SPOA_THA.
                                            if (string.IsNullOrEmpty(singleData["ClientIP"].ToString()))
                                            {
                                                singleData["ClientIP"] = "N/A";
                                            }

                                            // One batch inserts the event into four tables.
                                            // SPOA_MAIN and SPOA_THA take EventId (@p9) as
                                            // EventID, DomainName (@p6) as SiteName, ObjectId
                                            // (@p16) as both ObjectName and ObjectPath, ItemType
                                            // (@p10) as ObjectClass, CreationTime (@p1) as _When,
                                            // ClientIP (@p0) as _Where and UserId (@p30) as _Who.
                                            // They also take the display name (@p36) as Operation,
                                            // the criticality (@p37), and the description (@p38)
                                            // as _What. The THA status columns start as N/A, and
                                            // SPOA_EVENT_DETAILS keeps the row's own Operation
                                            // (@p17) and JSON (@p39).
                                            query = @"  
                                                       -- IF NOT EXISTS (Select ID from SPOA_MAIN where EventId = @p9)
                                                        begin Try
	                                                       --Begin Transaction
		                                                      INSERT INTO SPOA_EVENT_DETAILS ([ClientIP],[CreationTime],[CustomEvent],[DestinationFileExtension],
                                                                                              [DestinationFileName],[DestinationRelativeURL],[DomainName],
                                                                                              [EventData],[EventSource],[EventId],[ItemType],[ListId],
                                                                                              [ListItemUniqueId],[MachineDomainInfo],[MachineId],
                                                                                              [ModifiedProperties],[ObjectId],[Operation],[OrganisationId],[RecordType],
                                                                                              [ResultStatus],[SharingType],[Site],[SourceFileExtension],
                                                                                              [SourceFileName],[SourceName],[SourceRelativeUrl],[TargetUserOrGroupName],
                                                                                              [TargetUserOrGroupType],[UserAgent],[UserId],[UserKey],[UserSharedWith],[UserType],[Version],[Workload],[ModifiedPropertiesJson])
                                                                                       VALUES(@p0,@p1,@p2,@p3,
                                                                                              @p4,@p5,@p6,
                                                                                              @p7,@p8,@p9,@p10,@p11,
                                                                                              @p12,@p13,@p14,
                                                                                              @p15,@p16,@p17,@p18,@p19,
                                                                                              @p20,@p21,@p22,@p23,
                                                                                              @p24,@p25,@p26,@p27,@p28,
                                                                                              @p29,@p30,@p31,@p32,@p33,@p34,@p35, @p39);
                                                               INSERT INTO SPOA_MAIN ([EventID], [SiteName], [ObjectName], [ObjectClass], [ObjectPath], [_When], [_Where], [_Who], [_What], [Operation], [Criticality], [SourceFileName])
                                                                                        VALUES (@p9, @p6, @p16, @p10,@p16, @p1, @p0, @p30, @p38, @p36, @p37, @p24);
                                                               INSERT INTO SPOA_DASHBOARD ([EventID], [_When])
                                                                                        VALUES (@p9, @p1);
                                                               INSERT INTO SPOA_THA ([EventID], [SiteName], [ObjectName], [ObjectClass], [ObjectPath], [_When], [_Where], [_Who], [_What], [Operation], [Criticality], [AlertStatus], [Status_Alert], [SourceFileName] , [AOBH_NorAlert_Status] , [AOBH_ThreAlert_Status] , [AEC_NorAlert_Status] , [AEC_ThreAlert_Status])
                                                                                        VALUES (@p9, @p6, @p16, @p10,@p16, @p1, @p0, @p30, @p38, @p36, @p37, N'N/A', N'N/A', @p24 , N'N/A' , N'N/A' , N'N/A' , N'N/A');
	                                                        --commit transaction;
                                                        end try
                                                        begin catch
	                                                        --rollback transaction;
                                                        end catch";

                                            // The array position is the parameter number: 0 to 35
                                            // are row columns in the order of the first INSERT, 36
                                            // to 38 come from the tuple, and 39 is the JSON. An
                                            // empty description falls back to the display name.
                                            // Every apostrophe becomes a backtick, so the stored
                                            // text reads it`s where the source had it's.
                                            // DestinationRelativeURL finds the
                                            // DestinationRelativeUrl column because a DataRow
                                            // lookup by name falls back to a case-insensitive
                                            // match.
                                            string[] values = new string[]
                                            {
                                                     singleData["ClientIP"].ToString().Replace("'", "`"),
                                                     singleData["CreationTime"].ToString().Replace("'", "`"),
                                                     singleData["CustomEvent"].ToString().Replace("'", "`"),
                                                     singleData["DestinationFileExtension"].ToString().Replace("'", "`"),
                                                     singleData["DestinationFileName"].ToString().Replace("'", "`"),
                                                     singleData["DestinationRelativeURL"].ToString().Replace("'", "`"),
                                                     singleData["DomainName"].ToString().Replace("'", "`"),
                                                     singleData["EventData"].ToString().Replace("'", "`"),
                                                     singleData["EventSource"].ToString().Replace("'", "`"),
                                                     singleData["Id"].ToString().Replace("'", "`"),
                                                     singleData["ItemType"].ToString().Replace("'", "`"),
                                                     singleData["ListId"].ToString().Replace("'", "`"),
                                                     singleData["ListItemUniqueId"].ToString().Replace("'", "`"),
                                                     singleData["MachineDomainInfo"].ToString().Replace("'", "`"),
                                                     singleData["MachineId"].ToString().Replace("'", "`"),
                                                     singleData["ModifiedProperties"].ToString().Replace("'", "`"),
                                                     singleData["ObjectId"].ToString().Replace("'", "`"),
                                                     singleData["Operation"].ToString().Replace("'", "`"),
                                                     singleData["OrganizationId"].ToString().Replace("'", "`"),
                                                     singleData["RecordType"].ToString().Replace("'", "`"),
                                                     singleData["ResultStatus"].ToString().Replace("'", "`"),
                                                     singleData["SharingType"].ToString().Replace("'", "`"),
                                                     singleData["Site"].ToString().Replace("'", "`"),
                                                     singleData["SourceFileExtension"].ToString().Replace("'", "`"),
                                                     singleData["SourceFileName"].ToString().Replace("'", "`"),
                                                     singleData["SourceName"].ToString().Replace("'", "`"),
                                                     singleData["SourceRelativeUrl"].ToString().Replace("'", "`"),
                                                     singleData["TargetUserOrGroupName"].ToString().Replace("'", "`"),
                                                     singleData["TargetUserOrGroupType"].ToString().Replace("'", "`"),
                                                     singleData["UserAgent"].ToString().Replace("'", "`"),
                                                     singleData["UserId"].ToString().Replace("'", "`"),
                                                     singleData["UserKey"].ToString().Replace("'", "`"),
                                                     singleData["UserSharedWith"].ToString().Replace("'", "`"),
                                                     singleData["UserType"].ToString().Replace("'", "`"),
                                                     singleData["Version"].ToString().Replace("'", "`"),
                                                     singleData["Workload"].ToString().Replace("'", "`"),
                                                     strToShow.Item1.Replace("'", "`"),
                                                     strToShow.Item2.Replace("'", "`"),
                                                     string.IsNullOrEmpty(strToShow.Item3) ? strToShow.Item1.Replace("'", "`") : strToShow.Item3.Replace("'", "`"),
                                                     singleData["ModifiedPropertiesJson"].ToString().Replace("'", "`")
                                            };

                                            cmd.CommandText = query;
                                            // The command is shared across rows, so the old
                                            // parameters must be cleared. Without this, each row
                                            // would add another @p0 to @p39 set to the same
                                            // command.
                                            cmd.Parameters.Clear();
                                            for (int i = 0; i < values.Length; i++)
                                            {
                                                // Every value goes as nvarchar(max), given by size
                                                // -1, and SQL Server converts it on insert into the
                                                // column's type. CreationTime becomes datetime; Id,
                                                // ListId, ListItemUniqueId and Site become
                                                // uniqueidentifier; Version becomes int, with empty
                                                // text giving 0. Text that doesn't convert, such as
                                                // an empty ListId, fails inside the batch and is
                                                // swallowed there.
                                                cmd.Parameters.Add("@p" + i.ToString(CultureInfo.InvariantCulture), SqlDbType.NVarChar, -1).Value = values[i];
                                            }
                                            // ExecuteNonQuery returns the total number of rows the
                                            // batch touched, so a fully stored event adds 4. The
                                            // batch catches its own errors and runs no
                                            // transaction, so a failing INSERT, such as one
                                            // repeating an EventId already in SPOA_EVENT_DETAILS,
                                            // raises nothing here. The inserts before it stay, the
                                            // ones after it don't run, and only the rows actually
                                            // written are counted.
                                            intRowsAffected += cmd.ExecuteNonQuery();
                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                        // Reached for exceptions raised in C# for this row, such
                                        // as a missing column or a lost connection, after which
                                        // the loop continues with the next row. The failure status
                                        // written here is replaced by the success status at the
                                        // end whenever any row of the file was stored.
                                        errorAndLog.WriteLog(LogType.Error, "SqlUtility", "WriteXmlToSql", DateTime.Now, ex.Message, ex.StackTrace);
                                        errorAndLog.WriteErrorLogs(sourceDomainInfo.DomainName, "Error while inserting single Data Row into DB for file: " + backupDumpFilePath + ". Exception2 : " + ex.StackTrace.ToString());

                                        // The date part uses a fixed invariant pattern, but
                                        // ToLongTimeString follows the current culture, so the
                                        // layout of the time differs between machines.
                                        string failedTime = DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                                        string failedStatus = "Data insertion failed on : " + failedTime + "\n Reason : " + ex.Message;


                                        errorAndLog.WriteLogToRegistry("Changes", sourceDomainInfo.DomainName, "DT_INST", failedStatus);
                                    }
                                }
                                cmd.Dispose();
                            }
                            sqlConnection.Close();
                            sqlConnection.Dispose();

                            string insertedTime = DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();



                            // When the file added no database rows at all, for example because
                            // every batch hit a swallowed SQL error or every tuple was null, no
                            // success status is written, and any failure status written earlier
                            // stays.
                            if (intRowsAffected > 0)
                            {
                                string insertedStatus = "Data insertion successful on : " + insertedTime;

                                errorAndLog.WriteLogToRegistry("Changes", sourceDomainInfo.DomainName, "DT_INST", insertedStatus);

                            }
                        }
                    }
                    ds.Dispose();
                    GC.Collect();
                }

                // Reached after a normal load and also after a file judged corrupt, so both kinds
                // are deleted. Files whose rows partly failed are deleted too, because those
                // failures don't leave the try.
                if (File.Exists(backupDumpFilePath))
                {
                    File.Delete(backupDumpFilePath);
                }
            }
            catch (Exception ex)
            {
                // Anything that escaped the try, such as a failure to open the connection, moves
                // the file into a SqlFailed folder beside it, so dump/x.xml becomes
                // dump/SqlFailed/x.xml. The file is then kept instead of deleted.
                FileInfo fileInfo = new FileInfo(backupDumpFilePath);
                // A file already inside a folder whose name ends in SqlFailed stays where it is,
                // so a second failure doesn't nest SqlFailed inside SqlFailed.
                if (!fileInfo.DirectoryName.EndsWith("SqlFailed", StringComparison.OrdinalIgnoreCase))
                {
                    if (!Directory.Exists(fileInfo.DirectoryName + Path.DirectorySeparatorChar + "SqlFailed"))
                    {
                        Directory.CreateDirectory(fileInfo.DirectoryName + Path.DirectorySeparatorChar + "SqlFailed");
                    }

                    // The file keeps its name in the SqlFailed subfolder. A file that is gone, or
                    // whose name is already there, stays, so the status below is still written.
                    string strFailedPath = fileInfo.DirectoryName + Path.DirectorySeparatorChar + "SqlFailed" + Path.DirectorySeparatorChar + fileInfo.Name;
                    if (fileInfo.Exists && !File.Exists(strFailedPath))
                    {
                        File.Move(backupDumpFilePath, strFailedPath);
                    }
                }

                errorAndLog.WriteLog(LogType.Error, "SqlUtility", "WriteXmlToSql", DateTime.Now, ex.Message, ex.StackTrace);
                errorAndLog.WriteErrorLogs(sourceDomainInfo.DomainName, "Exception caught while Writing data to SQL, Exception1 : " + ex.StackTrace.ToString());

                string failedTime = DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                // Every exception that reaches this catch is reported with this text, whatever its
                // cause.
                string failedStatus = "Connection failed on : " + failedTime + ".Reason : " + ex.Message;


                errorAndLog.WriteLogToRegistry("Changes", sourceDomainInfo.DomainName, "DT_INST", failedStatus);

            }
        }

        /// <summary>
        /// Fills the database name into the schema script in its two escaped forms. Inside the
        /// quoted string literal each apostrophe is doubled, and inside the bracketed identifier
        /// each closing bracket is doubled, so the name a'b]c becomes 'a''b]c' and [a'b]]c]. The
        /// two placeholders differ by their surrounding quote or bracket, so one replacement can't
        /// touch the other's text.
        /// </summary>
        private static string GetDbCreationString(string initialCatalog)
        {
            return m_strDbCreationString
                .Replace("'##DATABASE_NAME##'", "'" + initialCatalog.Replace("'", "''") + "'")
                .Replace("[##DATABASE_NAME##]", "[" + initialCatalog.Replace("]", "]]") + "]");
        }

        /// <summary>
        /// The schema batch, run after USE on the target database. Each object has an existence
        /// check, so the script can run on a new or an existing database. It creates three
        /// full-text catalogs, switches the recovery model to SIMPLE when it isn't already, and
        /// creates the SPOA tables with their indexes and the two retention procedures. It also
        /// adds the alert-status column pairs to older SPOA_EVENT_DETAILS and SPOA_THA tables, each
        /// pair in one ALTER, with the check looking for the pair's ThreAlert column.
        /// </summary>
        static string m_strDbCreationString
        {
            get
            {
                // The ALTER blocks come before the CREATE TABLE blocks. On a new database the
                // tables don't exist yet, so the ALTERs are skipped, and the CREATE statements
                // already include those columns. SPOA_EVENT_DETAILS, SPOA_DASHBOARD, SPOA_MAIN and
                // SPOA_THA are keyed on the event id, which WriteXmlToSql fills from the record
                // Id. The retention procedures defined here have the same bodies as the ones
                // ExecuteCleanUpProcedures creates when missing.
                return @"IF NOT EXISTS (SELECT * FROM sysfulltextcatalogs ftc WHERE ftc.name = N'index_SPOA_event_details')
                        CREATE FULLTEXT CATALOG [index_SPOA_event_details]
                        WITH ACCENT_SENSITIVITY = ON
                        AUTHORIZATION [dbo];

                        IF NOT EXISTS (SELECT * FROM sysfulltextcatalogs ftc WHERE ftc.name = N'index_spoa_main')
                        CREATE FULLTEXT CATALOG [index_spoa_main]
                        WITH ACCENT_SENSITIVITY = ON
                        AUTHORIZATION [dbo];

                        IF NOT EXISTS (SELECT * FROM sysfulltextcatalogs ftc WHERE ftc.name = N'index_tha')
                        CREATE FULLTEXT CATALOG [index_tha]
                        WITH ACCENT_SENSITIVITY = ON
                        AUTHORIZATION [dbo];

                        IF ((select  databasepropertyex('##DATABASE_NAME##','RECOVERY')AS [RECOVERYMODEL]) != 'SIMPLE')
                            ALTER DATABASE [##DATABASE_NAME##] SET RECOVERY SIMPLE WITH NO_WAIT

                        SET ANSI_NULLS ON;
                        SET QUOTED_IDENTIFIER ON;
                        IF Exists(select * from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = N'SPOA_EVENT_DETAILS')
                        BEGIN
                        IF NOT EXISTS( SELECT * FROM INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = N'SPOA_EVENT_DETAILS' AND COLUMN_NAME = 'EXTSHAREO365_ThreAlert_Status' )
                        BEGIN
                        ALTER TABLE [SPOA_EVENT_DETAILS] ADD EXTSHAREO365_NorAlert_Status nvarchar(max) NULL DEFAULT  'Processed', EXTSHAREO365_ThreAlert_Status nvarchar(max) NULL DEFAULT  'Processed'
                        END
                        END
                        IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[SPOA_EVENT_DETAILS]') AND type in (N'U'))
                        BEGIN
                        CREATE TABLE [dbo].[SPOA_EVENT_DETAILS](
	                        [ID] [int] IDENTITY(1,1) NOT NULL,
	                        [ClientIP] [nvarchar](max) NULL,
	                        [CreationTime] [datetime] NOT NULL,
	                        [CustomEvent] [nvarchar](max) NULL,
	                        [DestinationFileExtension] [nvarchar](max) NULL,
	                        [DestinationFileName] [nvarchar](max) NULL,
	                        [DestinationRelativeURL] [nvarchar](max) NULL,
	                        [DomainName] [nvarchar](max) NULL,
	                        [EventData] [nvarchar](max) NULL,
	                        [EventSource] [nvarchar](max) NULL,
	                        [EventId] [uniqueidentifier] NOT NULL,
	                        [ItemType] [nvarchar](max) NULL,
	                        [ListId] [uniqueidentifier] NULL,
	                        [ListItemUniqueId] [uniqueidentifier] NULL,
	                        [MachineDomainInfo] [nvarchar](max) NULL,
	                        [MachineId] [nvarchar](max) NULL,
	                        [ModifiedProperties] [nvarchar](max) NULL,
	                        [ObjectId] [nvarchar](max) NULL,
	                        [Operation] [nvarchar](max) NULL,
	                        [OrganisationId] [nvarchar](max) NULL,
	                        [RecordType] [nvarchar](max) NULL,
	                        [ResultStatus] [nvarchar](max) NULL,
	                        [SharingType] [nvarchar](max) NULL,
	                        [Site] [uniqueidentifier] NULL,
	                        [SourceFileExtension] [nvarchar](max) NULL,
	                        [SourceFileName] [nvarchar](max) NULL,
	                        [SourceName] [nvarchar](max) NULL,
	                        [SourceRelativeUrl] [nvarchar](max) NULL,
	                        [TargetUserOrGroupName] [nvarchar](max) NULL,
	                        [TargetUserOrGroupType] [nvarchar](max) NULL,
	                        [UserAgent] [nvarchar](max) NULL,
	                        [UserId] [nvarchar](max) NULL,
	                        [UserKey] [nvarchar](max) NULL,
	                        [UserSharedWith] [nvarchar](max) NULL,
	                        [UserType] [nvarchar](max) NULL,
	                        [Version] [int] NULL,
	                        [Workload] [nvarchar](max) NULL,
	                        [ModifiedPropertiesJson] [nvarchar](max) NULL,
                            [EXTSHAREO365_NorAlert_Status] [nvarchar](max) NULL,
                            [EXTSHAREO365_ThreAlert_Status] [nvarchar](max) NULL,
                         CONSTRAINT [PK_Table_SPONL] PRIMARY KEY CLUSTERED 
                        (
	                        [EventId] ASC
                        )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                        ) ON [PRIMARY]
                        END;
                        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[SPOA_EVENT_DETAILS]') AND name = N'IX_SPOA_EVENT_DETAILS')
                        CREATE NONCLUSTERED INDEX [IX_SPOA_EVENT_DETAILS] ON [dbo].[SPOA_EVENT_DETAILS] 
                        (
	                        [CreationTime] DESC
                        )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY];

                        SET ANSI_NULLS ON;
                        SET QUOTED_IDENTIFIER ON;
                        IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[SPOA_DASHBOARD]') AND type in (N'U'))
                        BEGIN
                        CREATE TABLE [dbo].[SPOA_DASHBOARD](
	                        [EventID] [uniqueidentifier] NOT NULL,
	                        [_When] [datetime] NOT NULL,
                         CONSTRAINT [PK_SPOA_DASHBOARD] PRIMARY KEY CLUSTERED 
                        (
	                        [EventID] ASC
                        )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                        ) ON [PRIMARY]
                        END;

                        SET ANSI_NULLS ON;
                        SET QUOTED_IDENTIFIER ON;
                        IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[AllEnvTempTable]') AND type in (N'U'))
                        BEGIN
                        CREATE TABLE [dbo].[AllEnvTempTable](
	                        [Component] [nvarchar](8) NULL,
	                        [ObjectName] [nvarchar](1024) NULL,
	                        [ObjectType] [nvarchar](128) NULL,
	                        [Who] [nvarchar](256) NULL,
	                        [_When] [datetime] NULL,
	                        [Operation] [nvarchar](128) NULL,
	                        [What] [nvarchar](max) NULL,
	                        [_Where] [nvarchar](256) NULL,
	                        [Severity] [nvarchar](16) NULL,
	                        [ServerName] [nvarchar](256) NULL
                        ) ON [PRIMARY]
                        END;

                        SET ANSI_NULLS ON;
                        SET QUOTED_IDENTIFIER ON;
                        IF Exists(select * from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = N'SPOA_THA')
                        BEGIN
                        IF NOT EXISTS( SELECT * FROM INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = N'SPOA_THA' AND COLUMN_NAME = 'AOBH_ThreAlert_Status' )
                        BEGIN
                        ALTER TABLE [SPOA_THA] ADD AOBH_NorAlert_Status nvarchar(max) NULL DEFAULT  'Processed', AOBH_ThreAlert_Status nvarchar(max) NULL DEFAULT  'Processed'
                        END
                        IF NOT EXISTS( SELECT * FROM INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = N'SPOA_THA' AND COLUMN_NAME = 'AEC_ThreAlert_Status' )
                        BEGIN
                        ALTER TABLE [SPOA_THA] ADD AEC_NorAlert_Status nvarchar(max) NULL DEFAULT  'Processed', AEC_ThreAlert_Status nvarchar(max) NULL DEFAULT  'Processed'
                        END
                        IF NOT EXISTS( SELECT * FROM INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = N'SPOA_THA' AND COLUMN_NAME = 'EXTSHAREO365_ThreAlert_Status' )
                        BEGIN
                        ALTER TABLE [SPOA_THA] ADD EXTSHAREO365_NorAlert_Status nvarchar(max) NULL DEFAULT  'Processed', EXTSHAREO365_ThreAlert_Status nvarchar(max) NULL DEFAULT  'Processed'
                        END
                        END
                        IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[SPOA_THA]') AND type in (N'U'))
                        BEGIN
                        CREATE TABLE [dbo].[SPOA_THA](
	                        [ID] [int] IDENTITY(1,1) NOT NULL,
	                        [EventID] [uniqueidentifier] NOT NULL,
	                        [SiteName] [nvarchar](max) NOT NULL,
	                        [ObjectName] [nvarchar](max) NOT NULL,
	                        [ObjectClass] [nvarchar](max) NOT NULL,
	                        [ObjectPath] [nvarchar](max) NOT NULL,
	                        [_When] [datetime] NOT NULL,
	                        [_Where] [nvarchar](max) NOT NULL,
	                        [_Who] [nvarchar](max) NOT NULL,
	                        [_What] [nvarchar](max) NOT NULL,
	                        [Operation] [nvarchar](max) NOT NULL,
	                        [Criticality] [nvarchar](10) NOT NULL,
	                        [AlertStatus] [nvarchar](max) NULL,
	                        [Status_Alert] [nvarchar](512) NOT NULL,
	                        [SourceFileName] [nvarchar](max) NULL,
                            [AOBH_NorAlert_Status] [nvarchar](max) NULL,
                            [AOBH_ThreAlert_Status] [nvarchar](max) NULL,
                            [AEC_NorAlert_Status] [nvarchar](max) NULL,
                            [AEC_ThreAlert_Status] [nvarchar](max) NULL,
                            [EXTSHAREO365_NorAlert_Status] [nvarchar](max) NULL,
                            [EXTSHAREO365_ThreAlert_Status] [nvarchar](max) NULL,
                         CONSTRAINT [PK_SPOA_THA] PRIMARY KEY CLUSTERED 
                        (
	                        [EventID] ASC
                        )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                        ) ON [PRIMARY]
                        END;
                        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[SPOA_THA]') AND name = N'IX_SPOA_THA')
                        CREATE NONCLUSTERED INDEX [IX_SPOA_THA] ON [dbo].[SPOA_THA] 
                        (
	                        [_When] DESC
                        )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY];

                        SET ANSI_NULLS ON;
                        SET QUOTED_IDENTIFIER ON;
                        IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[SPOA_MAIN]') AND type in (N'U'))
                        BEGIN
                        CREATE TABLE [dbo].[SPOA_MAIN](
	                        [ID] [int] IDENTITY(1,1) NOT NULL,
	                        [EventID] [uniqueidentifier] NOT NULL,
	                        [SiteName] [nvarchar](max) NOT NULL,
	                        [ObjectName] [nvarchar](max) NOT NULL,
	                        [ObjectClass] [nvarchar](max) NOT NULL,
	                        [ObjectPath] [nvarchar](max) NOT NULL,
	                        [_When] [datetime] NOT NULL,
	                        [_Where] [nvarchar](max) NOT NULL,
	                        [_Who] [nvarchar](max) NOT NULL,
	                        [_What] [nvarchar](max) NOT NULL,
	                        [Operation] [nvarchar](max) NOT NULL,
	                        [Criticality] [nvarchar](10) NOT NULL,
	                        [SourceFileName] [nvarchar](max) NULL,
                         CONSTRAINT [PK_SPOA_MAIN] PRIMARY KEY CLUSTERED 
                        (
	                        [EventID] ASC
                        )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                        ) ON [PRIMARY]
                        END;
                        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[SPOA_MAIN]') AND name = N'IX_SPOA_MAIN')
                        CREATE NONCLUSTERED INDEX [IX_SPOA_MAIN] ON [dbo].[SPOA_MAIN] 
                        (
	                        [_When] DESC
                        )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY];

                        SET ANSI_NULLS ON;
                        SET QUOTED_IDENTIFIER ON;
                        IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[SPOA_sysazo_suite_DelDays_THA]') AND type in (N'P', N'PC'))
                        BEGIN
                        EXEC dbo.sp_executesql @statement = N'CREATE PROCEDURE [dbo].[SPOA_sysazo_suite_DelDays_THA] (@CleanDays INT)
                                                                                                              AS BEGIN DELETE FROM SPOA_THA WHERE DATEDIFF(DAY,_When,GETDATE()) > @CleanDays END' 
                        END;


                        SET ANSI_NULLS ON;
                        SET QUOTED_IDENTIFIER ON;
                        IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[SPOA_sysazo_suite_DelDays_Dashboard]') AND type in (N'P', N'PC'))
                        BEGIN
                        EXEC dbo.sp_executesql @statement = N'CREATE PROCEDURE [dbo].[SPOA_sysazo_suite_DelDays_Dashboard] (@CleanDays INT)
                                                                                                              AS BEGIN DELETE FROM SPOA_DASHBOARD WHERE DATEDIFF(DAY,_When,GETDATE()) > @CleanDays END' 
                        END;";
            }
        }
        #endregion
    }
}
