/*
 * Backs a WPF dialog that edits a dataset's refresh schedule through the Power BI REST API and
 * lets the user take over ownership of the dataset. The constructor fills the hour, minute,
 * frequency and time-zone pickers. It then restores the days, times and zone held in static fields
 * of AlertsNotifications, revealing one extra time row for each stored time beyond the first. On
 * save, btnYes_Click turns the checked day boxes and the visible time rows into a JSON body and
 * PATCHes it to the dataset's refreshSchedule endpoint. It then either updates the selected
 * scheduled-list row from a fresh GET through GetScheduledataRow or reloads both grids, and calls
 * schedulemail to mail a summary. The takeover button POSTs a takeover request, rewrites the owner
 * in the shared lists, mails the new and the previous owner, and appends a record to a per-client
 * AlertDetails.json; the static mail body builder shared with AlertsNotifications is cleared after
 * each use.
 */
using DevExpress.Xpf.Grid;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PowerAutomateFlowGenerator.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Interaction logic for ScheduleRefreshPopup.xaml
    /// </summary>
    /// 
    public partial class ScheduleRefreshPopup : Window
    {
        #region Intialization
        public static AlertsNotifications UI_Instance;
        /// <summary>
        /// Static, so the last value set is shared by every instance. btnYes_Click copies it from
        /// AlertsNotifications.datasetID before building the request URL.
        /// </summary>
        public static string DatasetID;
        public string DatasetName;
        public string datasetowner;
        public ReadOnlyCollection<TimeZoneInfo> tzCollection { get; private set; }
        public bool ScheduleRefreshEnabled { get; set; }
        public bool IsMonthlySelected { get; set; }
        public DateTime StartDatecmb { get; set; }
        public DateTime NextScheduleRefreshTime = new DateTime();
        public string NextScheduleRefreshTimeFormat;
        public string NextScheduleRefreshStringFormat;
        public string NextScheduleRefreshStringFormat2;
        /// <summary>
        /// Month interval parsed from Repeatcmb by RepeatcmbChanged. In this class it only feeds
        /// the LabelText caption.
        /// </summary>
        private int result { get; set; }
        private int stackPanelCount = 1;
        private string buttonClicked = "";
        /// <summary>
        /// Content text of each checked day box, rebuilt on every enabled save and cleared after a
        /// successful PATCH; it becomes the payload's days array.
        /// </summary>
        private List<string> checkedCheckboxContents = new List<string>();
        /// <summary>
        /// "HH:mm" strings from the first time row and each visible extra row, in row order.
        /// Rebuilt on every enabled save.
        /// </summary>
        private List<string> SelectedTime = new List<string>();
        private List<DateTime> refreshTimesList = new List<DateTime>();
        private DateTime? smallestTime;
        public string refreshTimesListConcatenated;
        public static string str;
        public string SelectedTimeZone;
        public string AccessToken;

        /// <summary>
        /// Static and set from the logged-in user in the constructor. btn_takeover_Click overwrites
        /// it with previousowner, so it holds that address until another instance is constructed.
        /// </summary>
        public static string UserEmail;
        public static string name;
        public static ScheduleRefreshPopup _uiInstance=null;
        /// <summary>
        /// PATCH body for the refresh schedule, rebuilt on every save in either its enabled or its
        /// disabled form.
        /// </summary>
        public static string jsonPayload;
        public static int selectedOccurrence;
        /// <summary>
        /// Plain "HH:mm" times from the last enabled save, which schedulemail turns into dated
        /// refresh times. A disabled save does not reset it.
        /// </summary>
        public static string[] selTimes;
        public bool IsAlreadyScheduled { get; set; }
        public string NewOwner { get; private set; }
        /// <summary>
        /// Recipient of the second takeover mail, and the Datasettakeover_Email value written to
        /// AlertDetails.json.
        /// </summary>
        public string previousowner { get; set; }
        public ScheduleRefreshPopup()
        {
            InitializeComponent();
            Repeatcmb.SelectedIndex = 0;
            btnYes.IsEnabled = true;
            MonthlyStack.Visibility = Visibility.Collapsed;
            dpStartDate.SelectedDate = DateTime.Now;
            UserEmail = LoginMain.usersDetails.EmailId;
            // Keeps the part before the first '@' for the mail greeting, e.g. "user@domain" gives
            // "user"; an address with no '@' is kept whole.
            name = UserEmail.Split('@')[0];
            tzCollection = TimeZoneInfo.GetSystemTimeZones();
            cmb_TimeZone.ItemsSource = tzCollection;
            cmb_TimeZone.SelectedIndex = 0;
            // The seven optional time rows; the first row sits outside them, so eight times fit in
            // all. This replaces the static list with this window's panels, which
            // btn_AddNewTime_Click counts.
            stackPanels = new List<StackPanel> { stack_time1, stack_time2, stack_time3, stack_time4, stack_time5, stack_time6, stack_time7 };
            var ChkBoxes = new[] { chk_sunday, chk_monday, chk_tuesday, chk_wednesday, chk_thursday, chk_friday, chk_saturday };
            // Lists the hour boxes for rows 0 to 7, so the restore loop below can fill all eight
            // times.
            var timeComboBoxes = new[] { cmb_firstTime, cmb_SecTime, cmb_ThirdTime, cmb_fourthTime, cmb_fifthTime, cmb_SixthTime, cmb_SeventhTime, cmb_EighthTime };
            var minlist = new[] { cmb_firstMin,cmb_secMin,cmb_thirdMin,cmb_fourthMin, cmb_fifthMin, cmb_sixthMin,cmb_seventhMin, cmb_eightMin};
            var times = new List<string>();
            // Only half-hour minutes are offered, so a restored time such as "09:15" finds no
            // matching minute item.
            var minutes = new List<string> { "00", "30" };
            var freqList = new List<string>() { "Weekly", "Daily" };
            cmbRefFreq.ItemsSource = freqList;
            cmbRefFreq.SelectedIndex = 0;
            
            // Builds "00" to "23"; the D2 format pads single digits, e.g. 7 becomes "07", so the
            // items match the hour part of stored "HH:mm" times.
            for (int hour = 0; hour <= 23; hour++)
            {
                string formattedHour = hour.ToString("D2"); // Format the hour as a two-digit string
                times.Add(formattedHour);
            }
            // All eight hour boxes share this one list instance, and nothing modifies the list
            // after this point.
            cmb_firstTime.ItemsSource = times;
            cmb_SecTime.ItemsSource = times;
            cmb_ThirdTime.ItemsSource = times;
            cmb_fourthTime.ItemsSource = times;
            cmb_fifthTime.ItemsSource = times;
            cmb_SixthTime.ItemsSource = times;
            cmb_SeventhTime.ItemsSource = times;
            cmb_EighthTime.ItemsSource = times;
            cmb_firstTime.SelectedIndex = 0;
            cmb_SecTime.SelectedIndex = 0;
            cmb_ThirdTime.SelectedIndex = 0;
            cmb_fourthTime.SelectedIndex = 0;
            cmb_fifthTime.SelectedIndex = 0;
            cmb_SixthTime.SelectedIndex = 0;
            cmb_SeventhTime.SelectedIndex = 0;
            cmb_EighthTime.SelectedIndex = 0;
            cmb_firstMin.ItemsSource = minutes;
            cmb_secMin.ItemsSource = minutes;
            cmb_thirdMin.ItemsSource = minutes;
            cmb_fourthMin.ItemsSource = minutes;
            cmb_fifthMin.ItemsSource = minutes;
            cmb_sixthMin.ItemsSource = minutes;
            cmb_seventhMin.ItemsSource = minutes;
            cmb_eightMin.ItemsSource = minutes;
            cmb_firstMin.SelectedIndex = 0;
            cmb_secMin.SelectedIndex = 0;
            cmb_thirdMin.SelectedIndex = 0;
            cmb_fourthMin.SelectedIndex = 0;
            cmb_fifthMin.SelectedIndex = 0;
            cmb_sixthMin.SelectedIndex = 0;
            cmb_seventhMin.SelectedIndex = 0;
            cmb_eightMin.SelectedIndex = 0;

            // Fewer than seven stored days selects Weekly (index 0) and exactly seven selects
            // Daily (index 1). In both branches a box is checked only if its Content text equals
            // an entry in SelectedDays, so the box captions must match the stored day names
            // exactly.
            if (AlertsNotifications.SelectedDays.Length< 7)
            {
                cmbRefFreq.SelectedIndex = 0;
                for (int i = 0; i < ChkBoxes.Length; i++)
                {
                    string day = ChkBoxes[i].Content.ToString();
                    bool isInArray = Array.Exists(AlertsNotifications.SelectedDays, d => d == day);
                    ChkBoxes[i].IsChecked = isInArray;
                }
            }
            else if (AlertsNotifications.SelectedDays.Count() == 7)
            {
                cmbRefFreq.SelectedIndex = 1;
                for (int i = 0; i < ChkBoxes.Length; i++)
                {
                    string day = ChkBoxes[i].Content.ToString();
                    bool isInArray = Array.Exists(AlertsNotifications.SelectedDays, d => d == day);
                    ChkBoxes[i].IsChecked = isInArray;
                }
            }
            // FindSystemTimeZoneById throws when the stored id is null or unknown on this machine.
            // The constructor has no try/catch, so the exception reaches whoever creates the
            // window. The earlier SelectedIndex of 0 lasts only until this line.
            TimeZoneInfo editedtimezone = TimeZoneInfo.FindSystemTimeZoneById(AlertsNotifications.Selectedlocaltimezone);
            cmb_TimeZone.SelectedValue = editedtimezone;
            var formattedTimes = AlertsNotifications.SelectedTimes
                .Select(time => time.Split(':'))
                .ToArray();
            var SelTimes = AlertsNotifications.SelectedTimes;
            // Sets the starting height from the number of stored times. One and two times both
            // give 400, and each later row adds roughly 30 to 36. Counts outside 1 to 8 keep the
            // height set in XAML.
            switch (SelTimes.Length)
            {
                case 1:
                    sched_Window.Height = 400;
                    break;
                case 2:
                   sched_Window.Height = 400;
                    break;
                case 3:
                    sched_Window.Height = 436;
                    break;
                case 4:
                    sched_Window.Height = 470;
                    break;
                case 5:
                    sched_Window.Height = 505;
                    break;
                case 6:
                    sched_Window.Height = 536;
                    break;
                case 7:
                    sched_Window.Height = 566;
                    break;
                case 8:
                    sched_Window.Height = 597;
                    break;

            }
            // Capped at eight, the number of time rows. Entries not in "HH:mm" form are skipped.
            for (int i = 0; i < Math.Min(SelTimes.Length, timeComboBoxes.Length); i++)
            {
                var timeComponents = SelTimes[i].Split(':');
                if (timeComponents.Length == 2)
                {
                    // Row 0 is always shown. Rows 1 to 7 also reveal stack_time1 to stack_time7,
                    // so three stored times reveal stack_time1 and stack_time2. Rows 0 to 2 set
                    // the minute by SelectedValue and rows 3 to 7 by SelectedItem; with plain
                    // string items and no value path, both select the same item.
                    if (i == 0)
                    {
                        timeComboBoxes[i].SelectedValue = timeComponents[0];
                        minlist[i].SelectedValue = timeComponents[1];
                    }
                    if (i == 1)
                    {
                        stack_time1.Visibility = Visibility.Visible;
                        timeComboBoxes[i].SelectedValue = timeComponents[0];
                        minlist[i].SelectedValue = timeComponents[1];
                    }
                    if (i == 2)
                    {
                        stack_time2.Visibility = Visibility.Visible;
                        timeComboBoxes[i].SelectedValue = timeComponents[0];
                        minlist[i].SelectedValue = timeComponents[1];
                    }
                    if (i == 3)
                    {
                        stack_time3.Visibility = Visibility.Visible;
                        timeComboBoxes[i].SelectedValue = timeComponents[0];
                        minlist[i].SelectedItem = timeComponents[1];
                    }
                    if (i == 4)
                    {
                        stack_time4.Visibility = Visibility.Visible;
                        timeComboBoxes[i].SelectedValue = timeComponents[0];
                        minlist[i].SelectedItem = timeComponents[1];
                    }
                    if(i == 5)
                    {
                        stack_time5.Visibility = Visibility.Visible;
                        timeComboBoxes[i].SelectedValue = timeComponents[0];
                        minlist[i].SelectedItem = timeComponents[1];
                    }
                    if(i == 6)
                    {
                        stack_time6.Visibility = Visibility.Visible;
                        timeComboBoxes[i].SelectedValue = timeComponents[0];
                        minlist[i].SelectedItem = timeComponents[1];
                    }
                    if(i == 7)
                    {
                        stack_time7.Visibility = Visibility.Visible;
                        timeComboBoxes[i].SelectedValue = timeComponents[0];
                        minlist[i].SelectedItem = timeComponents[1];
                    }
                }
            }
        }

        #endregion Intialization

        #region Events
        /// <summary>
        /// Reads the checkbox's current state instead of assuming it was just checked. When
        /// enabled, the day picker stays locked for Daily (index 1), because Daily always uses all
        /// seven days.
        /// </summary>
        private void chk_enableSchRefresh_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (chk_enableSchRefresh.IsChecked == true)
                {
                    stack_Recurrence.IsEnabled = true;
                    if (cmbRefFreq.SelectedIndex == 1)
                    { stack_Days.IsEnabled = false; } 
                    else { stack_Days.IsEnabled = true; }   
                    btnYes.IsEnabled = true;
                }
                else
                {
                    // Only a popup opened through btn_SchRefresh disables Save on uncheck. From
                    // any other entry point Save stays enabled, and a click then sends the
                    // enabled-false payload.
                    if (AlertsNotifications.SchButtonName == "btn_SchRefresh")
                    {
                        btnYes.IsEnabled = false;
                    }
                    stack_Recurrence.IsEnabled = false;
                    stack_Days.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                AlertsNotifications.logger.LogError(ex, "chk_enableSchRefresh_Checked");
                MessageBox.Show("Error : " + ex.ToString());
            }
        }
        private void cmbRefFreq_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Weekly (index 0) clears all seven days and unlocks the picker so the user
                // chooses. Any other index checks all seven and locks the picker. Both paths
                // enable Save, hide the two labels and show the time-zone row.
                if ((sender as ComboBox).SelectedIndex == 0)
                {
                    stack_Days.IsEnabled = true;
                    chk_sunday.IsChecked = false;
                    chk_monday.IsChecked = false;
                    chk_tuesday.IsChecked = false;
                    chk_wednesday.IsChecked = false;
                    chk_thursday.IsChecked = false;
                    chk_friday.IsChecked = false;
                    btnYes.IsEnabled = true;
                    LabelText.Visibility = Visibility.Hidden;
                    TimezoneStack.Visibility = Visibility.Visible;
                    LabelHead.Visibility = Visibility.Hidden;
                    chk_saturday.IsChecked = false;
                }
                else
                {
                    stack_Days.IsEnabled = false;
                    chk_sunday.IsChecked = true;
                    chk_monday.IsChecked = true;
                    chk_tuesday.IsChecked = true;
                    chk_wednesday.IsChecked = true;
                    chk_thursday.IsChecked = true;
                    btnYes.IsEnabled = true;
                    chk_friday.IsChecked = true;
                    chk_saturday.IsChecked = true;
                    LabelText.Visibility = Visibility.Hidden;
                    LabelHead.Visibility = Visibility.Hidden;
                    TimezoneStack.Visibility = Visibility.Visible;
                }
                if (cmbRefFreq.SelectedValue== "Weekly" || cmbRefFreq.SelectedValue == "Daily")
                {
                    TimezoneStack.Visibility = Visibility.Visible;
                    stack_panel.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                AlertsNotifications.logger.LogError(ex, "cmbRefFreq_SelectionChanged");
                MessageBox.Show("Error : " + ex.ToString());
            }
        }
        /// <summary>
        /// Flow: validate the inputs, build jsonPayload, PATCH it with the stored bearer token,
        /// then refresh the caller's grids and mail a summary according to the entry point.
        /// Validation failures return early after focusing the offending control.
        /// </summary>
        private async void btnYes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                AccessToken = AlertsNotifications.accessToken;
                ScheduleRefreshPopup.DatasetID = AlertsNotifications.datasetID;
                DatasetName = AlertsNotifications.datasetName;

                // bool.ToString yields "False", so the body is { "value": { "enabled": "False" }
                // }, with the flag sent as a quoted string.
                if (chk_enableSchRefresh.IsChecked == false)
                {
                    ScheduleRefreshEnabled = chk_enableSchRefresh.IsChecked.Value;
                    jsonPayload = $"{{ \"value\": {{ \"enabled\": \"{ScheduleRefreshEnabled}\" }} }}";

                }
                else
                {
                    checkedCheckboxContents.Clear();
                    SelectedTime.Clear();
                    ScheduleRefreshEnabled = chk_enableSchRefresh.IsChecked.Value;
                    // The frequency is read from SelectionBoxItem, the item shown in the closed
                    // box; an empty display stops the save with a prompt.
                    if (cmbRefFreq.SelectionBoxItem.ToString() == "") 
                    {
                        System.Windows.MessageBox.Show("Please select atleast one Refresh Frequency type.");
                        cmbRefFreq.Focus();
                        return;
                    }
                    // Weekly and Daily collect the same thing: the Content of each checked box, in
                    // order from chk_sunday to chk_saturday. For Daily all seven are normally
                    // checked by cmbRefFreq_SelectionChanged.
                    if (cmbRefFreq.SelectionBoxItem.ToString() == "Weekly")
                    {
                        if (chk_sunday.IsChecked.Value)
                        {
                            checkedCheckboxContents.Add(chk_sunday.Content.ToString());
                        }
                        if (chk_monday.IsChecked.Value)
                        {
                            checkedCheckboxContents.Add(chk_monday.Content.ToString());
                        }
                        if (chk_tuesday.IsChecked.Value)
                        {
                            checkedCheckboxContents.Add(chk_tuesday.Content.ToString());
                        }
                        if (chk_wednesday.IsChecked.Value)
                        {
                            checkedCheckboxContents.Add(chk_wednesday.Content.ToString());
                        }
                        if (chk_thursday.IsChecked.Value)
                        {
                            checkedCheckboxContents.Add(chk_thursday.Content.ToString());
                        }
                        if (chk_friday.IsChecked.Value)
                        {
                            checkedCheckboxContents.Add(chk_friday.Content.ToString());
                        }
                        if (chk_saturday.IsChecked.Value)
                        {
                            checkedCheckboxContents.Add(chk_saturday.Content.ToString());
                        }
                    }
                    else if(cmbRefFreq.SelectionBoxItem.ToString() == "Daily")
                    {
                        var selectedCheckBoxes = new[] { chk_sunday, chk_monday, chk_tuesday, chk_wednesday, chk_thursday, chk_friday, chk_saturday }
                                     .Where(checkBox => checkBox.IsChecked.Value);
                        checkedCheckboxContents.AddRange(selectedCheckBoxes.Select(checkBox => checkBox.Content.ToString()));
                    } 

                    if (cmb_TimeZone.SelectionBoxItem.ToString() == null || cmb_TimeZone.SelectionBoxItem.ToString() == string.Empty)
                    {
                        MessageBox.Show("Please select Timezone.");
                        cmb_TimeZone.Focus();
                        return;
                    }
                    // With no zone selected the cast gives null, and SelectedTimeZone keeps
                    // whatever it held before, possibly null, which then goes into the payload.
                    var selectedItem = (TimeZoneInfo)cmb_TimeZone.SelectedItem;
                    if (selectedItem != null)
                    {
                        SelectedTimeZone = selectedItem.Id;
                    }
                    // The first row is always included. Each extra row is added only while its
                    // panel is Visible, so a collapsed row is dropped even if its boxes still hold
                    // values; rows 08:00 and 17:30 give SelectedTime [08:00, 17:30].
                    SelectedTime.Add(cmb_firstTime.SelectionBoxItem.ToString()+":"+cmb_firstMin.SelectionBoxItem.ToString());
                    if (stack_time1.Visibility == Visibility.Visible)
                    {
                        SelectedTime.Add(cmb_SecTime.SelectionBoxItem.ToString() + ":"+ cmb_secMin.SelectionBoxItem.ToString());
                    }
                    if (stack_time2.Visibility == Visibility.Visible)
                    {
                        SelectedTime.Add(cmb_ThirdTime.SelectionBoxItem.ToString() + ":"+ cmb_thirdMin.SelectionBoxItem.ToString());
                    }
                    if (stack_time3.Visibility == Visibility.Visible)
                    {
                        SelectedTime.Add(cmb_fourthTime.SelectionBoxItem.ToString() + ":" + cmb_fourthMin.SelectionBoxItem.ToString());
                    }
                    if (stack_time4.Visibility == Visibility.Visible)
                    {
                        SelectedTime.Add(cmb_fifthTime.SelectionBoxItem.ToString() + ":" + cmb_fifthMin.SelectionBoxItem.ToString());
                    }
                    if (stack_time5.Visibility == Visibility.Visible)
                    {
                        SelectedTime.Add(cmb_SixthTime.SelectionBoxItem.ToString() + ":" + cmb_sixthMin.SelectionBoxItem.ToString());
                    }
                    if (stack_time6.Visibility == Visibility.Visible)
                    {
                        SelectedTime.Add(cmb_SeventhTime.SelectionBoxItem.ToString() + ":" + cmb_seventhMin.SelectionBoxItem.ToString());
                    }
                    if (stack_time7.Visibility == Visibility.Visible)
                    {
                        SelectedTime.Add(cmb_EighthTime.SelectionBoxItem.ToString() + ":" + cmb_eightMin.SelectionBoxItem.ToString());
                    }
                    // storing values late to use in Mail body
                    var checkboxValues = string.Join(",", checkedCheckboxContents.Select(item => $"\"{item}\""));
                    var groupValues = string.Join(",", SelectedTime.Select(item => $"\"{item}\""));
                    // Splitting the quoted list on commas and trimming the quotes gives back the
                    // plain strings, e.g. "08:00","17:30" becomes [08:00, 17:30]. This works
                    // because "HH:mm" values contain no commas.
                    selTimes = groupValues.Split(',').Select(item => item.Trim('\"')).ToArray();

                    // With days Monday and Friday, those two times and zone id Z, this gives {
                    // "value": { "days": ["Monday","Friday"], "times": ["08:00","17:30"],
                    // "enabled": "True", "localTimeZoneId": "Z" } }.
                    jsonPayload = $"{{ \"value\": {{ \"days\": [{checkboxValues}], \"times\": [{groupValues}], \"enabled\": \"{ScheduleRefreshEnabled}\", \"localTimeZoneId\": \"{SelectedTimeZone}\" }} }}";
                }

                using (var client = new HttpClient())
                {
                    var apiUrl = $"https://api.powerbi.com/v1.0/myorg/datasets/{DatasetID}/refreshSchedule";
                    Uri uri = new Uri(apiUrl);
                    var method = new HttpMethod("PATCH");
                    var request = new HttpRequestMessage(method, apiUrl);
                    // Each save creates its own HttpClient, so the bearer header and JSON Accept
                    // header are set fresh from AccessToken every time.
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AccessToken);
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");
                    var response = await client.PatchAsync(uri, content);
                    // After a successful PATCH, this branch updates the selected scheduled-list row
                    // with the schedule read back from the service.
                    if (response.IsSuccessStatusCode && AlertsNotifications.SchButtonName == "btn_SchRefresh_SchDatasets" && chk_enableSchRefresh.IsChecked == true)
                    {
                        // A fresh GET supplies the days, times and zone the service now holds,
                        // which are written into the selected row by ScheduledSelectedIndex.
                        // Setting ItemsSource to null and back makes the grid rebind the same list
                        // instance, so the edited row shows.
                        ScheduledDatasets scheduledRow = await GetScheduledataRow(DatasetID);
                        AlertsNotifications.sharedData.SchList[AlertsNotifications.ScheduledSelectedIndex].ScheduledDays = scheduledRow.ScheduledDays;
                        AlertsNotifications.sharedData.SchList[AlertsNotifications.ScheduledSelectedIndex].ScheduledTimeZone = scheduledRow.ScheduledTimeZone;
                        AlertsNotifications.sharedData.SchList[AlertsNotifications.ScheduledSelectedIndex].ScheduledTime = scheduledRow.ScheduledTime;
                        AlertsNotifications.UI_Instance.dxg_ScheduleList.ItemsSource = null;
                        AlertsNotifications.UI_Instance.dxg_ScheduleList.ItemsSource = AlertsNotifications.sharedData.SchList;
                        // schedulemail fills the shared builder; clearing the builder and both
                        // local lists afterwards keeps their contents out of the next mail or
                        // save.
                        schedulemail();
                        SelectedTime.Clear();
                        checkedCheckboxContents.Clear();
                        AlertsNotifications.emailBodyContentBuilder.Clear();
                        Close();
                    }
                    else if (response.IsSuccessStatusCode == true)
                    {
                        // This path covers a first-time schedule and any disabled save. Close runs
                        // before the two awaited reloads, so the window is gone while the grids
                        // refetch. The shared lists and ItemsSource are emptied first, so the
                        // grids start empty before the fetch.
                        schedulemail();
                        SelectedTime.Clear();
                        checkedCheckboxContents.Clear();
                        AlertsNotifications.emailBodyContentBuilder.Clear();
                        Close();
                        AlertsNotifications.datasethistories.Clear();
                        AlertsNotifications.Schlist.Clear();
                        AlertsNotifications.UI_Instance.dxg_datasetDetails.ItemsSource = null;
                        AlertsNotifications.UI_Instance.dxg_ScheduleList.ItemsSource = null;
                        await AlertsNotifications.UI_Instance.GetDatasets(AccessToken);
                        await AlertsNotifications.UI_Instance.GetScheduleList(AccessToken);

                    }
                    else
                    {
                        // ReasonPhrase is the HTTP status text; the window stays open so the user
                        // can change the values and retry.
                        MessageBox.Show("Failed to update the refresh schedule: " + response.ReasonPhrase);
                    }
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                }
                this.Cursor = System.Windows.Input.Cursors.Arrow;


            }
            catch (Exception ex)
            {
                AlertsNotifications.logger.LogError(ex, "btnYes_Click");
                MessageBox.Show("Error : " + ex.ToString());
            }
        }
        private async void btnNo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error : " + ex.ToString());
            }
        }
        /// <summary>
        /// Claims ownership of the selected dataset inside the selected workspace. On success it
        /// updates the owner in the shared lists, unlocks scheduling, sends two mails and logs the
        /// takeover to disk. Any exception is logged and shown.
        /// </summary>
        private async void btn_takeover_Click(object sender, RoutedEventArgs e)
        {
            AlertsNotifications.accessToken = AlertsNotifications.accessToken;
            var selectedDatas = new PowerAutomateFlowGenerator.Models.Datasethistory();
            selectedDatas.DatasetId = AlertsNotifications.datasetID;
            selectedDatas.DatasetName = AlertsNotifications.datasetName;
            var GetHeader = "Dataset TakeOver ";
            // The group-scoped endpoint needs AlertsNotifications.selectedWorkspaceID as well as
            // the dataset id.
            var apiUrl = "https://api.powerbi.com/v1.0/myorg/groups/" + AlertsNotifications.selectedWorkspaceID + "/datasets/" + AlertsNotifications.datasetID + "/Default.TakeOver";
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + AlertsNotifications.accessToken);
                    // PostAsync with null content sends an empty body. A non-success status skips
                    // everything below without any message.
                    HttpResponseMessage response = await client.PostAsync(apiUrl, null);
                    if (response.IsSuccessStatusCode == true)
                    {
                        // The row index refers to SchList when the popup came from the
                        // scheduled-datasets list, and to datasethistories otherwise.
                        // ListofDatasets is matched by id instead, and a dataset not found there
                        // is skipped.
                        if (AlertsNotifications.SchButtonName == "btn_SchRefresh_SchDatasets")
                        {
                            AlertsNotifications.sharedData.SchList[AlertsNotifications.ScheduledSelectedIndex].DatasetOwner = LoginMain.usersDetails.EmailId;
                            CompleteDatasets datafetch = AlertsNotifications.ListofDatasets.FirstOrDefault(dataset => dataset.DatasetID == selectedDatas.DatasetId);
                            if (datafetch != null)
                            {
                                datafetch.DatasetOwner = LoginMain.usersDetails.EmailId;
                            }
                        }
                        else
                        {
                            AlertsNotifications.datasethistories[AlertsNotifications.ScheduledSelectedIndex].DatasetOwner = LoginMain.usersDetails.EmailId;                        
                            CompleteDatasets datafetch = AlertsNotifications.ListofDatasets.FirstOrDefault(dataset => dataset.DatasetID == selectedDatas.DatasetId);
                            if (datafetch != null)
                            {
                                datafetch.DatasetOwner = LoginMain.usersDetails.EmailId;
                            }
                        }
                        // From the scheduled list, the popup is ready to edit at once with
                        // scheduling checked. From elsewhere the checkbox is only unlocked and the
                        // recurrence section stays disabled until the user checks it.
                        if (AlertsNotifications.SchButtonName == "btn_SchRefresh_SchDatasets")
                        {
                            chk_enableSchRefresh.IsEnabled = true;
                            chk_enableSchRefresh.IsChecked = true;
                            stack_Recurrence.IsEnabled = true;
                        }
                        else
                        {
                            chk_enableSchRefresh.IsEnabled = true;
                            stack_Recurrence.IsEnabled = false;
                        }
                    
                    
                        // Two mails go out through the same builder. The first tells the current
                        // user that scheduling is now available; the builder is then cleared and
                        // refilled for the previous owner.
                        AlertsNotifications.emailBodyContentBuilder.Clear();
                        AlertsNotifications.emailBodyContentBuilder.AppendLine(" Now you are able to access the " + selectedDatas.DatasetName + " Schedule option.");
                        AlertsNotifications.emailBody.Body = AlertsNotifications.emailBodyContentBuilder.ToString();
                        AlertsNotifications.SendAlert(UserEmail, GetHeader);
                        AlertsNotifications.emailBodyContentBuilder.Clear();
                        AlertsNotifications.emailBodyContentBuilder.AppendLine(" " + selectedDatas.DatasetName + " Dataset access taken by " + LoginMain.usersDetails.EmailId + ".");
                        // Repoints the static UserEmail at the previous owner for the second
                        // SendAlert; it keeps that value until another instance is constructed.
                        UserEmail = previousowner;
                        AlertsNotifications.emailBody.Body = AlertsNotifications.emailBodyContentBuilder.ToString();
                        AlertsNotifications.SendAlert(UserEmail, GetHeader);
                        AlertsNotifications.emailBodyContentBuilder.Clear();
                        buttonClicked = "btn_takeover_Click";
                        // buttonClicked was set on the line above, so AlertType is always
                        // "AdocAlert" here.
                        string AlertType = buttonClicked == "btn_takeover_Click" ? "AdocAlert" : "ScheduleAlert";          
                        // One record per takeover: dataset and workspace ids and names, the
                        // previous owner, the category, and the send time formatted day-month-year
                        // with a 24-hour clock.
                        List<object> pairs = new List<object>() {
                            new { datasetID = AlertsNotifications.datasetID, datasetName = AlertsNotifications.datasetName, workspaceID = AlertsNotifications.selectedWorkspaceID, workspaceName = AlertsNotifications.selectedWorkspaceName, Datasettakeover_Email = previousowner, AlertCategory = GetHeader + " alert", EmailSendTime = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"), AlertType = AlertType }};
                        string clientName = AlertsNotifications.GetClientName();
                        // Each client gets its own folder under rootFolderPath, created on first
                        // use.
                        string clientRootFolderPath = Path.Combine(AlertsNotifications.rootFolderPath, clientName);

                        if (!Directory.Exists(clientRootFolderPath))
                        {
                            Directory.CreateDirectory(clientRootFolderPath);
                        }
                        string filePath = Path.Combine(clientRootFolderPath, "AlertDetails.json");
                        // Appends to the DatasetTake_Over array if the file exists, adding the array
                        // if needed. Otherwise it creates the file with clientname, MailId and a
                        // one-item array. Malformed existing JSON throws into the catch below.
                        if (File.Exists(filePath))
                        {
                            JObject json = JObject.Parse(File.ReadAllText(filePath));
                            if (json.ContainsKey("DatasetTake_Over"))
                            {
                                JArray datasetsToOwnerArray = (JArray)json["DatasetTake_Over"];
                                datasetsToOwnerArray.Add(JObject.FromObject(pairs[0]));
                            }
                            else
                            {
                                JArray datasetsToOwnerArray = new JArray();
                                datasetsToOwnerArray.Add(JObject.FromObject(pairs[0]));
                                json["DatasetTake_Over"] = datasetsToOwnerArray;
                            }
                            string updatedJsonText = JsonConvert.SerializeObject(json, Formatting.Indented);
                            File.WriteAllText(filePath, updatedJsonText);
                        }
                        else
                        {
                            var myObject = new
                            {
                                clientname = AlertsNotifications.GetClientName(),
                                MailId = LoginMain.usersDetails.EmailId,
                                DatasetTake_Over = pairs
                            };
                            string jsonText = JsonConvert.SerializeObject(myObject, Formatting.Indented);
                            File.WriteAllText(filePath, jsonText);
                        }
                        // The takeover row is hidden and the height reset to the base 400.
                        Takeoverpanel.Visibility = Visibility.Collapsed;
                        sched_Window.Height = 400;
                    }
                }
            }
            catch (Exception ex)
            {
                AlertsNotifications.logger.LogError(ex, "btn_takeover_Click");
                MessageBox.Show("Error : " + ex.ToString());
            }
        }
        #endregion Events

        #region Services
        /// <summary>
        /// Builds the summary text for the confirmation mail, appends it to the shared builder, and
        /// calls SendAlert for the logged-in user. When selTimes is null or scheduling is
        /// unchecked, the text instead reports that refresh was disabled.
        /// </summary>
        public void schedulemail()
        {
            try
            {
                if (selTimes != null)
                {
                    if (((System.Windows.Controls.CheckBox)chk_enableSchRefresh).IsChecked == true)
                    {
                        DateTime currentDateTime = DateTime.Now;
                        DateTime startOfDay = currentDateTime.Date;
                        startOfDay = new DateTime(startOfDay.Year, startOfDay.Month, startOfDay.Day, 0, 0, 0);
                        // A bare "HH:mm" parses to today at that time; a time already past moves
                        // to tomorrow. At 14:00, "08:00" becomes tomorrow 08:00 and "17:30" stays
                        // today 17:30. A string that parses neither way throws, which cancels the
                        // whole mail.
                        List<DateTime> times = selTimes.Select(time =>
                        {
                            DateTime parsedDateTime;
                            if (!DateTime.TryParse(time, CultureInfo.CurrentCulture, DateTimeStyles.None, out parsedDateTime) && !DateTime.TryParseExact(time, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDateTime))
                            {
                                throw new ArgumentException("Failed to parse '" + time + "' as a valid date-time.");
                            }
                            if (parsedDateTime < currentDateTime)
                            {
                                parsedDateTime = parsedDateTime.AddDays(1);
                            }
                            if (parsedDateTime.TimeOfDay <= startOfDay.TimeOfDay)
                            {
                                parsedDateTime = parsedDateTime.AddDays(1);
                            }
                            return parsedDateTime;
                        }).ToList();
                        // After sorting, the earliest upcoming time is the initial refresh. In the
                        // example above, today 17:30 comes first and is shown as "05:30:00 PM" in
                        // the 12-hour format.
                        times.Sort();
                        if (times.Count > 0)
                        {
                            DateTime firstValue = times[0];
                            string firstRefreshtimeStr = firstValue.ToString("MM/dd/yyyy hh:mm:ss tt");
                            if (AlertsNotifications.SchButtonName == "btn_SchRefresh_SchDatasets")
                            {
                                NextScheduleRefreshStringFormat2 = "The schedule refresh for the " + DatasetName + " dataset has been successfully updated with the following refresh times:";
                            }
                            else
                            {
                                NextScheduleRefreshStringFormat2 = "The schedule refresh for the " + DatasetName + " dataset has been successfully set with the following refresh times:";
                            }
                            // Starts at index 1 because index 0 is reported separately as the
                            // initial refresh. Each later time is appended to the shared builder
                            // as its own line.
                            for (int i = 1; i < times.Count; i++)
                            {
                                DateTime selectedList = times[i];
                                string Selectedtimes = "Next Schedule Refresh Time: " + selectedList.ToString("MM/dd/yyyy hh:mm:ss tt");
                                AlertsNotifications.emailBodyContentBuilder.AppendLine(Selectedtimes);
                            }
                            // The lines already in the builder are copied into this string, and
                            // the newlines become "<br>" for the HTML mail.
                            NextScheduleRefreshStringFormat = "Initial Refresh: " + firstRefreshtimeStr + "\n" + AlertsNotifications.emailBodyContentBuilder.ToString();
                            NextScheduleRefreshStringFormat = NextScheduleRefreshStringFormat.Replace("\n", "<br>");
                        }
                    }
                    else
                    {
                        // The two fragments are appended one after the other, so together they
                        // read as one sentence ending in "disable successfully."
                        NextScheduleRefreshStringFormat2 = " The schedule refresh for the " + DatasetName + " dataset has been ";
                        NextScheduleRefreshStringFormat = " disable successfully. ";
                    }
                }
                else
                {
                    NextScheduleRefreshStringFormat2 = " The schedule refresh for the " + DatasetName + " dataset has been ";
                    NextScheduleRefreshStringFormat = " disable successfully. ";
                }
                var GetHeader = "Schedule Refresh Alert";
                using (MailMessage mm = new MailMessage())
                {
                    mm.From = new MailAddress(AlertsNotifications.smtpUsername);
                    mm.To.Add(LoginMain.usersDetails.EmailId);
                    AlertsNotifications.ClearAll();
                    mm.Subject = "Update - Schedule Refresh";
                    mm.IsBodyHtml = true;
                    // The text is appended to the builder and copied into
                    // AlertsNotifications.emailBody.Body before SendAlert is called below.
                    if (AlertsNotifications.emailBody.Body != null)
                    {
                        AlertsNotifications.emailBodyContentBuilder.AppendLine(NextScheduleRefreshStringFormat2);
                        AlertsNotifications.emailBodyContentBuilder.AppendLine(NextScheduleRefreshStringFormat);
                        AlertsNotifications.emailBody.Body = AlertsNotifications.emailBodyContentBuilder.ToString();
                        
                        mm.Body = "Hi " + name + ",<br><br>" +
                                                "<strong>Information:</strong><br><br>" + AlertsNotifications.emailBody.Body.Replace(Environment.NewLine, "<br>") + "<br><br>" +
                                                "<a href=\"https://company.example/\">Sample Analytics Co</a> <br>" +
                                                "100 Example Street,<br>Suite 1, Springfield 00000<br>" +
                                                "<a href=\"https://company.example/\"><img src=\"" + AlertsNotifications.PelletoLiveLogo + "\"/></a><br><br>";
                    }
                }
                // The mail goes only to the logged-in user. The recipients and the builder are
                // cleared afterwards so the next alert starts empty.
                AlertsNotifications.SendAlert(LoginMain.usersDetails.EmailId, GetHeader);
                AlertsNotifications.emailBody.Recipients.Clear();
                AlertsNotifications.emailBodyContentBuilder.Clear();
                AlertsNotifications.ClearAll();
            }
            catch (Exception ex)
            {
                // Errors are logged without a message box, so a parse failure ends the method
                // without sending a mail.
                AlertsNotifications.logger.LogError(ex, "schduleEmail");
            }
            finally
            {
                // Clears the builder on every path, including the error path.
                AlertsNotifications.emailBodyContentBuilder.Clear();
            }
        }
        /// <summary>
        /// Maps a monthly schedule entry to a history row: RefreshType is fixed to "Monthly", the
        /// dates become culture-formatted strings, and IsChecked starts false. The id goes into
        /// both RequestID and DatasetId.
        /// </summary>
        private PowerAutomateFlowGenerator.Models.Datasethistory ConvertToDatasethistory(ScheduledMonthly itemToRemove)
        {
            return new PowerAutomateFlowGenerator.Models.Datasethistory
            {
                RequestID = itemToRemove.DatasetID,
                RefreshType = "Monthly",
                StartTime = itemToRemove.StartDate.ToString(),
                EndTime = itemToRemove.EndDate.ToString(),
                RefreshTime = itemToRemove.RefreshTime,
                AvgRefreshTime = itemToRemove.AvgRefreshTime,
                Status = itemToRemove.Status,
                DatasetOwner = itemToRemove.DatasetOwner,
                DatasetName = itemToRemove.DatasetName,
                DatasetId = itemToRemove.DatasetID,
                IsChecked = false
            };
        }
        private void dpStartDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared picker falls back to default(DateTime), 1 January of year 1, which is a
            // Monday, so Monday ends up as the only checked day.
            DateTime selectedDate = dpStartDate.SelectedDate ?? default(DateTime);
            UncheckAllDays();
            switch (selectedDate.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    chk_sunday.IsChecked = true;
                    break;
                case DayOfWeek.Monday:
                    chk_monday.IsChecked = true;
                    break;
                case DayOfWeek.Tuesday:
                    chk_tuesday.IsChecked = true;
                    break;
                case DayOfWeek.Wednesday:
                    chk_wednesday.IsChecked = true;
                    break;
                case DayOfWeek.Thursday:
                    chk_thursday.IsChecked = true;
                    break;
                case DayOfWeek.Friday:
                    chk_friday.IsChecked = true;
                    break;
                case DayOfWeek.Saturday:
                    chk_saturday.IsChecked = true;
                    break;
            }
        }
        private void UncheckAllDays()
        {
            chk_sunday.IsChecked = false;
            chk_monday.IsChecked = false;
            chk_tuesday.IsChecked = false;
            chk_wednesday.IsChecked = false;
            chk_thursday.IsChecked = false;
            chk_friday.IsChecked = false;
            chk_saturday.IsChecked = false;
        }
        #region Scheduled Datasets
        public static void CommonScheduleRefreshData()
        {
        }
        #endregion Scheduled Datasets
        public static bool foundSuitableTime = false;
        public static List<StackPanel> stackPanels = new List<StackPanel>();
        /// <summary>
        /// Chooses the next panel by how many of the seven are visible, not by which ones are
        /// visible. The second to fourth extra rows add 35 to the height and the fifth to seventh
        /// add 30; the first adds nothing.
        /// </summary>
        private void btn_AddNewTime_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var visibleStackPanels = stackPanels.Where(sp => sp.Visibility == Visibility.Visible).ToList();

                if (visibleStackPanels.Count == 0)
                {
                    stack_time1.Visibility = Visibility.Visible;
                }
                else if (visibleStackPanels.Count == 1)
                {
                    stack_time2.Visibility = Visibility.Visible;
                    sched_Window.Height += 35;
                }
                else if(visibleStackPanels.Count == 2)
                {
                    stack_time3.Visibility = Visibility.Visible;
                    sched_Window.Height += 35;
                }
                else if (visibleStackPanels.Count == 3)
                {
                    stack_time4.Visibility = Visibility.Visible;
                    sched_Window.Height += 35;
                }
                else if (visibleStackPanels.Count == 4)
                {
                    stack_time5.Visibility = Visibility.Visible;
                    sched_Window.Height += 30;
                }
                else if (visibleStackPanels.Count == 5)
                {
                    stack_time6.Visibility = Visibility.Visible;
                    sched_Window.Height += 30;
                }
                else if (visibleStackPanels.Count == 6)
                {
                    stack_time7.Visibility = Visibility.Visible;
                    sched_Window.Height += 30;
                }
                else
                {
                    // Reached when all seven extra panels are visible, which with the fixed first
                    // row makes eight times.
                    MessageBox.Show("You can add only 8 Times.");
                }
            }
            catch (Exception ex)
            {
                AlertsNotifications.logger.LogError(ex, "btn_AddNewTime_Click");
                MessageBox.Show("Error : " + ex.ToString());
            }
        }
        private void btn_closeTime1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // One handler serves all seven close buttons and tells them apart by the button's
                // Name, so a renamed button in XAML falls through the switch and nothing happens.
                string clickedTime = ((Button)sender).Name;
                switch (clickedTime)
                {
                    case "btn_closeTime1":
                        stack_time1.Visibility = Visibility.Collapsed;
                        stackPanelCount--;
                        break;
                    case "btn_closeTime2":
                        stack_time2.Visibility = Visibility.Collapsed;
                        stackPanelCount--;
                        // Height reductions mirror btn_AddNewTime_Click: nothing for the first
                        // extra row, 35 for rows two to four and 30 for rows five to seven.
                        sched_Window.Height -= 35;
                        break;
                    case "btn_closeTime3":
                        stack_time3.Visibility = Visibility.Collapsed;
                        stackPanelCount--;
                        sched_Window.Height -= 35;
                        break;
                    case "btn_closeTime4":
                        stack_time4.Visibility = Visibility.Collapsed;
                        stackPanelCount--;
                        sched_Window.Height -= 35;
                        break;
                    case "btn_closeTime5":
                        stack_time5.Visibility = Visibility.Collapsed;
                        stackPanelCount--;
                        sched_Window.Height -= 30;
                        break;
                    case "btn_closeTime6":
                        stack_time6.Visibility = Visibility.Collapsed;
                        stackPanelCount--;
                        sched_Window.Height -= 30;
                        break;
                    case "btn_closeTime7":
                        stack_time7.Visibility = Visibility.Collapsed;
                        stackPanelCount--;
                        sched_Window.Height -= 30;
                        break;
                }
            }
            catch (Exception ex)
            {
                AlertsNotifications.logger.LogError(ex, "btn_closeTime1_Click");
                MessageBox.Show("Error : " + ex.ToString());
            }
        }
        /// <summary>
        /// Expects each Repeatcmb item to be a ComboBoxItem with numeric Content, e.g. "3" gives "
        /// Every 3 Months". Non-numeric content makes Convert.ToInt32 throw, and this handler has
        /// no catch.
        /// </summary>
        private void RepeatcmbChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Repeatcmb.SelectedItem != null)
            {
                var selectedComboBoxItem = (ComboBoxItem)Repeatcmb.SelectedItem;
                result = Convert.ToInt32(selectedComboBoxItem.Content);
                LabelText.Content = " Every " + result.ToString() + " Months";
            }
        }
        /// <summary>
        /// GETs the dataset's refresh schedule and flattens it for the grid: days and times are
        /// each joined with ", ", e.g. ["Monday","Friday"] becomes "Monday, Friday". It returns
        /// null when the status is not a success or when any step throws.
        /// </summary>
        public static async Task<ScheduledDatasets> GetScheduledataRow(string DatasetID)
        {
            try
            {
                AlertsNotifications.accessToken = AlertsNotifications.accessToken;
                var apiUrl = $"https://api.powerbi.com/v1.0/myorg/datasets/{DatasetID}/refreshSchedule";
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", AlertsNotifications.accessToken);
                    var response = await client.GetAsync(apiUrl);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        JObject jsonObject = JObject.Parse(responseBody);
                        string localTimeZoneId = (string)jsonObject["localTimeZoneId"];
                        // A response without a "days" or "times" array makes the indexer return
                        // null and ToObject throw. The catch then logs the error, shows it, and
                        // the method returns null.
                        string[] days = jsonObject["days"].ToObject<string[]>();
                        string commaSepDays = string.Join(", ", days);
                        string[] times = jsonObject["times"].ToObject<string[]>();
                        string commaSepTimes = string.Join(", ", times);
                        return new ScheduledDatasets
                        {
                            ScheduledTime = commaSepTimes,
                            ScheduledTimeZone = localTimeZoneId,
                            ScheduledDays = commaSepDays,
                            DatasetID = DatasetID
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                AlertsNotifications.logger.LogError(ex, "GetScheduledataRow");
                System.Windows.MessageBox.Show("Error : " + ex.ToString());
            }
            return null;
        }
        #endregion Services
    }
}
