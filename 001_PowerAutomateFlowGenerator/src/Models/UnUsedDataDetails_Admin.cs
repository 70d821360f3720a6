/*
 * Describes an artifact for an administrator view: id, name, type, size in megabytes kept as text,
 * creation and last access times, owner and workspace name.
 */
using System;

namespace PowerAutomateFlowGenerator.Models
{
    public class UnUsedDataDetails_Admin
    {
        public string ArtifactID_Admin { get; set; }
        public string DisplayName_Admin { get; set; }
        public string ArtifactType_Admin { get; set; }
        public string ArtifactSizeInMB_Admin { get; set; }
        public DateTime createdDateTime_Admin { get; set; }
        public DateTime lastAccessedDateTime_Admin { get; set; }
        public string DatasetOwner { get; set; }
        public string WorkspaceName { get; set; }
    }
}
