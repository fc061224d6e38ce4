/*
 * Runs a background service as a hidden form whose five BackgroundWorker loops, all started by the
 * constructor, form a pipeline over the tenant domains listed in the registry. The prepare loop
 * queues licensed tenants with a data folder and .dat file on m_siteInfoWaitingQueue. The
 * dispatcher dequeues them up to the registry's parallelism limit and starts one audit thread
 * each. The completion handler writes collected data to an XML dump and queues the tenant on
 * m_AuditFinishWaitingQueue, which the SQL loop drains into the database or moves to SqlFailed. A
 * file loop retries SqlFailed dumps, and a license loop refreshes licensed user counts every 12
 * hours.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Drawing;
using Microsoft.Win32;

namespace SPBGCS
{
    public class SPBGCS : Form
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Each worker below runs an endless loop on its own thread, so all five keep running until
        /// the process ends. Only two of them have completion handlers, and those fire only when
        /// their loop ends by throwing.
        /// </summary>
        private System.ComponentModel.BackgroundWorker bgWPPrepareForAudit;
        private System.ComponentModel.BackgroundWorker bgWPAuditSpOnline;
        private System.ComponentModel.BackgroundWorker bgWPAddToSql;
        private System.ComponentModel.BackgroundWorker bgWPLicenseChecker;
        private System.ComponentModel.BackgroundWorker bgWPAddFromFile;

        /// <summary>
        /// The queues, the tenant list and the log are built before any worker starts, because
        /// every worker reads them as soon as RunWorkerAsync returns. Parallelism and the dispatch
        /// interval are read from the registry here, and the dispatcher rereads them on every tick.
        /// </summary>
        public SPBGCS()
        {
            InitializeComponent();

            m_siteInfoWaitingQueue = new WaitingQueue<SourceDomainInfo>();
            m_bRunAudit = true;
            m_ErrorAndLog = new ErrorAndLog(DateTime.Now, true);
            m_nMaxDegreeOfParallelism = RegistryUtility.GetMaxDegreeOfParallelism(m_ErrorAndLog);
            m_nAuditIterationInterval = RegistryUtility.GetWaitInterval(m_ErrorAndLog);

            m_AuditFinishWaitingQueue = new WaitingQueue<SourceDomainInfo>();
            m_strTenantsUnderAudit = new List<string>();
            bgWPLicenseChecker.RunWorkerAsync();
            bgWPPrepareForAudit.RunWorkerAsync();
            bgWPAuditSpOnline.RunWorkerAsync();
            bgWPAddFromFile.RunWorkerAsync();
            bgWPAddToSql.RunWorkerAsync();
        }



        private ErrorAndLog m_ErrorAndLog
        {
            get;
            set;
        }

        /// <summary>
        /// Time of the last dispatch round. It starts at DateTime.MinValue, so the dispatcher's
        /// first round can run at once.
        /// </summary>
        private DateTime m_dtLastEnqueueTime
        {
            get;
            set;
        }
        private DateTime m_dtLastLicenseCheckedTime
        {
            get;
            set;
        }
        /// <summary>
        /// Upper bound on audit threads running at the same time. It is reread from the registry
        /// every five seconds.
        /// </summary>
        private int m_nMaxDegreeOfParallelism
        {
            get;
            set;
        }

        /// <summary>
        /// Minutes that must pass after a dispatch round before the next round may start.
        /// </summary>
        private int m_nAuditIterationInterval
        {
            get;
            set;
        }

        /// <summary>
        /// Number of audit threads running. It is raised when a thread starts and lowered only by a
        /// non-partial completion.
        /// </summary>
        private int m_nThreadRunningCount
        {
            get;
            set;
        }


        private bool m_bRunAudit
        {
            get;
            set;
        }
        /// <summary>
        /// Tenants waiting for an audit. AddSiteCollection fills it and the dispatcher drains it,
        /// both while locking the queue object itself.
        /// </summary>
        private WaitingQueue<SourceDomainInfo> m_siteInfoWaitingQueue
        {
            get;
            set;
        }
        /// <summary>
        /// Tenants whose audit produced an XML dump that waits for SQL insertion. The completion
        /// handler fills it, the SQL worker drains it, and the file worker searches it to skip
        /// dumps already queued.
        /// </summary>
        private WaitingQueue<SourceDomainInfo> m_AuditFinishWaitingQueue
        {
            get;
            set;
        }
        /// <summary>
        /// Domains with a running audit. AddSiteCollection checks it so a tenant is not queued
        /// twice, and it is also the lock object around m_nThreadRunningCount.
        /// </summary>
        private List<string> m_strTenantsUnderAudit
        {
            get;
            set;
        }

        /// <summary>
        /// Refreshes the waiting queue once a minute. AddSiteCollection catches its own exceptions,
        /// so this loop does not stop on a failed pass.
        /// </summary>
        private void bgWPPrepareForAudit_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            while (true)
            {
                AddSiteCollection();
                Thread.Sleep(60000);
            }
        }
        /// <summary>
        /// Walks every registry domain and queues each licensed tenant that is neither waiting nor
        /// under audit. It logs the license reason for unlicensed tenants, and runs database
        /// cleanup for known licensed tenants at most once per 24 hours.
        /// </summary>
        private void AddSiteCollection()
        {
            try
            {
                List<string> lstDomains = RegistryUtility.GetDomainList(m_ErrorAndLog);

                foreach (string strDomainName in lstDomains)
                {
                    Regex r = new Regex(@"https://", RegexOptions.IgnoreCase);
                    if (r.Matches(strDomainName).Count > 1 || strDomainName.EndsWith("(sharepoint online)", StringComparison.OrdinalIgnoreCase) || !strDomainName.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    {
                        // this is corrupt domain name , need to remove it from the list...
                        continue;
                    }
                    SourceDomainInfo srcDomainInfo = null;
                    bool tenantUnderAudit = false;
                    if (m_siteInfoWaitingQueue.Count > 0)
                    {
                        srcDomainInfo = m_siteInfoWaitingQueue.Find(delegate (SourceDomainInfo site)
                        {
                            return (site.DomainName == strDomainName);
                        });
                    }
                    lock (m_strTenantsUnderAudit)
                    {
                        tenantUnderAudit = (m_strTenantsUnderAudit.Contains(strDomainName));
                    }
                    // Only tenants found neither in the waiting queue nor among running audits are
                    // read from the registry. The others keep srcDomainInfo as found in the queue,
                    // or null when they are under audit.
                    if (srcDomainInfo == null && !tenantUnderAudit)     // not found into the waiting list in memory and not under audit now
                    {
                        srcDomainInfo = RegistryUtility.GetSourceDomainInfo(strDomainName, m_ErrorAndLog);
                        // A tenant is queued only when it has a license plus a client ID and
                        // secret. A licensed tenant missing either credential is neither queued
                        // nor logged in this method.
                        if (srcDomainInfo.LicenseExists && (!String.IsNullOrEmpty(srcDomainInfo.ClientID)) && (!String.IsNullOrEmpty(srcDomainInfo.SecretValue)))
                        {
                            string execPath = Common.ExecutionPath;
                            // Appending a separator makes GetParent return the execution folder
                            // itself, so .Parent is one level up. With an ExecutionPath of
                            // C:\App\Bin, prntDir is C:\App.
                            string prntDir = Directory.GetParent(execPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? execPath : execPath + Path.DirectorySeparatorChar).Parent.FullName;
                            string tenantFolder = prntDir + Path.DirectorySeparatorChar + Common.AlterUrlToFileName(strDomainName)+ "(SharePoint Online)";

                            if (Directory.Exists(tenantFolder))
                            {
                                // The tenant is queued only when both its data folder and its .dat
                                // file exist.
                                string tenantDB = tenantFolder + Path.DirectorySeparatorChar + Common.AlterUrlToFileName(strDomainName) + "(SharePoint Online).dat";
                                if (File.Exists(tenantDB))
                                {
                                    lock (m_siteInfoWaitingQueue)
                                    {
                                        m_siteInfoWaitingQueue.Enqueue(srcDomainInfo);
                                    }
                                }
                            }
                        }
                        else if (!srcDomainInfo.LicenseExists)
                        {
                            // Chooses the logged reason by LicenseStatus, with an expired server
                            // license as the fallback, and writes it to the registry log.
                            string logMessage = "Connection failed on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                            if (srcDomainInfo.LicenseStatus == LicenseStatus.EnabledUsersExceedLicCount)
                            {
                                logMessage += ".Reason : Not tracking changes as number of enabled users has exceeded the number of licensed users. Please contact sales@vendor.example";
                            }
                            else if (srcDomainInfo.LicenseStatus == LicenseStatus.SupportExpired)
                            {
                                logMessage += ".Reason : Not tracking changes as support license has expired. Please contact sales@vendor.example";
                            }
                            else
                            {
                                logMessage += ".Reason : Not tracking changes as license for SharePoint Online server has expired. Please contact sales@vendor.example";
                            }
                            m_ErrorAndLog.WriteLogToRegistry("AG_COMM", strDomainName, "AG_COMM", logMessage);
                        }
                    }
                    // Cleanup runs for tenants found in the queue or just read from the registry;
                    // a tenant under audit leaves srcDomainInfo null and is skipped. Cleanup needs
                    // a license, a connection string, and 24 hours since
                    // LastOldRecordsCleanupTime.
                    if (srcDomainInfo != null)
                    {
                        if (srcDomainInfo.LicenseExists)
                        {
                            if (srcDomainInfo.SqlConnectionString != null)
                            {
                                if (DateTime.Now.Subtract(srcDomainInfo.LastOldRecordsCleanupTime).TotalHours >= 24)
                                {
                                    try
                                    {
                                        // This inner try keeps one tenant's cleanup failure from
                                        // stopping the loop over the remaining domains.
                                        SqlUtility.ExecuteCleanUpProcedures(srcDomainInfo.SqlConnectionString, srcDomainInfo.DomainName, m_ErrorAndLog);
                                    }
                                    catch (Exception eX)
                                    {
                                        m_ErrorAndLog.WriteLog(LogType.Error, "SPBGCS", "AddSiteCollection", DateTime.Now, eX.Message, eX.StackTrace);
                                    }
                                }
                            }
                        }
                    }
                }
                GC.Collect();
            }
            catch(Exception ex)
            {
                m_ErrorAndLog.WriteLog(LogType.Error, "SPBGCS", "AddSiteCollection163", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Dispatcher loop. It ticks every five seconds, starts audits once the interval has
        /// elapsed, then rereads the parallelism limit and the interval from the registry.
        /// </summary>
        private void bgWPAuditSpOnline_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            while (true)
            {
                try
                {

                    DateTime dtCurrentTime = DateTime.Now;
                    // With an interval of 30, a round runs when 30 or more minutes have passed
                    // since the last one. The timestamp moves only when the inner loop body runs,
                    // so while the queue stays empty, a newly queued tenant starts on the next
                    // tick.
                    if (dtCurrentTime.Subtract(m_dtLastEnqueueTime).TotalMinutes >= m_nAuditIterationInterval)
                    {
                        // The running count is raised here and lowered in the completion handler
                        // on an audit thread, both under the lock of the tenants under audit.
                        while (m_nThreadRunningCount < m_nMaxDegreeOfParallelism && m_siteInfoWaitingQueue.Count > 0)
                        {
                            // Every tenant started in one round shares this timestamp, which also
                            // dates that tenant's ErrorAndLog.
                            m_dtLastEnqueueTime = dtCurrentTime;
                            SourceDomainInfo sourceDomain = null;
                            lock (m_siteInfoWaitingQueue)
                            {
                                // The result is checked for null below, because the count was read
                                // before the lock was taken.
                                sourceDomain = m_siteInfoWaitingQueue.Dequeue();
                            }
                            if (sourceDomain != null)
                            {
                                // The nested initializer sets StartDate and EndDate on the
                                // SourceDomainInfo that AuditSite already holds, reading both from
                                // the registry for this domain.
                                AuditSite auditSite = new AuditSite(sourceDomain, new ErrorAndLog(m_dtLastEnqueueTime, true))
                                {
                                    SourceDomainInfo = {
                                        StartDate = RegistryUtility.GetStartDate(sourceDomain.DomainName, m_ErrorAndLog),
                                        EndDate = RegistryUtility.GetEndDate(sourceDomain.DomainName, m_ErrorAndLog)
                                    }
                                };
                                // The handler is attached before the thread starts, so a
                                // completion cannot be raised with no listener.
                                auditSite.AuditComplete += new AuditSite.AuditCompleteHandler(AuditSite_SiteAuditingComplete);

                                // The domain is marked and the count raised before Start, so a
                                // fast completion cannot decrement first.
                                lock (m_strTenantsUnderAudit)
                                {
                                    m_strTenantsUnderAudit.Add(sourceDomain.DomainName);
                                    m_nThreadRunningCount++;
                                }

                                // Starts one dedicated thread per tenant, created as a foreground
                                // thread.
                                Thread threadAudit = new Thread(auditSite.AuditOffice365SharePoint);
                                threadAudit.Start();
                            }
                            sourceDomain = null;
                        }
                        GC.Collect();
                    }

                    // update registry value of max thread count
                    m_nMaxDegreeOfParallelism = RegistryUtility.GetMaxDegreeOfParallelism(m_ErrorAndLog);
                    //  and also audit wait interval value
                    int nValNow = RegistryUtility.GetWaitInterval(m_ErrorAndLog);
                    if (nValNow != m_nAuditIterationInterval)
                    {
                        m_nAuditIterationInterval = nValNow;
                    }
                }
                catch(Exception ex)
                {
                    m_ErrorAndLog.WriteSPErrorLog("Error in bgWPAuditSpOnline_DoWork ->" + ex.Message);
                }

                // The sleep also follows an exception, so a failing registry read is retried every
                // five seconds rather than in a tight loop.
                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Runs on the audit thread when an audit reports completion; sender is expected to be the
        /// tenant's SourceDomainInfo. It frees the parallelism slot on final results, saves
        /// collected data as an XML dump for the SQL worker, and advances the tenant's date range.
        /// </summary>
        private void AuditSite_SiteAuditingComplete(object sender, AuditFinishEventArgs e)
        {

            try
            {
                SourceDomainInfo sourceDomainInfo = sender as SourceDomainInfo;
                // Decrease thread count
                lock (m_strTenantsUnderAudit)
                {
                    // A partial completion keeps the tenant marked under audit and keeps its slot
                    // taken. Only a non-partial completion releases both, and only while the count
                    // is above zero.
                    if (m_nThreadRunningCount > 0 && !e.IsPartial)
                    {
                        m_nThreadRunningCount--;
                        m_strTenantsUnderAudit.Remove(sourceDomainInfo.DomainName);
                    }
                }
                using (SqlUtility sqlUtility = new SqlUtility(m_ErrorAndLog))
                {
                    string message = string.Empty;
                   
                    //     Check changed SQL server information
                    string sConnectionString = sourceDomainInfo.SqlConnectionString;
                    // Rereads the tenant's registry entry, so a connection string changed during
                    // the audit is carried on the object that later drives the insert.
                    string sChangedSqlInfo = RegistryUtility.GetSourceDomainInfo(sourceDomainInfo.DomainName, m_ErrorAndLog, true).SqlConnectionString;
                    if (!string.Equals(sConnectionString, sChangedSqlInfo, StringComparison.OrdinalIgnoreCase))
                    {
                        sourceDomainInfo.SqlConnectionString = sChangedSqlInfo;
                    }
                    if (e.Success)
                    {
                        string logTime = DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                        // Records the time of the last successful audit under "Changes" in the
                        // registry log.
                        m_ErrorAndLog.WriteLogToRegistry("Changes", sourceDomainInfo.DomainName, "Changes",logTime);

                        if (e.AuditDataList.Count > 0)
                        {
                            Thread.Sleep(1000);
                            // The dump name is the current time down to ten-thousandths of a
                            // second, taken after a one-second pause.
                            string fname = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_ffff", CultureInfo.InvariantCulture);
                            string execPath = Common.ExecutionPath;
                            string prntDir = Directory.GetParent(execPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? execPath : execPath + Path.DirectorySeparatorChar).Parent.FullName;
                            // Dumps go into DT_INST_FAILD under the tenant folder, the folder that
                            // the file worker scans at startup.
                            string dumpFolder = prntDir + Path.DirectorySeparatorChar + Common.AlterUrlToFileName(sourceDomainInfo.DomainName) + "(SharePoint Online)" + Path.DirectorySeparatorChar + "DT_INST_FAILD";

                            if (!Directory.Exists(dumpFolder)) Directory.CreateDirectory(dumpFolder);
                            // This base name has no extension yet. ".xml" is appended only after
                            // AddDataToXMLFile has used it.
                            sourceDomainInfo.BackupDumpFileBaseName = dumpFolder + Path.DirectorySeparatorChar + fname;
                            AuditFinishData auditFinishData = new AuditFinishData();
                            if (sourceDomainInfo != null)
                            {
                                if (e.AuditDataList != null && e.AuditDataList.Count > 0)
                                {
                                    auditFinishData.SourceDomainInfo = sourceDomainInfo;
                                    auditFinishData.AuditData = e.AuditDataList;
                                    sqlUtility.AddDataToXMLFile(auditFinishData);
                                }
                            }
                            // SourceDomainInfo is set only when data was handed to
                            // AddDataToXMLFile, so only those tenants are queued for SQL.
                            if (auditFinishData.SourceDomainInfo != null)
                            {
                                if (!auditFinishData.SourceDomainInfo.BackupDumpFileBaseName.EndsWith(".xml")) auditFinishData.SourceDomainInfo.BackupDumpFileBaseName = auditFinishData.SourceDomainInfo.BackupDumpFileBaseName + ".xml";
                                lock (m_AuditFinishWaitingQueue)
                                {
                                    m_AuditFinishWaitingQueue.Enqueue(auditFinishData.SourceDomainInfo);
                                }
                            }


                        }
                        //  Update the current process date when no partial update is pending
                        if (!e.IsPartial)
                        {
                            // Start and end are both set to the audit's EndDate, so the next audit
                            // begins where this one stopped. Partial results leave the range
                            // unchanged.
                            RegistryUtility.SetStartAndEndDate(sourceDomainInfo.DomainName, sourceDomainInfo.EndDate, sourceDomainInfo.EndDate, m_ErrorAndLog);
                        }
                    }
                }
                if (e != null)
                {
                    e = null;
                    GC.Collect();
                }
            }
            catch (Exception ex)
            {
                m_ErrorAndLog.WriteLog(LogType.Error, "Form1", "AuditSite_SiteAuditingComplete", DateTime.Now, ex.Message, ex.StackTrace);
            }

            GC.Collect();
        }

        /// <summary>
        /// SQL worker. It takes one finished tenant at a time and inserts each of its dump files,
        /// sleeping ten seconds when the queue is empty.
        /// </summary>
        private void bgWPAddToSql_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            while (true)
            {
                if (m_AuditFinishWaitingQueue.Count > 0)
                {
                    SourceDomainInfo srcDomainInfo = null;
                    lock (m_AuditFinishWaitingQueue)
                    {
                        srcDomainInfo = m_AuditFinishWaitingQueue.Dequeue();
                    }

                    if (srcDomainInfo != null)
                    {
                        if (srcDomainInfo.BackupDumpFilePath != null)
                        {
                            // Handles the first path and then removes it, whether it was inserted,
                            // moved or missing, so the loop ends when the list is empty.
                            while (srcDomainInfo.BackupDumpFilePath.Count > 0)
                            {
                                string strXmlFile = srcDomainInfo.BackupDumpFilePath[0];
                                if (File.Exists(strXmlFile))
                                {
                                    // Rereads the connection string from the registry before each
                                    // file, so a change made in the meantime applies.
                                    string sOldSqlInfo = srcDomainInfo.SqlConnectionString;
                                    string sNewSqlInfo = RegistryUtility.GetSourceDomainInfo(srcDomainInfo.DomainName, m_ErrorAndLog, true).SqlConnectionString;
                                    if (!string.Equals(sOldSqlInfo, sNewSqlInfo, StringComparison.OrdinalIgnoreCase))
                                    {
                                        srcDomainInfo.SqlConnectionString = sNewSqlInfo;
                                    }
                                    string strError = string.Empty;
                                    // With a working connection the dump goes to SQL. Otherwise it
                                    // moves to SqlFailed, where the file worker retries it every
                                    // ten seconds.
                                    if (SqlUtility.ValidateSqlConnection(srcDomainInfo.SqlConnectionString, ref strError, m_ErrorAndLog))
                                    {
                                        using (SqlUtility oSqlUtility = new SqlUtility(m_ErrorAndLog))
                                        {
                                            oSqlUtility.WriteXmlToSql(srcDomainInfo, strXmlFile, m_ErrorAndLog);
                                            oSqlUtility.Dispose();
                                        }
                                    }
                                    else
                                    {
                                        FileInfo fi = new FileInfo(strXmlFile);
                                        if (!Directory.Exists(fi.DirectoryName + Path.DirectorySeparatorChar + "SqlFailed"))
                                        {
                                            Directory.CreateDirectory(fi.DirectoryName + Path.DirectorySeparatorChar + "SqlFailed");
                                        }
                                        // A file of the same name already in SqlFailed stays, so
                                        // the move cannot throw and end this worker.
                                        string strFailedPath = fi.DirectoryName + Path.DirectorySeparatorChar + "SqlFailed" + Path.DirectorySeparatorChar + fi.Name;
                                        if (!File.Exists(strFailedPath))
                                        {
                                            File.Move(strXmlFile, strFailedPath);
                                        }
                                    }
                                }
                                // Remove deletes the first equal entry, which is the one just read
                                // at index 0.
                                srcDomainInfo.BackupDumpFilePath.Remove(strXmlFile);
                            }
                            // The tenant object is disposed only when its data was not partial.
                            if (!srcDomainInfo.DataIsPartial)
                            {
                                srcDomainInfo.Dispose();
                                srcDomainInfo = null;
                            }
                        }
                    }
                    GC.Collect();
                }
                else
                {
                    // no siteinfo available to to audit
                    GC.Collect();
                    System.Threading.Thread.Sleep(10000);
                }
            }
        }

        /// <summary>
        /// The DoWork loop never returns normally, so this handler only runs for the exception that
        /// ended the SQL worker.
        /// </summary>
        private void bgWPAddToSql_WorkComplete(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                WriteLocalErrorLogs("bgWPAddToSql_WorkComplete", e.Error.ToString() + "\r\nStack Trace:----\r\n" + e.Error.StackTrace.ToString());
            }
        }

        private void bgWPAddFromFile_WorkComplete(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                WriteLocalErrorLogs("bgWPAddFromFile_WorkComplete", e.Error.ToString() + "\r\nStack Trace:----\r\n" + e.Error.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Appends to SPBGCSActivityLogs.txt only when C:\ErrorLogs already exists; it never
        /// creates the folder. Any failure is swallowed, so logging cannot throw.
        /// </summary>
        public void WriteLocalErrorLogs(String ErrorType, String strLog)
        {
            try
            {
                String strLogDir = @"C:" + "\\ErrorLogs";
                if (Directory.Exists(strLogDir))
                {
                    strLogDir = strLogDir + "\\SPBGCSActivityLogs.txt";
                    String strErrorData = "-------------------------------" + ErrorType + " Error------------------------\n";
                    strErrorData += strLog;
                    strErrorData += "-------------------------------" + ErrorType + " Error------------------------\n";
                    File.AppendAllText(strLogDir, strErrorData);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// File worker. At startup it moves every XML dump left in a tenant's DT_INST_FAILD folder
        /// into SqlFailed. After that, every ten seconds it retries each licensed tenant's
        /// SqlFailed dumps against SQL.
        /// </summary>
        private void bgWPAddFromFile_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {

            foreach (string strDomain in RegistryUtility.GetDomainList(m_ErrorAndLog))
            {
                // Trimming the trailing separator and then adding one back resolves to the same
                // parent as AddSiteCollection: one level above the execution folder.
                string strExecPath = Common.ExecutionPath.TrimEnd(new char[]{ Path.DirectorySeparatorChar});
                string failedDir = Directory.GetParent(strExecPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? strExecPath : strExecPath + Path.DirectorySeparatorChar).Parent.FullName + Path.DirectorySeparatorChar + Common.AlterUrlToFileName(strDomain) + "(SharePoint Online)\\DT_INST_FAILD\\".Replace('\\', Path.DirectorySeparatorChar);
                if (Directory.Exists(failedDir))
                {
                    if (!Directory.Exists(failedDir + Path.DirectorySeparatorChar + "SqlFailed")) Directory.CreateDirectory(failedDir + Path.DirectorySeparatorChar + "SqlFailed");
                    foreach (string file in Directory.GetFiles(failedDir, "*.xml"))
                    {
                        FileInfo fi = new FileInfo(file);
                        try
                        {
                            // A move that fails is ignored and the file stays where it is, for
                            // example when SqlFailed already holds that name.
                            File.Move(file, failedDir + Path.DirectorySeparatorChar + "SqlFailed" + Path.DirectorySeparatorChar + fi.Name);
                        }
                        catch { }
                    }
                }
            }
            while (true)
            {
                foreach (string strDomain in RegistryUtility.GetDomainList(m_ErrorAndLog))
                {
                    string strExecPath = Common.ExecutionPath.TrimEnd(new char[]{ Path.DirectorySeparatorChar});
                    string failedDir = Directory.GetParent(strExecPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? strExecPath : strExecPath + Path.DirectorySeparatorChar).Parent.FullName + Path.DirectorySeparatorChar + Common.AlterUrlToFileName(strDomain) + "(SharePoint Online)\\DT_INST_FAILD\\SqlFailed".Replace('\\', Path.DirectorySeparatorChar);
                    if (Directory.Exists(failedDir))
                    {
                        string[] arrFilesInDir = Directory.GetFiles(failedDir, "*.xml");
                        Regex r = new Regex(@"https://", RegexOptions.IgnoreCase);
                        // Applies the same malformed-name filter as AddSiteCollection.
                        if (r.Matches(strDomain).Count > 1 || strDomain.EndsWith("(sharepoint online)", StringComparison.OrdinalIgnoreCase) || !strDomain.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                        {
                            // this is corrupt domain name , need to remove it from the list...
                            continue;
                        }
                        SourceDomainInfo srcDomainInfo = RegistryUtility.GetSourceDomainInfo(strDomain, m_ErrorAndLog);
                        // Dumps of an unlicensed tenant stay in SqlFailed until the tenant has a
                        // license.
                        if (srcDomainInfo.LicenseExists)
                        {
                            srcDomainInfo.BackupDumpFilePath = arrFilesInDir.ToList();

                            using (SqlUtility oSqlUtility = new SqlUtility(m_ErrorAndLog))
                            {
                                foreach (string strXmlFile in srcDomainInfo.BackupDumpFilePath)
                                {
                                    // try to find into queue to avoid duplication
                                    SourceDomainInfo tempInfo = m_AuditFinishWaitingQueue.Find(delegate (SourceDomainInfo itm)
                                    {
                                        // Skips a file already attached to a queued entry for this
                                        // domain, because the SQL worker will insert it.
                                        return (itm.DomainName == strDomain && itm.BackupDumpFilePath.Contains(strXmlFile));
                                    });
                                    if (tempInfo != null) continue;          //found that this file already exists in queue
                                    string strError = string.Empty;
                                    string sOldSqlInfo = srcDomainInfo.SqlConnectionString;
                                    string sNewSqlInfo = RegistryUtility.GetSourceDomainInfo(srcDomainInfo.DomainName, m_ErrorAndLog, true).SqlConnectionString;
                                    if (!string.Equals(sOldSqlInfo, sNewSqlInfo, StringComparison.OrdinalIgnoreCase))
                                    {
                                        srcDomainInfo.SqlConnectionString = sNewSqlInfo;
                                    }
                                    // On a failed connection the file stays in SqlFailed for the
                                    // next pass, and the failure is written under DT_INST in the
                                    // registry log.
                                    if (SqlUtility.ValidateSqlConnection(srcDomainInfo.SqlConnectionString, ref strError, m_ErrorAndLog))
                                    {
                                        oSqlUtility.WriteXmlToSql(srcDomainInfo, strXmlFile, m_ErrorAndLog);
                                    }
                                    else
                                    {
                                        string logTime = DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                                        string message = "Data insertion failed on : " + logTime + "\n Reason : Unable to connect to audit database";
                                        m_ErrorAndLog.WriteLogToRegistry("Changes", srcDomainInfo.DomainName, "DT_INST", message);
                                    }
                                }
                                oSqlUtility.Dispose();
                                GC.Collect();
                            }
                        }
                        // The tenant object is disposed on every pass, licensed or not. A fresh
                        // one is read on the next pass.
                        srcDomainInfo.Dispose();
                        srcDomainInfo = null;
                    }
                }
                GC.Collect();
                System.Threading.Thread.Sleep(10000);
            }
        }

        /// <summary>
        /// License worker. Every minute it walks the valid domains and refreshes a tenant's
        /// licensed user count once 12 hours have passed since its last check.
        /// </summary>
        private void bgWPLicenseChecker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            while (true)
            {
                List<string> lstDomains = RegistryUtility.GetDomainList(m_ErrorAndLog);

                foreach (string strDomainName in lstDomains)
                {
                    DateTime dtProcessNow = DateTime.Now;
                    Regex r = new Regex(@"https://", RegexOptions.IgnoreCase);
                    if (r.Matches(strDomainName).Count > 1 || strDomainName.EndsWith("(sharepoint online)", StringComparison.OrdinalIgnoreCase) || !strDomainName.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    {
                        // this is corrupt domain name , need to remove it from the list...
                        continue;
                    }

                    SourceDomainInfo srcDomainInfo = RegistryUtility.GetSourceDomainInfo(strDomainName, m_ErrorAndLog, true);
                    // 60 * 12 is 720 minutes, so a check 719 minutes old is skipped and one 720
                    // minutes old is refreshed.
                    if (dtProcessNow.Subtract(srcDomainInfo.LicensedUsersCheckTime).TotalMinutes >= (60 * 12))  // 12 hour interval
                    {
                        srcDomainInfo.LicensedUsersCheckTime = dtProcessNow;
                        GetNumberOfUsersForDomains(srcDomainInfo);   //set  the user count
                        // This is written after GetNumberOfUsersForDomains has stored its own
                        // update time, so this invariant-format value is the one left in the
                        // registry.
                        RegistryUtility.SetUserUpdateTime(srcDomainInfo.DomainName, srcDomainInfo.LicensedUsersCheckTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), m_ErrorAndLog);
                    }
                    srcDomainInfo = null;
                }

                GC.Collect();
                // wait 60 sec
                System.Threading.Thread.Sleep(60000);
            }
        }

        /// <summary>
        /// Queries the licensed user count only when both credentials are present, and stores it as
        /// text. LicenseHelper returns 0 on failure, so a failed query also stores 0.
        /// </summary>
        private void GetNumberOfUsersForDomains(SourceDomainInfo sourceDomainInfo)
        {
            if ((!String.IsNullOrEmpty(sourceDomainInfo.ClientID)) && (!String.IsNullOrEmpty(sourceDomainInfo.SecretValue)))
            {
                int noOfLicUser = LicenseHelper.GetLicensedUserCountModern(sourceDomainInfo.ClientID, sourceDomainInfo.SecretValue, sourceDomainInfo.TenantURL, sourceDomainInfo.DomainName, m_ErrorAndLog);
                RegistryUtility.SetUserCount(sourceDomainInfo.DomainName, noOfLicUser.ToString(), m_ErrorAndLog);
                RegistryUtility.SetUserUpdateTime(sourceDomainInfo.DomainName, m_dtLastLicenseCheckedTime.ToString(), m_ErrorAndLog);
            }
            else
            {
                // Reports missing credentials in the registry log under AG_COMM instead of
                // querying.
                string logMessage = "Connection failed on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                logMessage += ".Reason : Client ID and Secret Key is not available, please validate with the same";
                m_ErrorAndLog.WriteLogToRegistry("AG_COMM", sourceDomainInfo.DomainName, "AG_COMM", logMessage);
            }
            GC.Collect();
        }

        protected override void Dispose(bool disposing)     //Dispose resources
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the five workers and their handlers and makes the form invisible: 1x1 pixels,
        /// zero opacity, placed off-screen, minimized and kept out of the taskbar. Application.Run
        /// therefore only hosts the message loop.
        /// </summary>
        private void InitializeComponent()
        {
            this.bgWPPrepareForAudit = new System.ComponentModel.BackgroundWorker();
            this.bgWPAuditSpOnline = new System.ComponentModel.BackgroundWorker();
            this.bgWPAddToSql = new System.ComponentModel.BackgroundWorker();
            this.bgWPLicenseChecker = new System.ComponentModel.BackgroundWorker();
            this.bgWPAddFromFile = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // bgWPPrepareForAudit
            // 
            this.bgWPPrepareForAudit.WorkerReportsProgress = true;
            this.bgWPPrepareForAudit.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWPPrepareForAudit_DoWork);
            // 
            // bgWPAuditSpOnline
            // 
            this.bgWPAuditSpOnline.WorkerReportsProgress = true;
            this.bgWPAuditSpOnline.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWPAuditSpOnline_DoWork);
            // 
            // bgWPAddToSql
            // 
            this.bgWPAddToSql.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWPAddToSql_DoWork);
            this.bgWPAddToSql.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgWPAddToSql_WorkComplete);
            // 
            // bgWPLicenseChecker
            // 
            this.bgWPLicenseChecker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWPLicenseChecker_DoWork);
            // 
            // bgWPAddFromFile
            // 
            this.bgWPAddFromFile.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWPAddFromFile_DoWork);
            this.bgWPAddFromFile.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgWPAddFromFile_WorkComplete);
            // 
            // SPBGCS
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1, 1);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Location = new System.Drawing.Point(-2000, -2000);
            this.Name = "SPBGCS";
            this.Opacity = 0D;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.ResumeLayout(false);
        }
    }
}
