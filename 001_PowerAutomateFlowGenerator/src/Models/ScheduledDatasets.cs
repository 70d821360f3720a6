/*
 * Holds one scheduled dataset row: identity, owner, link, schedule days, times and zone, refresh
 * type and status, all as text, plus a nullable measured refresh time and an average refresh time
 * kept as text.
 */
using System;

namespace PowerAutomateFlowGenerator.Models
{
    public class ScheduledDatasets
    {
        public string DatasetName { get; set; }
        public string DatasetID { get; set; }
        public string ScheduledDays { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string ScheduledTime { get; set; }
        public string ScheduledTimeZone { get; set; }
        public string DatasetOwner { get; set; }
        public string SchedDataseturl { get; set; }
        public string RefreshType { get; set; }
        public TimeSpan? RefreshTime { get; set; }
        public string AvgRefreshTime { get; set; }
        public string Status { get; set; }
    }
}
