/*
 * Pairs a dataset's id and name with a response status kept as text.
 */
namespace PowerAutomateFlowGenerator.Models
{
    public class DatasetRefreshStatus
    {
        public string DatasetId { get; set; } 
        public string DatasetName { get; set; }
        public string ResponseStatus { get; set; } 
    }
}
