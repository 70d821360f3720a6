/*
 * Reads a JSON "Name" value into DisplayName.
 */
using Newtonsoft.Json;

namespace PowerAutomateFlowGenerator.Models
{
    public class DatasetsName
    {
        [JsonProperty("Name")]
        public string DisplayName { get; set; }
    }
}
