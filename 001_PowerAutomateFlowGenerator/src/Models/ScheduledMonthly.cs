/*
 * Holds a dataset's monthly schedule with nullable start and end dates and refresh figures, and
 * turns a TimeSpan into short display text.
 */
using System;

namespace PowerAutomateFlowGenerator.Models
{
    public class ScheduledMonthly
    {
        public string DatasetID { get; set; }
        public DateTime? StartDate { get; set; }
        public string Time { get; set; }
        public string Timezone { get; set; }
        public int Occurance { get; set; }
        public string Type { get; set; }
        public string DatasetOwner { get; set; }
        public DateTime? EndDate { get; internal set; }
        public string DatasetName { get; set; }
        public TimeSpan? RefreshTime { get; set; }
        public string AvgRefreshTime { get; set; }
        public string Status { get; set; }
        public string itemToRemove { get; set; }

        //Convert TimeSpan value to text
        public String FormatTime(TimeSpan timeSpan)
        {
            // Picks the largest unit reached and shows tenths of a second by integer-dividing
            // milliseconds by 100. 1h 5m 3.456s gives "1 Hrs 5 Min 3.4 Sec"; 26h shows as "26
            // Hrs"; 2m 30.9s gives "2 Min 30.9 Sec"; 42.75s gives "42.7 Sec".
            if (timeSpan.TotalHours >= 1)
            {
                return string.Format("{0} Hrs {1} Min {2}.{3} Sec", ((int)timeSpan.TotalHours), timeSpan.Minutes, timeSpan.Seconds, (timeSpan.Milliseconds / 100));

            }
            else if (timeSpan.TotalMinutes >= 1)
                return string.Format("{0} Min {1}.{2} Sec", ((int)timeSpan.TotalMinutes), timeSpan.Seconds, (timeSpan.Milliseconds / 100));
            else
                return string.Format("{0}.{1} Sec", timeSpan.Seconds, (timeSpan.Milliseconds / 100));
        }
    }
}
