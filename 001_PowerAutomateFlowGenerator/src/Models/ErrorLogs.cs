/*
 * Describes one logged error with a MongoDB ObjectId key, message, description, creation time and
 * source.
 */
using MongoDB.Bson;
using System;

namespace PowerAutomateFlowGenerator.Models
{
    public class ErrorLogs
    {
        public ObjectId ErrorID { get; set; }
        public string ErrorMessage { get; set; }
        public string Description { get; set; }
        public DateTime CreatedOn { get; set; }
        public string Source { get; set; }
    }
}
