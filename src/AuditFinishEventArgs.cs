/*
 * Carries one audit run's collected data, success flag, partial-result flag and error text to
 * completion handlers.
 */
using System;

namespace SPBGCS
{
    public class AuditFinishEventArgs : EventArgs
    {
        public System.Collections.Generic.List<AuditData> AuditDataList { get; set; }
        public bool Success { get; set; }
        public bool IsPartial { get; set; }
        public string ErrorString { get; set; }
    }
}
