/*
 * Plain data holders for alert records. The first class is a flat record carrying every alert
 * field plus one list per alert kind, so one object can carry several groups of alerts together.
 * The other two classes hold the fields of one workspace sharing alert and one dataset refresh
 * alert. All members are auto-properties with no logic, so values come from whatever code builds
 * or deserializes them.
 */
using System.Collections.Generic;

namespace PowerAutomateFlowGenerator.Models
{
    public class AlertslistDetails
    {
        public string WorkspaceID { get; set; }
        public string WorkspaceName { get; set; }
        public string sharingAccessUserEmail { get; set; }
        public string GrantTypeAccess { get; set; }
        public string AlertType { get; set; }
        public string EmailSendTime { get; set; }
        public string AlertCategory { get; set; }
        public string datasetname { get; set; }
        public string datasetid { get; set; }
        public string RecipientEmail { get; set; }
        public string AccessUserEmail { get; set; }
        public string PrincipalType { get; set;}
        public string username { get; set; }

        /// <summary>
        /// Differs from datasetname only in letter case; the two are separate properties holding
        /// separate values, and likewise DatasetID and datasetid.
        /// </summary>
        public string DataSetName { get; set; }

        public string DatasetID { get; set; }

        /// <summary>
        /// None of these lists has an initializer, so each is null until assigned and readers must
        /// check before iterating.
        /// </summary>
        public List<WorkspaceSharingAlert> WorkspaceSharingAlert { get; set; }
        public List<DatasetRefreshAlert> DatasetRefreshAlert { get; set; }
        public List<DatasetSharingAlert> DatasetSharingAlert { get; set; }
        public List<DatasetTake_Over> DatasetTake_Over { get; set; }

        public List<DatasetRefreshHistoryShareAlert> DatasetRefreshHistoryShareAlert { get; set; }


    }

    public class WorkspaceSharingAlert
    {
        public string WorkspaceID { get; set; }
        public string WorkspaceName { get; set; }
        public string sharingAccessUserEmail { get; set; }
        public string GrantTypeAccess { get; set; }
        public string AlertType { get; set; }
        public string EmailSendTime { get; set; }
        public string AlertCategory { get; set; }
        public string datasetname { get; set; }
        public string datasetid { get; set; }
        public string RecipientEmail { get; set; }
    }
    public class DatasetRefreshAlert
    {
        public string datasetname { get; set; }
        public string datasetid { get; set; }
        public string AlertType { get; set; }
        public string RecipientEmail { get; set; }
        public string EmailSendTime { get; set; }
        public string AlertCategory { get; set; }
        /// <summary>
        /// Only code in the same assembly can set WorkspaceID; every other property here has a
        /// public setter.
        /// </summary>
        public string WorkspaceID { get; internal set; }
        public string WorkspaceName { get; set; }
        public string sharingAccessUserEmail { get; set; }
        public string GrantTypeAccess { get; set; }
        public string username { get; set; }
    }

}
