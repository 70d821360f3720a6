/*
 * Groups the models that failed one rule under that rule's ID, name, description and severity.
 */
using System.Collections.Generic;
using System.Linq;
using TabularEditor.BestPracticeAnalyzer;

namespace PowerAutomateFlowGenerator.Models
{
    public class GroupedFailedCase
    {
        public string RuleID { get; set; }
        public string RuleName { get; set; }

        public string Description { get; set; }

        public int Severity { get; set; }

        public List<FailedModelDetail> FailedModels { get; set; }

        /// <summary>
        /// True only if FailedModels is set and every entry has CanFix; an empty list also gives
        /// true.
        /// </summary>
        public bool CanShowFixScript => FailedModels != null && FailedModels.All(model => model.CanFix);


    }
}
