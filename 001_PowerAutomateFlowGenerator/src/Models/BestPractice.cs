/*
 * Describes a best-practice rule by name, category, description and a severity kept as free text.
 */
namespace PowerAutomateFlowGenerator.Models
{
    public class BestPractice
    {
        public string Name { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public string Severity { get; set; }
    }
}
