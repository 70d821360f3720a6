/*
 * Holds the same fields as DatasetRefreshHistoryShareAlert, with different casing on some names
 * such as datasetname and datasetid. WorkspaceID has an internal setter, so only code in this
 * assembly can assign it.
 */
namespace PowerAutomateFlowGenerator.Models
{
    public class DatasetSharingAlert
    {
        public string datasetname { get; set; }
        public string datasetid { get; set; }
        public string AlertType { get; set; }
        public string RecipientEmail { get; set; }
        public string EmailSendTime { get; set; }
        public string AlertCategory { get; set; }
        public string WorkspaceID { get; internal set; }
        public string WorkspaceName { get; set; }
        public string sharingAccessUserEmail { get; set; }
        public string GrantTypeAccess { get; set; }
        public string AccessUserEmail { get; set; }
        public string PrincipalType { get; set; }

    }
}
