/*
 * Records an alert about a dataset takeover: dataset and workspace, alert type and category,
 * recipient and send time as text, the email tied to the takeover, and the access grant with its
 * user and principal type.
 */
namespace PowerAutomateFlowGenerator.Models
{
    public class DatasetTake_Over
    {
        public string datasetname { get; set; }
        public string datasetid { get; set; }
        public string AlertType { get; set; }
        public string RecipientEmail { get; set; }
        public string EmailSendTime { get; set; }
        public string AlertCategory { get; set; }
        public string Datasettakeover_Email { get; set; }
        public string GrantTypeAccess { get; set; }
        public string AccessUserEmail { get; set; }
        public string PrincipalType { get; set; }
        public string WorkspaceID { get; set; }
        public string Workspacename { get; set; }

    }
}
