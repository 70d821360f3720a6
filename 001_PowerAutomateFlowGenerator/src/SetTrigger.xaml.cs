/*
 * Drives a window that collects the settings of a scheduled alert and saves them as a JSON file.
 * Choosing an alert type binds the target combo to one of the SharedData lists. Changing a date or
 * the recurrence reruns CalculateWeeks, which writes a summary into AlertMessage and enables or
 * disables btnYes, and changing the start date also rebuilds the half-hour time lists. Recipients
 * are typed into txtEmail and added to listbox_Email on Enter. SubmitButton_Click validates every
 * field, reads the target back from the same SharedData list by index, and writes the alert under
 * the root folder's Scheduled Alerts subfolder.
 */
using DevExpress.Xpf.Core;
using Newtonsoft.Json;
using PowerAutomateFlowGenerator.Models;
using PowerAutomateFlowGenerator.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Page = System.Windows.Controls.Page;
using BCrypt;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Net.Http;
using System.Text.Json;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace PowerAutomateFlowGenerator
{
    public partial class SetTrigger : Window
    {
        public static List<TriggerAlert> triggerAlerts = new List<TriggerAlert>();
        /// <summary>
        /// One logger shared by every SetTrigger window.
        /// </summary>
        public static Logs logger = new Logs();
        /// <summary>
        /// Built once when the window is constructed, so the root folder read here stays fixed for
        /// the window's lifetime; alerts are written beneath it in one subfolder per alert type.
        /// </summary>
        public string rootfilepath = LoginMain.usersDetails.RootFolderPath + "\\Scheduled Alerts";
        public SetTrigger()
        {
            InitializeComponent();
            Loaded+= Window_Loaded;
           
        }
        /// <summary>
        /// Limits the start picker to today onward and the end picker to tomorrow onward, selects
        /// today as the start, and fills the time lists for today so the start list begins at the
        /// next half hour.
        /// </summary>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            dpStartDate.DisplayDateStart = DateTime.Now;
            dpStartDate.SelectedDate = DateTime.Now;
            dpEndDate.DisplayDateStart = DateTime.Now.AddDays(1);
            PopulateComboBoxWithTimeIntervals(DateTime.Now.Date);
        }

        public int AlerttypeSelectedIndex 
        {
            get; set;
        }

        /// <summary>
        /// Fills endTimecmb with every half-hour slot from 00:00 to 23:30 (48 entries) and
        /// startTimecmb with the slots from startTime onward; for any date other than today
        /// startTime is midnight, so both lists are full.
        /// </summary>
        private void PopulateComboBoxWithTimeIntervals(DateTime startDate)
        {
            DateTime currentTime = DateTime.Now;
            TimeSpan endTime = TimeSpan.Zero;
            TimeSpan startTime;
            TimeSpan maxTime = new TimeSpan(23,30,0);
            if (startDate.Date == currentTime.Date)
            {
                TimeSpan currentTimeOfDay = DateTime.Now.TimeOfDay;
                int hours = currentTimeOfDay.Hours;
                int minutes = currentTimeOfDay.Minutes;

                // Rounds the current time up to the next half hour and ignores seconds: 10:17
                // gives 10:30, 10:45 gives 11:00, and exactly 10:00 stays 10:00.
                if (minutes > 0 && minutes <= 30)
                {
                    minutes = 30;
                }
                else if (minutes > 30)
                {
                    // From 23:31 onward this makes the hour 24, so startTime is a whole day, which
                    // the loop below never reaches, and the start list stays empty.
                    hours++;
                    minutes = 0;
                }

                startTime = new TimeSpan(hours, minutes, 0);
            }
            else
            {
                startTime = TimeSpan.Zero;
            }

            startTimecmb.Items.Clear();
            endTimecmb.Items.Clear();

            while (endTime <= maxTime)
            {
                // A start slot is added in the pass where endTime has caught up with startTime,
                // and startTime then moves 30 minutes ahead, so from that pass on every slot goes
                // into both lists; at 22:40 the start list is 23:00 and 23:30.
                while (startTime == endTime)
                {
                    string displayTime = startTime.ToString(@"hh\:mm");
                    startTimecmb.Items.Add(displayTime);
                    startTime = startTime.Add(TimeSpan.FromMinutes(30));
                }

                string displaytime = endTime.ToString(@"hh\:mm");
                endTimecmb.Items.Add(displaytime);
                endTime = endTime.Add(TimeSpan.FromMinutes(30));
            }


        }


        /// <summary>
        /// The list bound here must match the list SubmitButton_Click indexes for the same alert
        /// type, because it reads the target back by cmb_Alerton.SelectedIndex; both dataset alert
        /// types share datasetlist.
        /// </summary>
        private void cmbAlerttype_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem selectedItem = cmbAlerttype.SelectedItem as ComboBoxItem;
            AlerttypeSelectedIndex = cmbAlerttype.SelectedIndex;
            if (selectedItem != null)
            {
                
                string selectedContent = selectedItem.Content.ToString();
                switch (selectedContent)
                {
                    case "Dataset Refresh":
                        cmb_Alerton.ItemsSource = SharedData.Instance.datasetlist;
                        cmb_Alerton.DisplayMemberPath = "DisplayName";
                        break;

                    case "Scheduled Datasets":
                        cmb_Alerton.ItemsSource = SharedData.Instance.SchList;
                        cmb_Alerton.DisplayMemberPath = "DatasetName";
                        break;
                    case "Dataset Access":
                        cmb_Alerton.ItemsSource = SharedData.Instance.datasetlist;
                        cmb_Alerton.DisplayMemberPath = "DisplayName";
                        break;
                    case "Workspace Access":
                        cmb_Alerton.ItemsSource = SharedData.Instance.WorkspaceList;
                        cmb_Alerton.DisplayMemberPath = "WorkspaceName";
                        break;
                }

                
            }
        }

        /// <summary>
        /// Returns the summary text for AlertMessage and, as a side effect, enables btnYes when the
        /// range fits the recurrence or disables it when a later end date is suggested; an unknown
        /// recurrence returns a prompt and leaves btnYes as it was.
        /// </summary>
        private string CalculateWeeks(DateTime startDate, DateTime endDate, string selectedContent)
        {
           

            // The warning does not stop the calculation; a reversed range goes on to the count and
            // usually ends in the zero or negative messages below.
            if (endDate < startDate)
            {
                MessageBox.Show("End Date can't be less than Start Date");
            }

            int days = 0;
            string suggestedEndDate = "";

            switch (selectedContent)
            {

                case "WorkDays(Mon-Fri)":
                    // Count Monday through Friday
                    int workdays = 0;
                    // startDate is advanced in place, so after this loop it no longer holds the
                    // original start; only endDate is used afterwards.
                    while (startDate <= endDate)
                    {
                        if (startDate.DayOfWeek >= DayOfWeek.Monday && startDate.DayOfWeek <= DayOfWeek.Friday)
                            workdays++;

                        startDate = startDate.AddDays(1);
                    }

                    days = workdays;
                    suggestedEndDate = "days (Mon-Fri)";
                    btnYes.IsEnabled = true;
                    // Whole work weeks need no suggestion
                    if (workdays % 5 == 0)
                        break;

                    // Move forward until Friday is found
                    DateTime suggestedDate = endDate;
                    // Example: Monday to the following Wednesday counts 8 workdays, not a multiple
                    // of 5, so the end moves two days on to Friday and btnYes is disabled.
                    // Wednesday to Friday counts 3 but already ends on Friday, so there is no
                    // suggestion and btnYes stays enabled. A weekend-only range counts 0, passes
                    // the multiple-of-5 check and gives the within-a-day message.
                    while (suggestedDate.DayOfWeek != DayOfWeek.Friday)
                    {
                        suggestedDate = suggestedDate.AddDays(1);
                    }

                    if (suggestedDate != endDate)
                    {
                        // Update the suggested end date if it's different from the selected endDate
                        suggestedEndDate += $", Suggested EndDate is {suggestedDate:d}";
                        btnYes.IsEnabled = false;
                    }
                    break;
                case "Daily":
                    TimeSpan diffDaily = endDate - startDate;
                    // Example: the 1st to the 3rd differs by 2 days and counts 3; the same day
                    // counts 1, and an end one day before the start counts 0.
                    days = (int)diffDaily.TotalDays + 1; // Inclusive of both start and end dates
                    suggestedEndDate = "days Reccurence " + selectedContent;
                    btnYes.IsEnabled = true;
                    break;
                case "Weekly":
                    TimeSpan diffWeekly = endDate - startDate;
                    // Whole days between the dates, excluding the end; in this case days holds a
                    // number of weeks.
                    int totalDays = (int)diffWeekly.TotalDays;
                    int remainingDays = totalDays % 7;
                    days = totalDays / 7;

                    // Example: 10 days is 1 week with 3 left over, so the suggested end is 4 days
                    // later (14 days), the count becomes 2 and btnYes is disabled, while 14 days
                    // is exactly 2 weeks and keeps it enabled. For a reversed range the remainder
                    // is zero or negative, so this branch is skipped; 3 days back gives 0 weeks
                    // and 10 days back gives -1.
                    if (remainingDays > 0 && remainingDays < 7)
                    {
                        DateTime suggestedDateWeek = endDate.AddDays(7 - remainingDays);
                        suggestedEndDate = $"weeks Suggested End Date is {suggestedDateWeek:d}";
                        days++; // Count the partial week
                        btnYes.IsEnabled = false;
                    }
                    else
                    {
                        suggestedEndDate = "weeks Reccurence " + selectedContent;
                        btnYes.IsEnabled = true;
                    }
                    break;
                default:
                    return "Select reccurance";
            }
    
        // Zero reports an alert within a single day and a negative count asks the user to check
        // the dates; either way btnYes keeps the state set above.
        if (days <= 0)
            {
                return days == 0 ? "About to set Alert within a Day" : "Please check Start & End Date";
        }else
            return $"You are about to set alerts for {days} {suggestedEndDate}";


        }

        /// <summary>
        /// A missing date reads as DateTime.MinValue. Besides the summary, the time lists are
        /// rebuilt for the new start date, so picking today limits start times to the next half
        /// hour onward while any other date offers the whole day.
        /// </summary>
        private void DatePicker_StartDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DateTime startDate = dpStartDate.SelectedDate.GetValueOrDefault();
            DateTime endDate = dpEndDate.SelectedDate.GetValueOrDefault();
            ComboBoxItem selectedRadioButton = ReccurenceTime.SelectedItem as ComboBoxItem;
            if (selectedRadioButton != null)
            {

                string selectedContent = selectedRadioButton.Content.ToString();

                string remainingWeek = CalculateWeeks(startDate, endDate, selectedContent);
                AlertMessage.Content = remainingWeek;

            }
            PopulateComboBoxWithTimeIntervals(startDate);

        }

        /// <summary>
        /// Only the summary is refreshed here; the end date does not affect the time lists.
        /// </summary>
        private void DatePicker_EndDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DateTime startDate = dpStartDate.SelectedDate.GetValueOrDefault();
            DateTime endDate = dpEndDate.SelectedDate.GetValueOrDefault();

            ComboBoxItem selectedRadioButton = ReccurenceTime.SelectedItem as ComboBoxItem;
            if (selectedRadioButton != null)
            {

                string selectedContent = selectedRadioButton.Content.ToString();
                string remainingWeek = CalculateWeeks(startDate, endDate, selectedContent);
                AlertMessage.Content = remainingWeek;

            }

        }

        private void cmbReccurance_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DateTime startDate = dpStartDate.SelectedDate.GetValueOrDefault();
            DateTime endDate = dpEndDate.SelectedDate.GetValueOrDefault();

            // Recurrence selection changed, recalculate weeks
            ComboBoxItem selectedRadioButton = ReccurenceTime.SelectedItem as ComboBoxItem;
            if (selectedRadioButton != null)
            {
 
                string selectedContent = selectedRadioButton.Content.ToString();
                // The prompt appears only when both dates are empty; if just one is missing it
                // reaches CalculateWeeks as DateTime.MinValue.
                if(!dpStartDate.SelectedDate.HasValue)
                    {
                    if (!dpEndDate.SelectedDate.HasValue) { 
                        AlertMessage.Content = "Please select start and end Date";
                        return;
                    }
                }
                
                string remainingWeek = CalculateWeeks(startDate, endDate, selectedContent);
                AlertMessage.Content = remainingWeek;

            }


        }

        /// <summary>
        /// Comparison ignores letter case, so two addresses differing only in case count as the
        /// same; the cast expects every item to be a string, as all items added in this window are.
        /// </summary>
        private bool IsDuplicateEmail(string email)
        {
            return listbox_Email.Items.Cast<string>().Any(existingEmail => string.Equals(existingEmail, email, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Only Enter acts. The pattern needs a leading letter, at least two characters before the
        /// @, at least two characters between the @ and a dot, and a letter suffix of at least two
        /// characters that may hold further dots.
        /// </summary>
        private void TextBox_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    if (!System.Text.RegularExpressions.Regex.IsMatch(txtEmail.Text, @"^[a-zA-Z][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$"))
                    {
                        System.Windows.MessageBox.Show("Enter a valid email address");
                        txtEmail.Focus();
                    }

                    else
                    {

                        if (IsDuplicateEmail(txtEmail.Text))
                        {
                            System.Windows.MessageBox.Show("Email already exists in the list");
                            txtEmail.Focus();
                            return; // Stop adding the duplicate email
                        }
                        if (txtEmail.Text == "")
                        {
                            System.Windows.MessageBox.Show("Enter a valid email address");
                        }
                        else
                        {
                            listbox_Email.Items.Add(txtEmail.Text);
                            
                        }

                        // At three or more recipients the list is fixed at 75 pixels with a
                        // visible scrollbar; below that it sizes to its content.
                        if (listbox_Email.Items.Count >= 3)
                        {
                            listbox_Email.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Visible);
                            listbox_Email.Height = 75;

                        }
                        else
                        {
                            listbox_Email.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Hidden);
                            listbox_Email.Height = Double.NaN;
                        }
                        // Cleared after an add; text that fails the pattern or is a duplicate
                        // stays in the box for correction.
                        txtEmail.Text = "";
                    }

                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "\r\nlogger.LogError(ex, \"ValidateUser\");");
                System.Windows.MessageBox.Show("Error : "+ex.ToString());
            }
        }

        // Event handler for the "Remove" button in the ListBox item template
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Get the associated email from the button's tag
                var email = (sender as System.Windows.Controls.Button)?.Tag.ToString();
                if (!string.IsNullOrEmpty(email))
                {
                    // Remove the email from the ListBox
                    listbox_Email.Items.Remove(email);
                    // If there are 2 or fewer items, set ListBox height to NaN (auto-size)
                    if (listbox_Email.Items.Count <= 2)
                    {
                        listbox_Email.Height = Double.NaN;
                        listbox_Email.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Hidden);
                    }
                    else
                    {
                        // With three or more left the height is set to 70 and the scrollbar
                        // visibility is left as it was.
                        listbox_Email.Height = 70;
                    }
                }
            }
            catch(Exception ex)
            {
                logger.LogError(ex, 
                    "var logger = new ErrorLogger();\r\nlogger.LogError(ex, \"ValidateUser\");");
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Checks run in order: every selector and both dates set, end not before start, then at
        /// least one recipient. The first failure shows a message and nothing is written.
        /// </summary>
        private async void SubmitButton_Click(object sender, RoutedEventArgs e)
        {
            if (cmbAlerttype.SelectedIndex == -1 || cmb_Alerton.SelectedIndex == -1 || ReccurenceTime.SelectedIndex == -1 || startTimecmb.SelectedIndex == -1 || endTimecmb.SelectedIndex == -1 || dpStartDate.SelectedDate == null || dpEndDate.SelectedDate == null)
            {
                System.Windows.MessageBox.Show("All fields are required");
                return;
            }
            if (dpEndDate.SelectedDate < dpStartDate.SelectedDate)
            {
                System.Windows.MessageBox.Show("End Date can't be less than Start Date");
                return;
            }
            if (listbox_Email.Items.Count == 0)
            {
                System.Windows.MessageBox.Show("Make sure emails are in listbox");
                return;
            }

            // Each text comes from SelectionBoxItem, the text the combo displays, so the stored
            // alert type also names the subfolder the file goes into.
            TriggerAlert triggerAlert = new TriggerAlert
            {
                Alerttype = cmbAlerttype.SelectionBoxItem.ToString(),
                startDate = dpStartDate.SelectedDate.Value,
                startTime = startTimecmb.SelectionBoxItem.ToString(),
                endDate = dpEndDate.SelectedDate.Value,
                endTime = endTimecmb.SelectionBoxItem.ToString(),
                Reccurence = ReccurenceTime.SelectionBoxItem.ToString(),
                AlertEmail = new List<string>() // Initialize the list
            };
            // Set the Reference ID based on the alert type
            if (cmbAlerttype.SelectedItem != null)
            {
                // Same position as in the list bound by cmbAlerttype_SelectionChanged. Dataset
                // alerts store Name as ReferenceID with DisplayName as the target. Workspace and
                // scheduled-dataset alerts store their ID and name fields.
                int selectedindex = cmb_Alerton.SelectedIndex;

                switch (cmbAlerttype.SelectionBoxItem.ToString())
                {
                    case "Dataset Refresh":
                        triggerAlert.ReferenceID = SharedData.Instance.datasetlist[selectedindex].Name;
                        triggerAlert.Alerton = SharedData.Instance.datasetlist[selectedindex].DisplayName;
                        break;
                    case "Dataset Access":
                        triggerAlert.ReferenceID = SharedData.Instance.datasetlist[selectedindex].Name;
                        triggerAlert.Alerton = SharedData.Instance.datasetlist[selectedindex].DisplayName;
                        break;
                    case "Workspace Access":
                        triggerAlert.ReferenceID = SharedData.Instance.WorkspaceList[selectedindex].WorkspaceID;
                        triggerAlert.Alerton = SharedData.Instance.WorkspaceList[selectedindex].WorkspaceName;
                        break;
                    case "Scheduled Datasets":
                        triggerAlert.ReferenceID = SharedData.Instance.SchList[selectedindex].DatasetID;
                        triggerAlert.Alerton = SharedData.Instance.SchList[selectedindex].DatasetName;
                        break;
                    
                   
                }

                foreach (var item in listbox_Email.Items)
                {
                    triggerAlert.AlertEmail.Add(item.ToString());
                }
                // The name also names the alert's .json and .txt files, so characters that are
                // invalid in file names are replaced.
                triggerAlert.Alerton = string.Join("_", triggerAlert.Alerton.Split(Path.GetInvalidFileNameChars()));
               
            }

            if (triggerAlert != null)
            {
                // Directory.CreateDirectory also creates the Scheduled Alerts folder itself when
                // it is missing.
                string filePath = rootfilepath +"\\" + triggerAlert.Alerttype;
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }

                string jsonfileName = triggerAlert.Alerton + ".json";
                string jsonfilePath = Path.Combine(filePath, jsonfileName);

                var json = JsonConvert.SerializeObject(triggerAlert, Formatting.Indented);
                // Overwrites any earlier alert of the same type on the same target, since the file
                // is named after the sanitized target; a target such as Sales/Q1 becomes
                // Sales_Q1.json.
                File.WriteAllText(jsonfilePath, json);
                loadingscreen1.IsSplashScreenShown = true;
                // The splash screen stays up for a fixed ten seconds after the file is written;
                // awaiting the delay keeps the window responsive, and the window closes only after
                // the confirmation is dismissed.
                await Task.Delay(10000);
                loadingscreen1.IsSplashScreenShown = false;
                System.Windows.MessageBox.Show("Alert Set successfully");
                Close();
            }
            else
            {
                System.Windows.MessageBox.Show("Alert hasn't been set");
            }



        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Selecting a recipient copies it into txtEmail and clearing the selection empties the
        /// box; pressing Enter on the copied text is then rejected as a duplicate.
        /// </summary>
        private void ListItemchanged(object sender, SelectionChangedEventArgs e)
        {
            if (listbox_Email.SelectedItem == null)
            {
                string text = "";
                txtEmail.Text = text;
            }
            else
            {
                var email = listbox_Email.SelectedItem.ToString();
                string text = email;
                txtEmail.Text = text;
            }
        }
    }
}
