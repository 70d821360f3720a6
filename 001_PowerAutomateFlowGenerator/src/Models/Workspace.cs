/*
 * Pairs a workspace id with its name.
 */
namespace PowerAutomateFlowGenerator.Models
{
    public class Workspace
    {
        public string WorkspaceID { get; set; }
        public string WorkspaceName { get; set; }
    }
}
