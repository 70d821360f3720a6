/*
 * Fills the best-practice results window for the selected tab. The passed rules and failed rule
 * categories first go through TransformData and TransformFailedCases, then are counted per
 * category and bound to that tab's labels and list boxes. The Overview tab only fills the six
 * per-category pass/fail counters. Each category tab also binds a passed list and a failed list
 * grouped by RuleID. When a severity checkbox is cleared, the passedCases_Duplicate and
 * failedCases_Duplicate fields replace the arguments, so those fields must already be filled. An
 * exception is logged and ends the update partway through.
 */
using Newtonsoft.Json;
using PowerAutomateFlowGenerator.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Forms = System.Windows.Forms;
using Microsoft.Win32;
using System.Net.Http;
using System.Timers;
using TabularEditor.BestPracticeAnalyzer;

namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Interaction logic for AlertsNotifications.xaml
    /// </summary>
    public partial class AlertsNotifications : Window
    {
        /// <summary>
        /// selectedTabHeader must equal one of "Overview", "Performance", "Formatting",
        /// "Maintenance", "DAX Expressions", "Error Prevention" or "Naming Conventions", compared
        /// case-sensitively; any other value still runs both transforms but changes no control.
        /// Every branch reassigns ItemsSource and label contents, so calling it again for the same
        /// tab replaces the shown results rather than adding to them.
        /// </summary>
        private void LoadListBoxData(string selectedTabHeader, List<BestPracticeRule> passedCases, List<RuleCategory> failedCases)

        {
            // Anything thrown here is caught below rather than passed to the caller. That includes
            // errors from the transforms, from ParseDescriptionAndReferences and from control
            // updates.
            try
            {
                // A null in any of the three arguments skips all work and leaves the tab as it
                // was; empty lists are accepted and give zero counts and empty list boxes.
                if (passedCases != null && failedCases != null && selectedTabHeader != null)
                {
                    // IsChecked is a nullable bool, so each test is true only for an explicitly
                    // unchecked box; an indeterminate (null) box counts as checked. Only when all
                    // three boxes are checked or indeterminate are the caller's lists used as
                    // given.
                    if (Low_rules.IsChecked == false || Medium_rules.IsChecked == false || High_rules.IsChecked == false)
                    {
                        // Both parameters are overwritten together, so the caller's lists are
                        // ignored in this case; the null check above covered the arguments, not
                        // these fields.
                        passedCases = passedCases_Duplicate;
                        failedCases = failedCases_Duplicate;
                    }

                    // Both transforms receive the tab header, and their results drive every count
                    // below, while the failed list boxes further down group the untransformed
                    // failedCases instead.
                    List<BestPracticeRule> transformedData = TransformData(passedCases, selectedTabHeader);
                    List<RuleCategory> transformedFailedCases = TransformFailedCases(failedCases, selectedTabHeader);

                    // Overview has no list boxes to fill; it only updates the six groups of
                    // Rules/Passed/Failed labels, one group per category name.
                    if (selectedTabHeader == "Overview")
                    {
                        ExpandAllButton.Visibility = Visibility.Collapsed;
                        CollapseAllButton.Visibility = Visibility.Collapsed;
                        // Perfomance Best Practice Math
                        int totalPerfPassed = transformedData.Where(p => p.Category == "Performance").Count();

                        // A category's failed count is the number of distinct RuleID values across
                        // the failed models of all its rules, not the number of failed models. For
                        // example, failed models with RuleIDs P1, P1 and P2 give 2, so a rule
                        // failing on many objects still counts once.
                        int totalPerfFailed = transformedFailedCases
                                    .Where(x => x.CategoryName == "Performance")
                                    .SelectMany(category => category.Rules)
                                    .SelectMany(rule => rule.FailedModels)
                                    .GroupBy(failedModel => failedModel.RuleID)
                                    .Count();

                        // Counts are shown with a suffix, so 3 passed and 2 failed read "3 Passed"
                        // and "2 Failed".
                        lbl_totalPerfPassRules.Content = totalPerfPassed.ToString() + " Passed";
                        lbl_totalPerfFailRules.Content = totalPerfFailed.ToString() + " Failed";
                        // The total is passed plus failed, so 3 and 2 read "Rules: 5";
                        // Convert.ToInt32 on an int sum returns it unchanged. Nothing removes a
                        // rule present in both the passed and failed data, so such a rule adds to
                        // both sides.
                        lbl_totalPerfRules.Content = "Rules: " + Convert.ToInt32(totalPerfPassed + totalPerfFailed);

                        // Formatting Best Practice Math
                        int totalFormPassed = transformedData.Where(p => p.Category == "Formatting").Count();

                        // The passed count above matches the Category property of passed items and
                        // this one matches CategoryName of failed categories, so both data sets
                        // must spell "Formatting" exactly this way.
                        int totalFormFailed = transformedFailedCases
                                    .Where(x => x.CategoryName == "Formatting")
                                    .SelectMany(category => category.Rules)
                                    .SelectMany(rule => rule.FailedModels)
                                    .GroupBy(failedModel => failedModel.RuleID)
                                    .Count();

                        lbl_totalFormRules.Content = "Rules: " + Convert.ToInt32(totalFormPassed + totalFormFailed);
                        lbl_totalFormPassRules.Content = totalFormPassed.ToString() + " Passed";
                        lbl_totalFormFailRules.Content = totalFormFailed.ToString() + " Failed";

                        // Maintenance Best Practice Math
                        int totalMainPassed = transformedData.Where(p => p.Category == "Maintenance").Count();

                        // A category that is absent from transformedFailedCases, or has no failed
                        // models, gives 0 here, because GroupBy over an empty sequence yields no
                        // groups.
                        int totalMainFailed = transformedFailedCases
                                    .Where(x => x.CategoryName == "Maintenance")
                                    .SelectMany(category => category.Rules)
                                    .SelectMany(rule => rule.FailedModels)
                                    .GroupBy(failedModel => failedModel.RuleID)
                                    .Count();

                        lbl_totalMainRules.Content = "Rules: " + Convert.ToInt32(totalMainPassed + totalMainFailed);
                        lbl_totalMainPassRules.Content = totalMainPassed.ToString() + " Passed";
                        lbl_totalMainFailRules.Content = totalMainFailed.ToString() + " Failed";

                        // Error Prevention Best Practice Math
                        int totalEPPassed = transformedData.Where(p => p.Category == "Error Prevention").Count();

                        // "Error Prevention" contains a space and is the same string used as that
                        // tab's header further down, so one spelling serves both as category name
                        // and tab header.
                        int totalEPFailed = transformedFailedCases
                                    .Where(x => x.CategoryName == "Error Prevention")
                                    .SelectMany(category => category.Rules)
                                    .SelectMany(rule => rule.FailedModels)
                                    .GroupBy(failedModel => failedModel.RuleID)
                                    .Count();

                        lbl_totalEPRules.Content = "Rules: " + Convert.ToInt32(totalEPPassed + totalEPFailed);
                        lbl_totalEPPassRules.Content = totalEPPassed.ToString() + " Passed";
                        lbl_totalEPFailRules.Content = totalEPFailed.ToString() + " Failed";

                        // DAX Expressions Best Practice Math
                        int totalDaxPassed = transformedData.Where(p => p.Category == "DAX Expressions").Count();

                        // A rule listed under this category with an empty FailedModels list
                        // contributes no RuleID, so it adds nothing to the failed count even
                        // though it appears in the failed data.
                        int totalDaxFailed = transformedFailedCases
                                    .Where(x => x.CategoryName == "DAX Expressions")
                                    .SelectMany(category => category.Rules)
                                    .SelectMany(rule => rule.FailedModels)
                                    .GroupBy(failedModel => failedModel.RuleID)
                                    .Count();

                        lbl_totalDaxRules.Content = "Rules: " + Convert.ToInt32(totalDaxPassed + totalDaxFailed);
                        lbl_totalDaxPassRules.Content = totalDaxPassed.ToString() + " Passed";
                        lbl_totalDaxFailRules.Content = totalDaxFailed.ToString() + " Failed";

                        // Naming Conventions Best Practice Math
                        int totalNCPassed = transformedData.Where(p => p.Category == "Naming Conventions").Count();

                        // Last of the six Overview counters; only these six category names are
                        // counted, so passed or failed data under any other category name does not
                        // show on Overview.
                        int totalNCFailed = transformedFailedCases
                                    .Where(x => x.CategoryName == "Naming Conventions")
                                    .SelectMany(category => category.Rules)
                                    .SelectMany(rule => rule.FailedModels)
                                    .GroupBy(failedModel => failedModel.RuleID)
                                    .Count();

                        lbl_totalNCRules.Content = "Rules: " + Convert.ToInt32(totalNCPassed + totalNCFailed);
                        lbl_totalNCPassRules.Content = totalNCPassed.ToString() + " Passed";
                        lbl_totalNCFailRules.Content = totalNCFailed.ToString() + " Failed";
                    }
                    else if (selectedTabHeader == "Performance")
                    {
                        // Clean List Boxes
                        lstbox_PerformancePassed.ItemsSource = null;
                        // Both list boxes are detached before recomputing, so if a later step
                        // throws, the tab shows empty lists rather than the previous load's
                        // results.
                        lstbox_PerformanceFailed.ItemsSource = null;

                        // Make Buttons Visible
                        ExpandAllButton.Visibility = Visibility.Visible;
                        // The category tabs show the expand and collapse buttons that the Overview
                        // branch hides, so moving between Overview and a category tab toggles them
                        // each time.
                        CollapseAllButton.Visibility = Visibility.Visible;

                        // Calculations for Math Section of Optimization Tab
                        var queryRules = transformedFailedCases.Where(x => x.CategoryName == selectedTabHeader).SelectMany(category => category.Rules).SelectMany(rule => rule.FailedModels).ToList();

                        // The literal equals selectedTabHeader in this branch, so this count
                        // covers the same passed items that filteredCategory below binds.
                        int totalPerfPassed = transformedData.Where(x => x.Category == "Performance").Count();
                        // queryRules already holds only this tab's failed models, so this
                        // distinct-RuleID count equals the Overview failed count for the same
                        // inputs.
                        int totalPerfFailed = queryRules
                                            .GroupBy(x => x.RuleID).Count();

                        // Where is deferred, so this is a query, not a list; the ListBox
                        // enumerates it when binding and reads transformedData at that point.
                        var filteredCategory = transformedData.Where(category => category.Category == selectedTabHeader);

                        // Populate the tables with this data using the following code per table
                        List<GroupedFailedCase> filteredArrayList =
                        failedCases
                            .Where(category => category.CategoryName == selectedTabHeader)
                            .SelectMany(category => category.Rules, (category, rule) => new
                            {
                                category,
                                  rule
                            })
                            .SelectMany(x => x.rule.FailedModels, (x, model) =>
                            {
                                // Call your ParseDescriptionAndReferences method on the FailedModelDetail object
                                model.ParseDescriptionAndReferences();

                                // Each failed model is paired with the RuleName of the rule that
                                // holds it, after ParseDescriptionAndReferences has run on that
                                // model; the call repeats on every load of the tab. GroupBy reads
                                // the whole sequence before Select runs, so every model in a group
                                // is parsed before the first one's Description is copied.
                                return new
                                {
                                    model,
                                    x.rule.RuleName  // Include the RuleName detail in the grouping
                                };
                            })
                            .GroupBy(x => x.model.RuleID)
                            .Select(group => new GroupedFailedCase
                            {
                                RuleID = group.Key,
                                RuleName = group.First().RuleName,
                                Description = group.First().model.Description,
                                Severity = group.First().model.Sevirity,
                                FailedModels = group.Select(x => x.model).ToList()
                            })
                            .ToList();

                        // Updates the Best Practices Math section
                        lbl_totalPerfPassRules.Content = totalPerfPassed.ToString() + " Passed";
                        // These are the same labels the Overview branch fills, computed the same
                        // way from the same inputs, so visiting this tab refreshes the Overview
                        // counters too.
                        lbl_totalPerfFailRules.Content = totalPerfFailed.ToString() + " Failed";
                        lbl_totalPerfRules.Content = "Rules: " + Convert.ToInt32(totalPerfPassed + totalPerfFailed);

                        // Updates the List Boxes with data
                        lstbox_PerformancePassed.ItemsSource = filteredCategory;
                        // The failed list box gets one GroupedFailedCase per RuleID, each holding
                        // every failed model with that RuleID in FailedModels; RuleIDs R1, R1 and
                        // R2 give two rows, the first with two models.
                        lstbox_PerformanceFailed.ItemsSource = filteredArrayList;

                        // Total rules passed table per rule category
                        TotalPassed_Performance.Content = totalPerfPassed;
                        // Content receives the int itself, which the label shows in its plain
                        // string form, without the suffixes used on the labels above.
                        TotalFailed_Performance.Content = totalPerfFailed;
                    }
                    else if (selectedTabHeader == "Formatting")
                    {
                        // Clean List Boxes
                        lstbox_FormattingPassed.ItemsSource = null;
                        lstbox_FormattingFailed.ItemsSource = null;

                        // Make Buttons Visible
                        ExpandAllButton.Visibility = Visibility.Visible;
                        CollapseAllButton.Visibility = Visibility.Visible;

                        // Calculations for Math Section of Optimization Tab
                        var queryRules = transformedFailedCases.Where(x => x.CategoryName == selectedTabHeader).SelectMany(category => category.Rules).SelectMany(rule => rule.FailedModels).ToList();

                        int totalFormPassed = transformedData.Where(x => x.Category == "Formatting").Count();
                        // This count comes from transformedFailedCases, while filteredArrayList
                        // below comes from failedCases, so the failed count equals the failed
                        // list's row count only when TransformFailedCases keeps this category's
                        // RuleIDs.
                        int totalFormFailed = queryRules
                                            .GroupBy(x => x.RuleID).Count();

                        // As in the other tabs, this query is deferred until the passed list box
                        // enumerates it.
                        var filteredCategory = transformedData.Where(category => category.Category == selectedTabHeader);

                        // Populate the tables with this data using the following code per table
                        List<GroupedFailedCase> filteredArrayList =
                        failedCases
                        .Where(category => category.CategoryName == selectedTabHeader)
                        .SelectMany(category => category.Rules, (category, rule) => new
                        {
                            category,
                              rule
                        })
                        .SelectMany(x => x.rule.FailedModels, (x, model) =>
                        {
                            // Call your ParseDescriptionAndReferences method on the FailedModelDetail object
                            model.ParseDescriptionAndReferences();

                            // Grouping is on the model's RuleID, not on the rule object, so models
                            // with RuleID R1 found under two different rules form one row. That
                            // row takes its RuleName, Description and Severity from whichever
                            // model came first in rule order.
                            return new
                            {
                                model,
                                x.rule.RuleName
                            };
                        })
                        .GroupBy(x => x.model.RuleID)
                        .Select(group => new GroupedFailedCase
                        {
                            RuleID = group.Key,
                            RuleName = group.First().RuleName,
                            Description = group.First().model.Description,
                            Severity = group.First().model.Sevirity,
                            FailedModels = group.Select(x => x.model).ToList()
                        })
                        .ToList();

                        // Updates the Best Practices Math section
                        lbl_totalFormRules.Content = "Rules: " + Convert.ToInt32(totalFormPassed + totalFormFailed);
                        lbl_totalFormPassRules.Content = totalFormPassed.ToString() + " Passed";
                        lbl_totalFormFailRules.Content = totalFormFailed.ToString() + " Failed";

                        // Updates the List Boxes with data
                        lstbox_FormattingPassed.ItemsSource = filteredCategory;
                        // ToList materializes filteredArrayList, unlike filteredCategory, so later
                        // changes to the failedCases list do not add or remove rows that are
                        // already bound.
                        lstbox_FormattingFailed.ItemsSource = filteredArrayList;

                        // Total rules passed table per rule category
                        TotalPassed_Formatting.Content = totalFormPassed;
                        // Passed and failed totals are also shown in this tab's own summary
                        // labels, separate from the shared Rules/Passed/Failed labels above.
                        TotalFailed_Formatting.Content = totalFormFailed;
                    }
                    else if (selectedTabHeader == "Maintenance")
                    {
                        // Clean List Boxes
                        lstbox_MaintainancePassed.ItemsSource = null;
                        // This tab's list boxes are named lstbox_Maintainance..., while the
                        // category string compared below is "Maintenance"; only the string has to
                        // match the data.
                        lstbox_MaintainanceFailed.ItemsSource = null;

                        // Make Buttons Visible
                        ExpandAllButton.Visibility = Visibility.Visible;
                        CollapseAllButton.Visibility = Visibility.Visible;

                        // Calculations for Math Section of Optimization Tab
                        var queryRules = transformedFailedCases.Where(x => x.CategoryName == selectedTabHeader).SelectMany(category => category.Rules).SelectMany(rule => rule.FailedModels).ToList();

                        // Counted the same way as on Overview, so both views show the same number
                        // for unchanged inputs.
                        int totalMainPassed = transformedData.Where(x => x.Category == "Maintenance").Count();
                        int totalMainFailed = queryRules
                                            .GroupBy(x => x.RuleID).Count();

                        var filteredCategory = transformedData.Where(category => category.Category == selectedTabHeader);

                        // Populate the tables with this data using the following code per table
                        List<GroupedFailedCase> filteredArrayList =
                        failedCases
                        .Where(category => category.CategoryName == selectedTabHeader)
                        .SelectMany(category => category.Rules, (category, rule) => new
                        {
                            category,
                              rule
                        })
                        .SelectMany(x => x.rule.FailedModels, (x, model) =>
                        {
                            // Call your ParseDescriptionAndReferences method on the FailedModelDetail object
                            model.ParseDescriptionAndReferences();

                            // RuleName is read from the enclosing rule, since this projection
                            // takes no name from the failed model itself.
                            return new
                            {
                                model,
                                x.rule.RuleName
                            };
                        })
                        .GroupBy(x => x.model.RuleID)
                        .Select(group => new GroupedFailedCase
                        {
                            RuleID = group.Key,
                            RuleName = group.First().RuleName,
                            Description = group.First().model.Description,
                            Severity = group.First().model.Sevirity,
                            FailedModels = group.Select(x => x.model).ToList()
                        })
                        .ToList();

                        // Updates the Best Practices Math section
                        lbl_totalMainRules.Content = "Rules: " + Convert.ToInt32(totalMainPassed + totalMainFailed);
                        lbl_totalMainPassRules.Content = totalMainPassed.ToString() + " Passed";
                        lbl_totalMainFailRules.Content = totalMainFailed.ToString() + " Failed";

                        // Updates the List Boxes with data
                        lstbox_MaintainancePassed.ItemsSource = filteredCategory;
                        // Setting ItemsSource after the earlier null forces the list box to rebind
                        // to the new collections even if an identical list was shown before.
                        lstbox_MaintainanceFailed.ItemsSource = filteredArrayList;

                        // Total rules passed table per rule category
                        TotalPassed_Maintenance.Content = totalMainPassed;
                        TotalFailed_Maintenance.Content = totalMainFailed;
                    }
                    else if (selectedTabHeader == "DAX Expressions")
                    {
                        // Clean List Boxes
                        lstbox_DaxPassed.ItemsSource = null;
                        // Detached first, as in the other tabs, so a failure below leaves this
                        // tab's lists empty.
                        lstbox_DaxFailed.ItemsSource = null;

                        // Make Buttons Visible
                        ExpandAllButton.Visibility = Visibility.Visible;
                        CollapseAllButton.Visibility = Visibility.Visible;

                        // Calculations for Math Section of Optimization Tab
                        var queryRules = transformedFailedCases.Where(x => x.CategoryName == selectedTabHeader).SelectMany(category => category.Rules).SelectMany(rule => rule.FailedModels).ToList();

                        // "DAX Expressions" must match both the tab header and the Category of
                        // passed items, including case and the space.
                        int totalDaxPassed = transformedData.Where(x => x.Category == "DAX Expressions").Count();
                        int totalDaxFailed = queryRules
                                            .GroupBy(x => x.RuleID).Count();

                        var filteredCategory = transformedData.Where(category => category.Category == selectedTabHeader);

                        // Populate the tables with this data using the following code per table
                        List<GroupedFailedCase> filteredArrayList =
                        failedCases
                        .Where(category => category.CategoryName == selectedTabHeader)
                        .SelectMany(category => category.Rules, (category, rule) => new
                        {
                            category,
                              rule
                        })
                        .SelectMany(x => x.rule.FailedModels, (x, model) =>
                        {
                            // Call your ParseDescriptionAndReferences method on the FailedModelDetail object
                            model.ParseDescriptionAndReferences();

                            // Severity is later copied from the first model's Sevirity property,
                            // so if models sharing a RuleID carry different values, only the first
                            // is shown for the row.
                            return new
                            {
                                model,
                                x.rule.RuleName
                            };
                        })
                        .GroupBy(x => x.model.RuleID)
                        .Select(group => new GroupedFailedCase
                        {
                            RuleID = group.Key,
                            RuleName = group.First().RuleName,
                            Description = group.First().model.Description,
                            Severity = group.First().model.Sevirity,
                            FailedModels = group.Select(x => x.model).ToList()
                        })
                        .ToList();

                        // Updates the Best Practices Math section
                        lbl_totalDaxRules.Content = "Rules: " + Convert.ToInt32(totalDaxPassed + totalDaxFailed);
                        lbl_totalDaxPassRules.Content = totalDaxPassed.ToString() + " Passed";
                        lbl_totalDaxFailRules.Content = totalDaxFailed.ToString() + " Failed";

                        // Updates the List Boxes with data
                        lstbox_DaxPassed.ItemsSource = filteredCategory;
                        // The DAX failed list box receives the grouped rows and the passed list
                        // box receives the deferred query.
                        lstbox_DaxFailed.ItemsSource = filteredArrayList;

                        // Total rules passed table per rule category
                        TotalPassed_DAXExpressions.Content = totalDaxPassed;
                        TotalFailed_DAXExpressions.Content = totalDaxFailed;
                    }
                    else if (selectedTabHeader == "Error Prevention")
                    {
                        // Clean List Boxes
                        lstbox_ErrorPassed.ItemsSource = null;
                        // Clearing both sources first also drops any selection the user had in
                        // these lists.
                        lstbox_ErrorFailed.ItemsSource = null;

                        // Make Buttons Visible
                        ExpandAllButton.Visibility = Visibility.Visible;
                        CollapseAllButton.Visibility = Visibility.Visible;

                        // Calculations for Math Section of Optimization Tab
                        var queryRules = transformedFailedCases.Where(x => x.CategoryName == selectedTabHeader).SelectMany(category => category.Rules).SelectMany(rule => rule.FailedModels).ToList();

                        // The passed count filters transformedData, so it reflects whatever
                        // TransformData returned for this tab header, not the raw passedCases.
                        int totalEPPassed = transformedData.Where(x => x.Category == "Error Prevention").Count();
                        int totalEPFailed = queryRules
                                            .GroupBy(x => x.RuleID).Count();

                        var filteredCategory = transformedData.Where(category => category.Category == selectedTabHeader);

                        // Populate the tables with this data using the following code per table
                        List<GroupedFailedCase> filteredArrayList =
                        failedCases
                        .Where(category => category.CategoryName == selectedTabHeader)
                        .SelectMany(category => category.Rules, (category, rule) => new
                        {
                            category,
                              rule
                        })
                        .SelectMany(x => x.rule.FailedModels, (x, model) =>
                        {
                            // Call your ParseDescriptionAndReferences method on the FailedModelDetail object
                            model.ParseDescriptionAndReferences();

                            // Rows are built from failedCases after any swap to
                            // failedCases_Duplicate made at the top of the method, so a cleared
                            // severity checkbox changes what this list shows.
                            return new
                            {
                                model,
                                x.rule.RuleName
                            };
                        })
                        .GroupBy(x => x.model.RuleID)
                        .Select(group => new GroupedFailedCase
                        {
                            RuleID = group.Key,
                            RuleName = group.First().RuleName,
                            Description = group.First().model.Description,
                            Severity = group.First().model.Sevirity,
                            FailedModels = group.Select(x => x.model).ToList()
                        })
                        .ToList();

                        // Updates the Best Practices Math section
                        lbl_totalEPRules.Content = "Rules: " + Convert.ToInt32(totalEPPassed + totalEPFailed);
                        lbl_totalEPPassRules.Content = totalEPPassed.ToString() + " Passed";
                        lbl_totalEPFailRules.Content = totalEPFailed.ToString() + " Failed";

                        // Updates the List Boxes with data
                        lstbox_ErrorPassed.ItemsSource = filteredCategory;
                        // Bound last, after all counts are set, so a throw while grouping leaves
                        // the labels with their earlier values and the list boxes empty.
                        lstbox_ErrorFailed.ItemsSource = filteredArrayList;

                        // Total rules passed table per rule category
                        TotalPassed_ErrorPrevention.Content = totalEPPassed;
                        TotalFailed_ErrorPrevention.Content = totalEPFailed;
                    }
                    else if (selectedTabHeader == "Naming Conventions")
                    {
                        // Clean List Boxes
                        lstbox_NamingPassed.ItemsSource = null;
                        // Last category branch; it follows the same order as the others: detach,
                        // show buttons, count, group, then bind.
                        lstbox_NamingFailed.ItemsSource = null;

                        // Make Buttons Visible
                        ExpandAllButton.Visibility = Visibility.Visible;
                        CollapseAllButton.Visibility = Visibility.Visible;

                        // Calculations for Math Section of Optimization Tab
                        var queryRules = transformedFailedCases.Where(x => x.CategoryName == selectedTabHeader).SelectMany(category => category.Rules).SelectMany(rule => rule.FailedModels).ToList();

                        // An empty transformedData gives 0 here and an empty passed list below.
                        int totalNCPassed = transformedData.Where(x => x.Category == "Naming Conventions").Count();
                        int totalNCFailed = queryRules
                                            .GroupBy(x => x.RuleID).Count();

                        var filteredCategory = transformedData.Where(category => category.Category == selectedTabHeader);

                        // Populate the tables with this data using the following code per table
                        List<GroupedFailedCase> filteredArrayList =
                        failedCases
                        .Where(category => category.CategoryName == selectedTabHeader)
                        .SelectMany(category => category.Rules, (category, rule) => new
                        {
                            category,
                              rule
                        })
                        .SelectMany(x => x.rule.FailedModels, (x, model) =>
                        {
                            // Call your ParseDescriptionAndReferences method on the FailedModelDetail object
                            model.ParseDescriptionAndReferences();

                            // Models with an identical RuleID are merged even when they belong to
                            // different objects in the model, giving one row per rule with all its
                            // failures.
                            return new
                            {
                                model,
                                x.rule.RuleName
                            };
                        })
                        .GroupBy(x => x.model.RuleID)
                        .Select(group => new GroupedFailedCase
                        {
                            RuleID = group.Key,
                            RuleName = group.First().RuleName,
                            Description = group.First().model.Description,
                            Severity = group.First().model.Sevirity,
                            FailedModels = group.Select(x => x.model).ToList()
                        })
                        .ToList();

                        // Updates the Best Practices Math section
                        lbl_totalNCRules.Content = "Rules: " + Convert.ToInt32(totalNCPassed + totalNCFailed);
                        lbl_totalNCPassRules.Content = totalNCPassed.ToString() + " Passed";
                        lbl_totalNCFailRules.Content = totalNCFailed.ToString() + " Failed";

                        // Updates the List Boxes with data
                        lstbox_NamingPassed.ItemsSource = filteredCategory;
                        // The passed list box lists every passed item in this category, while the
                        // failed list box lists one row per failing RuleID.
                        lstbox_NamingFailed.ItemsSource = filteredArrayList;

                        // Total rules passed table per rule category
                        TotalPassed_NamingConventions.Content = totalNCPassed;
                        // The tab summary shows the same failed count as the "Failed" label, which
                        // counts distinct RuleIDs rather than failed objects.
                        TotalFailed_NamingConventions.Content = totalNCFailed;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the method name as its message and is not rethrown,
                // so the caller gets no signal that the refresh failed.
                logger.LogError(ex, "LoadListBoxData");
            }
        }
    }
}
