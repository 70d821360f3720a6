/*
 * Builds the Best Practice Analyzer output for this window: a PDF report of failed rules, a
 * starter C# fix script, and severity filtering for the on-screen lists. The PDF path reads
 * RuleService.RuleData.FailedCategories. Within a fixed category order it groups failed objects by
 * rule ID and writes a heading, a description and an object table for each rule. The severity
 * checkboxes map Low, Medium and High to severity ids 3, 2 and 1 and call UpdateCasesBySeverity.
 * That method adds matching entries from passedCases_Backup and failedCases to
 * passedCases_Duplicate and failedCases_Duplicate, or removes them, then refreshes the count
 * labels and reloads the list box. The expander and grid handlers read each RuleDetail's
 * FailedModels and FilteredFailedModels to show rows on demand.
 */
using iText.Kernel.Colors;
using iText.Kernel.Pdf;
using iText.Layout;
using iText.Layout.Element;
using iText.Layout.Properties;
using PowerAutomateFlowGenerator.Models;
using PowerAutomateFlowGenerator.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using TabularEditor.TOMWrapper;
using TabularEditor.BestPracticeAnalyzer;
using Table = iText.Layout.Element.Table;
using TextAlignment = iText.Layout.Properties.TextAlignment;
using CheckBox = System.Windows.Controls.CheckBox;


namespace PowerAutomateFlowGenerator
{
    public partial class AlertsNotifications : Window
    {
        /// <summary>
        /// Writes the report to "&lt;rootFolderPath&gt;/BPA Report Results/&lt;trimmed
        /// name&gt;_BPA_Results.pdf" and returns that path, or null when PDF writing throws. Only
        /// the file name is trimmed, so a name of " Sales " gives the file Sales_BPA_Results.pdf
        /// while the title keeps the spaces.
        /// </summary>
        public string GenerateBPAReport_iText7(string fileName)
        {
            // Sets both which categories appear in the PDF and their order; a failed category
            // whose CategoryName is not one of these six exact strings gets no section at all.
            List<string> hardCodedCategories = new List<string>
            {
                "Performance",
                "DAX Expressions",
                "Naming Conventions",
                "Formatting",
                "Error Prevention",
                "Maintenance",
            };

            // Read once per call, so the report shows every failed category the rule service holds
            // at that moment, not the severity-filtered failedCases_Duplicate lists.
            List<RuleCategory> categories = RuleService.RuleData.FailedCategories;

            // Define folder path
            string folderPath = System.IO.Path.Combine(rootFolderPath, "BPA Report Results");
            // Define file path
            string filePath = System.IO.Path.Combine(folderPath, fileName.Trim() + "_BPA_Results.pdf");

            // Ensure the folder exists
            if (!Directory.Exists(folderPath))
            {
                // Folder creation runs before the try block, so an I/O error here reaches the
                // caller as an exception instead of a null return.
                Directory.CreateDirectory(folderPath);
            }

            try
            {
                // The nested usings dispose in reverse order, and disposing the Document finishes
                // the PDF; the path is returned only after all three have closed.
                using (PdfWriter writer = new PdfWriter(filePath))
                {
                    using (PdfDocument pdf = new PdfDocument(writer))
                    {
                        using (Document document = new Document(pdf))
                        {
                            // iText takes margins as top, right, bottom, left in points, so the
                            // left edge gets the widest gap of 50.
                            document.SetMargins(20, 25, 20, 50);
                            // Title of the Report
                            Paragraph title = new Paragraph("Best Practice Analyzer Results for " + fileName)
                                .SetFontSize(16)
                                .SimulateBold()
                                .SetFontColor(new DeviceRgb(3, 4, 94)) // Dark Navy Blue
                                .SetTextAlignment(TextAlignment.CENTER)
                                .SetMarginBottom(20);
                            document.Add(title);

                            // Iterate through categories
                            foreach (var categoryName in hardCodedCategories)
                            {
                                // Flattens every rule of the matching category into pairs of rule
                                // name and failed model, then groups them by RuleID so each rule
                                // yields one block. Name, description and severity come from the
                                // first pair of a group; for example, three failed columns under
                                // one rule ID become one GroupedFailedCase holding three
                                // FailedModels.
                                var groupedFailedCases = categories
                                    .Where(category => category.CategoryName == categoryName)
                                    .SelectMany(category => category.Rules)
                                    .SelectMany(rule =>
                                        rule.FailedModels.Select(model =>
                                        {
                                            // Runs on each failed model while ToList enumerates
                                            // the query, so it has run before the group's
                                            // Description is taken below.
                                            model.ParseDescriptionAndReferences();
                                            // The rule's name travels with each model because the
                                            // group heading takes RuleName from the rule, not from
                                            // the model.
                                            return new
                                            {
                                                RuleName = rule.RuleName,
                                                model
                                            };
                                        })
                                    )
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

                                // A category with no failed rules is skipped completely, heading
                                // included.
                                if (groupedFailedCases.Any())
                                {
                                    // Add category heading
                                    Paragraph categoryHeading = new Paragraph(categoryName)
                                        .SetFontSize(14)
                                        .SimulateBold()
                                        .SetFontColor(new DeviceRgb(66, 130, 157)) // Ocean Blue
                                        .SetMarginTop(20);
                                    document.Add(categoryHeading);

                                    // Add grouped failed cases
                                    foreach (var group in groupedFailedCases)
                                    {
                                        // Rule name
                                        Paragraph ruleHeading = new Paragraph("- " + group.RuleName)
                                            .SetFontSize(12)
                                            .SimulateBold()
                                            .SimulateItalic()
                                            .SetMarginTop(10);
                                        document.Add(ruleHeading);

                                        //rule description
                                        Paragraph descHeading = new Paragraph(group.Description ?? "")
                                            .SetFontSize(12)
                                            .SetMarginLeft(10)
                                            .SetMarginTop(5);
                                        document.Add(descHeading);

                                        // Table of failed cases
                                        Table table = new Table(2).UseAllAvailableWidth().SetMarginTop(10);
                                        // Define table with headers
                                        table.AddHeaderCell(new Cell().Add(new Paragraph("Object Name").SimulateBold()));
                                        table.AddHeaderCell(new Cell().Add(new Paragraph("Object Type").SimulateBold()));


                                        foreach (var model in group.FailedModels)
                                        {
                                            // Each failed object fills one row: its name in the
                                            // first cell and its type in the second, in header
                                            // order.
                                            table.AddCell(new Cell().Add(new Paragraph(model.ObjectName)));
                                            table.AddCell(new Cell().Add(new Paragraph(model.ObjectType)));
                                        }
                                        document.Add(table);
                                    }
                                }
                            }

                            // Footer or additional metadata
                            Paragraph footer = new Paragraph($"Generated on: {DateTime.Now}")
                                .SetFontSize(10)
                                .SetMarginTop(20);
                            document.Add(footer);
                        }
                    }
                }
                return filePath;
            }
            catch (Exception ex)
            {
                // Any iText or file error during writing is logged and becomes a null return, so
                // callers must check for null before using the path.
                logger.LogError(ex, "iText PDF creation error");
                return null;
            }
        }

        /// <summary>
        /// Concatenates one statement per fixable result, separated by newlines. A result adds no
        /// statement if its FixExpression is empty or contains '{', '}' or ';', or if its Object is
        /// not a TabularObject.
        /// </summary>
        private string GetFixScript(IEnumerable<AnalyzerResult> items)
        {
            // Builds a very simple C# script that can serve as a starting point for fixing all the violations in the BPA results
            string script = "";

            foreach (var result in items)
            {
                if (!String.IsNullOrEmpty(result.Rule.FixExpression))
                {
                    if (script != "")
                    {
                        script += "\n";
                    }

                    // Only single expressions qualify. With object path P, FixExpression
                    // "Description = it.Name" does not match the "=it." replace, does match "
                    // it.", and becomes "P.Description = P.Name;".
                    if (result.Rule.FixExpression.IndexOfAny(new char[] { '{', '}', ';' }) < 0)
                    {
                        var obj = result.Object as TabularObject;
                        if (obj != null)
                        {
                            string path = TabularObjectHelper.GetLinqPath(obj);
                            script += path + "." + result.Rule.FixExpression.Replace("=it.", "=" + path + ".").Replace(" it.", " " + path + ".") + ";";
                        }
                    }
                }
            }

            return script;
        }

        /// <summary>
        /// Opens the clicked link through the shell so the default handler for its URI scheme
        /// launches it; setting Handled stops further navigation handling of the event.
        /// </summary>
        private void RuleReference_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var process = new ProcessStartInfo
            {
                FileName = e.Uri.AbsoluteUri,
                UseShellExecute = true,
            };
            Process.Start(process);
            e.Handled = true;
        }

        private void Severity_CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkbox)
            {
                // The checkbox's Name, not its label, picks the severity id: Low_rules gives 3,
                // Medium_rules 2, High_rules 1, and any other name shows a message box.
                string severity = checkbox.Name;
                // Does nothing until both passedCases and failedCases are set, so checking a box
                // before results exist changes nothing.
                if (passedCases != null && failedCases != null)
                {
                    switch (severity)
                    {
                        case "Low_rules":
                            UpdateCasesBySeverity(true, 3);
                            break;
                        case "Medium_rules":
                            UpdateCasesBySeverity(true, 2);
                            break;
                        case "High_rules":
                            UpdateCasesBySeverity(true, 1);
                            break;
                        default:
                            MessageBox.Show("Couldn't find the severity when checked.");
                            break;
                    }
                }
            }
        }

        // Create a deep copy of the list of lists
        public static List<RuleCategory> DeepCopy(List<RuleCategory> original)
        {
            // Builds new RuleCategory, RuleDetail and FailedModelDetail objects with fresh lists,
            // so adding or removing items in the copy leaves the original lists untouched.
            // TabularObject and References are assigned as they are rather than rebuilt, and each
            // new RuleDetail gets only RuleName and FailedModels. A null input returns null, but a
            // null Rules or FailedModels inside throws.
            if (original == null) return null;

            return original.Select(category => new RuleCategory
            {
                CategoryName = category.CategoryName,
                Rules = category.Rules.Select(rule => new RuleDetail
                {
                    RuleName = rule.RuleName,
                    FailedModels = rule.FailedModels.Select(FailedModel => new FailedModelDetail
                    {
                        ObjectName = FailedModel.ObjectName,
                        ObjectType = FailedModel.ObjectType,
                        TabularObject = FailedModel.TabularObject,
                        RuleID = FailedModel.RuleID,
                        RuleName = FailedModel.RuleName,
                        Description = FailedModel.Description,
                        Sevirity = FailedModel.Sevirity,
                        FixExpression = FailedModel.FixExpression,
                        CanFix = FailedModel.CanFix,
                        ParsedDescription = FailedModel.ParsedDescription,
                        References = FailedModel.References
                    }).ToList()
                }).ToList()
            }).ToList();
        }

        /// <summary>
        /// With add set to true, items of severityId from passedCases_Backup and failedCases are
        /// merged into the working duplicates; with false, they are stripped out. Both paths then
        /// recompute the counters and reload the list box from the duplicates.
        /// </summary>
        private void UpdateCasesBySeverity(bool add, int severityId)
        {
            if (passedCases != null && failedCases != null)
            {
                if (add)
                {
                    // Get all items from Backup where SeverityId matches
                    var itemsToAdd = passedCases_Backup.Where(item => item.Severity == severityId).ToList();

                    // Add new items if there are any
                    foreach (var item in itemsToAdd)
                    {
                        // Contains stops a second copy when a severity is rechecked. It relies on
                        // the items' Equals, which compares references unless the type overrides
                        // it.
                        if (!passedCases_Duplicate.Contains(item))
                        {
                            passedCases_Duplicate.Add(item);
                        }
                    }

                    foreach (var category in failedCases)
                    {
                        // Filter models with the matching SeverityId
                        var rulesToAdd = category.Rules.Where(rule => rule.FailedModels.Where(item => item.Sevirity == severityId).ToList().Any()).ToList();
                        //if no rules in category, skip to next category
                        foreach (var rule in rulesToAdd)
                        {
                            var failedItemsToAdd = rule.FailedModels.Where(item => item.Sevirity == severityId).ToList();
                            if (failedItemsToAdd.Any())
                            {
                                // Find or create a matching category in failedCases_Duplicate
                                var targetCategory = failedCases_Duplicate.FirstOrDefault(c => c.CategoryName == category.CategoryName);
                                if (targetCategory == null)
                                {
                                    // Create a new category and add it
                                    targetCategory = new RuleCategory
                                    {
                                        CategoryName = category.CategoryName,
                                        Rules = new List<RuleDetail>()
                                    };
                                    failedCases_Duplicate.Add(targetCategory);
                                }

                                // Find or create a matching rule within the target category
                                var targetRule = targetCategory.Rules.FirstOrDefault(r => r.RuleName == rule.RuleName);
                                // New rules start with empty FailedModels and FilteredFailedModels
                                // so the merge below can add to both.
                                if (targetRule == null)
                                {
                                    // Create a new rule and add it
                                    targetRule = new RuleDetail
                                    {
                                        RuleName = rule.RuleName,
                                        FailedModels = new List<FailedModelDetail>(),
                                        FilteredFailedModels = new ObservableCollection<FailedModelDetail>()
                                    };
                                    targetCategory.Rules.Add(targetRule);
                                }
                                // Merge failed models, ensuring no duplicates
                                foreach (var failedItem in failedItemsToAdd)
                                {
                                    // Both lists are topped up separately because the grid shows
                                    // FilteredFailedModels, while the counters and the removal
                                    // path read FailedModels.
                                    if (!targetRule.FailedModels.Contains(failedItem))
                                    {
                                        targetRule.FailedModels.Add(failedItem);
                                    }
                                    if (!targetRule.FilteredFailedModels.Contains(failedItem))
                                    {
                                        targetRule.FilteredFailedModels.Add(failedItem);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Remove items from Duplicate where SeverityId matches severityId
                    passedCases_Duplicate.RemoveAll(item => item.Severity == severityId);

                    // Iterate over a copy of failedCases_Duplicate to avoid modifying collection during iteration
                    foreach (var category in failedCases_Duplicate.ToList())
                    {
                        // ToList snapshots let rules and categories be removed inside these loops;
                        // removing from a list while enumerating it directly would throw
                        // InvalidOperationException.
                        foreach (var rule in category.Rules.ToList())
                        {
                            var itemsToKeep = rule.FailedModels
                                                .Where(failedcase => failedcase.Sevirity != severityId)
                                                .ToList();

                            if (itemsToKeep.Any())
                            {                               
                                // Replaces both lists with new instances holding only the kept
                                // models, instead of removing from the existing ones.
                                rule.FailedModels = itemsToKeep;
                                rule.FilteredFailedModels = new ObservableCollection<FailedModelDetail>(itemsToKeep);
                            }
                            else
                            {                                
                                // A rule left with no models is dropped here, and a category left
                                // with no rules is dropped below, so empty entries never reach the
                                // list box.
                                category.Rules.Remove(rule);                                
                            }
                        }

                        if (!category.Rules.Any())
                        {
                            failedCases_Duplicate.Remove(category); // Remove the category if it has no remaining rules
                        }
                    }
                }

                // Update counts after modifications
                Passed_Top.Content = passedCases_Duplicate.Count;
                // Counts rules that have at least one failed model, not the models themselves.
                // Categories A {r1: 2 models, r2: 1} and B {r3: 4} give 3, and with 5 passed rules
                // the total label shows 8.
                Failed_Top.Content = failedCases_Duplicate.Sum(model => model.Rules.Where(rule => rule.FailedModels.Count > 0).Count());
                TotalRules_Top.Content = passedCases_Duplicate.Count + failedCases_Duplicate.Sum(model => model.Rules.Where(rule => rule.FailedModels.Count > 0).Count());

                // Load the updated data into the ListBox
                LoadListBoxData(tabHeader, passedCases_Duplicate, failedCases_Duplicate);
            }
        }

        /// <summary>
        /// Mirrors the checked handler with add set to false and the same name-to-id mapping; here
        /// the null check on the source lists happens only inside UpdateCasesBySeverity.
        /// </summary>
        private void Severity_CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkbox)
            {
                string severity = checkbox.Name;
                switch (severity)
                {
                    case "Low_rules":
                        UpdateCasesBySeverity(false, 3);
                        break;
                    case "Medium_rules":
                        UpdateCasesBySeverity(false, 2);
                        break;
                    case "High_rules":
                        UpdateCasesBySeverity(false, 1);
                        break;
                    default:
                        MessageBox.Show("Couldn't find the severity when checked.");
                        break;
                }
            }
        }


        private void dataGrid_Fail_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Grid rows come from the RuleDetail the template binds to this grid; a sender
                // that is not a GridControl, or any other DataContext, leaves ItemsSource
                // unchanged.
                DevExpress.Xpf.Grid.GridControl gridControl = sender as DevExpress.Xpf.Grid.GridControl;
                if (gridControl != null)
                {
                    var ruleDetail = ((FrameworkElement)gridControl)?.DataContext as RuleDetail; // Access the DataContext
                    if (ruleDetail != null)
                    {
                        // The grid is given the FilteredFailedModels collection itself, so later
                        // in-place edits to that ObservableCollection, as in
                        // expander_Failedcases_Expanded, show up without reassigning ItemsSource.
                        gridControl.ItemsSource = ruleDetail.FilteredFailedModels;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "dataGrid_Fail_Loaded");
            }
        }

        private void expander_Failedcases_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                var expander = sender as Expander;
                // A sender that is not an Expander leaves expander null; the resulting exception
                // is caught and logged rather than surfaced.
                var ruleDetail = expander.DataContext as RuleDetail;
                if (ruleDetail != null)
                {
                    // Refills the existing collection in place instead of replacing it, so the
                    // instance the grid holds raises change notifications and ends up matching
                    // FailedModels item for item.
                    ruleDetail.FilteredFailedModels.Clear();
                    foreach (var model in ruleDetail.FailedModels)
                    {
                        ruleDetail.FilteredFailedModels.Add(model);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "expander_Failedcases_Expanded");
            }
        }

        private void expander_Passcases_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clear the expander list before populating it with new data
                passedCasesListForExpander.Clear();

                Expander expander = sender as Expander;   //expander object
                // The header text is the lookup key. Every passed rule whose Name equals it
                // exactly is listed, so rules sharing a name appear together, and a header with no
                // match yields an empty list.
                string selectedRuleName = expander.Header.ToString();       // the clicked rule name

                // The expander list gets the passed rules with this name.
                List<BestPracticeRule> selectedItems = passedCases.Where(item => item.Name == selectedRuleName).ToList();
                passedCasesListForExpander.AddRange(selectedItems);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "expander_Passcases_Expanded");
            }
        }


        /// <summary>
        /// Function to extract Rule description and Rule urls from the description.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private string ExtractDataFromBrackets(string input)
        {
            // Find the first occurrence of '['
            int startIndex = input.IndexOf('[');

            // Find the last occurrence of ']'
            int endIndex = input.LastIndexOf(']');

            // If both '[' and ']' were found and ']' comes after '['
            if (startIndex != -1 && endIndex != -1 && endIndex > startIndex)
            {
                // Extract the substring from after '[' to before ']'
                return input.Substring(startIndex + 1, endIndex - startIndex - 1);
            }
            else
            {
                // Return the input unchanged if the brackets are not found or not correctly positioned
                return input;
            }
        }
    }
}
