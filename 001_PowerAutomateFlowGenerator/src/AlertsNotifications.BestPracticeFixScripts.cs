/*
 * Handles the Best Practice Analyzer part of the alerts window: picking a model folder, re-running
 * the analysis, expanding or collapsing rule results, showing rule details, building and applying
 * fix scripts, and mailing the report. Selecting a file sets folderPath, calls LoadBPAnalyzer and
 * reveals the rule tabs, and later handlers such as the share handler read that same folderPath. A
 * fix goes through three steps. GenerateFixScript turns each failed object's FixExpression into
 * one C# statement, CompileScript compiles those statements in memory into a delegate over a
 * TabularEditor Model, and SaveModelChanges saves that model through its handler. Most
 * long-running handlers raise loadingscreen and lower it in a finally block, so the splash clears
 * even when the work throws.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using PowerAutomateFlowGenerator.Helpers;
using PowerAutomateFlowGenerator.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PowerAutomateFlowGenerator
{
    public partial class AlertsNotifications : Window
    {
        #region bpa details group
        /// <summary>
        /// Only the first filepathInfo entry whose FileName equals the selected text is used,
        /// because the break after the tab updates ends the loop. A matching entry whose folder
        /// does not exist shows a message, and the search continues to any later entry with the
        /// same name.
        /// </summary>
        private void cmb_BPAFilesList_SelectionChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                loadingscreen.IsSplashScreenShown = true;
                string selectedModelFile = cmb_BPAFilesList.SelectedItem.ToString();
                foreach (FilePath listofPaths in filepathInfo)
                {
                    if (listofPaths.FileName != selectedModelFile)
                    {
                        continue;
                    }
                    string folderpath = listofPaths.FolderPath;
                    if (!Directory.Exists(folderpath))
                    {
                        MessageBox.Show("File path does not exist. ");
                        continue;
                    }
                    // Keeps files ending in .pbip, .pbidataset or .pbism, compared without regard
                    // to case. The list is only written to the console, and the steps below run
                    // whether or not any file was found.
                    var listofFiles = Directory.GetFiles(folderpath)
                     .Where(file => Path.GetExtension(file).ToLowerInvariant().Equals(".pbip", StringComparison.OrdinalIgnoreCase) ||
                                    Path.GetExtension(file).ToLowerInvariant().Equals(".pbidataset", StringComparison.OrdinalIgnoreCase) ||
                                    Path.GetExtension(file).ToLowerInvariant().Equals(".pbism", StringComparison.OrdinalIgnoreCase))
                     .ToList();
                    if (listofFiles.Count == 0)
                    {
                        MessageBox.Show("No files with the .pbip extension found in the selected folder.");
                    }
                    else
                    {
                        foreach (var file in listofFiles)
                        {
                            Console.WriteLine(file);
                        }
                    }
                    // Stored on the window before LoadBPAnalyzer runs, so ShareBPAReport_Click
                    // later takes its report name from the last segment of this same folder.
                    this.folderPath = folderpath;
                    LoadBPAnalyzer();
                    cmb_BPAFilesList.ItemsSource = ListofFiles;
                    // The six rule-category tabs become visible only after a folder has been found
                    // for the selection.
                    PerformanceTabItem.Visibility = Visibility.Visible;
                    FormattingTabItem.Visibility = Visibility.Visible;
                    maintenanceTabItem.Visibility = Visibility.Visible;
                    DAXExpressionsTabItem.Visibility = Visibility.Visible;
                    ErrorPreventionTabItem.Visibility = Visibility.Visible;
                    NamingConventionsTabItem.Visibility = Visibility.Visible;
                    break;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on every path out of the try block, so the splash screen is always lowered.
                loadingscreen.IsSplashScreenShown = false;
            }
        }

        /// <summary>
        /// Expands every result in the selected tab. It finds the tab's ListBoxes, then the first
        /// Expander inside each item's container. Items that have no generated container get no
        /// Expander and are left unchanged.
        /// </summary>
        private void ExpandAllPassedBtn_Click(object sender, RoutedEventArgs e)
        {
            TabItem selectedTab = _myBPATabControl.SelectedItem as TabItem;
            if (selectedTab == null)
            {
                // Handle the case where the selected item is not a TabItem
                return;
            }

            List<ListBox> listBoxes = FindListBoxesInTab(selectedTab);
            if (listBoxes != null)
            {
                foreach (var listBox in listBoxes)
                {
                    // Expand all items in each ListBox
                    foreach (var item in listBox.Items)
                    {
                        // Get the expander for the item
                        var expander = GetExpanderFromListBoxItem(item, listBox);

                        // Set IsExpanded property
                        if (expander != null)
                        {
                            expander.IsExpanded = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spins the button's RotatingImage through 0 to 360 degrees once per second, waits two
        /// seconds, re-runs LoadBPAnalyzer, then stops the spin. The image is looked up again after
        /// the wait, and the stop goes through that second lookup's transform.
        /// </summary>
        private async void ReAnalyze_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                Image rotatingImage = button?.Template.FindName("RotatingImage", button) as Image;

                if (rotatingImage != null && rotatingImage.RenderTransform is RotateTransform rotateTransform)
                {
                    // Start rotating the image
                    DoubleAnimation rotateAnimation = new DoubleAnimation
                    {
                        From = 0,
                        To = 360,
                        Duration = TimeSpan.FromSeconds(1),
                        RepeatBehavior = RepeatBehavior.Forever
                    };

                    // With RepeatBehavior.Forever, the animation keeps running until another
                    // BeginAnimation call on AngleProperty replaces or clears it.
                    rotateTransform.BeginAnimation(RotateTransform.AngleProperty, rotateAnimation);
                }

                // Simulate a delay
                await Task.Delay(2000);
                // Runs after the await resumes on the UI thread's context, so LoadBPAnalyzer can
                // work with controls directly.
                LoadBPAnalyzer();
                rotatingImage = button?.Template.FindName("RotatingImage", button) as Image;
                // Passing null to BeginAnimation removes the running animation, and the angle goes
                // back to its base value.
                if (rotatingImage != null && rotatingImage.RenderTransform is RotateTransform rotateTransformReverse)
                {
                    // Stop the animation
                    rotateTransformReverse.BeginAnimation(RotateTransform.AngleProperty, null);
                }

                MessageBoxHelper.ShowMessageInformation("Rules analyzed on file successfully", "Information");
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "ReAnalyze_Click");
            }
        }

        /// <summary>
        /// Same traversal as ExpandAllPassedBtn_Click, but it sets IsExpanded to false on each
        /// Expander it finds.
        /// </summary>
        private void CollapseAllPassedBtn_Click(object sender, RoutedEventArgs e)
        {
            TabItem selectedTab = _myBPATabControl.SelectedItem as TabItem;
            if (selectedTab == null)
            {
                // Handle the case where the selected item is not a TabItem
                return;
            }

            List<ListBox> listBoxes = FindListBoxesInTab(selectedTab);
            if (listBoxes != null)
            {
                foreach (var listBox in listBoxes)
                {
                    // Collapse all items in each ListBox
                    foreach (var item in listBox.Items)
                    {
                        // Get the expander for the item
                        var expander = GetExpanderFromListBoxItem(item, listBox);

                        // Set IsExpanded property
                        if (expander != null)
                        {
                            expander.IsExpanded = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ContainerFromItem returns null for an item whose ListBoxItem has not been generated. In
        /// that case this method returns null and the caller skips the item.
        /// </summary>
        private Expander GetExpanderFromListBoxItem(object item, ListBox listBox)
        {
            ListBoxItem listBoxItem = listBox.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
            if (listBoxItem != null)
            {
                return FindVisualChild<Expander>(listBoxItem);
            }

            return null;
        }
        /// <summary>
        /// Depth-first search that checks each child before that child's subtree. A match deep
        /// under an earlier child therefore wins over a direct match among later children. Returns
        /// null when there is no match or when the parent has no children.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T result)
                {
                    return result;
                }
                else
                {
                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                    {
                        return childOfChild;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Follows one fixed layout: tab content must be a ScrollViewer holding a StackPanel whose
        /// children are Grids. Only ListBoxes that are direct children of those Grids are
        /// collected. Any other shape gives an empty list, never null.
        /// </summary>
        private List<ListBox> FindListBoxesInTab(TabItem selectedTab)
        {
            List<ListBox> listBoxes = new List<ListBox>();
            if (selectedTab != null)
            {
                // Assuming the content is a ScrollViewer
                if (selectedTab.Content is ScrollViewer scrollViewer)
                {
                    // Assuming the content of the ScrollViewer is a StackPanel
                    if (scrollViewer.Content is StackPanel stackPanel)
                    {
                        // Iterate through the children of the StackPanel
                        foreach (var child in stackPanel.Children)
                        {
                            // Assuming each child is a Grid containing a ListBox
                            if (child is Grid grid)
                            {
                                foreach (var element in grid.Children)
                                {
                                    if (element is ListBox listBox)
                                    {
                                        listBoxes.Add(listBox);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return listBoxes;
        }

        #endregion

        /// <summary>
        ///  navigation button click events are here
        /// </summary>

        #region navigation button click events

        private void navBtn_privacypolicy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting Owner keeps the dialog in front of this window, and ShowDialog blocks
                // until the dialog closes.
                PrivacyPolicy privacypolicywindow = new PrivacyPolicy
                {
                    Owner = this
                };
                privacypolicywindow.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        private void navBtn_versioninfo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                VersionWindow versionInfo = new VersionWindow(false)
                {
                    Owner = this
                };
                versionInfo.ShowDialog();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "versionInfo button click");
            }
        }


        /// <summary>
        /// The Hyperlink's DataContext is a GroupedFailedCase row; a DataContext of any other type
        /// makes the cast throw, and the error is logged. The rule's record is looked up in
        /// BPARules and, if found, becomes the popup's DataContext before the popup opens.
        /// </summary>
        private void MoreDetails_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                loadingscreen.IsSplashScreenShown = true;
                var fulltextpath = ((Hyperlink)sender).DataContext;
                var rulename = ((GroupedFailedCase)fulltextpath).RuleName;
                var collection = _dbContext.GetCollection<BPAparameters>("BPARules");
                // Regex.Escape makes the rule name match literally, so a name like "Avoid (x)"
                // does not act as a group. The "i" option ignores case. The pattern is not
                // anchored, so it also matches any longer Name that contains the rule name, and
                // FirstOrDefault takes the first such document.
                var filter = Builders<BPAparameters>.Filter.Regex("Name", new BsonRegularExpression(Regex.Escape(rulename), "i"));
                var datas = collection.Find(filter).FirstOrDefault();
                if (datas != null)
                {                    
                    popup_MoreDetails.DataContext = datas;
                    popup_MoreDetails.IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "moredetails_click");
            }
            finally
            {
                loadingscreen.IsSplashScreenShown = false;
            }


        }






        /// <summary>
        /// Runs only when the rule has at least one failed model. An empty result, which happens
        /// when no model yields a FixExpression and a path, shows a warning instead of the viewer.
        /// </summary>
        private void GenerateScript_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var button = sender as Hyperlink;
                if (button != null)
                {
                    var selectedRule = button.DataContext as GroupedFailedCase;
                    if (selectedRule != null && selectedRule.FailedModels.Any())
                    {                       
                        string fixScript = GenerateFixScript(selectedRule);
                        if (!string.IsNullOrEmpty(fixScript))
                        {
                            var scriptViewer = new ScriptViewer(fixScript){ Owner = this};
                            scriptViewer.ShowDialog();
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("No valid fix script generated.", "No Script", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "FixScript_Click");
            }
        }




        /// <summary>
        /// Builds one statement per failed object, using the LINQ path that FixScriptHelper gives
        /// for that object. Every "=it." and " it." in the expression is rebased onto that path,
        /// and the path is then prefixed to the whole expression. For example, path P with
        /// "IsHidden = true" becomes "P.IsHidden = true;". Models with no expression or no path are
        /// skipped, so the result can be empty.
        /// </summary>
        private string GenerateFixScript(GroupedFailedCase selectedRule)
        {
            StringBuilder fullScript = new StringBuilder();
            var fixScriptHelper = new FixScriptHelper();

            foreach (var failedModel in selectedRule.FailedModels)
            {
                if (!string.IsNullOrEmpty(failedModel.FixExpression))
                {
                    string linqPath = fixScriptHelper.GetLinqPath(failedModel);

                    if (!string.IsNullOrEmpty(linqPath))
                    {
                        string fix = failedModel.FixExpression
                            .Replace("=it.", $"={linqPath}.")
                            .Replace(" it.", $" {linqPath}.");

                        fullScript.AppendLine($"{linqPath}.{fix};");
                    }
                }
            }

            return fullScript.ToString();
        }

        /// <summary>
        /// Compiles the rule's script, runs it against TabularModel, and saves. A compile error or
        /// a runtime exception is logged and shown here instead of the success message.
        /// </summary>
        private void ApplyScript_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var button = sender as Hyperlink;
                if (button != null)
                {
                    var selectedRule = button.DataContext as GroupedFailedCase;
                    if (selectedRule != null)
                    {
                        string fixScript = GenerateFixScript(selectedRule);

                        if (string.IsNullOrEmpty(fixScript))
                        {
                            System.Windows.MessageBox.Show("No fix script available to apply.", "Apply Fix", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                        // Compile the Fix Script
                        CompileScript(fixScript)(TabularModel);
                        // SaveModelChanges shows its own success or error message and does not
                        // rethrow.
                        SaveModelChanges(TabularModel);                        
                        MessageBox.Show("Fix applied successfully.", "Apply Fix", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "ApplyScript_Click");
                MessageBox.Show("The fix could not be applied: " + ex.Message, "Apply Fix", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Save errors are caught and shown here rather than passed to the caller.
        /// </summary>
        private void SaveModelChanges(TabularEditor.TOMWrapper.Model tabularModel)
        {
            try
            {               
                tabularModel.Handler.Save();
                MessageBox.Show("Model changes saved successfully.", "Save Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {                
                MessageBox.Show("Error saving the model: " + ex.Message, "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Puts the script text inside a static Execute(Model Model) method, so script statements
        /// reach the model through the parameter named Model. The source is compiled in memory with
        /// CodeDOM against Microsoft.CSharp, the TOMWrapper assembly, the core library and
        /// System.Linq. The result is a delegate bound to Execute. Each call compiles a new
        /// in-memory assembly.
        /// </summary>
        private Action<TabularEditor.TOMWrapper.Model> CompileScript(string script)
        {
            string source = @"
               using System;
               using TabularEditor.TOMWrapper;
               namespace ScriptingHost {
                   public static class ScriptExecutor {
                       public static void Execute(Model Model)
                       {
                           " + script + @"
                       }
                   }
               }";

            var parameters = new System.CodeDom.Compiler.CompilerParameters
            {
                GenerateExecutable = false,
                GenerateInMemory = true,
                ReferencedAssemblies = { "Microsoft.CSharp.dll", typeof(TabularEditor.TOMWrapper.Model).Assembly.Location, typeof(object).Assembly.Location, typeof(System.Linq.Enumerable).Assembly.Location }
            };

            var provider = new Microsoft.CSharp.CSharpCodeProvider();
            var results = provider.CompileAssemblyFromSource(parameters, source);

            // Compile errors are thrown, so Apply fix reports them instead of a success.
            if (results.Errors.HasErrors) throw new InvalidOperationException(results.Errors.Cast<System.CodeDom.Compiler.CompilerError>().First(error => !error.IsWarning).ErrorText);

            // These names must match the namespace, class and method in the source template above.
            // If they do not, GetType or GetMethod returns null and the following call throws.
            var method = results.CompiledAssembly.GetType("ScriptingHost.ScriptExecutor").GetMethod("Execute");
            return (Action<TabularEditor.TOMWrapper.Model>)Delegate.CreateDelegate(typeof(Action<TabularEditor.TOMWrapper.Model>), method);
        }
        private void ClosePopup_Click(object sender, RoutedEventArgs e)
        {
            popup_MoreDetails.IsOpen = false;
        }

        #endregion

        /// <summary>
        /// Header button click events are here
        /// </summary>

        #region Header button click events
        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            // Hands the address to Process.Start so the system opens it.
            Process.Start("https://garverex.com/");
        }

        private void nav_Settings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Configuration configuration = new Configuration
                {
                    Owner = this
                };
                configuration.ShowDialog();

            }
            catch (Exception ex)
            {
                logger.LogError(ex, "btnHL_configSettings_Click");
            }
        }

        private void SettingsIcon_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Settings button clicked!");
        }

        private void EditRules_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("EditRules button clicked!");
        }


        /// <summary>
        /// Generates the analyzer report for the current folder and mails it only to the logged-in
        /// user. If GenerateBPAReport_iText7 returns null or empty, nothing is sent and no message
        /// appears. The body is HTML, so line breaks are written as br tags.
        /// </summary>
        private async void ShareBPAReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                StringBuilder emailBody = new StringBuilder();
                var to = new List<string>();


                // Needs LoginMain.usersDetails to be set; if it is null, this line throws, and the
                // error is logged.
                to.Add(LoginMain.usersDetails.EmailId);
                loadingscreen.IsSplashScreenShown = true;
                string filename = Path.GetFileName(folderPath);

                var filepath = GenerateBPAReport_iText7(filename);
                if (!string.IsNullOrEmpty(filepath))
                {

                    emailBody.Append("Hello user<br/><br/>");
                    emailBody.Append($"Analyzer results for {filename} are attached to this mail<br/>");
                    emailBody.Append("<br/><br/>");
                    emailBody.AppendLine();

                    // Convert the StringBuilder to a string
                    string emailContent = emailBody.ToString();
                    var emailData = new CommonEmailBodyAttachment()
                    {
                        Receipents = to,
                        Filepath = filepath,
                        Content = emailContent,
                        Subject = "Best Practice Analyzer Results"
                    };
                    // Awaited so the splash stays up until sending finishes; a send failure skips
                    // the confirmation and is logged.
                    await App.CommonService.CommonSendEmailWithAttachment(emailData);
                    MessageBoxHelper.ShowMessageInformation("Email sent to logged in user, Please check your inbox/junk", "Information");
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Mailit_Click");
            }
            finally
            {
                loadingscreen.IsSplashScreenShown = false;
            }
        }



        #endregion
    }
}
