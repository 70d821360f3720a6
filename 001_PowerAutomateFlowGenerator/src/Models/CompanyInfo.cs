/*
 * Holds a company name, designation, country and phone as plain strings, with no logic.
 */
namespace PowerAutomateFlowGenerator.Models
{
    public class CompanyInfo
    {
        public string CompanyName { get; set; }
        public string Designation { get; set; }

        public string Country { get; set; }
        public string Phone { get; set; }

    }
}
