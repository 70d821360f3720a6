/*
 * Describes an alert to trigger: its type, target and reference id, the email addresses to notify,
 * a start and end given as a date plus separate time text, and a recurrence text.
 */
using System;
using System.Collections.Generic;

namespace PowerAutomateFlowGenerator.Models
{
    public class TriggerAlert
    {
        public string Alerttype { get; set; }
        public string Alerton { get; set; }
        public string ReferenceID { get; set; }
        public List<string> AlertEmail { get; set; }
        public DateTime startDate { get; set; }
        public string startTime { get; set; }
        public DateTime endDate { get; set; }
        public string endTime { get; set; }
        public string Reccurence { get; set; }
    }
}
