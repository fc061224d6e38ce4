using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Xunit;

// The tests share the program's folder (tenant folders, ProcessedDb) and the stand-ins: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SPBGCS.Tests
{
    /// <summary>
    /// Runs a test's body in a process of its own, started as "mono SPBGCS.Tests.exe", so that the
    /// program's code finds an entry assembly and an executable path in this folder (the test host
    /// has neither), and the body gets a registry (MONO_REGISTRY_PATH) and a log root
    /// (programdata) of its own, both read once per process.
    /// </summary>
    public static class InProgram
    {
        private const string ChildVariable = "SPBGCS_TEST_CHILD";

        /// <summary>
        /// In the test host: runs the calling test method in a child process, fails with its
        /// output when it fails, and returns true. In that child: returns false, so the body runs.
        /// </summary>
        public static bool Started(object test, [CallerMemberName] string method = null)
        {
            if (Environment.GetEnvironmentVariable(ChildVariable) != null)
            {
                return false;
            }
            string home = Temp.NewFolder();
            string output = Run("mono", Quote(Path.Combine(BinFolder, "SPBGCS.Tests.exe")) + " " + test.GetType().FullName + " " + method, home, 300000, out int exitCode);
            Assert.True(exitCode == 0, output);
            return true;
        }

        /// <summary>Build folder of the tests, which holds SPBGCS.exe too (the test host runs a shadow copy).</summary>
        public static string BinFolder
        {
            get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); }
        }

        /// <summary>Folder of the checkout, for the files under stubs/.</summary>
        public static string RepositoryFolder
        {
            get
            {
                string folder = BinFolder;
                while (!Directory.Exists(Path.Combine(folder, "stubs")))
                {
                    folder = Path.GetDirectoryName(folder);
                }
                return folder;
            }
        }

        /// <summary>
        /// Starts a program with registry/, programdata/ and its working folder under home, and
        /// waits for it; gives its output.
        /// </summary>
        public static string Run(string fileName, string arguments, string home, int timeoutMs, out int exitCode)
        {
            StringBuilder output = new StringBuilder();
            Process process = Start(fileName, arguments, home);
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            if (!process.WaitForExit(timeoutMs))
            {
                process.Kill();
            }
            process.WaitForExit();
            exitCode = process.ExitCode;
            lock (output)
            {
                return output.ToString();
            }
        }

        public static Process Start(string fileName, string arguments, string home)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = home
            };
            startInfo.EnvironmentVariables[ChildVariable] = "1";
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(home, "registry");
            startInfo.EnvironmentVariables["programdata"] = Path.Combine(home, "programdata");
            return Process.Start(startInfo);
        }

        /// <summary>Entry point of the child: runs one test method, reports a failure by exit code.</summary>
        public static int Main(string[] args)
        {
            Console.SetError(Console.Out);
            try
            {
                Type type = typeof(InProgram).Assembly.GetType(args[0], true);
                MethodInfo method = type.GetMethod(args[1]);
                method.Invoke(Activator.CreateInstance(type), null);
                return 0;
            }
            catch (TargetInvocationException ex)
            {
                Console.WriteLine(ex.InnerException);
                return 1;
            }
        }

        private static string Quote(string path)
        {
            return "\"" + path + "\"";
        }
    }

    public static class Temp
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "spbgcs-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
