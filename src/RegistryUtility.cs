/*
 * Reads and writes settings under HKLM for each monitored domain and for the suite, and decides
 * from two encrypted count files beside the entry assembly whether support has expired. Most
 * members open the domain's key under Common.RegistryDefaultSpDomainsList, read or write one or a
 * few values, and on any exception log through the ErrorAndLog passed in and return a default.
 * GetSourceDomainInfo is the main reader: it first checks the stored license status through
 * HasValidLicense, then fills a SourceDomainInfo from the domain key and its four subkeys.
 * UserUpdateTime and EDate are written as invariant "MM/dd/yyyy HH:mm:ss" strings. GetStartDate
 * reads EDate back so that each tracking window starts where the last one ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data.SQLite;
using Microsoft.Win32;
using System.Data.SqlClient;
using System.Data;
using System.Globalization;
using System.Security.AccessControl;
using System.Management.Automation;
using System.Reflection;
using CommonLicenseMgrCs;

namespace SPBGCS
{
    /// <summary>
    /// A static class with no fields: every member opens its own registry handles, so calls share
    /// no state and need no order beyond the keys existing.
    /// </summary>
    public static class RegistryUtility
    {
        /// <summary>
        /// Maps the stored combo-box text to an AuditSelectionRule; any other text, null included,
        /// falls to the default and yields All.
        /// </summary>
        private static AuditSelectionRule GetObjectRuleEnumFromString(string objectToAuditString)
        {
            switch (objectToAuditString)
            {
                case "All but Excluding Selected":
                    return AuditSelectionRule.AllButExcludingSelected;
                case "Selected Only":
                    return AuditSelectionRule.SelectedOnly;
                case "All":
                default:
                    return AuditSelectionRule.All;
            }
        }
        /// <summary>
        /// Returns the TOTAL_THREADS setting, or 2 when the key or value is missing, unparsable or
        /// unreadable.
        /// </summary>
        public static int GetMaxDegreeOfParallelism(ErrorAndLog errorAndLog)
        {
            int maxThreadCount = 2;
            try
            {
                string domainsListKeyName = "SpOnlineDomainsList";
                string regkey = Common.RegistryDefaultSpDomainsList;
                // The search starts at index domainsListKeyName.Length, not at 0. If the name is
                // not found, IndexOf gives -1 and Remove(-1) throws, so the catch logs the error
                // and 2 is returned.
                int regkeyindex = regkey.IndexOf(domainsListKeyName, domainsListKeyName.Length);
                // For a path "A\B\SpOnlineDomainsList\", the text from the key name onward is cut
                // off and the trailing backslash trimmed, giving "A\B\TOTAL_THREADS". This is a
                // key beside the domains list that holds a value of the same name.
                regkey = regkey.Remove(regkeyindex).TrimEnd('\\') + "\\TOTAL_THREADS";
                using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(regkey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {
                    // A missing key makes subKey null, so this throws into the catch. A value that
                    // parses, zero or negative included, is returned unchanged, with no clamping.
                    if (subKey.GetValueNames().Contains("TOTAL_THREADS"))
                    {
                        // A stored value that fails to parse keeps the default of 2, as a
                        // missing key or value does through the exception path.
                        if (!int.TryParse(subKey.GetValue("TOTAL_THREADS", null).ToString(), out maxThreadCount))
                        {
                            maxThreadCount = 2;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetMaxThreadCount", DateTime.Now, ex.Message, ex.StackTrace);
            }
            return maxThreadCount;
        }

        /// <summary>
        /// Returns the wait between passes in minutes, read from m_strTimeIntervel on the
        /// domains-list key itself and clamped to 5..30.
        /// </summary>
        public static int GetWaitInterval(ErrorAndLog errorAndLog)
        {
            int timeinterval = 5; //Minutes
            try
            {
                String RegKey = Common.RegistryDefaultSpDomainsList.TrimEnd('\\');
                using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(RegKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {
                    // A missing value makes GetValue return null, so ToString throws and the
                    // default of 5 stands. A present but unparsable value makes TryParse write 0
                    // into timeinterval, which the clamp below lifts back to 5.
                    Int32.TryParse(subKey.GetValue("m_strTimeIntervel", null).ToString(), out timeinterval);
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetWaitInterval", DateTime.Now, ex.Message, ex.StackTrace);
            }

            // Example: 2 becomes 5, 45 becomes 30 and 12 stays 12.
            if (timeinterval < 5)
                timeinterval = 5;
            else if (timeinterval > 30)
                timeinterval = 30;

            return timeinterval;
        }

        /// <summary>
        /// Returns the domain's stored LastModifiedRecordTime string unchanged, or an empty string
        /// when the value is absent, the domain key is missing or the read throws.
        /// </summary>
        public static string GetLastModifiedRecordTime(string domainName, ErrorAndLog errorAndLog)
        {
            string lastModifiedRecordTime = String.Empty;
            try
            {
                using (Microsoft.Win32.RegistryKey subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList + "\\" + domainName, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {
                    if (subKey.GetValueNames().Contains("LastModifiedRecordTime"))
                    {
                        lastModifiedRecordTime = subKey.GetValue("LastModifiedRecordTime").ToString();
                    }
                    subKey.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetLastModifiedRecordTime", DateTime.Now, ex.Message, ex.StackTrace);
            }

            return lastModifiedRecordTime;
        }

        /// <summary>
        /// Stores the string as given. A missing domain key makes OpenSubKey return null, so
        /// SetValue throws and the error is logged; no key is created here.
        /// </summary>
        public static void SetLastModifiedRecordTime(string domainName, string lastModifiedRecordTime, ErrorAndLog errorAndLog)
        {
            try
            {
                using (Microsoft.Win32.RegistryKey subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList + "\\" + domainName, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {
                    subKey.SetValue("LastModifiedRecordTime", lastModifiedRecordTime);
                    subKey.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "SetLastModifiedRecordTime", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Lists the subkey names of the domains-list key. These are the domainName values that the
        /// other members append after "\\" to reach a domain's key.
        /// </summary>
        public static List<string> GetDomainList(ErrorAndLog errorAndLog)
        {
            List<string> domains = new List<string>();
            try
            {
                string strSPList = Common.RegistryDefaultSpDomainsList;
                using (RegistryKey regSubKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strSPList, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {
                    // The list is assigned before the scheme names are expanded, so an exception
                    // after this point returns the names gathered so far.
                    domains = regSubKey.GetSubKeyNames().ToList();
                    // Mono's registry keeps each key as a folder and splits a key name at '/', so a
                    // tenant key "https://host" is listed as "https:" holding "host".
                    foreach (string scheme in domains.Where(name => name.EndsWith(":")).ToList())
                    {
                        domains.Remove(scheme);
                        // Opened read-only, since only the child names are needed.
                        using (RegistryKey schemeKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strSPList + "\\" + scheme))
                        {
                            domains.AddRange(schemeKey.GetSubKeyNames().Select(host => scheme + "//" + host));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetDomainList", DateTime.Now, ex.Message, ex.StackTrace);
            }
            return domains;
        }

        /// <summary>
        /// Writes a string value under the suite key's UCEDT subkey, creating each level on the
        /// way, and returns false on any failure. CreateSubKey opens a key that already exists, so
        /// repeated calls only overwrite the value.
        /// </summary>
        public static Boolean WriteStatusintoRegistry(String strKeyName, String strKeyValue)
        {
            try
            {
                // On a 64-bit OS the path goes through SOFTWARE\Wow6432Node explicitly, so the
                // value lands in the same place that the readers below look.
                if (Environment.Is64BitOperatingSystem)
                {
                    RegistryKey regMasterKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node", true);
                    regMasterKey.CreateSubKey("SysazoAuditor Suite");
                    RegistryKey regSuiteKey = regMasterKey.OpenSubKey("SysazoAuditor Suite", true);
                    regSuiteKey.CreateSubKey("SysazoAuditor Suite");
                    RegistryKey regProductKey = regSuiteKey.OpenSubKey("SysazoAuditor Suite", true);
                    regProductKey.CreateSubKey("UCEDT");
                    RegistryKey regLogicKey = regProductKey.OpenSubKey("UCEDT", true);
                    regLogicKey.SetValue(strKeyName, strKeyValue);
                }
                else
                {
                    RegistryKey regMasterKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software", true);
                    regMasterKey.CreateSubKey("SysazoAuditor Suite");
                    RegistryKey regSuiteKey = regMasterKey.OpenSubKey("SysazoAuditor Suite", true);
                    regSuiteKey.CreateSubKey("SysazoAuditor Suite");
                    RegistryKey regProductKey = regSuiteKey.OpenSubKey("SysazoAuditor Suite", true);
                    regProductKey.CreateSubKey("UCEDT");
                    RegistryKey regLogicKey = regProductKey.OpenSubKey("UCEDT", true);
                    regLogicKey.SetValue(strKeyName, strKeyValue);
                }

            }

            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads one value from the named subkey below the suite key and returns its text. If any
        /// key in the chain or the value is missing, the null dereference is swallowed and "" is
        /// returned, so callers cannot tell absent from empty.
        /// </summary>
        public static string ReadStatusFromRegistry(String strKeyName, String strSubKeyName)
        {
            string strKeyValue = "";
            try
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    // Each OpenSubKey in this chain returns null for a missing key, and the next
                    // call then throws into the empty catch.
                    strKeyValue = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node", true).OpenSubKey("SysazoAuditor Suite").OpenSubKey("SysazoAuditor Suite").OpenSubKey(strSubKeyName).GetValue(strKeyName).ToString();
                }
                else
                {
                    strKeyValue = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("SysazoAuditor Suite").OpenSubKey("SysazoAuditor Suite").OpenSubKey(strSubKeyName).GetValue(strKeyName).ToString();
                }
            }

            catch (Exception)
            {

            }
            return strKeyValue;
        }

        /// <summary>
        /// Same as the overload above with the subkey fixed to UCEDT, so it reads back what
        /// WriteStatusintoRegistry writes.
        /// </summary>
        public static string ReadStatusFromRegistry(String strKeyName)
        {
            string strKeyValue = "";
            try
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    strKeyValue = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node", true).OpenSubKey("SysazoAuditor Suite").OpenSubKey("SysazoAuditor Suite").OpenSubKey("UCEDT").GetValue(strKeyName).ToString();
                }
                else
                {
                    strKeyValue = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("SysazoAuditor Suite").OpenSubKey("SysazoAuditor Suite").OpenSubKey("UCEDT").GetValue(strKeyName).ToString();
                }
            }

            catch (Exception)
            {

            }
            return strKeyValue;
        }

        /// <summary>
        /// Decides support expiry from two counts and the license's support date. The count in
        /// LCILPEL.txt is compared with the count saved in MSCilpel.txt, and MSCilpel.txt is
        /// created from the LCILPEL count on the first run that is still within the support date. A
        /// zero or unreadable count on either side yields true.
        /// </summary>
        public static bool GetIfSupportExpired(LicenseAccessor licenseAccessor)
        {
            Boolean bExpired = false;
            // Both count files are looked up in the entry assembly's directory.
            String strApplicationDirectory = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            String strFilePath = strApplicationDirectory + "\\LCILPEL.txt";
            double dLicExpiryCount = 0;
            String strLicExpiryCount = "";
            if (File.Exists(strFilePath))
            {
                Boolean bFlag = false;
                // Each line after the first line containing "CILPEL" is decrypted and parsed, so
                // the last such line sets the count. A failed parse sets dLicExpiryCount to 0, and
                // strLicExpiryCount keeps the decrypted text of that same last line.
                String[] strContents = System.IO.File.ReadAllLines(strFilePath, System.Text.Encoding.Unicode);
                foreach (String s in strContents)
                {
                    if (s.Contains("CILPEL"))
                    {
                        bFlag = true;
                    }
                    else
                    {
                        if (bFlag == true)
                        {
                            char[] charsToTrim = { '\n', '\r', ' ' };
                            s.Trim(charsToTrim);
                            strLicExpiryCount = Common.DecryptStringNew(s);
                            double.TryParse(strLicExpiryCount, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out dLicExpiryCount);
                            // Only finite values are kept as a count; anything else becomes 0 and
                            // is handled as no count below.
                            if (double.IsNaN(dLicExpiryCount) || double.IsInfinity(dLicExpiryCount))
                            {
                                dLicExpiryCount = 0;
                            }
                        }

                    }
                }
            }


            //Check SettingsGlobal File ..........................

            var settingsGlobalFile = strApplicationDirectory + "\\MSCilpel.txt";
            double msCount = 0;
            if (File.Exists(settingsGlobalFile))
            {
                String[] strContents = System.IO.File.ReadAllLines(settingsGlobalFile, System.Text.Encoding.Unicode);
                // Only the first line is used: both paths through the loop body end in break.
                for (int line = 0; line < strContents.Length; line++)
                {
                    var s = strContents[line];
                    char[] charsToTrim = { '\n', '\r', ' ' };
                    s.Trim(charsToTrim);
                    var outString = Common.DecryptStringNew(s);
                    // A failed parse leaves msCount at 0, which marks support as expired in the
                    // branch further down.
                    double.TryParse(outString, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out msCount);
                    if (double.IsNaN(msCount) || double.IsInfinity(msCount))
                    {
                        msCount = 0;
                        break;
                    }

                    break;
                }
            }

            // This branch is the first-run path: there is no saved count yet.
            if (!File.Exists(settingsGlobalFile))
            {
                // SupportExpiry returns the date as text, which is parsed against the current
                // culture's full pattern list plus two fixed day-first patterns.
                var date = licenseAccessor.SupportExpiry();

                CultureInfo enUs = new CultureInfo("en-US");
                CultureInfo currentCult = CultureInfo.CurrentCulture;
                var date2 = DateTime.UtcNow;
                List<string> allDateTimeFormatPatterns2 = new List<string>();
                allDateTimeFormatPatterns2 = currentCult.DateTimeFormat.GetAllDateTimePatterns().ToList();
                if (!allDateTimeFormatPatterns2.Contains("dd/MM/yyyy HH:mm:ss"))
                {
                    allDateTimeFormatPatterns2.Add("dd/MM/yyyy HH:mm:ss");
                }

                // The two designators are replaced with AM and PM so that the "tt" pattern can
                // match them under InvariantCulture.
                var supportDate = date.Replace("上午", "AM").Replace("下午", "PM");
                if (!allDateTimeFormatPatterns2.Contains("dd/MM/yyyy tt hh:mm:ss"))
                {
                    allDateTimeFormatPatterns2.Add("dd/MM/yyyy tt hh:mm:ss");
                }

                // The Boolean result is ignored. On failure date2 becomes DateTime.MinValue, so
                // the check below treats an unparsable support date as passed.
                DateTime.TryParseExact(supportDate, allDateTimeFormatPatterns2.ToArray(),
                                           CultureInfo.InvariantCulture, DateTimeStyles.None,
                                           out date2);

                // A positive number of hours from the support date to local now means the date has
                // passed.
                if (DateTime.Now.Subtract(date2).TotalHours > 0)
                {
                    bExpired = true;
                }
                else
                {
                    // No usable count in LCILPEL.txt, so expired even though the date has not
                    // passed.
                    if (dLicExpiryCount == 0)
                    {
                        bExpired = true;
                    }
                    else
                    {
                        // The decrypted LCILPEL text is re-encrypted and saved as the baseline
                        // count in MSCilpel.txt.
                        String strMSCount = Common.EncryptStringNew(strLicExpiryCount);
                        String strTempDirectory = strApplicationDirectory + "\\Temp";
                        if (!Directory.Exists(strTempDirectory))
                        {
                            Directory.CreateDirectory(strTempDirectory);
                        }

                        try
                        {
                            string tempFilePath = strApplicationDirectory + "\\Temp\\MSCilpel.txt";
                            string finalFilePath = strApplicationDirectory + "\\MSCilpel.txt";
                            File.WriteAllText(tempFilePath, strMSCount, System.Text.Encoding.Unicode);
                            // The file is written in Temp and then copied with overwrite set to
                            // false, so an existing MSCilpel.txt is not replaced. On this branch
                            // the file was absent at the check above.
                            File.Copy(tempFilePath, finalFilePath, false);
                            File.Delete(tempFilePath);
                        }
                        catch
                        {
                            // On any failure the temp file is removed; the method still returns
                            // false here, since neither expiry condition held.
                            if (File.Exists(strApplicationDirectory + "\\Temp\\MSCilpel.txt"))
                            {
                                File.Delete(strApplicationDirectory + "\\Temp\\MSCilpel.txt");
                            }
                        }
                    }
                }
            }
            else if (msCount == 0)
            {
                // A saved count that is zero, unparsable or not finite marks support as expired.
                bExpired = true;
            }
            else if (dLicExpiryCount == 0)
            {
                bExpired = true;
            }
            else
            {
                // The date is checked only when the LCILPEL count is above the saved one. Example:
                // saved 10 and file 12 leads to the date check; saved 10 and file 8 skips it and
                // returns false.
                if (dLicExpiryCount > msCount)
                {
                    // The same support-date parsing as in the first-run branch; a failed parse
                    // again gives MinValue and so expiry.
                    var date = licenseAccessor.SupportExpiry();
                    CultureInfo enUs = new CultureInfo("en-US");
                    CultureInfo currentCult = CultureInfo.CurrentCulture;
                    var date2 = DateTime.UtcNow;
                    List<string> allDateTimeFormatPatterns2 = new List<string>();
                    allDateTimeFormatPatterns2 = currentCult.DateTimeFormat.GetAllDateTimePatterns().ToList();
                    if (!allDateTimeFormatPatterns2.Contains("dd/MM/yyyy HH:mm:ss"))
                    {
                        allDateTimeFormatPatterns2.Add("dd/MM/yyyy HH:mm:ss");
                    }

                    var supportDate = date.Replace("上午", "AM").Replace("下午", "PM");
                    if (!allDateTimeFormatPatterns2.Contains("dd/MM/yyyy tt hh:mm:ss"))
                    {
                        allDateTimeFormatPatterns2.Add("dd/MM/yyyy tt hh:mm:ss");
                    }

                    DateTime.TryParseExact(supportDate, allDateTimeFormatPatterns2.ToArray(),
                                               CultureInfo.InvariantCulture, DateTimeStyles.None,
                                               out date2);
                    if (DateTime.Now.Subtract(date2).TotalHours > 0)
                    {
                        bExpired = true;
                    }
                    else
                    {
                        String strMSCount = Common.EncryptStringNew(strLicExpiryCount);
                        String strTempDirectory = strApplicationDirectory + "\\Temp";
                        if (!Directory.Exists(strTempDirectory))
                        {
                            Directory.CreateDirectory(strTempDirectory);
                        }

                        try
                        {
                            string tempFilePath = strApplicationDirectory + "\\Temp\\MSCilpel.txt";
                            string finalFilePath = strApplicationDirectory + "\\MSCilpel.txt";
                            File.WriteAllText(tempFilePath, strMSCount, System.Text.Encoding.Unicode);
                            File.Copy(tempFilePath, finalFilePath, false);
                            File.Delete(tempFilePath);
                        }
                        catch
                        {
                            if (File.Exists(strApplicationDirectory + "\\Temp\\MSCilpel.txt"))
                            {
                                File.Delete(strApplicationDirectory + "\\Temp\\MSCilpel.txt");
                            }
                        }
                    }
                }
            }
            // False only when support has not expired: either the first run, still within the date
            // and with a nonzero count, or a run where both counts are nonzero and the date either
            // has not passed or was not checked.
            return bExpired;
        }

        /// <summary>
        /// Reads the encrypted status value under the LCILPEL subkey. Returns true with
        /// LicenseValid only when it decrypts to exactly "FALSE". Any other status, an empty one
        /// included, returns false with a reason taken from the stored error text.
        /// </summary>
        public static bool HasValidLicense(string domainName, ErrorAndLog errorAndLog, out LicenseStatus reasonForInvalid)
        {
            string Status = "";
            bool bIsInvalid = true;
            string strEncryptedvalue = "";
            strEncryptedvalue = ReadStatusFromRegistry("SharePoint Online_Stat", "LCILPEL");
            // An empty read (value missing) is not decrypted and stays "", which takes the branch
            // that returns false.
            if (strEncryptedvalue != "")
            {
                strEncryptedvalue = Common.DecryptStringNew(strEncryptedvalue);
            }
            Status = strEncryptedvalue;
            if (Status != "FALSE")
            {
                bIsInvalid = false;
                String strTemp = ReadStatusFromRegistry("SharePoint Online_Err", "LCILPEL");
                strTemp = Common.DecryptStringNew(strTemp);

                // Checks run in order and the first substring found wins. Both "Trial has expired"
                // and "License has expired" map to LicenseExpired, and text matching none of them
                // maps to NoLicenseFound.
                if (strTemp.Contains("Trial has expired"))
                {
                    reasonForInvalid = LicenseStatus.LicenseExpired;
                }
                else if (strTemp.Contains("No license found"))
                {
                    reasonForInvalid = LicenseStatus.NoLicenseFound;
                }
                else if (strTemp.Contains("Warning: Currently not tracking changes as number of enabled users has exceeded the number of licensed users"))
                {
                    reasonForInvalid = LicenseStatus.EnabledUsersExceedLicCount;
                }
                else if (strTemp.Contains("License has expired"))
                {
                    reasonForInvalid = LicenseStatus.LicenseExpired;
                }
                else if (strTemp.Contains("Support has expired"))
                {
                    reasonForInvalid = LicenseStatus.SupportExpired;
                }
                else
                {
                    reasonForInvalid = LicenseStatus.NoLicenseFound;
                }
            }

            else
            {
                bIsInvalid = true;
                reasonForInvalid = LicenseStatus.LicenseValid;
            }

            return bIsInvalid;
        }

        /// <summary>
        /// Builds the SourceDomainInfo for one domain. It gates on HasValidLicense unless
        /// bypassLicenseCheck is set, then reads the cleanup and user-check times, the credentials
        /// and API host, the audit selections and the audit database connection from the domain
        /// key. Any exception is logged and the object is returned as filled so far.
        /// </summary>
        public static SourceDomainInfo GetSourceDomainInfo(string domainName, ErrorAndLog errorAndLog, Boolean bypassLicenseCheck = false)
        {
            // Cached culture data is refreshed first, so the current-culture ToString and TryParse
            // of DelRecDate below use the present user settings.
            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();

            SourceDomainInfo sourceDomainInfo = new SourceDomainInfo();
            sourceDomainInfo.DomainName = domainName;
            sourceDomainInfo.BackupDumpFilePath = new List<string>();
            LicenseStatus lStatus;
            try
            {
                lStatus = LicenseStatus.LicenseValid;

                if (!bypassLicenseCheck)
                {
                    bool bExists = RegistryUtility.HasValidLicense(domainName, errorAndLog, out lStatus);

                    // Returns at once with LicenseExists false and the reason from
                    // HasValidLicense; nothing else is read.
                    if (bExists == false)
                    {
                        sourceDomainInfo.LicenseExists = false;

                        sourceDomainInfo.LicenseStatus = lStatus;
                        return sourceDomainInfo;
                    }
                }

                sourceDomainInfo.LicenseExists = true;

                // With bypassLicenseCheck set, the status stays LicenseValid without any registry
                // read.
                sourceDomainInfo.LicenseStatus = lStatus;

                string subkeyPath = Common.RegistryDefaultSpDomainsList + "\\" + domainName;
                using (Microsoft.Win32.RegistryKey subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subkeyPath, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {
                    String[] strValueNames = subKey.GetValueNames();

                    // DelRecDate cases: present but empty means now is written back and used;
                    // present and set means it is parsed with the current culture, and a failed
                    // parse gives DateTime.MinValue; absent means yesterday at this time is used
                    // and nothing is written.
                    DateTime lastCleanupRunDate = DateTime.Now;
                    if (strValueNames.Contains("DelRecDate"))
                    {
                        string dateTime = subKey.GetValue("DelRecDate").ToString();
                        if (string.IsNullOrEmpty(dateTime))
                        {
                            // Written with the current culture's default format, which is the
                            // format the TryParse at the next read expects.
                            RegistryUtility.SetLastCleanUpTime(sourceDomainInfo.DomainName, lastCleanupRunDate.ToString(), errorAndLog);
                        }
                        else
                        {
                            DateTime.TryParse(dateTime, out lastCleanupRunDate);
                        }
                    }
                    else
                    {
                        lastCleanupRunDate = lastCleanupRunDate.AddDays(-1);
                    }

                    sourceDomainInfo.LastOldRecordsCleanupTime = lastCleanupRunDate;

                    //Last Users Check Time
                    DateTime lastLicensedUserCheckTime = DateTime.Now;
                    if (strValueNames.Contains("UserUpdateTime"))
                    {
                        string dateTime = subKey.GetValue("UserUpdateTime").ToString();
                        if (string.IsNullOrEmpty(dateTime))
                        {
                            // Seeded in the invariant format, the same form the parse in the else
                            // branch reads.
                            RegistryUtility.SetUserUpdateTime(sourceDomainInfo.DomainName, lastLicensedUserCheckTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), errorAndLog);
                        }
                        else
                        {
                            // This parse uses InvariantCulture, unlike DelRecDate, as the value is
                            // written in the invariant month-first format.
                            DateTime.TryParse(dateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out lastLicensedUserCheckTime);
                        }
                    }
                    else
                    {
                        // As with DelRecDate, a missing value is taken as one day ago and is not
                        // stored.
                        lastLicensedUserCheckTime = lastLicensedUserCheckTime.AddDays(-1);
                    }
                    sourceDomainInfo.LicensedUsersCheckTime = lastLicensedUserCheckTime;

                    using (Microsoft.Win32.RegistryKey subKeyGlobalAdmin = subKey.OpenSubKey("Globaladmininfo", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl))
                    {
                        // Without Globaladmininfo the method returns here, leaving the host,
                        // credentials, audit lists and connection string unset; the using still
                        // disposes subKey.
                        if (subKeyGlobalAdmin == null)
                            return sourceDomainInfo;

                        strValueNames = subKeyGlobalAdmin.GetValueNames();
                        // The default host applies when SubscriptionType is absent or matches none
                        // of the four plan names.
                        sourceDomainInfo.ManagementApiHost = "manage.office.com";
                        if (strValueNames.Contains("SubscriptionType"))
                        {
                            String SubscriptionType = subKeyGlobalAdmin.GetValue("SubscriptionType").ToString().Trim();
                            if (SubscriptionType == "Enterprise plan")
                            { sourceDomainInfo.ManagementApiHost = "manage.office.com"; }
                            if (SubscriptionType == "GCC government plan")
                            { sourceDomainInfo.ManagementApiHost = "manage-gcc.office.com"; }
                            if (SubscriptionType == "GCC High government plan")
                            { sourceDomainInfo.ManagementApiHost = "manage.office365.us"; }
                            if (SubscriptionType == "DoD government plan")
                            { sourceDomainInfo.ManagementApiHost = "protection.apps.mil"; }
                        }


                        // A user name and password are set only when both values exist; the
                        // password is stored decrypted.
                        if ((strValueNames.Contains("m_strUserID")) && (strValueNames.Contains("m_strPass")))
                        {
                            sourceDomainInfo.UserName = subKeyGlobalAdmin.GetValue("m_strUserID").ToString();
                            sourceDomainInfo.Password = Common.DecyptString(subKeyGlobalAdmin.GetValue("m_strPass").ToString());
                        }

                        // The app credentials are set only when all three values exist; only the
                        // secret is decrypted.
                        if ((strValueNames.Contains("m_strTenantUrl")) && (strValueNames.Contains("m_strClientID")) && (strValueNames.Contains("m_strSecretValue")))
                        {
                            sourceDomainInfo.TenantURL = subKeyGlobalAdmin.GetValue("m_strTenantUrl").ToString();
                            sourceDomainInfo.ClientID = subKeyGlobalAdmin.GetValue("m_strClientID").ToString();
                            sourceDomainInfo.SecretValue = Common.DecyptString(subKeyGlobalAdmin.GetValue("m_strSecretValue").ToString());



                        }

                        subKeyGlobalAdmin.Close();
                    }

                    using (Microsoft.Win32.RegistryKey subKeyObjectsToAudit = subKey.OpenSubKey("ObjectstoAudit", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl))
                    {
                        // If ObjectstoAudit is missing, the subkey is null and this throws into
                        // the catch, so the domain comes back without audit lists or a connection
                        // string.
                        strValueNames = subKeyObjectsToAudit.GetValueNames();
                        if ((strValueNames.Contains("m_strMBCombo")) && (strValueNames.Contains("strListValues")))
                        {
                            sourceDomainInfo.ObjectToAuditSelectionRule = GetObjectRuleEnumFromString(subKeyObjectsToAudit.GetValue("m_strMBCombo").ToString());
                            sourceDomainInfo.ObjectsToAudit = new List<string>();
                            // The list value is '*'-separated, and empty pieces are dropped;
                            // example: "a**b*" gives ["a", "b"].
                            foreach (var element in subKeyObjectsToAudit.GetValue("strListValues").ToString().Split('*').ToList())
                            {
                                if (!string.IsNullOrEmpty(element))
                                {
                                    sourceDomainInfo.ObjectsToAudit.Add(element);
                                }
                            }
                        }
                        subKeyObjectsToAudit.Close();
                    }

                    using (Microsoft.Win32.RegistryKey subKeyOperationsToAudit = subKey.OpenSubKey("OperationstoAudit", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl))
                    {
                        strValueNames = subKeyOperationsToAudit.GetValueNames();
                        if ((strValueNames.Contains("m_strMBCombo")) && (strValueNames.Contains("strListValues")))
                        {
                            // Uses the same mapping and format as the object list above; an
                            // unknown combo text gives All.
                            sourceDomainInfo.OperationsToAuditSelectionRule = GetObjectRuleEnumFromString(subKeyOperationsToAudit.GetValue("m_strMBCombo").ToString());
                            sourceDomainInfo.OperationsToAudit = new List<string>();
                            foreach (var element in subKeyOperationsToAudit.GetValue("strListValues").ToString().Split('*').ToList())
                            {
                                if (!string.IsNullOrEmpty(element))
                                {
                                    sourceDomainInfo.OperationsToAudit.Add(element);
                                }
                            }
                        }
                        subKeyOperationsToAudit.Close();
                    }

                    using (Microsoft.Win32.RegistryKey subKeyAuditDBInfo = subKey.OpenSubKey("Auditdatabaseinfo", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl))
                    {
                        strValueNames = subKeyAuditDBInfo.GetValueNames();
                        // strSQLAuthn is not among the checked names; when it is absent the
                        // login given is used.
                        if ((strValueNames.Contains("strServerName")) && (strValueNames.Contains("strDBName")) && (strValueNames.Contains("strLogin")) && (strValueNames.Contains("strPassword")))
                        {
                            string strServerName = subKeyAuditDBInfo.GetValue("strServerName").ToString();
                            string strDBName = subKeyAuditDBInfo.GetValue("strDBName").ToString();
                            string strLogin = subKeyAuditDBInfo.GetValue("strLogin").ToString();
                            string strPassword = Common.DecyptString(subKeyAuditDBInfo.GetValue("strPassword").ToString());
                            string strSQLAuthn = subKeyAuditDBInfo.GetValue("strSQLAuthn", "").ToString();
                            // The connection string is built only when server, database, login and
                            // password are all present.
                            sourceDomainInfo.SqlConnectionString = Common.GetConnectionString(strServerName, strDBName, strLogin, strPassword, strSQLAuthn);
                        }
                        subKeyAuditDBInfo.Close();
                    }

                    subKey.Close();
                    subKey.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetSourceDomainInfo", DateTime.Now, ex.Message, ex.StackTrace);
            }
            // Runs only when the method reaches the end; the early returns inside the try skip it.
            GC.Collect();
            return sourceDomainInfo;
        }

        /// <summary>
        /// Stores the encrypted user count as SPUserCount in the domain's LicInfo subkey, creating
        /// that subkey first if needed. A missing domain key throws at the first OpenSubKey result
        /// and is logged.
        /// </summary>
        public static void SetUserCount(string domainName, string userCount, ErrorAndLog errorAndLog)
        {
            try
            {
                if (!Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList + "\\" + domainName, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl).GetSubKeyNames().Contains("LicInfo"))
                {
                    Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList + "\\" + domainName, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl).CreateSubKey("LicInfo");
                }

                using (Microsoft.Win32.RegistryKey subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList + "\\" + domainName + "\\LicInfo", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl))
                {
                    subKey.SetValue("SPUserCount", Common.EncryptString(userCount));
                    subKey.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "SetUserCount", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Does the same as SetUserCount, but the LicInfo subkey sits directly under the
        /// domains-list key rather than under one domain.
        /// </summary>
        public static void SetCollectiveUserCount(string userCount, ErrorAndLog errorAndLog)
        {
            try
            {
                if (!Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl).GetSubKeyNames().Contains("LicInfo"))
                {
                    Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl).CreateSubKey("LicInfo");
                }

                using (Microsoft.Win32.RegistryKey subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList + "\\LicInfo", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl))
                {
                    subKey.SetValue("SPUserCount", Common.EncryptString(userCount));
                    subKey.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "SetUserCount", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the domain's UserUpdateTime, or now when the value is absent or the read throws.
        /// A present but unparsable value yields DateTime.MinValue, since TryParse uses the current
        /// culture here.
        /// </summary>
        public static DateTime GetUserUpdateTime(string domainName, ErrorAndLog errorAndLog)
        {
            DateTime userUpdateTime = DateTime.Now;
            try
            {

                // Opened read-only, since only a value is read.
                using (Microsoft.Win32.RegistryKey subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList + "\\" + domainName))
                {
                    if (subKey.GetValueNames().Contains("UserUpdateTime"))
                    {
                        DateTime.TryParse(subKey.GetValue("UserUpdateTime").ToString(), out userUpdateTime);
                    }
                    subKey.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetUserUpdateTime", DateTime.Now, ex.Message, ex.StackTrace);
            }
            return userUpdateTime;
        }

        /// <summary>
        /// Stores the time text as given; GetSourceDomainInfo passes it in the invariant
        /// "MM/dd/yyyy HH:mm:ss" format.
        /// </summary>
        public static void SetUserUpdateTime(string domainName, string userUpdateTime, ErrorAndLog errorAndLog)
        {
            try
            {
                using (Microsoft.Win32.RegistryKey subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList + "\\" + domainName, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl))
                {
                    subKey.SetValue("UserUpdateTime", userUpdateTime);
                    subKey.Close();

                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "SetUserUpdateTime", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Stores the bounds of the last tracked window; EDate is the value that GetStartDate later
        /// returns as the next start.
        /// </summary>
        public static void SetStartAndEndDate(string domainName, string startDate, string endDate, ErrorAndLog errorAndLog)
        {
            try
            {
                using (Microsoft.Win32.RegistryKey subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList + "\\" + domainName, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl))
                {
                    subKey.SetValue("SDate", startDate); //Last Track time
                    subKey.SetValue("EDate", endDate);
                    subKey.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "SetStartAndEndDate", DateTime.Now, ex.Message, ex.StackTrace);
            }

        }

        /// <summary>
        /// Returns the next window's start as the stored EDate, except that a missing or empty
        /// EDate, or one that falls on today or later, gives now minus one day in the invariant
        /// format.
        /// </summary>
        public static string GetStartDate(string domainName, ErrorAndLog errorAndLog)
        {
            string strStartDate = String.Empty;
            try
            {
                using (Microsoft.Win32.RegistryKey subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList + "\\" + domainName, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl))
                {
                    if (subKey.GetValueNames().Contains("EDate"))
                    {
                        strStartDate = subKey.GetValue("EDate").ToString();
                    }

                    if (string.IsNullOrEmpty(strStartDate))
                    {
                        DateTime date = DateTime.Now;
                        date = date.AddDays(-1);
                        strStartDate = date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        DateTime myDate;
                        // EDate is written in the invariant month-first format. An unparsable EDate
                        // becomes DateTime.MinValue, which is far in the past and is kept as is.
                        DateTime.TryParse(strStartDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out myDate);

                        DateTime currentDate = DateTime.Now;
                        currentDate = currentDate.Date;

                        // Whole days are compared. An EDate from yesterday gives exactly 24 hours
                        // and is kept; one from earlier today gives 0 and a future one gives a
                        // negative value, and both are replaced.
                        if (currentDate.Subtract(myDate.Date).TotalHours < 24)
                        {
                            DateTime date = DateTime.Now;
                            date = date.AddDays(-1);
                            strStartDate = date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                        }
                    }

                    subKey.Close();
                }

            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetStartDate", DateTime.Now, ex.Message, ex.StackTrace);
            }


            return strStartDate;
        }

        /// <summary>
        /// Returns the current local time in the invariant "MM/dd/yyyy HH:mm:ss" format, the same
        /// format GetStartDate produces, so the two can bound one window.
        /// </summary>
        public static string GetEndDate(string domainName, ErrorAndLog errorAndLog)
        {
            string strEndDate = String.Empty;
            try
            {
                strEndDate = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetEndDate", DateTime.Now, ex.Message, ex.StackTrace);
            }

            return strEndDate;
        }

        /// <summary>
        /// Stores the cleanup time text as given. GetSourceDomainInfo parses it back with the
        /// current culture, so callers should pass current-culture text, as GetSourceDomainInfo
        /// itself does.
        /// </summary>
        public static void SetLastCleanUpTime(string domainName, string lastCleanupRunDate, ErrorAndLog errorAndLog)
        {
            try
            {
                using (Microsoft.Win32.RegistryKey subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList + "\\" + domainName, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl))
                {
                    subKey.SetValue("DelRecDate", lastCleanupRunDate); //Last Cleanup time
                    subKey.Close();

                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "SetLastCleanUpTime", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }
    }
}
