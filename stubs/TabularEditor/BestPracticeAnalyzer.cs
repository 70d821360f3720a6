// Stand-in for TabularEditor.BestPracticeAnalyzer: evaluates each rule's Dynamic LINQ expression over
// the model's objects of the types in the rule's Scope.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using Newtonsoft.Json;
using TabularEditor.TOMWrapper;

namespace TabularEditor.BestPracticeAnalyzer
{
    public class BestPracticeRule
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        /// <summary>1 high, 2 medium, 3 low.</summary>
        public int Severity { get; set; }
        /// <summary>Comma-separated object type names, e.g. "Column, Measure".</summary>
        public string Scope { get; set; }
        public string Expression { get; set; }
        public string FixExpression { get; set; }
        public int CompatibilityLevel { get; set; } = 1200;
    }

    public class AnalyzerResult
    {
        public BestPracticeRule Rule { get; set; }
        public ITabularObject Object { get; set; }
        public string RuleName => Rule.Name;
        public string ObjectName => Object.Name;
        public string ObjectType => Object.GetType().Name;
        public bool CanFix => !string.IsNullOrEmpty(Rule.FixExpression);
    }

    public class Analyzer
    {
        /// <summary>Where the rules are read from: BPARules.json beside the program.</summary>
        public static string DefaultRulesFile => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BPARules.json");

        public Analyzer()
        {
            AllRules = File.Exists(DefaultRulesFile)
                ? JsonConvert.DeserializeObject<List<BestPracticeRule>>(File.ReadAllText(DefaultRulesFile))
                : new List<BestPracticeRule>();
        }

        public Model Model { get; private set; }
        public IEnumerable<BestPracticeRule> AllRules { get; }

        public void SetModel(Model model, object modelRules)
        {
            Model = model;
        }

        /// <summary>A result for each object that a rule, of the model's compatibility level, finds.</summary>
        public IEnumerable<AnalyzerResult> AnalyzeAll()
        {
            if (Model == null) yield break;
            var objects = Model.AllObjects().ToList();
            foreach (var rule in AllRules.Where(r => r.CompatibilityLevel <= Model.CompatibilityLevel))
            {
                foreach (var typeName in (rule.Scope ?? "").Split(',').Select(s => s.Trim()).Where(s => s != ""))
                {
                    var ofType = objects.Where(o => o.GetType().Name == typeName).ToList();
                    if (ofType.Count == 0) continue;
                    // Cast to the object's own type, so that the expression can use that type's members.
                    var typed = ((IEnumerable)typeof(Enumerable).GetMethod(nameof(Enumerable.Cast))
                        .MakeGenericMethod(ofType[0].GetType()).Invoke(null, new object[] { ofType })).AsQueryable();
                    foreach (ITabularObject found in typed.Where(rule.Expression))
                        yield return new AnalyzerResult { Rule = rule, Object = found };
                }
            }
        }
    }
}
