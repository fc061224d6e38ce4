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
                    // A zero timeout means a second instance exits at once instead of waiting.
                    if (!m.WaitOne(0, false))
                        return;
                    GC.Collect();
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new SPBGCS());
                    m.ReleaseMutex();
                }
            }
            catch
            {

            }
        }
    }
}
