/*
 * Holds a dataset's refresh time beside a threshold text and decimal hour and minute values.
 */
using Newtonsoft.Json;
using System;

namespace PowerAutomateFlowGenerator.Models
{
    public class TryThresholdBinding
    {
        public string DatasetName { get; set; }
        public string DatasetID { get; set; }
        public TimeSpan? RefreshTime { get; set; }
        public string RefreshThreshold { get; set; }
        public decimal RefreshHours { get; set; }
        public decimal RefreshMinutes { get; set; }
    }
}
