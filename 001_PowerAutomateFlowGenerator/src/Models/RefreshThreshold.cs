/*
 * Internal model reading Name and DisplayName from JSON and holding a threshold time as text.
 */
using Newtonsoft.Json;

namespace PowerAutomateFlowGenerator.Models
{
    internal class RefreshThreshold
    {
        [JsonProperty("Name")]
        public string Name { get; set; }
        [JsonProperty("DisplayName")]
        public string DisplayName { get; set; }

        public string RefreshThreshold_Time { get; set; }
    }
}
