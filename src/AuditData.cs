/*
 * Serializable records for audit events: AuditData carries the flat fields of one event, with its
 * changed values held as ModifiedProperties entries, and AuditFinishData groups a list of those
 * records with a SourceDomainInfo. Disposing an AuditFinishData, whether called directly or from
 * its finalizer, drops both references and forces a garbage collection.
 */
using System;
using System.Collections.Generic;

namespace SPBGCS
{
    /// <summary>
    /// Every member is an auto-property with no initialiser, so unset values read as their
    /// defaults: Guid fields as Guid.Empty, CreationTime as DateTime.MinValue, and strings and the
    /// ModifiedProperties array as null.
    /// </summary>
    [Serializable]
    public class AuditData
    {
        public DateTime CreationTime { get; set; }
        public Guid OrganizationId { get; set; }
        public string Operation { get; set; }
        public string RecordType { get; set; }
        public string UserKey { get; set; }
        public string UserType { get; set; }
        public string Version { get; set; }
        public string ClientIP { get; set; }
        public string DomainName { get; set; }
        public string ObjectId { get; set; }
        public string UserId { get; set; }
        public string UserAgent { get; set; }
        public string EventSource { get; set; }
        public string ItemType { get; set; }
        public Guid ListId { get; set; }
        public string SourceRelativeUrl { get; set; }
        public string SourceFileName { get; set; }
        public ModifiedProperties[] ModifiedProperties { get; set; }
        public string EventData { get; set; }
        public string TargetUserOrGroupType { get; set; }
        public string DestinationRelativeUrl { get; set; }
        public string DestinationFileName { get; set; }
        public string DestinationFileExtension { get; set; }
        public string SourceFileExtension { get; set; }
        public string TargetUserOrGroupName { get; set; }
        public Guid ListItemUniqueId { get; set; }
        public Guid Id { get; set; }
        public string Workload { get; set; }
        public string ResultStatus { get; set; }
        public Guid Site { get; set; }
        public string SourceName { get; set; }
        public string MachineDomainInfo { get; set; }
        public string MachineId { get; set; }
        public string UserSharedWith { get; set; }
        public string SharingType { get; set; }
        public string CustomEvent { get; set; }
    }

    /// <summary>
    /// Name and both values are typed object, so whatever shape a deserializer produces for a
    /// changed property is kept as it is rather than converted.
    /// </summary>
    [Serializable]
    public class ModifiedProperties
    {
        public object Name { get; set; }
        public object NewValue { get; set; }
        public object OldValue { get; set; }
    }

    public class AuditFinishData:IDisposable
    {
        ~AuditFinishData()
        {
            Dispose();
        }
        public SourceDomainInfo SourceDomainInfo { get; set; }
        public List<AuditData> AuditData { get; set; }
        /// <summary>
        /// Clears both references and then forces a full garbage collection; the finalizer above
        /// calls this same method, so these steps also run when an instance is finalized.
        /// </summary>
        public void Dispose()
        {
            this.SourceDomainInfo = null;
            this.AuditData = null;

            GC.Collect();
        }
    }
}
