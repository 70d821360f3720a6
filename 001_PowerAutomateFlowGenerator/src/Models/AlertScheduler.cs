/*
 * Describes one alert schedule for a dataset with a start and end time. The protected constructor
 * leaves the static Create methods as the only way to build one outside subclasses.
 */
using System;

namespace PowerAutomateFlowGenerator.Models
{
    public class AlertScheduler
    {
        public static AlertScheduler Create() { return new AlertScheduler(); }
        /// <summary>
        /// The internal overload sets all four properties on a fresh instance, so only code in this
        /// assembly can build a filled schedule in one call.
        /// </summary>
        internal static AlertScheduler Create(string alertType, string datasetID, DateTime startTime, DateTime endTime)
        {
            AlertScheduler create = Create();
            create.AlertType = alertType;
            create.DatasetId = datasetID;
            create.StartTime = startTime;
            create.EndTime = endTime;
            return create;
        }
        protected AlertScheduler() { }
        public virtual string AlertType { get; set; }
        public virtual string DatasetId { get; set; }
        public virtual DateTime StartTime { get; set; }
        public virtual DateTime EndTime { get; set; }
    }
}
