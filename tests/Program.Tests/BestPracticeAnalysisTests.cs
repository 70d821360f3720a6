/*
 * Builds a small tabular model from JSON, loads it through a temporary .bim file and runs the
 * shipped Best Practice Analyzer rules over it. Each failure becomes a ListExtract row, and
 * RuleService.InitializeData sorts the rows into categories, rules and failed objects. The test
 * then checks that every rule ends up either failed or in PassedRules, and never in both. A second
 * test checks that FixScriptHelper.GetLinqPath builds the expression that reaches a column, a
 * measure or a calculation item, with a quote in a table name escaped.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PowerAutomateFlowGenerator.Helpers;
using PowerAutomateFlowGenerator.Models;
using PowerAutomateFlowGenerator.Services;
using TabularEditor.BestPracticeAnalyzer;
using TabularEditor.TOMWrapper;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The analysis job as LoadBPAnalyzer runs it: a model file is loaded, the shipped rules are
    /// applied, and RuleService groups the failures for the category tabs.
    /// </summary>
    public class BestPracticeAnalysisTests
    {
        /// <summary>
        /// Margin gives its expression as an array of lines and has no format string or
        /// description, while Total has both. The test below expects one Performance failure on the
        /// Amount column and one DAX Expressions failure on Margin.
        /// </summary>
        private const string ModelBim = @"{
  ""name"": ""Sales"", ""compatibilityLevel"": 1567,
  ""model"": {
    ""tables"": [ {
      ""name"": ""Sales"", ""description"": ""Sales lines"",
      ""columns"": [
        { ""name"": ""Amount"", ""dataType"": ""double"", ""sourceColumn"": ""Amount"", ""summarizeBy"": ""none"" },
        { ""name"": ""Key"", ""dataType"": ""string"", ""sourceColumn"": ""Key"" } ],
      ""measures"": [
        { ""name"": ""Total"", ""expression"": ""SUM(Sales[Amount])"", ""formatString"": ""#,0"", ""description"": ""Sum"" },
        { ""name"": ""Margin"", ""expression"": [ ""SUM(Sales[Amount])"", "" / 2"" ] } ] } ]
  }
}";

        /// <summary>
        /// Every call writes a new file under a random name, so the two models loaded in one test
        /// never overwrite each other.
        /// </summary>
        private static Model LoadModel(string json)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".bim");
            File.WriteAllText(path, json);
            return new TabularModelHandler(path, null).Model;
        }

        [Fact]
        public void FailuresAreGroupedByCategoryAndRuleAndTheOtherRulesPass()
        {
            var analyzer = new Analyzer();
            analyzer.SetModel(LoadModel(ModelBim), null);

            // The second argument is the literal "Sales" for every result.
            var failures = analyzer.AnalyzeAll().Select(result => ListExtract.FromResult(result, "Sales")).ToList();
            var failedCategories = failures.Select(f => f.Category).Distinct().OrderBy(c => c).ToList();
            var failedRuleIds = failures.Select(f => f.RuleID).Distinct().ToList();
            // InitializeData fills the static RuleService.RuleData, and the assertions after it
            // read that shared state, so this call has to come first.
            RuleService.InitializeData(failures, analyzer.AllRules);

            var categories = RuleService.RuleData.FailedCategories;
            // The grouped categories must be exactly the distinct failed categories, compared
            // after sorting both sides.
            Assert.Equal(failedCategories, categories.Select(c => c.CategoryName).OrderBy(c => c));
            var performance = Assert.Single(categories, c => c.CategoryName == "Performance");
            var floating = Assert.Single(performance.Rules);
            Assert.Equal("Amount", Assert.Single(floating.FailedModels).ObjectName);
            // The property is spelled Sevirity in the model.
            Assert.Equal(2, floating.FailedModels[0].Sevirity);

            var dax = Assert.Single(categories, c => c.CategoryName == "DAX Expressions");
            Assert.Equal("Margin", Assert.Single(Assert.Single(dax.Rules).FailedModels).ObjectName);

            // Each rule is counted once, either as passed or as one distinct failed ID. For
            // example, 60 rules with 3 failed IDs needs 57 passed rules, and the next line rules
            // out any overlap.
            Assert.Equal(analyzer.AllRules.Count(), RuleService.RuleData.PassedRules.Count + failedRuleIds.Count);
            Assert.DoesNotContain(RuleService.RuleData.PassedRules, r => failedRuleIds.Contains(r.ID));
            Assert.Equal(6, analyzer.AllRules.Select(r => r.Category).Distinct().Count());
        }

        [Fact]
        public void FixScriptPathsReachColumnsAndMeasuresFromModel()
        {
            // The JSON escape puts a real quote into the table name, Sa"les. Only the table is
            // renamed, because only the table's name is followed by a description.
            Model model = LoadModel(ModelBim.Replace(@"""name"": ""Sales"", ""description""", @"""name"": ""Sa\""les"", ""description"""));
            Table table = model.Tables[0];
            var helper = new FixScriptHelper();

            // Column paths are wrapped in an "as Column" cast, while measure paths are not.
            Assert.Equal(@"(Model.Tables[""Sa\""les""].Columns[""Amount""] as Column)",
                helper.GetLinqPath(new FailedModelDetail { TabularObject = table.Columns["Amount"] }));
            Assert.Equal(@"Model.Tables[""Sa\""les""].Measures[""Total""]",
                helper.GetLinqPath(new FailedModelDetail { TabularObject = table.Measures["Total"] }));

            // This model's only table is a calculation group, so its item is reached through
            // CalculationItems and cast to CalculationItem.
            Model calculationGroupModel = LoadModel(@"{ ""model"": { ""tables"": [ { ""name"": ""Time"",
                ""calculationGroup"": { ""calculationItems"": [ { ""name"": ""YTD"", ""expression"": ""SELECTEDMEASURE()"" } ] } } ] } }");
            Assert.Equal(@"(Model.Tables[""Time""].CalculationItems[""YTD""] as CalculationItem)",
                helper.GetLinqPath(new FailedModelDetail { TabularObject = calculationGroupModel.Tables[0].CalculationItems["YTD"] }));
        }
    }
}
