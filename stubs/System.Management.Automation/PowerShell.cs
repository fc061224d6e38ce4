// Stand-in for the Windows PowerShell engine (System.Management.Automation), which can't be had
// under Mono. It holds only the members LicenseHelper calls and hands the script on to the served
// engine, PowerShell 7 ("pwsh", the PowerShell dotnet tool, found on PATH): Invoke runs the added
// scripts in pwsh with the runspace's variables set to their values. As in PowerShell, a script
// error is not thrown to the caller.

using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management.Automation.Runspaces;
using System.Text;

namespace System.Management.Automation
{
    public class SessionStateProxy
    {
        internal readonly Dictionary<string, object> Variables = new Dictionary<string, object>();

        public void SetVariable(string name, object value)
        {
            Variables[name] = value;
        }
    }

    public class PowerShell
    {
        private readonly StringBuilder m_script = new StringBuilder();

        private PowerShell()
        {
        }

        public Runspace Runspace { get; set; }

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddScript(string script)
        {
            m_script.AppendLine(script);
            return this;
        }

        /// <summary>
        /// Runs the scripts in pwsh and waits for it to end. Its output is read and dropped, and a
        /// failing script leaves no trace but what the script itself wrote; a missing pwsh throws,
        /// as an engine that can't be loaded would.
        /// </summary>
        public void Invoke()
        {
            StringBuilder file = new StringBuilder();
            if (Runspace != null)
            {
                foreach (KeyValuePair<string, object> variable in Runspace.SessionStateProxy.Variables)
                {
                    file.Append('$').Append(variable.Key).Append(" = ").AppendLine(Literal(variable.Value));
                }
            }
            file.Append(m_script);

            string scriptPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ps1");
            File.WriteAllText(scriptPath, file.ToString(), new UTF8Encoding(true));
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo("pwsh", "-NoProfile -NonInteractive -ExecutionPolicy Bypass -File \"" + scriptPath + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                using (Process process = Process.Start(startInfo))
                {
                    process.ErrorDataReceived += (sender, e) => { };
                    process.BeginErrorReadLine();
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }
            }
            finally
            {
                File.Delete(scriptPath);
            }
        }

        /// <summary>
        /// A value as a PowerShell literal: $null, or a single-quoted string with its quotes
        /// doubled, so no value is read as script.
        /// </summary>
        private static string Literal(object value)
        {
            if (value == null)
            {
                return "$null";
            }
            return "'" + value.ToString().Replace("'", "''") + "'";
        }
    }
}

namespace System.Management.Automation.Runspaces
{
    public class InitialSessionState
    {
        private InitialSessionState()
        {
        }

        public static InitialSessionState CreateDefault()
        {
            return new InitialSessionState();
        }
    }

    public class Runspace
    {
        internal Runspace()
        {
            SessionStateProxy = new SessionStateProxy();
        }

        public SessionStateProxy SessionStateProxy { get; private set; }

        public void Open()
        {
        }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(InitialSessionState initialSessionState)
        {
            return new Runspace();
        }
    }
}
