/*
 * Collects error state and writes diagnostics to several places: a per-run XML log under the
 * common application data folder, a plain-text activity log beside the execution folder, a
 * registry value, and a size-capped text file. The parameterised constructor fixes the log folder
 * and the per-run file name from the given time. WriteLog then adds one entry per call by
 * reloading, extending and saving the whole XML file. Every WriteLog call ends by resetting
 * Success and ErrorString, so callers must read them before logging. The parameterless constructor
 * leaves paths unset and LogError false, so WriteLog then only prints to the console unless
 * LogError is set.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace SPBGCS
{
    public class ErrorAndLog
    {
        public ErrorAndLog(DateTime logTime, bool logErrors)
        {
            // TrimEnd stops a doubled separator when the expanded variable ends with one. The
            // Replace applies only to the literal, turning its backslashes into the platform
            // separator. The trailing separator is kept because the file name is appended directly
            // below.
            DefaultLoggerPath = Environment.ExpandEnvironmentVariables("%programdata%").TrimEnd(Path.DirectorySeparatorChar) + "\\SysazoAuditSuite\\ErrorLog\\SPBGCS\\".Replace('\\', Path.DirectorySeparatorChar);

            if (!Directory.Exists(DefaultLoggerPath))
            {
                Directory.CreateDirectory(DefaultLoggerPath);
            }

            // The 24-hour stamp makes the name sortable, but two instances started in the same
            // second share one file.
            CurrentLogFilePath = DefaultLoggerPath + logTime.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".log";

            LogError = logErrors;

            Success = true;
        }

        public ErrorAndLog()
        {
        }

        public bool Success { get; set; }

        public string ErrorString { get; set; }

        public bool LogError { get; set; }

        public string CurrentLogFilePath { get; private set; }

        private string DefaultLoggerPath { get; set; }

        /// <summary>
        /// An empty folder is reported as null so callers see a single unset value. Setting it
        /// moves only the folder that cleanup scans, because CurrentLogFilePath was fixed in the
        /// constructor.
        /// </summary>
        public string LoggerPath
        {
            get
            {
                if (string.IsNullOrEmpty(DefaultLoggerPath))
                {
                    return null;
                }

                return DefaultLoggerPath;
            }
            set
            {
                DefaultLoggerPath = value;
            }
        }

        /// <summary>
        /// Deletes the log files in the log folder if their total size is 50 MB or more
        /// </summary>
        private void MonitorAndDeleteJunkLogs()
        {
            // A missing or unset folder, as with the parameterless constructor, skips the cleanup
            // entirely.
            if (!Directory.Exists(DefaultLoggerPath)) return;
            string[] files = Directory.GetFiles(DefaultLoggerPath, "*.*");

            long size = 0;

            foreach (string filePath in files)
            {
                FileInfo file = new FileInfo(filePath);
                size += file.Length;
            }

            // The limit is 50 * 1024 * 1024 = 52,428,800 bytes, which fits in int. Once the total
            // reaches it, every file in the folder is deleted, including this run's log, so the
            // next entry starts a fresh XML document.
            if (size >= 50 * 1024 * 1024)
            {
                foreach (string filePath in files)
                {
                    File.Delete(filePath);
                }
            }
        }

        /// <summary>
        /// resets the error
        /// </summary>
        public void ResetError()
        {
            ErrorString = string.Empty;
            Success = true;
        }

        /// <summary>
        /// Writes a log entry to the current log file and the console
        /// </summary>
        /// <param name="logType">Log Type</param>
        /// <param name="className">Class Name</param>
        /// <param name="methodName">Method Name</param>
        /// <param name="timeOfLog">Time of the entry</param>
        /// <param name="errorString">Error or message text</param>
        /// <param name="stackTrace">Stack trace written for errors</param>
        public void WriteLog(LogType logType, string className, string methodName, DateTime timeOfLog, string errorString, string stackTrace)
        {
            try
            {
                if (LogError)
                {
                    MonitorAndDeleteJunkLogs();

                    XmlDocument xmlDocument = new XmlDocument();

                    XmlNode mainNode = null;

                    // An existing file is loaded and the entry goes under its root. A new file
                    // gets a root named after the log type of the first entry written to it.
                    if (File.Exists(CurrentLogFilePath))
                    {
                        xmlDocument.Load(CurrentLogFilePath);
                        mainNode = xmlDocument.DocumentElement;
                    }
                    else
                    {
                        mainNode = xmlDocument.CreateElement(logType.ToString());
                        xmlDocument.AppendChild(mainNode);
                    }

                    // Any type other than Error is labelled Info. The prefix also keeps the
                    // element name from starting with a digit, which XML forbids.
                    string strLogType = (logType == LogType.Error ? "Error_" : "Info_");

                    // With the 12-hour format, an entry at 2:07:09 PM ends in _02_07_09_PM, so the
                    // AM/PM suffix is what separates morning from afternoon. Entries in the same
                    // second get equal names but still become separate elements.
                    strLogType += timeOfLog.ToString("MM_dd_yyyy_hh_mm_ss_tt", CultureInfo.InvariantCulture);

                    XmlNode subMainNode = xmlDocument.CreateElement(strLogType);

                    mainNode.AppendChild(subMainNode);

                    XmlNode locationNode = xmlDocument.CreateElement("Location");

                    XmlAttribute attribute = xmlDocument.CreateAttribute("From");
                    attribute.Value = className;
                    locationNode.Attributes.Append(attribute);
                    locationNode.InnerText = methodName;
                    subMainNode.AppendChild(locationNode);

                    XmlNode errorNode = xmlDocument.CreateElement("ErrorOrMsg");

                    XmlAttribute typeAttribute = xmlDocument.CreateAttribute("Type");
                    typeAttribute.Value = (logType == LogType.Error ? "Error" : "Info");
                    errorNode.InnerText = errorString;
                    errorNode.Attributes.Append(typeAttribute);
                    subMainNode.AppendChild(errorNode);

                    if (logType == LogType.Error)
                    {
                        XmlNode stackTraceNode = xmlDocument.CreateElement("StackTrace");

                        // The stack trace is HTML-encoded and then escaped again by XML on save,
                        // so a "<" is stored as "&amp;lt;".
                        stackTraceNode.InnerText = System.Web.HttpUtility.HtmlEncode(stackTrace);

                        subMainNode.AppendChild(stackTraceNode);
                    }

                    // The whole document is rewritten on each call, so the write cost grows with
                    // the file until cleanup clears the folder.
                    xmlDocument.Save(CurrentLogFilePath);
                }

                // The console line is written even when LogError is false, but any exception
                // thrown earlier skips it.
                Console.WriteLine(logType + ":" + "\t" + "At: " + timeOfLog.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) + "\t" + "Class: " + className + "\t" + "Method: " + methodName + "\t" + "ErrorMessage: " + errorString);
            }
            catch
            {
                //ignore all the exceptions
            }

            // This runs after swallowed exceptions too, so the error state is always cleared when
            // WriteLog returns.
            ResetError();
        }

        public void WriteErrorLogs(string strDomain, string strLog)
        {
            string strExecutionPath = Common.ExecutionPath;

            string logFolder = (strExecutionPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? strExecutionPath : strExecutionPath + Path.DirectorySeparatorChar);
            // With a trailing separator, GetParent returns the execution folder itself and Parent
            // moves one level up. For example, an execution path of C:\App\bin\ leads to
            // C:\App\<domain name>(SharePoint Online)\ErrorLogs.
            logFolder = Directory.GetParent(logFolder).Parent.FullName + Path.DirectorySeparatorChar + Common.AlterUrlToFileName(strDomain) + "(SharePoint Online)" + Path.DirectorySeparatorChar + "ErrorLogs";

            // The folder is never created here, so if it is absent the text is silently dropped.
            if (Directory.Exists(logFolder))
            {
                logFolder = logFolder + Path.DirectorySeparatorChar + "SPBGCSActivityLogs.txt";
                string logValue = "-------------------------------Error------------------------\n";
                logValue += strLog;
                logValue += "\n-----------------------------Error-----------------------------\n\n";
                File.AppendAllText(logFolder, logValue);
            }
        }

        /// <summary>
        /// Writes the given message in registry.
        /// </summary>
        /// <param name="valueName">Value against which error has to be written</param>
        /// <param name="message">Message to write</param>
        public void WriteLogToRegistry(string operationType, string domainName, string valueName, string message)
        {
            try
            {
                // The key sits under HKEY_LOCAL_MACHINE. If the key is missing, OpenSubKey returns
                // null and SetValue throws; the same happens when access is denied. The catch
                // below swallows either case, so nothing is written.
                string registryPath = Common.RegistryDefaultSpDomainsList + "\\" + domainName + "\\" + operationType;
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryPath, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl))
                {
                    key.SetValue(valueName, message);
                    key.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        public void WriteSPErrorLog(string Errors)
        {
            try
            {
                // This strips the executable name from the path and appends the folder name "SP
                // Error".
                string AuditAutomationPath = Common.ExecutionPath.Replace("SPBGCS.exe", "") + "SP Error";

                if (!System.IO.Directory.Exists(AuditAutomationPath))
                {
                    System.IO.Directory.CreateDirectory(AuditAutomationPath);
                }
                System.IO.File.AppendAllText(AuditAutomationPath + Path.DirectorySeparatorChar + "ErrorLogs" + ".txt", DateTime.Now.ToString() + "    " + Errors + Environment.NewLine);
                // After the append, any .txt file over 1 MB is removed, including the file just
                // written, so the error log restarts empty.
                foreach (var file in System.IO.Directory.EnumerateFiles(AuditAutomationPath, "*.txt"))
                {
                    if (file != null && System.IO.File.Exists(file))
                    {
                        if (GetFileSizeInMB(file) > 1)
                        {
                            System.IO.File.Delete(file);
                        }

                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns 0 when the file cannot be read. Float division keeps fractions: for example,
        /// 1,572,864 bytes gives 1.5.
        /// </summary>
        public double GetFileSizeInMB(string str_FilePath)
        {
            double doubleFileSize = 0;

            try
            {
                FileInfo objFinfo = new FileInfo(str_FilePath);

                // Get file size in MB
                doubleFileSize = objFinfo.Length / 1024f / 1024f;
            }
            catch (Exception exp)
            {
            }

            return doubleFileSize;
        }
    }
}
