/*
 * Links a refresh id to its dataset and a nullable previous refresh duration.
 */
using System;

namespace PowerAutomateFlowGenerator.Models
{
    public class RefreshHistoryAttempt
    {
        public string DatasetID { get; set; }
        public string DatasetName { get; set; }
        public string RefreshID { get; set; }
        public TimeSpan? PreviousRefreshTime { get; set; }
 
    }
}
