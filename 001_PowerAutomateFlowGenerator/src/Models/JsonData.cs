/*
 * Holds a recurrence text, a start date and a separate start time string.
 */
using System;

namespace PowerAutomateFlowGenerator.Models
{
    public class JsonData
    {
        public string Reccurence { get; set; }
        public DateTime StartDate { get; set; }
        public string StartTime { get; set; }
    }
}
