/*
 * Holds a dataset read from JSON plus owner, link, refresh time and threshold fields that have no
 * JSON mapping.
 */
using Newtonsoft.Json;
using System;

namespace PowerAutomateFlowGenerator.Models
{
    public class Datasets
    {
        /// <summary>
        /// JSON "id" fills Name and "name" fills DisplayName, so Name holds the identifier, not the
        /// display text.
        /// </summary>
        [JsonProperty("id")]
        public string Name { get; set; }
        [JsonProperty("name")]
        public string DisplayName { get; set; }
        public string Dataseturl { get; set; }
        public string DatasetOwner { get; set; }
        public TimeSpan? RefreshTime { get; set; }
        public string RefreshThresholds { get; set; }
    }
}
