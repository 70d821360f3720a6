/*
 * Records an alert about a dataset: which dataset and workspace, the alert type and category, who
 * received it and the send time as text, and the access grant behind it with the user given access
 * and the principal type.
 */
namespace PowerAutomateFlowGenerator.Models
{
    public class DatasetRefreshHistoryShareAlert
    {
        public string DataSetName { get; set; }
        public string DatasetID { get; set; }
        public string AlertType { get; set; }
        public string RecipientEmail { get; set; }
        public string EmailSendTime { get; set; }
        public string AlertCategory { get; set; }
        public string sharingAccessUserEmail { get; set; }
        public string GrantTypeAccess { get; set; }
        public string AccessUserEmail { get; set; }
        public string PrincipalType { get; set; }
        public string WorkspaceID { get; set; }
        public string Workspacename { get; set; }
    }
}
