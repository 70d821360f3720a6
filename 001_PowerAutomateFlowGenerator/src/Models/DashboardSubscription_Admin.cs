/*
 * Describes one dashboard subscription for an administrator view: dashboard and artifact ids and
 * name, enabled state, frequency text, a start and end date, and the owner and subscribed user
 * with the user's type.
 */
using System;

namespace PowerAutomateFlowGenerator.Models
{
    public class DashboardSubscription_Admin
    {
        public string ArtifactDashID_Admin { get; set; }
        public string ArtifactDashName_Admin { get; set; }
        public bool IsEnabled { get; set; }
        public string Frequency { get; set; }
        public string ArtifactID_Admin { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string OwnerEmail_Admin { get; set; }
        public string UserEmail_Admin { get; set; }
        public string UserType_Admin { get; set; }
    }
}
