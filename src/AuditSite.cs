#pragma warning disable CS0105 // Using the same namespace directive more than once
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Forms;
#pragma warning restore CS0105 // Using the same namespace directive more than once

namespace SPBGCS
{
    /// <summary>
    /// Holds the source domain's settings and logger; one instance runs an audit through
    /// AuditOffice365SharePoint and reports each posted batch and the final outcome via
    /// AuditComplete, which can therefore fire several times per run.
    /// </summary>
    public class AuditSite : IDisposable
    {
        /// <summary>
        /// Lowercase path suffixes of pages and master pages; in PostCollectedData a FileAccessed
        /// record whose lowercased ObjectId ends with any of these is discarded, e.g. an ObjectId
        /// ending in "/SitePages/Home.aspx" lowercases to a match and is skipped.
        /// </summary>
        private string[] m_strNoisyPageNames = new string[] {"/sitepages/home.aspx", "/gettingstarted.aspx", 
            "/_catalogs/masterpage/oslo.preview", "/_catalogs/masterpage/seattle.master", "/_catalogs/masterpage/oslo.master", 
            "/_catalogs/masterpage/seattle.preview", "/_catalogs/masterpage/minimal.master", "/_catalogs/masterpage/v4.master"
            , "/sitepages/how to use this library.aspx", "/editform.aspx", "/dispform.aspx", "/upload.aspx", "/newform.aspx", "/allitems.aspx"};
        private string m_strNoisyFolderNames
        {
            get
            {
                return "";
            }
        }
        /// <summary>
        /// Stores the domain settings and the logger used by every later step; nothing is fetched
        /// until AuditOffice365SharePoint is called.
        /// </summary>
        public AuditSite(SourceDomainInfo sourceDomainInfo, ErrorAndLog errorAndLog)
        {
            m_sourceDomainInfo = sourceDomainInfo;
            m_errorAndLog = errorAndLog;
        }
        /// <summary>
        /// The finalizer only delegates to Dispose, which drops the two references.
        /// </summary>
        ~AuditSite()
        {
            Dispose();
        }
        public delegate void AuditCompleteHandler(object sender, AuditFinishEventArgs e);
        /// <summary>
        /// Raised with the SourceDomainInfo as sender. AuditOffice365SharePoint and
        /// PostCollectedData invoke it directly, so a handler must be attached before an audit
        /// starts; a run raises it once per posted record group and once more at the end.
        /// </summary>
        public event AuditCompleteHandler AuditComplete;
        /// <summary>
        /// Exposes the same settings object the audit mutates: AuditOffice365SharePoint writes
        /// DataIsPartial into it and passes it as the event sender.
        /// </summary>
        public SourceDomainInfo SourceDomainInfo
        {
            get
            {
                return m_sourceDomainInfo;
            }

            set
            {
                m_sourceDomainInfo = value;
            }
        }
        /// <summary>
        /// Groups the pull from the management service: RetrieveContent fetches and pages,
        /// JsonPrettify splits blobs into records, and the nested classes supply the SQLite
        /// bookkeeping and the bearer token. m_errorAndLog must be set before RetrieveContent is
        /// called, since every step logs through it.
        /// </summary>
        public class CWebHook
        {
            /// <summary>
            /// Replaced on each RetrieveContent call, so every call acquires a fresh token for its
            /// own tenant and host.
            /// </summary>
            private OAuthMessageHandler messageHandler;

            //
            // PULL AUDIT LOG RECORDS FROM O365 MANAGEMENT SERVICE
            //
            public ErrorAndLog m_errorAndLog;
            /// <summary>
            /// Parses one downloaded blob as a JSON array of audit records and appends each new
            /// record's JSON text to objListAllRecords under its RecordType string; results reach
            /// the caller only through that dictionary, and the return value is always empty.
            /// Record ids are checked and recorded in objCSqlLiteHandler, so a record seen in an
            /// earlier run or an earlier blob is skipped.
            /// </summary>
            public string JsonPrettify(string json, ref Dictionary<string, List<string>> objListAllRecords, ref CSqlLiteHandler objCSqlLiteHandler)
            {
                try
                {
                    dynamic parsedJson = JsonConvert.DeserializeObject(json);
                    foreach (dynamic aItem in parsedJson)
                    {
                        try
                        {
                            // Each record id is marked processed before the UserType filter below,
                            // so records dropped by that filter are also never reconsidered on
                            // later runs.
                            string strRecordId = aItem.Id;
                            if (objCSqlLiteHandler.GetIfProcessed(strRecordId))
                                continue;
                            else
                                objCSqlLiteHandler.SetProcessedTrue(strRecordId);
                            string strUserType = aItem.UserType;
                            // Records whose UserType is "3" or "4" are left out of the result.
                            if (strUserType == "3" || strUserType == "4")
                                continue;

                            string strRecordType = aItem.RecordType;
                            // aItem is a Newtonsoft token, so ToString yields its JSON text;
                            // PostCollectedData later deserializes this text again.
                            string strRecord = aItem.ToString();

                            // Groups are created on first sight of a RecordType; e.g. records
                            // typed 6, 14, 6 give two keys, "6" with two entries and "14" with
                            // one. Both content types of a run add to the same dictionary.
                            if (!objListAllRecords.ContainsKey(strRecordType))
                            {
                                objListAllRecords.Add(strRecordType, new List<string>());
                            }

                            objListAllRecords[strRecordType].Add(strRecord);

                        }
                        catch(System.Exception ex)
                        {
                            // A malformed record is logged and skipped; the loop continues with
                            // the next one.
                            m_errorAndLog.WriteLog(LogType.Error, "SharePointAuditOffice365", "JsonPrettify", DateTime.Now, ex.Message, ex.StackTrace);
                        }

                    }
                }
                catch (System.Exception ex)
                {
                    // Reached when the whole blob fails to parse or cannot be enumerated; nothing
                    // further from it is added.
                    m_errorAndLog.WriteLog(LogType.Error, "SharePointAuditOffice365", "JsonPrettify", DateTime.Now, ex.Message, ex.StackTrace);
                }
                return "";
            }
            /// <summary>
            /// Downloads every not-yet-processed content blob for one content type and feeds it
            /// through JsonPrettify into objListAllRecords. Returns an empty string on success, or
            /// error text: exception text gathered from failed blobs, the reason phrase of a failed
            /// listing request, or the text of an exception that aborted the run. tenantId serves
            /// as the token authority suffix, the URL path segment, the PublisherIdentifier and the
            /// database file name prefix; strUrl is the API host without scheme.
            /// </summary>
            public string RetrieveContent(string tenantId, string clientId, string secret, string AuditType, ref Dictionary<string, List<string>> objListAllRecords, string strUrl, string strDomainName)
            {
                // Slashes are removed and whitespace trimmed because the value goes into a URL
                // path and a file name; e.g. " tenant/ " becomes " tenant " and then "tenant".
                tenantId = tenantId.Replace("/", "");
                tenantId = tenantId.Trim();
                m_errorAndLog.WriteErrorLogs(strDomainName, "in RetrieveContent 1 uuuu " + tenantId + "  ====  " + AuditType + "\n");
                string strError = "";
                // Opened before the try so CloseDatabase below runs on every path, including after
                // an exception; the file is named after tenant and content type, so each content
                // type keeps its own processed-id history.
                CSqlLiteHandler objCSqlLiteHandler = new CSqlLiteHandler(tenantId + AuditType + ".SPAUDIT", m_errorAndLog, strDomainName);
                m_errorAndLog.WriteErrorLogs(strDomainName, "in RetrieveContent 2\n");
                objCSqlLiteHandler.m_errorAndLog = m_errorAndLog;
                m_errorAndLog.WriteErrorLogs(strDomainName, "in RetrieveContent 3\n");
                string strFinalRes = "";
                try
                {
                    m_errorAndLog.WriteErrorLogs(strDomainName, "in RetrieveContent 4\n");
                    // Token acquisition happens inside this constructor and blocks; a sign-in
                    // failure throws here and lands in the outer catch, whose exception text
                    // becomes the return value.
                    messageHandler =
                        new OAuthMessageHandler(tenantId,
                                                 clientId,
                                                 secret,
                                                 new HttpClientHandler(),
                                                 strUrl);
                    m_errorAndLog.WriteErrorLogs(strDomainName, "in RetrieveContent 5\n");
                    using (HttpClient httpClient = new HttpClient(messageHandler))
                    {
                        // The base address uses the same host as the token resource, and the
                        // five-minute timeout applies to each request, including large blob
                        // downloads.
                        httpClient.BaseAddress = new Uri("https://" + strUrl);
                        httpClient.Timeout = new TimeSpan(0, 5, 0);
                        //
                        // we keep checking until we have no continuation Uri in the header...
                        //
                        string continueUrl = "";
                        // One iteration per page of the content listing; the loop repeats while
                        // the previous successful response carried a NextPageUri header.
                        do
                        {
                            continueUrl.Trim();
                            // Without a continuation URI the listing query is built from the host,
                            // tenant and content type, also passing the tenant id as
                            // PublisherIdentifier; later pages request the absolute URI taken from
                            // the NextPageUri header as is. Both block on .Result.
                            HttpResponseMessage response = null;
                            //
                            if (continueUrl == "")
                            {
                                //
                                // MANAGE_API -- manage.office.com -- API access point for office 365 management service
                                // TENANT_ID -- Tenant guid description
                                //
                                response = httpClient.GetAsync("https://" +
                                                                strUrl +
                                                                "/api/v1.0/" +
                                                                tenantId +
                                                                "/activity/feed/subscriptions/content?contentType=" + AuditType + "&PublisherIdentifier=" + tenantId,
                                                                HttpCompletionOption.ResponseContentRead).Result;
                            }
                            else
                            {
                                response = httpClient.GetAsync(continueUrl, HttpCompletionOption.ResponseContentRead).Result;
                            }
                            //
                            if (response.IsSuccessStatusCode)
                            {
                                var logDataStream = response.Content.ReadAsStreamAsync().Result;
                                var logDataReader = new StreamReader(logDataStream);

                                // The whole page body is read into memory before parsing.
                                var logDataContent = logDataReader.ReadToEnd();

                                // Reset first so the loop stops unless this page names a next
                                // page; only the first header value is used.
                                continueUrl = "";
                                IEnumerable<string> headerValues;
                                if (response.Headers.TryGetValues("NextPageUri", out headerValues))
                                {
                                    continueUrl = headerValues.First();
                                }

                                //
                                // we need to prettify the output...
                                //
                                Console.WriteLine("Processing completed");
                                // Collects (contentId, contentUri) pairs of blobs not found in the
                                // database, so blobs fully handled in an earlier run are skipped
                                // without being downloaded.
                                List<KeyValuePair<string,string>> lstNewBlobs = new List<KeyValuePair<string, string>>();
                                dynamic parsedJson = JsonConvert.DeserializeObject(logDataContent);
                                foreach (dynamic aItem in parsedJson)
                                {
                                    string contentUrl =aItem.contentUri;
                                    string contentId  =aItem.contentId;
                                    if(!objCSqlLiteHandler.GetIfProcessed(contentId))
                                    lstNewBlobs.Add(new KeyValuePair<string, string>(contentId,contentUrl));
                                }
                                // Each blob is fetched with the same authenticated client and
                                // marked processed only after JsonPrettify returns, so a blob
                                // whose download returns a non-success status stays unmarked and
                                // is requested again on a later run, without adding an error.
                                foreach (KeyValuePair<string,string> aItem in lstNewBlobs)
                                {
                                    try
                                    {
                                        var blobResponse = httpClient.GetAsync(aItem.Value);
                                        if (blobResponse.Result.IsSuccessStatusCode)
                                        {
                                            var blobContent = blobResponse.Result.Content.ReadAsStringAsync().Result;
                                            string strPrettified = JsonPrettify(blobContent, ref objListAllRecords, ref objCSqlLiteHandler);
                                            objCSqlLiteHandler.SetProcessedTrue(aItem.Key);
                                            strFinalRes += strPrettified;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A blob failure is logged and its text appended to
                                        // strError, so the run continues with the remaining blobs
                                        // and pages but still reports an error.
                                        m_errorAndLog.WriteLog(LogType.Error, "SharePointAuditOffice365", "RetrieveContent", DateTime.Now, ex.Message, ex.StackTrace);
                                        strError = strError + "\n" + ex.ToString();
                                    }
                                }
                            }
                            else
                            {
                                // A failed listing replaces any blob errors gathered so far with
                                // the reason phrase and stops paging; blobs of later pages are not
                                // fetched in this run.
                                strError = response.ReasonPhrase;
                                break;
                            }
                        } while (continueUrl != "");
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures of token acquisition, client setup, listing requests and
                    // page parsing; the full exception text becomes the return value.
                    m_errorAndLog.WriteErrorLogs(strDomainName, "in exception RetrieveContent " + ex.ToString());
                    m_errorAndLog.WriteLog(LogType.Error, "SharePointAuditOffice365", "RetrieveContent", DateTime.Now, ex.Message, ex.StackTrace);
                    strError = ex.ToString();
                }
                // Purges old ids and closes the connection on every exit path of the method.
                objCSqlLiteHandler.CloseDatabase();
                return strError;
            }

            /// <summary>
            /// Wraps one SQLite file holding the PROCESSED_RECORD table, which stores both blob
            /// contentIds and record Ids with their insert time. Every method catches and logs its
            /// own errors, so a database problem shows up as ids being reported as unprocessed
            /// rather than stopping the audit.
            /// </summary>
            public class CSqlLiteHandler
            {
                /// <summary>
                /// Stays non-null once the constructor assigns it, even when Open failed; commands
                /// on an unopened connection then throw and are logged by the method that ran them.
                /// </summary>
                private SQLiteConnection m_objSQLite;
                public ErrorAndLog m_errorAndLog;

                /// <summary>
                /// Deletes ids older than two days, then closes. The two steps have separate try
                /// blocks so the connection is closed even when the purge fails. E.g. a row
                /// inserted 49 hours before the call is deleted while one inserted 47 hours before
                /// stays, which bounds how long an id suppresses a duplicate.
                /// </summary>
                public void CloseDatabase()
                {
                    try
                    {
                        if (m_objSQLite != null)
                        {
                            SQLiteCommand objcmd = new SQLiteCommand("Delete from PROCESSED_RECORD where date_inserted<@date_inserted ", m_objSQLite);
                            objcmd.Parameters.AddWithValue("@date_inserted", DateTime.Now.AddDays(-2));
                            objcmd.ExecuteNonQuery();
                        }
                    }
                    catch(System.Exception ex)
                    {
                        m_errorAndLog.WriteLog(LogType.Error, "SharePointAuditOffice365", "CloseDatabase", DateTime.Now, ex.Message, ex.StackTrace);
                    }
                    try
                    {
                        if (m_objSQLite != null)
                        {
                            m_objSQLite.Close();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        m_errorAndLog.WriteLog(LogType.Error, "SharePointAuditOffice365", "CloseDatabase", DateTime.Now, ex.Message, ex.StackTrace);
                    }
                }
                /// <summary>
                /// Opens, creating if needed, the file strDBFileName in a ProcessedDb folder beside
                /// the executable, switches SQLite to faster writes and ensures the table and its
                /// two indexes exist. Each step has its own try, so later steps still run after an
                /// earlier one fails.
                /// </summary>
                public CSqlLiteHandler(string strDBFileName, ErrorAndLog errorAndLog, string strDomainName)
                {
                    m_errorAndLog = errorAndLog;
                    m_errorAndLog.WriteErrorLogs(strDomainName, "in CSqlLiteHandler strTanentId\r\n" + strDBFileName);
                    m_errorAndLog.WriteErrorLogs(strDomainName, "in CSqlLiteHandler 1\n");
                    // Derives the folder from the executable path: e.g. C:\App\Tool.exe is cut to
                    // C:\App, gets a separator to C:\App\, then becomes C:\App\ProcessedDb\, which
                    // is created when absent.
                    string strDBFilePath = Application.ExecutablePath;
                    int posOfLastSlash = strDBFilePath.LastIndexOf(Path.DirectorySeparatorChar);
                    strDBFilePath = strDBFilePath.Substring(0, posOfLastSlash);
                    if (strDBFilePath[strDBFilePath.Length - 1] != Path.DirectorySeparatorChar)
                    {
                        strDBFilePath += Path.DirectorySeparatorChar;
                    }
                    strDBFilePath += "ProcessedDb" + Path.DirectorySeparatorChar;
                    if (!Directory.Exists(strDBFilePath))
                    {
                        Directory.CreateDirectory(strDBFilePath);
                    }
                    m_errorAndLog.WriteErrorLogs(strDomainName, "in CSqlLiteHandler 2\n");
                    // The file name is the tenant id, the content type and ".SPAUDIT", as
                    // RetrieveContent builds it.
                    strDBFilePath += strDBFileName;
                    m_errorAndLog.WriteErrorLogs(strDomainName, "in CSqlLiteHandler strDBFilePath\r\n" + strDBFilePath);
                    m_errorAndLog.WriteErrorLogs(strDomainName, "in CSqlLiteHandler strTanentId\r\n" + strDBFileName);
                    // The two connection strings differ only by New=true when the file is absent;
                    // the path is quoted so spaces in it are allowed.
                    if (File.Exists(strDBFilePath))
                    {
                        m_objSQLite = new SQLiteConnection("Data Source=\"" + strDBFilePath + "\";Version=3;");

                    }
                    else
                    {
                        m_objSQLite = new SQLiteConnection("Data Source=\"" + strDBFilePath + "\";Version=3;New = true");
                    }
                    m_errorAndLog.WriteErrorLogs(strDomainName, "in CSqlLiteHandler 3\n");
                    try
                    {
                        m_objSQLite.Open();
                    }
                    catch(System.Exception ex)
                    {
                        m_errorAndLog.WriteLog(LogType.Error, "SharePointAuditOffice365", "CSqlLiteHandler", DateTime.Now, ex.Message, ex.StackTrace);
                    }

                    try
                    {
                        if (m_objSQLite != null)
                        {
                            // synchronous OFF and an in-memory journal trade durability for speed
                            // on the many single-row inserts; the table only suppresses duplicates
                            // and is purged after two days.
                            SQLiteCommand sqlite_cmd = new SQLiteCommand("PRAGMA synchronous = OFF", m_objSQLite);
                            sqlite_cmd.ExecuteNonQuery();
                            sqlite_cmd.CommandText = "PRAGMA journal_mode = MEMORY";
                            sqlite_cmd.ExecuteNonQuery();
                        }
                        
                    }
                    catch(System.Exception ex)
                    {
                        m_errorAndLog.WriteLog(LogType.Error, "SharePointAuditOffice365", "CSqlLiteHandler", DateTime.Now, ex.Message, ex.StackTrace);
                    }
                    try
                    {
                        if (m_objSQLite != null)
                        {
                            // The table has no key or uniqueness constraint; the index on
                            // date_inserted serves the purge in CloseDatabase and the one on
                            // m_record_ID serves GetIfProcessed.
                            SQLiteCommand sqlite_cmd = new SQLiteCommand("CREATE TABLE IF NOT EXISTS 'PROCESSED_RECORD' ( date_inserted datetime , m_record_ID TEXT )", m_objSQLite);
                            sqlite_cmd.ExecuteNonQuery();
                            sqlite_cmd.CommandText = "CREATE INDEX IF NOT EXISTS PROCESSED_RECORD_dt_idx ON PROCESSED_RECORD (date_inserted);CREATE INDEX IF NOT EXISTS PROCESSED_RECORD_record_ID_idx ON PROCESSED_RECORD (m_record_ID);";
                            sqlite_cmd.ExecuteNonQuery();
                        }
                        
                    }
                    catch(System.Exception ex)
                    {
                        m_errorAndLog.WriteLog(LogType.Error, "SharePointAuditOffice365", "CSqlLiteHandler", DateTime.Now, ex.Message, ex.StackTrace);
                    }
                }
                /// <summary>
                /// Returns true when any row holds strcontentId, false when none does or when the
                /// query fails. A null id is looked up as an empty string.
                /// </summary>
                public bool GetIfProcessed(string strcontentId)
                {
                    try
                    {
                        if (m_objSQLite != null)
                        {
                            SQLiteCommand objcmd = new SQLiteCommand("select date_inserted from PROCESSED_RECORD where m_record_ID = @m_record_ID LIMIT 1", m_objSQLite);
                            objcmd.Parameters.AddWithValue("@m_record_ID", strcontentId ?? "");
                            SQLiteDataReader objreader = objcmd.ExecuteReader();
                            if (objreader.HasRows)
                            {
                                while (objreader.Read())
                                {
                                    DateTime dt = objreader.GetDateTime(0);
                                    return true;
                                }
                            }
                        }
                    }
                    catch(System.Exception ex)
                    {
                        m_errorAndLog.WriteLog(LogType.Error, "SharePointAuditOffice365", "GetIfProcessed", DateTime.Now, ex.Message, ex.StackTrace);
                    }
                    return false;
                }
                /// <summary>
                /// Inserts a row stamped with the current local time; repeated calls for the same
                /// id add more rows, which GetIfProcessed still reads as a single yes.
                /// </summary>
                public void SetProcessedTrue(string strcontentId)
                {
                    try
                    {
                        if (m_objSQLite != null)
                        {
                            SQLiteCommand objcmd = new SQLiteCommand("INSERT INTO PROCESSED_RECORD (  date_inserted  , m_record_ID ) VALUES(@date_inserted, @m_record_ID)", m_objSQLite);
                            objcmd.Parameters.AddWithValue("@date_inserted", DateTime.Now);
                            objcmd.Parameters.AddWithValue("@m_record_ID", strcontentId);
                            objcmd.ExecuteNonQuery();
                        }
                    }
                    catch(System.Exception ex)
                    {
                        m_errorAndLog.WriteLog(LogType.Error, "SharePointAuditOffice365", "SetProcessedTrue", DateTime.Now, ex.Message, ex.StackTrace);
                    }
                }
            }


            //
            // OAuthMessageHandler is responsible for retrieving OAuth token and
            // attaching to HTTP headers for every request that is issued
            //
            public class OAuthMessageHandler : DelegatingHandler
            {
                /// <summary>
                /// Holds the bearer header built once in the constructor and reused on every
                /// request this handler sends; the token is not renewed during the handler's
                /// lifetime.
                /// </summary>
                private AuthenticationHeaderValue authHeader;

                public OAuthMessageHandler(string tenantId,
                                            string clientId,
                                            string secret,
                                            HttpMessageHandler innerHandler,
                                            string strUrl)
                    : base(innerHandler)
                {
                    //
                    // initialize the oauth2 request context
                    //
                    AuthenticationContext authenticationContext =
                            new AuthenticationContext("https://login.windows.net/" +
                            tenantId,
                            false);

                    ClientCredential clientCred =
                        new ClientCredential(clientId, secret);
                    //
                    // Retrieve the token
                    //
                    AuthenticationResult authenticationResult = null;
                    // The async ADAL call runs on a thread-pool thread and the constructor waits
                    // on it, so the handler is ready when construction returns; a failure surfaces
                    // from Wait as an AggregateException.
                    Task t1 = Task.Run(async () =>
                    {
                        authenticationResult = await authenticationContext.AcquireTokenAsync("https://" + strUrl, clientCred);
                    });
                    t1.Wait();
                    //
                    string token = authenticationResult.AccessToken;

                    //
                    // establish a default authentication header for all future requests
                    //
                    authHeader = new AuthenticationHeaderValue("Bearer", token);
                }

                /// <summary>
                /// Overwrites any Authorization header on each outgoing request, including the
                /// NextPageUri and blob requests, with the stored bearer value before passing it
                /// on.
                /// </summary>
                protected override Task<HttpResponseMessage>
                    SendAsync(HttpRequestMessage request,
                    System.Threading.CancellationToken cancellationToken)
                {
                    //
                    // attach the oauth2 token to the authorization headers
                    //
                    request.Headers.Authorization = authHeader;

                    return base.SendAsync(request, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Backing state shared by every method; Dispose sets both to null, after which an audit
        /// can no longer run.
        /// </summary>
        private SourceDomainInfo m_sourceDomainInfo { get; set; }
        private ErrorAndLog m_errorAndLog { get; set; }

        /// <summary>
        /// Runs one audit: pulls Audit.SharePoint and DLP.All content into one dictionary, posts
        /// the record groups keyed "14", "6", "4" and "11" in that order, writes a status line
        /// through WriteLogToRegistry and raises AuditComplete for the outcome. Records whose
        /// RecordType is not one of those four keys are collected but not posted.
        /// </summary>
        public void AuditOffice365SharePoint()
        {
            AuditFinishEventArgs objAuditFinishEventArgs = new AuditFinishEventArgs();
            List<AuditData> auditDataList = new List<AuditData>();
            try
            {
                Dictionary<string, List<string>> objListAllRecords = new Dictionary<string, List<string>>();
                   CWebHook objCWebHook = new CWebHook();
                objCWebHook.m_errorAndLog = m_errorAndLog;
                if(objCWebHook == null)
                {
                    m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "null webhook RetrieveContent 1");
                }
                m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "before RetrieveContent 1.0  " + m_sourceDomainInfo.TenantURL);
                string strErrors = "";
                try
                {
                    // The first call has its own catch so a throw from it does not skip the
                    // DLP.All pull; the second call relies on the outer catch.
                    strErrors = objCWebHook.RetrieveContent(m_sourceDomainInfo.TenantURL, m_sourceDomainInfo.ClientID, m_sourceDomainInfo.SecretValue, "Audit.SharePoint", ref objListAllRecords, m_sourceDomainInfo.ManagementApiHost, m_sourceDomainInfo.DomainName);
                }
                catch(System.Exception ex)
                {
                    m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "exception RetrieveContent 1 " + ex.Message + ex.StackTrace + ex.ToString());
                }
                m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "after RetrieveContent " + auditDataList.ToString() + "Exception : " + strErrors);
                // DLP.All records land in the same dictionary, so whether any are posted depends
                // only on their RecordType matching one of the four keys below.
                string strErrors2 = objCWebHook.RetrieveContent(m_sourceDomainInfo.TenantURL, m_sourceDomainInfo.ClientID, m_sourceDomainInfo.SecretValue, "DLP.All", ref  objListAllRecords, m_sourceDomainInfo.ManagementApiHost, m_sourceDomainInfo.DomainName);
                // Merges the two error texts, dropping an exact duplicate; e.g. "Unauthorized"
                // from both calls yields one entry, while "Unauthorized" and "Forbidden" are
                // joined by a newline. When only the second call failed, the join makes its text
                // the value of strErrors.
                List<string> strErrorsList = new List<string>();
                if (strErrors != "")
                    strErrorsList.Add(strErrors);
                if (strErrors2 != "" && !strErrorsList.Contains(strErrors2))
                    strErrorsList.Add(strErrors2);
                if (strErrorsList.Count > 0)
                    strErrors = string.Join(Environment.NewLine,strErrorsList.ToArray());
                // isPartial records whether any group was posted; it decides below whether a
                // failure still ends with the normal closing event. Each posted group sets
                // DataIsPartial first so it is true while subscribers handle that batch.
                bool isPartial = false;
                if (objListAllRecords.ContainsKey("14"))
                {
                    isPartial = true;
                    m_sourceDomainInfo.DataIsPartial = true;
                    PostCollectedData(objListAllRecords["14"], true);
                }
                if (objListAllRecords.ContainsKey("6"))
                {
                    isPartial = true;
                    m_sourceDomainInfo.DataIsPartial = true;
                    PostCollectedData(objListAllRecords["6"], true);
                }
                if (objListAllRecords.ContainsKey("4"))
                {
                    isPartial = true;
                    m_sourceDomainInfo.DataIsPartial = true;
                    PostCollectedData(objListAllRecords["4"], true);
                }
                if (objListAllRecords.ContainsKey("11"))
                {
                    isPartial = true;
                    m_sourceDomainInfo.DataIsPartial = true;
                    PostCollectedData(objListAllRecords["11"], true);
                }
                if (string.IsNullOrEmpty(strErrors))
                {
                    // The status text uses an invariant yyyy/MM/dd date and the current culture's
                    // long time format.
                    string strStatus = "Connection successful on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                    m_errorAndLog.WriteLogToRegistry("AG_COMM", m_sourceDomainInfo.DomainName, "AG_COMM", strStatus);
                }
                else
                {
                    // The full merged error text goes to a separate error log, while the status
                    // keeps only its first line.
                    ErrorAndLog objErrorAndLog = new ErrorAndLog();
                    objErrorAndLog.WriteSPErrorLog("AuditOffice365SharePoint Conection Failed -> " + strErrors);
                    // E.g. a merged text "Unauthorized", newline, "Forbidden" is cut to
                    // "Unauthorized".
                    strErrors = System.Text.RegularExpressions.Regex.Split(strErrors, Environment.NewLine).FirstOrDefault();
                    string strStatus = "Connection failed on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString() + ".Reason : Make sure you are connected to the internet and the credentials provided are valid for a global administrator account. : " + strErrors;
                    m_errorAndLog.WriteLogToRegistry("AG_COMM", m_sourceDomainInfo.DomainName, "AG_COMM", strStatus);
                    // Without posted data the failure is final: the event reports Success false
                    // with the status text and the method returns. With posted data it falls
                    // through to the same closing event as a success, with DataIsPartial reset.
                    if (!isPartial)
                    {
                        objAuditFinishEventArgs.IsPartial = false;
                        objAuditFinishEventArgs.Success = false;
                        objAuditFinishEventArgs.ErrorString = strStatus;
                        AuditComplete(m_sourceDomainInfo, objAuditFinishEventArgs);
                        return;
                    }
                }
                // DataIsPartial is cleared before the closing event, so it is false there, unlike
                // during the batch events; the args raised here carry no data list set by this
                // method.
                m_sourceDomainInfo.DataIsPartial = false;
                AuditComplete(m_sourceDomainInfo, objAuditFinishEventArgs);
                GC.Collect();
                GC.Collect();
            }
            catch (Exception ex)
            {
                // Any exception escaping the steps above, including one from the DLP.All pull,
                // ends with a failure event carrying a fixed reason text; the exception message
                // goes only to the logs.
                ErrorAndLog objErrorAndLog = new ErrorAndLog();
                objErrorAndLog.WriteSPErrorLog("AuditOffice365SharePoint -> 1 Conection Failed -> " + ex.Message);
                m_errorAndLog.WriteLog(LogType.Error, "SharePointAuditOffice365", "AuditOffice365SharePoint", DateTime.Now, ex.Message, ex.StackTrace);

                string strErrors = "Make sure you are connected to the internet and the credentials provided are valid for a global administrator account.";
                string strStatus = "Connection failed on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString() + ".Reason : " + strErrors;
                objAuditFinishEventArgs.Success = false;
                objAuditFinishEventArgs.ErrorString = strStatus;
                m_sourceDomainInfo.DataIsPartial = false;
                AuditComplete(m_sourceDomainInfo, objAuditFinishEventArgs);
            }
        }

        /// <summary>
        /// Turns one group of raw record JSON texts into AuditData objects, keeps those that
        /// survive noise filtering, ModifyObjectType and FilterAuditData, and raises AuditComplete
        /// once with Success true, the given isPartial flag and the kept list, which may be empty.
        /// Any exception, including one thrown by an event handler, is swallowed.
        /// </summary>
        private void PostCollectedData(List<string> recordsCollected, bool isPartial)
        {
            try
            {
                List<AuditData> objListAuditRecords = new List<AuditData>();
                foreach (string aData in recordsCollected)
                {
                    AuditData objAuditData = new AuditData();
                    try
                    {
                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                        // Each record is deserialized on its own, so one bad record becomes null
                        // in the catch below and is dropped without affecting the rest.
                        objAuditData = serializer.Deserialize<AuditData>(aData);
                        // Noise filter: records whose Operation starts with PageViewed or
                        // FileAccessed, equals FileModifiedExtended, or whose ItemType is Invalid
                        // are dropped, except an Operation of exactly FileAccessed, which is kept
                        // unless its ObjectId is a noisy page or a profile picture. A null
                        // Operation reaches the StartsWith call on the right side, throws, and the
                        // record is dropped in the catch.
                        if (objAuditData.Operation != null && (objAuditData.Operation.StartsWith("PageViewed") || objAuditData.ItemType == "Invalid") ||
                            (objAuditData.Operation.StartsWith("FileAccessed") || objAuditData.Operation == "FileModifiedExtended"))
                        {
                            if (objAuditData.Operation == "FileAccessed")
                            {
                                string strObjectId = objAuditData.ObjectId;
                                bool isNoisyPage = false;
                                foreach (string strNoisyName in m_strNoisyPageNames)
                                {
                                    if (strObjectId.ToLower().EndsWith(strNoisyName))
                                    {
                                        isNoisyPage = true;
                                        break;
                                    }
                                }
                                if (isNoisyPage)
                                    continue;
                                else
                                {
                                    // Profile pictures are recognised by this lowercase path
                                    // fragment on a personal-site host; such accesses are dropped
                                    // as well.
                                    if (strObjectId.ToLower().Contains("-my.sharepoint.com/user photos/profile pictures/"))
                                        continue;
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }

                        //
                        // modify item type
                        //
                        try
                        {
                            // A throw inside ModifyObjectType is ignored; the record continues
                            // with whatever fields were changed before the throw.
                            ModifyObjectType(ref objAuditData, this.SourceDomainInfo.DomainName);
                        }
                        catch
                        {
                        }

                        if (FilterAuditData(objAuditData))
                        {
                            objAuditData.DomainName = this.SourceDomainInfo.DomainName;
                            // CreationTime is converted to local time only for records that passed
                            // the selection rules.
                            objAuditData.CreationTime = objAuditData.CreationTime.ToLocalTime();
                            // A record with an empty ObjectId, or whose SourceFileName still
                            // equals its ObjectId after renaming, ends up discarded, so records
                            // for which ModifyObjectType found no shorter name than the ObjectId
                            // itself are not reported.
                            if (string.IsNullOrEmpty(objAuditData.ObjectId))
                            {
                                objAuditData = null;
                            }
                            if (objAuditData.SourceFileName == objAuditData.ObjectId)
                                objAuditData = null;
                        }
                        else
                        {
                            objAuditData = null;
                        }
                    }
                    catch
                    {
                        objAuditData = null;
                    }
                    if (objAuditData != null)
                        objListAuditRecords.Add(objAuditData);
                }
                AuditFinishEventArgs objAuditFinishEventArgs = new AuditFinishEventArgs();
                objAuditFinishEventArgs.IsPartial = isPartial;
                objAuditFinishEventArgs.Success = true;
                objAuditFinishEventArgs.AuditDataList = objListAuditRecords;
                AuditComplete(m_sourceDomainInfo, objAuditFinishEventArgs);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Gives each record a display name in SourceFileName and may rewrite ItemType and
        /// ObjectId. Rules run in sequence: tenant-setting operations return early; otherwise at
        /// most one category branch chosen by Operation text or ItemType runs, then the sharing
        /// rules, then the ObjectId fallback.
        /// </summary>
        private void ModifyObjectType(ref AuditData auditData, string domainName)
        {
            // These tenant-wide settings operations become Tenant items named by
            // GetTenantItemName, with the domain name as ObjectId; returning here skips every
            // later rule, including the SourceFileName fallback.
            if (auditData.Operation == ("PreviewModeEnabledSet") ||
                auditData.Operation == ("NewSubsiteInModernSetting") ||
                auditData.Operation == ("SPListNextUXSettings") ||
                auditData.Operation == ("ODBNextUXSettings") ||
                auditData.Operation == ("GroupSettingChanged") ||
                auditData.Operation == ("IRMEnabledSet") ||
                auditData.Operation == ("AzureStreamingEnabledSet") ||
                auditData.Operation == ("TeamSiteSyncButtonModeChanged") ||
                auditData.Operation == ("OfficeOnDemandSet"))
            {
                auditData.SourceFileName = GetTenantItemName(auditData);
                auditData.ObjectId = domainName;
                auditData.ItemType = "Tenant";
                return;
            }
            // Other records already typed Tenant get the same naming but continue through the
            // rules below, which can still change them.
            if (auditData.ItemType == "Tenant")
            {
                auditData.SourceFileName = GetTenantItemName(auditData);
                auditData.ObjectId = domainName;
            }
            // For broken sharing inheritance the relative URL replaces any other name.
            if (auditData.Operation == ("SharingInheritanceBroken"))
            {
                if (auditData.SourceFileName != auditData.SourceRelativeUrl)
                {
                    auditData.SourceFileName = auditData.SourceRelativeUrl;
                }
            }
            // Operation substrings are matched case-insensitively and in this order, so an
            // Operation containing both "group" and "link" is treated as Group.
            if (auditData.Operation.IndexOf("group", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                auditData.ItemType = "Group";
                // When modified properties are present, the first one's new value is taken as the
                // group name.
                if (auditData.ModifiedProperties != null)
                {
                    auditData.SourceFileName = auditData.ModifiedProperties[0].NewValue.ToString();
                }
                else
                {
                    // Otherwise the name is the text between the first '>' and the following '<'
                    // of EventData; e.g. "<Group>Members</Group>" gives "Members".
                    string strGroupName = auditData.EventData;
                    strGroupName = strGroupName.Substring(strGroupName.IndexOf(">") + 1);
                    strGroupName = strGroupName.Substring(0, strGroupName.IndexOf("<"));
                    auditData.SourceFileName = strGroupName;
                }
            }
            else if (auditData.Operation.IndexOf("accessrequest", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                auditData.ItemType = "Sharing and Access";
                auditData.SourceFileName = auditData.ObjectId;
            }
            else if (auditData.Operation.IndexOf("link", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Link items without a name take the last path segment of ObjectId, e.g.
                // ".../Docs/Report.docx" gives "Report.docx"; an ObjectId without '/' is used
                // whole.
                auditData.ItemType = "Link";
                if (string.IsNullOrEmpty(auditData.SourceFileName))
                {
                    string objectId = auditData.ObjectId;
                    if (objectId.Contains("/"))
                    {
                        objectId = objectId.Substring(objectId.LastIndexOf("/") + 1);
                    }
                    auditData.SourceFileName = objectId;
                }
            }
            else if (auditData.ObjectId != null && auditData.ObjectId.EndsWith("_.000") && auditData.ObjectId.Contains("Lists/"))
            {
                // List items are recognised by an ObjectId under a Lists/ path ending in _.000;
                // e.g. ".../Lists/Tasks/3_.000" is named "3_.000" unless a name was already set.
                auditData.ItemType = "List Item";
                if (string.IsNullOrEmpty(auditData.SourceFileName))
                {
                    string objectId = auditData.ObjectId;
                    objectId = objectId.Substring(objectId.LastIndexOf("/") + 1);
                    auditData.SourceFileName = objectId;
                }
            }
            else if (auditData.ItemType == "List")
            {
                string strobjectId = auditData.ObjectId;
                string strSearch = "/Lists/";
                // The name follows "/Lists/"; a list outside that folder is named by its last
                // URL segment.
                int nListsIndex = strobjectId.LastIndexOf(strSearch);
                // E.g. ".../Lists/Tasks" gives "Tasks" and ".../Lists/Tasks/View" gives
                // "Tasks/View"; a path without /Lists/ such as ".../Calendar" gives "Calendar".
                strobjectId = nListsIndex >= 0 ? strobjectId.Substring(nListsIndex + strSearch.Length) : strobjectId.Substring(strobjectId.LastIndexOf("/") + 1);
                auditData.SourceFileName = strobjectId;

            }
            else if (auditData.ItemType == "Web" || auditData.ItemType == "Site")
            {
                // Web and Site records are reclassified by what follows the teams, sites or
                // personal marker: text still containing '/' means Site, otherwise Site
                // Collection, and the remainder with trailing '|' removed and URL-decoded is the
                // name. E.g. "...sharepoint.com/sites/HR" gives Site Collection "HR", and
                // "...sharepoint.com/sites/HR/Payroll" gives Site "HR/Payroll".
                string strobjectId = auditData.ObjectId;
                string strSearch = ".sharepoint.com/teams/";
                string strSearch2 = ".sharepoint.com/sites/";
                string strSearch3 = "-my.sharepoint.com/personal/";
                if (strobjectId.IndexOf(strSearch, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    strobjectId = strobjectId.Substring(strobjectId.IndexOf(strSearch, StringComparison.OrdinalIgnoreCase) + strSearch.Length);
                    if (strobjectId.Contains("/"))
                    {
                        auditData.ItemType = "Site";
                    }
                    else
                    {
                        auditData.ItemType = "Site Collection";
                    }
                    auditData.SourceFileName = HttpUtility.UrlDecode(strobjectId.TrimEnd('|'));
                }
                else if (strobjectId.IndexOf(".sharepoint.com/sites/", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    strobjectId = strobjectId.Substring(strobjectId.IndexOf(strSearch2, StringComparison.OrdinalIgnoreCase) + strSearch2.Length);
                    if (strobjectId.Contains("/"))
                    {
                        auditData.ItemType = "Site";
                    }
                    else
                    {
                        auditData.ItemType = "Site Collection";
                    }
                    auditData.SourceFileName = HttpUtility.UrlDecode(strobjectId.TrimEnd('|'));
                }
                else if (strobjectId.IndexOf(strSearch3, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    strobjectId = strobjectId.Substring(strobjectId.IndexOf(strSearch3, StringComparison.OrdinalIgnoreCase) + strSearch3.Length);
                    if (strobjectId.Contains("/"))
                    {
                        auditData.ItemType = "Site";
                    }
                    else
                    {
                        auditData.ItemType = "Site Collection";
                    }
                    auditData.SourceFileName = HttpUtility.UrlDecode(strobjectId.TrimEnd('|'));
                }
                else if (auditData.ItemType == "Site")
                {
                    auditData.ItemType = "Site Collection";
                    auditData.SourceFileName = HttpUtility.UrlDecode(auditData.ObjectId.TrimEnd('|'));
                }
                else if (strobjectId.EndsWith(".sharepoint.com", StringComparison.OrdinalIgnoreCase))
                {
                    auditData.ItemType = "Site Collection";
                    auditData.SourceFileName = HttpUtility.UrlDecode(auditData.ObjectId.TrimEnd('|'));
                }
            }
            else if (auditData.ItemType == "DocumentLibrary")
            {
                // The name is the URL-decoded last segment after a trailing slash is removed, e.g.
                // ".../Shared%20Documents/" gives "Shared Documents".
                string objectId = auditData.ObjectId.TrimEnd('/');
                objectId = objectId.Substring(objectId.LastIndexOf("/") + 1);
                auditData.SourceFileName = HttpUtility.UrlDecode(objectId);
            }
            else if (auditData.ItemType == "ContentType")
            {
                // Content types are named the same way as document libraries.
                string objectId = auditData.ObjectId.TrimEnd('/');
                objectId = objectId.Substring(objectId.LastIndexOf("/") + 1);
                auditData.SourceFileName = HttpUtility.UrlDecode(objectId);
            }
            // For SharingSet, CustomEvent is the first element of EventData rendered as name :
            // value; e.g. "<Permission>Edit</Permission>" becomes "<Permission : Edit</Permission
            // : ", loses the leading '<' and is cut at the next '<', giving "Permission : Edit".
            if (auditData.Operation == ("SharingSet"))
            {
                if (auditData.Operation == ("SharingSet"))
                {
                    string eventData = auditData.EventData;
                    eventData = eventData.Replace(">", " : ");
                    eventData = eventData.TrimStart('<');
                    eventData = eventData.Substring(0, eventData.IndexOf('<'));
                    auditData.CustomEvent = eventData;
                }
            }
            // Sharing changes are named by the last path segment of ObjectId, overriding any name
            // set above.
            if (auditData.Operation == ("SharingSet") || auditData.Operation == ("SharingRevoked"))
            {
                string strobjectId = auditData.ObjectId;
                strobjectId = strobjectId.Substring(strobjectId.LastIndexOf("/") + 1);
                auditData.SourceFileName = strobjectId;
            }

            // Fallback: an item still unnamed takes its full ObjectId, and a Folder keeps only the
            // last segment. Because PostCollectedData drops records whose name equals the
            // ObjectId, this fallback only keeps folders whose ObjectId contains a path.
            if (string.IsNullOrEmpty(auditData.SourceFileName))
            {
                auditData.SourceFileName = auditData.ObjectId;
                if (auditData.ItemType == "Folder" && auditData.SourceFileName.Contains("/"))
                {
                    auditData.SourceFileName = auditData.SourceFileName.Substring(auditData.SourceFileName.LastIndexOf("/") + 1);
                }
            }
        }
        /// <summary>
        /// Determines the display name for a tenant-level audit record.
        /// </summary>
        string GetTenantItemName(AuditData objAuditData)
        {
            // The first matching lowercase fragment decides the name; an Operation matching none
            // yields an empty string, and a null Operation is caught and also yields an empty
            // string.
            string result = string.Empty;
            try
            {
                if (objAuditData.Operation.ToLower().Contains("sharingpolicy"))
                    result = "Sharing Policy";
                else if (objAuditData.Operation.ToLower().Contains("termstore"))
                    result = "Term Store";
                else if (objAuditData.Operation.ToLower().Contains("networkaccesspolicy"))
                    result = "Network Access Policy";
                else if (objAuditData.Operation.ToLower().Contains("deviceaccesspolicy"))
                    result = "Device Access Policy";
                else if (objAuditData.Operation.ToLower().Contains("previewmodeenabledset"))
                    result = "Preview Features";
                else if (objAuditData.Operation.ToLower().Contains("irmenabledset"))
                    result = "Information Rights Management (IRM)";
                else if (objAuditData.Operation.ToLower().Contains("groupsettingchanged"))
                    result = "Group Setting";
                else if (objAuditData.Operation.ToLower().Contains("odbnextuxsettings"))
                    result = "OneDrive for Business experience";
                else if (objAuditData.Operation.ToLower().Contains("splistnextuxsettings"))
                    result = "SharePoint Lists and Libraries experience";
                else if (objAuditData.Operation.ToLower().Contains("azurestreamingenabledset"))
                    result = "Streaming Video Service";
                else if (objAuditData.Operation.ToLower().Contains("teamsitesyncbuttonmodechanged"))
                    result = "Sync Client for SharePoint";
                else if (objAuditData.Operation.ToLower().Contains("newsubsiteinmodernsetting"))
                    result = "Subsite Creation";
                else if (objAuditData.Operation.ToLower().Contains("officeondemandset"))
                    result = "Office On Demand";
            }
            catch
            {
            }
            return result;
        }
        /// <summary>
        /// Applies the domain's object and operation selection. The object rule All skips the
        /// ItemType check; the other two rules both require ItemType, with File read as Document,
        /// to be in ObjectsToAudit. For operations, All passes everything and the other two rules
        /// both require SplitCamelCase of GetOperationName's result to be in OperationsToAudit.
        /// E.g. with both rules SelectedOnly, a File record with Operation FileDeleted passes when
        /// ObjectsToAudit lists Document and OperationsToAudit holds SplitCamelCase of "Deleted".
        /// </summary>
        private bool FilterAuditData(AuditData objAuditData)
        {
            string currentOperation = GetOperationName(objAuditData.Operation);
            bool isDataForReporting = false;
            try
            {
                switch (m_sourceDomainInfo.ObjectToAuditSelectionRule)
                {
                    case AuditSelectionRule.All:
                        switch (m_sourceDomainInfo.OperationsToAuditSelectionRule)
                        {
                            case AuditSelectionRule.All:
                                {
                                    isDataForReporting = true;
                                    break;
                                }
                            case AuditSelectionRule.AllButExcludingSelected:
                            case AuditSelectionRule.SelectedOnly:
                                {
                                    if (m_sourceDomainInfo.OperationsToAudit.Contains(Common.SplitCamelCase(currentOperation)))
                                    {
                                        isDataForReporting = true;
                                    }
                                    break;
                                }

                        }
                        break;
                    case AuditSelectionRule.AllButExcludingSelected:
                        {
                            string selectedObject = objAuditData.ItemType;
                            if (selectedObject == "File")
                            {
                                selectedObject = "Document";
                            }
                            if (m_sourceDomainInfo.ObjectsToAudit.Contains(selectedObject))
                            {
                                switch (m_sourceDomainInfo.OperationsToAuditSelectionRule)
                                {
                                    case AuditSelectionRule.All:
                                        {
                                            isDataForReporting = true;
                                            break;
                                        }
                                    case AuditSelectionRule.AllButExcludingSelected:
                                    case AuditSelectionRule.SelectedOnly:
                                        {
                                            if (m_sourceDomainInfo.OperationsToAudit.Contains(Common.SplitCamelCase(currentOperation)))
                                            {
                                                isDataForReporting = true;
                                            }
                                            break;
                                        }
                                }
                            }
                            break;
                        }
                    case AuditSelectionRule.SelectedOnly:
                        {
                            string selectedObject = objAuditData.ItemType;
                            if (selectedObject == "File")
                            {
                                selectedObject = "Document";
                            }
                            if (m_sourceDomainInfo.ObjectsToAudit.Contains(selectedObject))
                            {
                                switch (m_sourceDomainInfo.OperationsToAuditSelectionRule)
                                {
                                    case AuditSelectionRule.All:
                                        {
                                            isDataForReporting = true;
                                            break;
                                        }
                                    case AuditSelectionRule.AllButExcludingSelected:
                                    case AuditSelectionRule.SelectedOnly:
                                        {
                                            if (m_sourceDomainInfo.OperationsToAudit.Contains(Common.SplitCamelCase(currentOperation)))
                                            {
                                                isDataForReporting = true;
                                            }
                                            break;
                                        }
                                }
                            }
                            break;
                        }
                }
                return isDataForReporting;
            }
            catch (Exception ex)
            {
                // On an exception the failure is logged and false is returned, so the record is
                // dropped.
                m_errorAndLog.WriteLog(LogType.Error, "AuditSite", "FilterAuditData", DateTime.Now, ex.Message, ex.StackTrace);
            }
            return isDataForReporting;
        }
        /// <summary>
        /// Maps a raw Operation to the display name the operation selection compares against;
        /// several raw names share one name, e.g. FileRecycled and FolderDeleted both give
        /// "Deleted", and SiteCollectionCreated gives the same "Created" as FolderCreated. Unlisted
        /// operations fall to Common.SplitCamelCase of the raw name.
        /// </summary>
        private string GetOperationName(string operationName)
        {
            string currentOperation = null;
            switch (operationName)
            {
                case "FileCheckedIn":
                    {
                        currentOperation = "Checked In";
                        break;
                    }
                case "FileCheckedOut":
                    {
                        currentOperation = "Checked Out";
                        break;
                    }
                case "FileCheckOutDiscarded":
                    {
                        currentOperation = "Check Out Discarded";
                        break;
                    }
                case "FileCopied":
                case "FolderCopied":
                    {
                        currentOperation = "Copied";
                        break;
                    }
                case "FileDeleted":
                case "FileDeletedFirstStageRecycleBin":
                case "FileDeletedSecondStageRecycleBin":
                case "FolderDeleted":
                case "FolderRecycled":
                case "FileRecycled":
                    {
                        currentOperation = "Deleted";
                        break;
                    }
                case "FileDownloaded":
                    {
                        currentOperation = "Downloaded";
                        break;
                    }
                case "FileAccessed":
                    {
                        currentOperation = "Accessed";
                        break;
                    }
                case "FileFetched":
                case "FileViewed":
                    {
                        currentOperation = "Viewed";
                        break;
                    }

                case "FolderModified":
                case "FileModified":
                    {
                        currentOperation = "Updated";
                        break;
                    }
                case "FolderCreated":
                    {
                        currentOperation = "Created";
                        break;
                    }
                case "FileMoved":
                case "FolderMoved":
                    {
                        currentOperation = "Moved";
                        break;
                    }
                case "FolderRenamed":
                case "FileRenamed":
                    {
                        currentOperation = "Renamed";
                        break;
                    }
                case "FolderRestored":
                case "FileRestored":
                    {
                        currentOperation = "Restored";
                        break;
                    }
                case "FileUploaded":
                    {
                        currentOperation = "Uploaded";
                        break;
                    }
                case "SharingRevoked":
                    {
                        currentOperation = "Permissions Revoked";
                        break;
                    }
                case "SharingSet":
                    {
                        currentOperation = "Permissions Granted";
                        break;
                    }
                // The shared-link operations and AccessInvitationUpdated are reported under
                // anonymous-link names, and the two invitation outcomes under access-request
                // names.
                case "SharedLinkCreated":
                    {
                        currentOperation = "Anonymous Link Created";
                        break;
                    }
                case "SharedLinkRemoved":
                    {
                        currentOperation = "Anonymous Link Removed";
                        break;
                    }
                case "SharedLinkDisabled":
                    {
                        currentOperation = "Anonymous Link Disabled";
                        break;
                    }
                case "AccessInvitationUpdated":
                    {
                        currentOperation = "Anonymous Link Updated";
                        break;
                    }
                case "SharingInvitationAccepted":
                    {
                        currentOperation = "Access Request Accepted";
                        break;
                    }
                case "AccessInvitationExpired":
                    {
                        currentOperation = "Access Request Expired";
                        break;
                    }
                case "ManagedSyncClientAllowed":
                    {
                        currentOperation = "Allowed Computer To Sync Files";
                        break;
                    }
                case "UnmanagedSyncClientBlocked":
                    {
                        currentOperation = "Blocked Computer To Sync Files";
                        break;
                    }
                case "FileSyncDownloadedFull":
                    {
                        currentOperation = "Downloaded Files To Computer";
                        break;
                    }
                case "SyncGetChanges":
                    {
                        currentOperation = "Downloaded File Changes To Computer";
                        break;
                    }
                case "FileSyncUploadedFull":
                    {
                        currentOperation = "Uploaded Files To Document Library";
                        break;
                    }
                case "FileSyncDownloadedPartial":
                    {
                        currentOperation = "Downloaded Files To Computer Partially";
                        break;
                    }
                case "FileSyncUploadedPartial":
                    {
                        currentOperation = "Uploaded Files To Document Library Partially";
                        break;
                    }
                case "GroupAdded":
                    {
                        currentOperation = "Group Created";
                        break;
                    }
                case "SiteCollectionAdminAdded":
                    {
                        currentOperation = "Admin Added";
                        break;
                    }
                case "SiteCollectionCreated":
                    {
                        currentOperation = "Created";
                        break;
                    }
                case "SiteCollectionAdminRemoved":
                    {
                        currentOperation = "Admin Removed";
                        break;
                    }
                case "AddedToGroup":
                case "UserAddedToGroup":
                    {
                        currentOperation = "Members Added";
                        break;
                    }
                case "RemovedFromGroup":
                case "UserRemovedFromGroup":
                    {
                        currentOperation = "Members Removed";
                        break;
                    }
                case "eDiscoveryHoldApplied":
                    {
                        currentOperation = "eDiscovery Hold Applied";
                        break;
                    }
                case "eDiscoveryHoldRemoved":
                    {
                        currentOperation = "eDiscovery Hold Removed";
                        break;
                    }
                case "AllowGroupCreationSet":
                    {
                        currentOperation = "Permission Modified";
                        break;
                    }
                default:
                    {
                        currentOperation = Common.SplitCamelCase(operationName);
                        break;
                    }
            }
            return currentOperation;
        }
        /// <summary>
        /// Drops the domain settings and logger and forces a collection; the finalizer runs this
        /// too, and any method using the two fields afterwards finds them null.
        /// </summary>
        public void Dispose()
        {
            m_sourceDomainInfo = null;
            m_errorAndLog = null;
            GC.Collect();
        }
    }
}
