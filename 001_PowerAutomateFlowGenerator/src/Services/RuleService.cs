/*
 * Splits a best-practice analysis into failures, grouped by category and then by rule, and the
 * rules that passed. Both lists are stored on the static RuleData for the rest of the app to read.
 */
using PowerAutomateFlowGenerator.Services;
using PowerAutomateFlowGenerator.Models;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using TabularEditor.BestPracticeAnalyzer;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace PowerAutomateFlowGenerator.Services
{
    public static class RuleService
    {
        /// <summary>
        /// Shared static state: each InitializeData call replaces both lists, and readers see the
        /// previous result until that call finishes.
        /// </summary>
        public static RuleData RuleData { get; private set; } = new RuleData();
        /// <summary>
        /// Two failed cases for rule R1 and one for R2, all in category C, with rules R1, R2 and
        /// R3, give FailedCategories [C: R1 with two models, R2 with one] and PassedRules [R3]. A
        /// rule passes only when no failed case has its ID, and the check scans failedCases for
        /// every rule. Passed copies carry only Category, Name, Severity, ID and Description.
        /// </summary>
        public static void InitializeData(
         List<ListExtract> failedCases,
         IEnumerable<BestPracticeRule> allRules)
        {
            // 2) Transform failedCases into FailedCategories
            var failedCategories = failedCases
                        .GroupBy(item => item.Category)
                        .Select(group => new RuleCategory
                        {
                            CategoryName = group.Key,
                            Rules = group.GroupBy(rule => rule.RuleName)
                                         .Select(subGroup => new RuleDetail
                                         {
                                             RuleName = subGroup.Key,
                                             FailedModels = subGroup.Select(item => new FailedModelDetail
                                             {
                                                 ObjectName = item.ObjectName, 
                                                 ObjectType = item.ObjectType, 
                                                 TabularObject = item.TabularObject, 
                                                 RuleID = item.RuleID, 
                                                 RuleName = item.RuleName,
                                                 CanFix = item.CanFix, 
                                                 FixExpression = item.FixExpression, 
                                                 Description = item.Description,
                                                 Sevirity = item.Severity
                                             }).ToList()
                                         })
                                         .ToList()
                        })
                        .ToList();

            // 3) Transform allRules into PassedRules by excluding failedCases
            var passedRules = allRules
                .Where(rule => !failedCases.Any(failed => failed.RuleID == rule.ID))
                .Select(rule => new BestPracticeRule
                {
                    Category = rule.Category,
                    Name = rule.Name,
                    Severity = rule.Severity,
                    ID = rule.ID,
                    Description = rule.Description
                })
                .ToList();

            // Assigned only after both lists are built, so an exception during grouping leaves the
            // previous data in place.
            RuleData.FailedCategories = failedCategories;
            RuleData.PassedRules = passedRules;
        }
    }
}
