/*
 * Runs a best-practice analysis over every tabular model file found under a folder and shows the
 * results in this window's labels, gauges and lists. LoadBPAnalyzer finds the model files, derives
 * a model name for each, analyzes it and hands the results to RuleService, whose failed and passed
 * collections become the window's shared fields. Each later file overwrites those fields, so the
 * display ends up showing the last file processed. TabControl_SelectionChanged records the
 * selected tab header and reloads the lists from the same fields, and the two Transform methods
 * strip a "[header]" tag from rule names.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Gauges;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PowerAutomateFlowGenerator.Models;
using PowerAutomateFlowGenerator.Services;
using TabularEditor.BestPracticeAnalyzer;
using TabularEditor.TOMWrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Serialization;
using System.Windows.Markup;
using System.IO;
using System.Windows.Shapes;
using Path = System.IO.Path;
using Rectangle = System.Windows.Shapes.Rectangle;
using TextBox = System.Windows.Controls.TextBox;
using System.Drawing;

namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Interaction logic for AlertsNotifications.xaml
    /// </summary>
    public partial class AlertsNotifications : Window
    {
        #region Methods
        public void LoadBPAnalyzer()
        {
            try
            {
                // All three searches recurse into subfolders. If none of them finds a file, the
                // loop is skipped and the lists are reloaded from whatever state already exists.
                var bimFiles = Directory.GetFiles(folderPath, "*.bim", SearchOption.AllDirectories);
                var jsonFiles = Directory.GetFiles(folderPath, "database.json", SearchOption.AllDirectories);
                var tmdlFiles = Directory.GetFiles(folderPath, "model.tmd", SearchOption.AllDirectories);
                var allFiles = bimFiles.Concat(jsonFiles).Concat(tmdlFiles).ToArray();

                foreach (var filePath in allFiles)
                {
                    // modelCheck is the name of the folder that directly contains the file.
                    var modelCheck = Path.GetFileName(Path.GetDirectoryName(filePath));
                    string modelName = "";
                    // For database.json and model.tmd files, the containing folder's name is the
                    // model name as it stands.
                    if (filePath.EndsWith("database.json") || filePath.EndsWith("model.tmd"))
                    {
                        modelName = modelCheck;
                    }
                    else if (modelCheck.Contains(".Dataset") || modelCheck.Contains(".SemanticModel"))
                    {
                        // ".Dataset" is tried first, so if a folder name holds both suffixes, the
                        // text before ".Dataset" is used. For example, "Sales.SemanticModel" gives
                        // "Sales".
                        var datasetIndex = modelCheck.IndexOf(".Dataset");
                        if (datasetIndex == -1)
                        {
                            datasetIndex = modelCheck.IndexOf(".SemanticModel");
                        }
                        modelName = modelCheck.Substring(0, datasetIndex);
                    }
                    else if (Path.GetDirectoryName(filePath) == folderPath)
                    {
                        // A .bim file sitting directly in the root folder is named after its file,
                        // so "Sales.bim" gives "Sales".
                        modelName = Path.GetFileNameWithoutExtension(filePath);
                    }
                    else
                    {
                        modelName = modelCheck;
                    }
                    var DAanalyzer = new Analyzer();
                    var loadedModel = new TabularModelHandler(filePath, null).Model;
                    DAanalyzer.SetModel(loadedModel, null);
                    DAanalyzer.AnalyzeAll().ToList();
                    TabularModel = DAanalyzer.Model;
                    // dataList is cleared for each file, so it only ever holds the current model's
                    // results.
                    dataList.Clear();
                    foreach (var result in DAanalyzer.AnalyzeAll().ToList())
                    {
                        var extractData = ListExtract.FromResult(result, modelName);

                        dataList.Add(extractData);
                    }

                    _totalRules = DAanalyzer.AllRules.Count();
                    // Severity 3 is counted as low, 2 as medium and 1 as high. These are counts of
                    // all rules, not of failures.
                    var allLowRules = DAanalyzer.AllRules.Where(a => a.Severity == 3).Select(a => a.Severity).ToList();
                    var allMediumRules = DAanalyzer.AllRules.Where(a => a.Severity == 2).Select(a => a.Severity).ToList();
                    var allHighRules = DAanalyzer.AllRules.Where(a => a.Severity == 1).Select(a => a.Severity).ToList();

                    Low_rules.Content = "Low (" + allLowRules.Count + ")";
                    Medium_rules.Content = "Medium (" + allMediumRules.Count + ")";
                    High_rules.Content = "High (" + allHighRules.Count + ")";

                    RuleService.InitializeData(dataList, DAanalyzer.AllRules);
                    failedCases = RuleService.RuleData.FailedCategories;
                    // Only failedCases_Duplicate is a deep copy. failedCasesListForExpander and
                    // passedCases_Duplicate refer to the same lists as failedCases and
                    // passedCases.
                    failedCases_Duplicate = DeepCopy(failedCases);
                    failedCasesListForExpander = RuleService.RuleData.FailedCategories;

                    passedCases = RuleService.RuleData.PassedRules;
                    passedCases_Duplicate = RuleService.RuleData.PassedRules;


                    // The backups are new lists that hold the same elements, so changes made to
                    // those elements also show up through the backups.
                    passedCases_Backup = new List<BestPracticeRule>(passedCases);
                    failedCases_Backup = new List<RuleCategory>(failedCases);


                    // If no severity filter is checked, all three are turned on so that the first
                    // load shows everything. Any filters the user has already set are left alone.
                    if (Low_rules.IsChecked == false && Medium_rules.IsChecked == false && High_rules.IsChecked == false)
                    {
                        Low_rules.IsChecked = true;
                        Medium_rules.IsChecked = true;
                        High_rules.IsChecked = true;
                    }

                    // For example, 60 rules with failed categories holding 5 and 7 rules give 12
                    // failed and 48 passed.
                    _numberOfFailedRules = failedCases.Sum(category => category.Rules.Count);
                    _numberOfSucessRules = _totalRules - _numberOfFailedRules;

                    TotalRules_Top.Content = _totalRules;
                    bpa_ScaleRange.EndValue = _totalRules;
                    // The pass range (0 to 48 in the example) and the fail range (48 to 60) meet,
                    // so together they fill the scale that ends at the total.
                    rules_gaugePassval.StartValue = new RangeValue(0);
                    rules_gaugePassval.EndValue = new RangeValue(_numberOfSucessRules);
                    rules_gaugeFailval.StartValue = new RangeValue(_numberOfSucessRules);
                    rules_gaugeFailval.EndValue = new RangeValue(_totalRules);
                    Failed_Top.Content = _numberOfFailedRules;
                    Passed_Top.Content = _numberOfSucessRules;
                }
                if (_myBPATabControl != null)
                {
                    var overviewTab = _myBPATabControl.Items.OfType<TabItem>().FirstOrDefault(tab => tab.Header.ToString() == "Overview");
                    if (overviewTab != null)
                    {
                        _myBPATabControl.SelectedItem = overviewTab;
                        // The handler is called directly because changing SelectedItem in code may
                        // not raise it here. The handler only reads sender, so a null event
                        // argument is fine, and it sets tabHeader to "Overview" before the final
                        // reload.
                        TabControl_SelectionChanged(_myBPATabControl, null);
                    }
                }
                LoadListBoxData(tabHeader, passedCases, failedCases);
            }
            catch (Exception ex)
            {
                // Any exception stops processing of the remaining files. It is logged and not
                // rethrown.
                logger.LogError(ex, "LoadBPAnalyzer");
            }
        }
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var tabControl = sender as TabControl;
                if (tabControl != null && tabControl.SelectedItem != null)
                {
                    var selectedTab = tabControl.SelectedItem as TabItem;
                    if (selectedTab != null)
                    {
                        // The header is stored in a field so that LoadBPAnalyzer's final reload
                        // uses the tab the user selected.
                        tabHeader = selectedTab.Header.ToString();
                        LoadListBoxData(tabHeader, passedCases, failedCases);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "TabControl_SelectionChanged");
            }
        }

        private List<BestPracticeRule> TransformData(List<BestPracticeRule> data, string selectedTabHeader)
        {
            try
            {
                return data.Select(item =>
                {
                    // The rule is changed in place and returned. For header "Sales", the name
                    // "[Sales] Avoid X" becomes " Avoid X" with its leading space kept.
                    item.Name = item.Name.Replace("[" + selectedTabHeader + "]", "");
                    return item;
                }).ToList();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "TransformData");
                // Returns null on failure, so callers must check for it.
                return null;
            }
        }

        private List<RuleCategory> TransformFailedCases(List<RuleCategory> failedCases, string selectedTabHeader)
        {
            try
            {
                return failedCases.Select(category =>
                {
                    // Each category's Rules is replaced with a new list of the same rules, which
                    // have been renamed in place.
                    category.Rules = category.Rules.Select(rule =>
                    {
                        rule.RuleName = rule.RuleName.Replace("[" + selectedTabHeader + "]", "");
                        return rule;
                    }).ToList();
                    return category;
                }).ToList();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "TransformFailedCases");
                return null;
            }
        }
        #endregion
    }
}
