/*
 * Describes a dashboard tile by id, title and subtitle, with the ids of the report and dataset it
 * refers to.
 */
namespace PowerAutomateFlowGenerator.Models
{
    public class DashboardTiles
    {
        public string TileID { get; set; }
        public string TileTitle { get; set; }
        public string TileSubTitle { get; set; }
        public string ReportID { get; set; }
        public string DatasetID { get; set; }
    }
}
