using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Microsoft.Win32;
using ProgramForm = global::SPBGCS.SPBGCS;

namespace SPBGCS.Tests
{
    /// <summary>
    /// The program's form, set up as its constructor does (queues, log, limits from the registry) but
    /// without its five workers, so that a test starts the worker it tries, or calls the form's own
    /// handlers, and the rest stays still.
    /// </summary>
    public class ProgramParts
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        public readonly ProgramForm Form = (ProgramForm)FormatterServices.GetUninitializedObject(typeof(ProgramForm));

        public ProgramParts()
        {
            GC.SuppressFinalize(Form);
            Set("m_siteInfoWaitingQueue", new WaitingQueue<SourceDomainInfo>());
            Set("m_bRunAudit", true);
            Set("m_ErrorAndLog", new ErrorAndLog(DateTime.Now, true));
            Set("m_nMaxDegreeOfParallelism", RegistryUtility.GetMaxDegreeOfParallelism(Log));
            Set("m_nAuditIterationInterval", RegistryUtility.GetWaitInterval(Log));
            Set("m_AuditFinishWaitingQueue", new WaitingQueue<SourceDomainInfo>());
            Set("m_strTenantsUnderAudit", new List<string>());
        }

        public ErrorAndLog Log { get { return Get<ErrorAndLog>("m_ErrorAndLog"); } }
        public WaitingQueue<SourceDomainInfo> SiteQueue { get { return Get<WaitingQueue<SourceDomainInfo>>("m_siteInfoWaitingQueue"); } }
        public WaitingQueue<SourceDomainInfo> AuditFinishQueue { get { return Get<WaitingQueue<SourceDomainInfo>>("m_AuditFinishWaitingQueue"); } }
        public List<string> TenantsUnderAudit { get { return Get<List<string>>("m_strTenantsUnderAudit"); } }

        public T Get<T>(string property)
        {
            return (T)typeof(ProgramForm).GetProperty(property, Private).GetValue(Form);
        }

        public void Set(string property, object value)
        {
            typeof(ProgramForm).GetProperty(property, Private).SetValue(Form, value);
        }

        /// <summary>Starts one of the form's endless workers (its DoWork method) on a background thread.</summary>
        public void StartWorker(string doWork)
        {
            MethodInfo method = typeof(ProgramForm).GetMethod(doWork, Private);
            new Thread(() => method.Invoke(Form, new object[] { null, null })) { IsBackground = true }.Start();
        }

        public object Call(string method, params object[] arguments)
        {
            return CallPrivate(Form, method, arguments);
        }

        /// <summary>Calls a private method of the program's code; ref arguments come back in the array.</summary>
        public static object CallPrivate(object target, string method, params object[] arguments)
        {
            try
            {
                return target.GetType().GetMethod(method, Private).Invoke(target, arguments);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>Waits until the condition holds, or fails after the timeout.</summary>
        public static void WaitFor(Func<bool> condition, int seconds, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("Waited " + seconds + " s for " + what);
                }
                Thread.Sleep(200);
            }
        }

        /// <summary>The tenant's folder beside the program, where its dumps go.</summary>
        public static string TenantFolder(string domain)
        {
            return Path.Combine(InProgram.BinFolder, Common.AlterUrlToFileName(domain) + "(SharePoint Online)");
        }
    }
}
