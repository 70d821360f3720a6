/*
 * Holds one refresh history row: dataset and request ids, an integer row id, text start, end,
 * status and reason, a nullable duration, and a service exception kept as raw JSON text.
 */
using System;

namespace PowerAutomateFlowGenerator.Models
{
    public class RefreshHistoryModel
    {
        public string DataSetId { get; set; }
        public string RequestId { get; set; }
        public TimeSpan? RefreshTime { get; set; }
        public string DataSetName { get; set; }
        public int Id { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string Status { get; set; }
        public string Reason { get; set; }
        public string ServiceExceptionJson { get; set; }
    }
}
