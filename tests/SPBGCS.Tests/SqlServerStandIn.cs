/*
 * Starts a stub SQL Server process for the tests, listening on a loopback port picked as free and
 * storing its data in a fresh temporary folder. The constructor waits for the stub's first output
 * line before returning. Journal reads back what the stub logged for a database, and Parameter
 * pulls one string parameter out of a logged entry. Dispose stops the stub if it is still running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web.Script.Serialization;

namespace SPBGCS.Tests
{
    /// <summary>A SQL Server stand-in (stubs/SqlServer) of the test's own, on a free port.</summary>
    public sealed class SqlServerStandIn : IDisposable
    {
        private readonly Process m_process;

        public SqlServerStandIn()
        {
            // Port 0 makes the system assign a free port, which is read back and released so the
            // stub can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            DataFolder = Temp.NewFolder();
            string server = Path.Combine(InProgram.RepositoryFolder, "stubs", "SqlServer", "bin", "Debug", "net10.0", "SqlServer.dll");
            m_process = Process.Start(new ProcessStartInfo("dotnet", "\"" + server + "\" " + Port + " \"" + DataFolder + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the stub writes a line or closes its output, so the constructor returns
            // only after the stub has produced output.
            m_process.StandardOutput.ReadLine();
        }

        public int Port { get; private set; }

        public string DataFolder { get; private set; }

        /// <summary>The batches and calls journalled for a database: statement text and parameters.</summary>
        public List<Dictionary<string, object>> Journal(string database)
        {
            string file = Path.Combine(DataFolder, database, "journal.jsonl");
            // A database with no journal file yields an empty list rather than an error; the
            // raised MaxJsonLength keeps long statement texts from being rejected.
            return !File.Exists(file) ? new List<Dictionary<string, object>>()
                : File.ReadAllLines(file).Select(line => new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(line)).ToList();
        }

        public static string Parameter(Dictionary<string, object> call, string name)
        {
            // A missing parameters entry or name throws, and a non-string value fails the cast.
            return (string)((Dictionary<string, object>)call["parameters"])[name];
        }

        public void Dispose()
        {
            // Only a stub that is still running is killed, and the wait means it has ended when
            // Dispose returns.
            if (!m_process.HasExited)
            {
                m_process.Kill();
                m_process.WaitForExit();
            }
        }
    }
}
