/*
 * Describes a workspace member: name, email, access text, principal type, a display index and an
 * admin flag only this assembly can set.
 */
using System;

namespace PowerAutomateFlowGenerator.Models
{
    public class Workspaceusers
    {
        public string Name { get; set; }
        public string EmailID { get; set; }
        public string UserAccess { get; set; }
        public bool IsAdmin { get; internal set; }
        public string PrincipalType { get; set; }
        public int Index { get; set; }
    }
}
