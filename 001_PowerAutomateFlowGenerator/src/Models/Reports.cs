/*
 * Reads a report from JSON: id, name, weburl and embedurl map to ReportID, ReportName, WebURL and
 * EmbedURL.
 */
using Newtonsoft.Json;

namespace PowerAutomateFlowGenerator.Models
{
    public class Reports
    {
        [JsonProperty("id")]
        public string ReportID { get; set; }
        [JsonProperty("name")]
        public string ReportName { get; set; }
        [JsonProperty("weburl")]
        public string WebURL { get; set; }
        [JsonProperty("embedurl")]
        public string EmbedURL { get; set; }
    }
}
