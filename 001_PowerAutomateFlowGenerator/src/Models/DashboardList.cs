/*
 * Lists one dashboard by id, display name and web address.
 */
namespace PowerAutomateFlowGenerator.Models
{
    public class DashboardList
    {
        public string DashboardID { get; set; }
        public string DashboardName { get; set; }
        public string DashboardWebUrl { get; set; }
    }
}
