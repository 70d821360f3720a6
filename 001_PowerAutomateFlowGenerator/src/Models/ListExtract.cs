/*
 * Turns a TabularEditor analyzer result into a flat row for binding and grouping. The row copies
 * the rule's category, severity, fix expression, ID and description, and keeps a reference to the
 * flagged object. ModelName comes from the caller. FromResult never sets RuleCategory, so that
 * property stays null unless set elsewhere.
 */
using TabularEditor.BestPracticeAnalyzer;
using TabularEditor.TOMWrapper;

namespace PowerAutomateFlowGenerator.Models
{
    /// <summary>
    /// One flattened row per rule hit on one model object, with the severity, fix expression
    /// and rule identity copied alongside the live tabular object.
    /// </summary>
    public class ListExtract
    {
        public string ModelName { get; set; }
        public string Category { get; set; }
        public string RuleName { get; set; }
        /// <summary>
        /// Holds a reference to the analyzed object itself, through its interface.
        /// </summary>
        public ITabularObject TabularObject { get; set; }
        public string ObjectName { get; set; }
        public string ObjectType { get; set; }
        public int Severity { get; set; }
        public bool CanFix { get; set; }
        public string FixExpression { get; set; }
        public string RuleID { get; set; }
        public string Description { get; set; }
        public string RuleCategory { get; set; }

        /// <summary>
        /// Several fields are read through result.Rule, so a result whose Rule is null throws here.
        /// </summary>
        public static ListExtract FromResult(AnalyzerResult result, string modelName)
        {
            return new ListExtract
            {
                ModelName = modelName,
                Category = result.Rule.Category,
                RuleName = result.RuleName,
                TabularObject = result.Object,
                ObjectName = result.ObjectName,
                ObjectType = result.ObjectType,
                Severity = result.Rule.Severity,
                CanFix = result.CanFix,
                FixExpression = result.Rule.FixExpression,
                RuleID = result.Rule.ID,
                Description = result.Rule.Description
            };
        }
    }
}
