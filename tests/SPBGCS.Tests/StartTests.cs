using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace SPBGCS.Tests
{
    public class StartTests
    {
        /// <summary>
        /// The start with the licence gate: the program started as the README says, with the sample
        /// tenant (no licence) in its registry, keeps running and reports the tenant as not
        /// tracked.
        /// </summary>
        [Fact]
        public void StartedProgramKeepsRunningAndReportsTheUnlicensedTenant()
        {
            string home = Temp.NewFolder();
            TestRegistry.CopyFolder(Path.Combine(InProgram.RepositoryFolder, "stubs", "sample-registry"), Path.Combine(home, "registry"));
            Process program = InProgram.Start("mono", "\"" + Path.Combine(InProgram.BinFolder, "SPBGCS.exe") + "\"", home);
            program.OutputDataReceived += (sender, e) => { };
            program.BeginOutputReadLine();
            try
            {
                string status = null;
                for (int second = 0; second < 60 && status == null; second++)
                {
                    Thread.Sleep(1000);
                    status = TestRegistry.ReadFromFolder(home, "https://contoso.sharepoint.com", "AG_COMM", "AG_COMM");
                }
                Assert.False(program.HasExited);
                Assert.Matches(@"^Connection failed on : \d{4}/\d\d/\d\d .*\.Reason : Not tracking changes as license for SharePoint Online server has expired\.", status);
            }
            finally
            {
                if (!program.HasExited)
                {
                    program.Kill();
                }
            }
        }

        /// <summary>
        /// The start after an instance that ended while holding the single-instance mutex: the
        /// program still starts and keeps running.
        /// </summary>
        [Fact]
        public void StartRunsAfterAnEndedInstanceLeftTheMutex()
        {
            if (InProgram.Started(this)) return;
            Mutex earlier = new Mutex(false, @"Global\C32647F2-957D-4D76-B9E6-88995E5DCA66");
            Thread ended = new Thread(() => earlier.WaitOne(0, false));
            ended.Start();
            ended.Join();

            Thread main = new Thread(() => typeof(Common).Assembly.GetType("SPBGCS.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null)) { IsBackground = true };
            main.SetApartmentState(ApartmentState.STA);
            main.Start();
            Assert.False(main.Join(5000), "the program ended at its start");
            GC.KeepAlive(earlier);
        }
    }
}
