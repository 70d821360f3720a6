/*
 * Reads a JSON "id" into Name, so Name holds the dataset identifier.
 */
using Newtonsoft.Json;

namespace PowerAutomateFlowGenerator.Models
{
    public class NonScheduledDatasets
    {
        [JsonProperty("id")]
        public string Name { get; set; }
    }
}
