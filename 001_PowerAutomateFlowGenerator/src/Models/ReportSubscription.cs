/*
 * Describes one report subscription for an administrator view: artifact and report ids and name,
 * enabled state, frequency text, start and end dates, and the owner and subscribed user with the
 * user's type.
 */
using System;

namespace PowerAutomateFlowGenerator.Models
{
    public class ReportSubscription
    {
        public string ArtifactID_Admin { get; set; }
        public string ArtifactRepName_Admin { get; set; }
        public bool IsEnabled { get; set; }
        public string Frequency { get; set; }
        public string ArtifactRepID_Admin { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string OwnerEmail_Admin { get; set; }
        public string UserEmail_Admin { get; set; }
        public string UserType_Admin { get; set; }
    }
}
