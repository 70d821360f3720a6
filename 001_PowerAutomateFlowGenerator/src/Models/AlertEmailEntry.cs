/*
 * Holds one alert email record: an integer id, the dataset it concerns, a text timestamp and the
 * email content.
 */
namespace PowerAutomateFlowGenerator.Models
{
    public class AlertEmailEntry
    {

        public int ID { get; set; }
        public string DatasetID { get; set; }
        public string DatasetName { get; set; }
        public string Timestamp { get; set; }
        public string EmailContent { get; set; }
    }
}
