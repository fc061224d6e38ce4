/*
 * Counts the users of a tenant who have licenses assigned by running a PowerShell script in a new
 * runspace. The script gets a client-credentials token, reads users and their assigned licenses
 * from Microsoft Graph, keeps those whose AssignedLicenses is not empty and writes the
 * Measure-Object summary to a text file. The C# side waits, reads that file back, takes the digits
 * of its Count line and deletes the file. Any exception is logged and the count comes back as 0.
 * Dispose and the finalizer only force a garbage collection.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Timers;
using System.Xml.Serialization;

using System.Management.Automation;

namespace SPBGCS
{
    public class LicenseHelper : IDisposable
    {
        ~LicenseHelper()
        {
            this.Dispose();
        }

        #region Public methods

        public void Dispose()
        {
            GC.Collect();
        }

        #endregion

        #region Private methods 

        /// <summary>
        /// To get a number of users for number of licenses 
        /// </summary>
        /// <returns>Returns the number of users for number of licenses</returns> 
        public static int GetLicensedUserCountModern(string ClientID, string ClientSecretVal, string TenantURL, string DomainName, ErrorAndLog errorAndLog)
        {
            // Stays 0 when the output file is missing, when it holds no Count line, or when any
            // step throws.
            int rst = 0;
            try
            {
                string root = System.IO.Directory.GetCurrentDirectory();
                if (DomainName.Contains("https://"))
                {
                    string url = DomainName.Substring(8);
                    url += "(SharePoint Online)";
                    if (!System.IO.Directory.Exists(root + Path.DirectorySeparatorChar + url))
                    {
                        System.IO.Directory.CreateDirectory(root + Path.DirectorySeparatorChar + url);
                        root = root + Path.DirectorySeparatorChar + url + Path.DirectorySeparatorChar + "SPOLicUserCount.txt ";
                    }
                    else
                    {
                        root = root + Path.DirectorySeparatorChar + url + Path.DirectorySeparatorChar + "SPOLicUserCount.txt ";
                    }
                }
                // Removes output left by an earlier run, so the file checked after the script can
                // only come from this call.
                if (System.IO.File.Exists(root))
                {
                    System.IO.File.Delete(root);
                }
                // Builds the token request body. The credential values are PowerShell variables
                // that are set on the runspace below, not pasted into the script text.
                StringBuilder tenantSB = new StringBuilder("$Body = @{\r\n'tenant' = $TenantUrlArg\r\n", 5);
                tenantSB.Append("'client_id' = $ClientIdArg\r\n");
                tenantSB.Append("'scope' = 'https://graph.microsoft.com/.default'\r\n");
                tenantSB.Append("'client_secret' = $ClientSecretArg\r\n");
                tenantSB.Append("'grant_type' = 'client_credentials'\r\n}\r\n");
                StringBuilder paramsSB = new StringBuilder("$Params = @{\r\n'Uri' = \"https://login.microsoftonline.com/vendortenant.onmicrosoft.com/oauth2/v2.0/token\"\r\n", 4);
                paramsSB.Append("'Method' = 'Post'\r\n");
                paramsSB.Append("'Body' = $Body\r\n");
                paramsSB.Append("'ContentType' = 'application/x-www-form-urlencoded'\r\n}\r\n");
                // Appending paramsSB and then concatenating turns the builder into text. The
                // script posts the token request, puts the access token in a Bearer header,
                // queries Graph users and pipes the licensed ones through Measure-Object into the
                // output file.
                string cmd = tenantSB.Append(paramsSB) + "\r\n$AuthResponse = Invoke-RestMethod @Params\r\n";
                cmd += "$Headers = @{\r\n'Authorization' =\"Bearer $($AuthResponse.access_token)\"\r\n}\r\n";
                cmd += "$Result = Invoke-RestMethod -Uri 'https://graph.microsoft.com/v1.0/users?$select=userPrincipalName,AssignedLicenses' -Headers $Headers\r\n";
                cmd += " $Result.value | Select-Object  userprincipalname,AssignedLicenses,skuId | where AssignedLicenses -NE \"\" | Measure-Object | Out-File -FilePath $OutFilePathArg";
                // The four variables must be set on the opened runspace before Invoke, because the
                // script reads them by name.
                Runspace runspace = RunspaceFactory.CreateRunspace(InitialSessionState.CreateDefault());
                runspace.Open();
                runspace.SessionStateProxy.SetVariable("TenantUrlArg", TenantURL);
                runspace.SessionStateProxy.SetVariable("ClientIdArg", ClientID);
                runspace.SessionStateProxy.SetVariable("ClientSecretArg", ClientSecretVal);
                runspace.SessionStateProxy.SetVariable("OutFilePathArg", root);
                PowerShell Ps = PowerShell.Create();
                Ps.Runspace = runspace;
                Ps.AddScript(cmd);
                // The returned objects are ignored. The result travels only through the file named
                // by OutFilePathArg.
                Ps.Invoke();
                GC.Collect();
                System.Threading.Thread.Sleep(3000);
                if (System.IO.File.Exists(root))
                {
                    System.IO.StreamReader streamReader = new System.IO.StreamReader(root);
                    // Out-File writes the Measure-Object properties one per line, such as "Count
                    // : 42".
                    string[] result = streamReader.ReadToEnd().Trim().Split('\n');
                    foreach (string line in result)
                    {
                        if (line.IndexOf("Count") > -1)
                        {
                            // Keeps only the digit characters of the first Count line, so "Count
                            // : 42" becomes 42. A line without digits makes the conversion throw,
                            // and the catch then leaves the result at 0.
                            rst = Convert.ToInt32(new string(line.ToCharArray().Where(c => char.IsDigit(c)).ToArray()));
                            break;
                        }
                    }
                    streamReader.Close();
                    System.IO.File.Delete(root);
                }
            }
            catch (System.Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "LicenseHelper", "GetLicensedUserCount1", DateTime.Now, ex.Message, ex.StackTrace);
            }
            return rst;
        }


        #endregion
    }
}
