using System;
using System.Windows.Forms;
using System.Threading;

namespace SPBGCS
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Fixed identifier that names the machine-wide mutex.
            const string programID = "C32647F2-957D-4D76-B9E6-88995E5DCA66";
            try
            {
                // The Global prefix makes the mutex span all sessions, so only one instance runs
                // on the machine.
                const string MutexName = @"Global\" + programID;
                using (var m = new Mutex(false, MutexName))
                {
                    // A zero timeout means a second instance exits at once instead of waiting. A
                    // mutex left by an instance that ended without releasing it is taken over.
                    bool bOwned;
                    try
                    {
                        bOwned = m.WaitOne(0, false);
                    }
                    catch (AbandonedMutexException)
                    {
                        bOwned = true;
                    }
                    if (!bOwned)
                        return;
                    GC.Collect();
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new SPBGCS());
                    m.ReleaseMutex();
                }
            }
            catch (Exception ex)
            {
                new ErrorAndLog(DateTime.Now, true).WriteLog(LogType.Error, "Program", "Main", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }
    }
}
