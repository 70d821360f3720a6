/*
 * Carries one dataset's identity, owner, link and refresh schedule, with days, time and time zone
 * all kept as unparsed strings.
 */
namespace PowerAutomateFlowGenerator.Models
{
    public class CompleteDatasets
    {
        public string DatasetID { get; set; }
        public string DatasetName { get; set; }
        public string DatasetOwner { get; set; }
        public string ScheduledDays { get; set; }
        public string ScheduledTime { get; set; }
        public string ScheduledTimeZone { get; set; }
        public string DatasetUrl { get; set; }
    }
}
