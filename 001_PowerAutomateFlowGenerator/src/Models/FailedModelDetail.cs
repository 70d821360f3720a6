using System;
using System.Collections.Generic;
using TabularEditor.BestPracticeAnalyzer;
using TabularEditor.TOMWrapper;

namespace PowerAutomateFlowGenerator.Models
{
    /// <summary>
    /// One model object that failed a best-practice rule, with the rule details and an optional
    /// fix.
    /// </summary>
    public class FailedModelDetail
    {
        public string ObjectName { get; set; }
        public string ObjectType { get; set; }
        public ITabularObject TabularObject { get; set; }
        public string RuleID { get; set; }
        public string RuleName { get; set; }
        public string Description { get; set; }
        public int Sevirity { get; set; }

        public string FixExpression { get; set; }

        public bool CanFix { get; set; }

        public string ParsedDescription { get; set; }
        public List<string> References { get; set; } = new List<string>();

        // Method to parse description and references dynamically
        public void ParseDescriptionAndReferences()
        {
            ParsedDescription = string.Empty;
            References.Clear();

            // Check if the description is null or empty
            if (string.IsNullOrWhiteSpace(Description))
                return;

            // Split the description by "Reference:", keeping an empty first part when the
            // description begins with the marker
            string[] splitParts = Description.Trim().Split(new[] { "Reference:" }, StringSplitOptions.None);

            // The first part is always the main description
            ParsedDescription = splitParts[0].Trim();

            // Loop through the remaining parts and add them as references
            for (int i = 1; i < splitParts.Length; i++)
            {
                string reference = splitParts[i].Trim();
                if (!string.IsNullOrEmpty(reference))
                {
                    References.Add(reference);
                }
            }
        }
    }
}
