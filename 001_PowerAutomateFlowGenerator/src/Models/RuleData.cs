/*
 * Holds analysis results: failed rules grouped by category, each with its failed models, and the
 * passed rules as a separate list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TabularEditor.BestPracticeAnalyzer;

namespace PowerAutomateFlowGenerator.Models
{
    public class RuleData
    {
        public List<RuleCategory> FailedCategories { get; set; } = new List<RuleCategory>();
        public List<BestPracticeRule> PassedRules { get; set; } = new List<BestPracticeRule>();
    }

    public class RuleCategory
    {
        public string CategoryName { get; set; }

        public List<RuleDetail> Rules { get; set; } = new List<RuleDetail>();
    }

    public class RuleDetail
    {
        public string RuleName { get; set; }
        public List<FailedModelDetail> FailedModels { get; set; } = new List<FailedModelDetail>();

        /// <summary>
        /// Starts empty, and nothing here fills it from FailedModels; because it is observable,
        /// bound views see items as they are added or removed.
        /// </summary>
        public ObservableCollection<FailedModelDetail> FilteredFailedModels { get; set; } = new ObservableCollection<FailedModelDetail>();
    }
}
