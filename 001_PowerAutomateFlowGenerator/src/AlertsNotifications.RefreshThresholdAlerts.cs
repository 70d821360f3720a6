/*
 * Starts a manual refresh of a dataset chosen in one of two grids, reports how it went, and
 * optionally mails and logs the result. The click handler reads the selected row into window
 * fields, reads the dataset's refresh history from the Power BI REST refreshes endpoint, and posts
 * a new refresh only when fewer than 8 attempts started today. After an accepted post it awaits a
 * history lookup, either GetUpdatedScheduledDatasethistory or GetUpdatedDatasethistory, and copies
 * the returned status and duration into the selected grid row. It then compares that duration with
 * a per-dataset threshold from a JSON file and asks whether to send the result by email. State
 * passes through shared fields such as datasetID, datasetName, selectedIndex, accessToken,
 * emailBody and emailBodyContentBuilder, so the history lookup must run before the email steps
 * read emailBody.RefreshDetails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PowerAutomateFlowGenerator.Models;
using PowerAutomateFlowGenerator.Services;
namespace PowerAutomateFlowGenerator
{
    public partial class AlertsNotifications : Window
    {
        /// <summary>
        /// Serves both refresh buttons and tells them apart by the control's Name, so the handler
        /// only works when the sender is a Button named "Refresh_dset" or "ScheduleRefresh_dset".
        /// Any exception thrown anywhere in the body ends in the single catch at the bottom.
        /// </summary>
        private async void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ClearAll runs before any field is read for this click, so leftovers from an
                // earlier click are reset first.
                ClearAll();
                // Stays null unless one of the history branches below assigns it, in which case
                // the confirmation text shows an empty status.
                string status = null;
                // Check if the sender is a Button
                var button = (Button)sender;
                // Check if the button has a specific name
                string buttonName = button.Name;
                // The token is checked and renewed first. If it comes back null or empty, the
                // whole handler does nothing: no splash screen and no message.
                accessToken = CheckAndRefreshAccessToken(accessToken);
                if (!string.IsNullOrEmpty(accessToken))
                {
                    // Names are compared exactly. If neither name matches or no row is selected,
                    // datasetID, datasetName, datasetowner and selectedIndex keep the values they
                    // already held.
                    if (buttonName == "Refresh_dset")
                    {
                        // Get the value of the specified cell in DetailsGridControl              
                        var value = dxg_datasetDetails.SelectedItem as Datasethistory;
                        if (value != null)
                        {
                            datasetID = value.DatasetId;
                            datasetName = value.DatasetName;
                            datasetowner = value.DatasetOwner;
                            // IndexOf gives -1 when the selected object is not in the list. The
                            // check further down then skips the grid update and the email steps.
                            selectedIndex = datasethistories.IndexOf(value);
                        }
                    }
                    if (buttonName == "ScheduleRefresh_dset")
                    {
                        // Get the selected row data
                        var selectedRow = dxg_ScheduleList.SelectedItem as ScheduledDatasets;
                        if (selectedRow != null)
                        {
                            datasetID = selectedRow.DatasetID;
                            datasetName = selectedRow.DatasetName;
                            datasetowner = selectedRow.DatasetOwner;
                            // Same lookup against the shared schedule list, which backs
                            // dxg_ScheduleList. Its index is used later to edit that row in place.
                            selectedIndex = sharedData.SchList.IndexOf(selectedRow);
                        }
                    }
                    // Every path below hides the splash screen again, including the catch block.
                    loadingscreen.IsSplashScreenShown = true;
                    // api link to attempt the refresh
                    string envuri = $"https://api.powerbi.com/v1.0/myorg/datasets/" + datasetID + "/refreshes";
                    // A new client is created for each click, and the bearer token is attached as
                    // a raw Authorization header.
                    HttpClient client = new HttpClient();
                    // Set the OAuth access token in the Authorization header
                    client.DefaultRequestHeaders.Add("Authorization", $"Bearer {accessToken}");
                    // Get the refresh history
                    HttpResponseMessage response = await client.GetAsync(envuri);
                    // A non-success GET skips the rate check and the POST. It goes to the else
                    // branch that shows the response body.
                    if (response.IsSuccessStatusCode)
                    {
                        string responseBody = await response.Content.ReadAsStringAsync();
                        JObject responseJson = JObject.Parse(responseBody);
                        // The history list is expected under the "value" property of the response.
                        JArray refreshes = (JArray)responseJson["value"];
                        int count = refreshes?.Count ?? 0;
                        DateTime today = DateTime.Today;
                        // Counts the history entries whose startTime, parsed with the current
                        // culture, falls at or after local midnight today. For example, entries
                        // starting at 09:00 and 14:00 today and one yesterday give 2.
                        int todayRefreshAttempts = refreshes.Where(attempt => DateTime.Parse(attempt["startTime"].ToString()) >= today).ToList().Count();
                        // The loop below inspects at most the first three entries, so only a run
                        // of failures at the head of the list counts.
                        int consecutiveFailures = 0;
                        isConsecutiveFailed = false;
                        // consecutive failure Notification
                        for (int i = 0; i < Math.Min(refreshes.Count, 3); i++)
                        {
                            // Status is compared case-sensitively with "Failed". Any other value,
                            // including a missing one, ends the scan.
                            if ((string)refreshes[i]["status"] == "Failed")
                            {
                                consecutiveFailures++;

                                // Check if it is the third consecutive failure
                                if (consecutiveFailures >= 3)
                                {
                                    // Three failures in a row at the head set the flag that adds
                                    // "Consecutive Failure Detected" to the confirmation message.
                                    // Example: Failed, Failed, Failed sets it; Failed, Failed,
                                    // Completed does not.
                                    isConsecutiveFailed = true;
                                    break;
                                }
                            }
                            else
                            {
                                // The first entry that is not a failure stops the scan. Failures
                                // that come after it are never seen.
                                consecutiveFailures = 0;
                                break;
                            }
                        }
                        // Make the POST request only if it's less than 8 times today to adhere api rate limitation
                        // The else branch handles both cases: 8 or more attempts today, or a POST
                        // that did not succeed. Both get the same rate-limit message.
                        if (todayRefreshAttempts < 8 && (await client.PostAsync(envuri, null)).IsSuccessStatusCode)
                        {
                            // The POST above only runs when the day's count is below 8, because &&
                            // short-circuits. Here, a selectedIndex of -1 leaves the grids
                            // untouched and shows no confirmation; only the cleanup after this
                            // block runs.
                            if (selectedIndex != -1)
                            {
                                // success Notification  
                                TimeSpan? refreshTime = TimeSpan.Zero;
                                // refreshTime starts at zero, and only the completed-refresh
                                // branches give it a measured duration. For "No Data" or
                                // in-progress results, the threshold check further down compares
                                // zero.
                                if (buttonName == "Refresh_dset")
                                {
                                    // updated the Grid
                                    var update = await GetUpdatedDatasethistory(datasetID, datasetName) ?? throw new InvalidOperationException("The refresh history of " + datasetName + " could not be read.");
                                    // "Unknown" is displayed as "In Progress", the same mapping
                                    // the history lookup applies to a running refresh.
                                    update.Status = update.Status == "Unknown" ? "In Progress" : update.Status;
                                    // "No Data" means no usable refresh was found while polling.
                                    // The row's duration is cleared rather than left at an old
                                    // value.
                                    if (update.StartTime == "No Data")
                                    {
                                        TimeSpan? refreshtime = null;
                                        datasethistories[selectedIndex].DatasetId = update.DatasetId;
                                        datasethistories[selectedIndex].DatasetOwner = datasetowner;
                                        datasethistories[selectedIndex].RefreshTime = refreshtime;
                                        datasethistories[selectedIndex].RefreshType = update.RefreshType;
                                        datasethistories[selectedIndex].Status = update.Status;
                                        status = update.Status;
                                        dxg_datasetDetails.RefreshData();
                                    }
                                    else if (update.EndTime == null)
                                    {
                                        // A missing EndTime means the refresh is still running, so
                                        // the row's RefreshTime is left as it was and only type
                                        // and status change.
                                        datasethistories[selectedIndex].DatasetId = update.DatasetId;
                                        datasethistories[selectedIndex].DatasetOwner = datasetowner;
                                        datasethistories[selectedIndex].RefreshType = update.RefreshType;
                                        datasethistories[selectedIndex].Status = update.Status;
                                        status = update.Status;
                                        dxg_datasetDetails.RefreshData();
                                    }
                                    else
                                    {
                                        // Both times must match "MM/dd/yyyy HH:mm:ss" exactly, or
                                        // ParseExact throws and the outer catch reports it.
                                        // Example: a start of 10:00:00 and an end of 10:05:30 on
                                        // the same day give a refreshTime of 00:05:30.
                                        startTime = DateTime.ParseExact(update.StartTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                        endTime = DateTime.ParseExact(update.EndTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                        refreshTime = endTime - startTime;
                                        datasethistories[selectedIndex].DatasetId = update.DatasetId;
                                        datasethistories[selectedIndex].DatasetOwner = datasetowner;
                                        datasethistories[selectedIndex].RefreshTime = refreshTime;
                                        datasethistories[selectedIndex].RefreshType = update.RefreshType;
                                        datasethistories[selectedIndex].Status = update.Status;
                                        status = update.Status;
                                    }
                                    // The list items are edited in place, so the grid has to be
                                    // told to re-read them before the change is shown.
                                    dxg_datasetDetails.RefreshData();
                                }
                                else if (buttonName == "ScheduleRefresh_dset")
                                {
                                    // Get the value of the selected row
                                    var updatedScheduledDataset = await GetUpdatedScheduledDatasethistory(datasetID, datasetName) ?? throw new InvalidOperationException("The refresh history of " + datasetName + " could not be read.");
                                    // Same status mapping for the schedule list as for the details
                                    // grid.
                                    updatedScheduledDataset.Status = updatedScheduledDataset.Status == "Unknown" ? "In Progress" : updatedScheduledDataset.Status;
                                    if (updatedScheduledDataset.StartTime == "No Data")
                                    {
                                        // The row lives in sharedData.SchList, which other code
                                        // can also read, so this edit is visible wherever that
                                        // list is shown.
                                        sharedData.SchList[selectedIndex].RefreshTime = null;
                                        sharedData.SchList[selectedIndex].RefreshType = updatedScheduledDataset.RefreshType;
                                        sharedData.SchList[selectedIndex].Status = updatedScheduledDataset.Status;
                                        status = updatedScheduledDataset.Status;
                                        dxg_ScheduleList.RefreshData();
                                    }
                                    else if (updatedScheduledDataset.EndTime == null)
                                    {
                                        sharedData.SchList[selectedIndex].RefreshType = updatedScheduledDataset.RefreshType;
                                        sharedData.SchList[selectedIndex].Status = updatedScheduledDataset.Status;
                                        status = updatedScheduledDataset.Status;
                                        dxg_ScheduleList.RefreshData();
                                    }
                                    else
                                    {
                                        // Same exact-format parse and subtraction as for the
                                        // details grid. A mismatch throws into the outer catch.
                                        startTime = DateTime.ParseExact(updatedScheduledDataset.StartTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                        endTime = DateTime.ParseExact(updatedScheduledDataset.EndTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                        refreshTime = endTime - startTime;
                                        sharedData.SchList[selectedIndex].RefreshTime = refreshTime;
                                        sharedData.SchList[selectedIndex].RefreshType = updatedScheduledDataset.RefreshType;
                                        sharedData.SchList[selectedIndex].Status = updatedScheduledDataset.Status;
                                        status = updatedScheduledDataset.Status;
                                        dxg_ScheduleList.RefreshData();
                                    }
                                }
                                // Check the threshold
                                string clientName = GetClientName();
                                // Threshold settings are looked up per client in a folder named
                                // after GetClientName under rootFolderPath. A missing folder only
                                // shows a message, and the handler still goes on to the
                                // confirmation dialog.
                                string myDocumentsPath = System.IO.Path.Combine(rootFolderPath, clientName);
                                if (!Directory.Exists(myDocumentsPath))
                                {
                                    MessageBox.Show(" sorry We couldn't find any alerts for your account.   ");
                                }
                                else
                                {
                                    // Specify the file path
                                    string RThresholdfilePath = System.IO.Path.Combine(myDocumentsPath, "Refresh_Threshold_Details.json");
                                    // Check if the file exists
                                    if (File.Exists(RThresholdfilePath))
                                    {
                                        // The file is expected to hold a "dataCollection" array
                                        // whose entries carry "Name" and "RefreshThreshold_Time".
                                        string json = File.ReadAllText(RThresholdfilePath);
                                        JObject jsonObject = JsonConvert.DeserializeObject<JObject>(json);
                                        if (jsonObject.ContainsKey("dataCollection"))
                                        {
                                            // Entries are matched on "Name" against the dataset
                                            // ID, not the dataset name, and the first match wins.
                                            // An entry without "Name" makes ToString throw, which
                                            // ends in the outer catch.
                                            var thresholdDatasetdetails = ((JArray)jsonObject["dataCollection"]).FirstOrDefault(data => data["Name"].ToString() == datasetID);
                                            if (thresholdDatasetdetails != null)
                                            {
                                                // The threshold text is trimmed before ParseTimeSpan
                                                // converts it.
                                                resopnsetime = thresholdDatasetdetails["RefreshThreshold_Time"].ToString().Trim();
                                                Refresh_ThresholdLimit = ParseTimeSpan(resopnsetime);
                                                // Example: a refresh that took 00:12:00 against a
                                                // threshold of 00:10:00 triggers the alert; at
                                                // exactly 00:10:00 it does not.
                                                if (refreshTime > Refresh_ThresholdLimit)
                                                {
                                                    isMorethanThreshold = true;
                                                    if(isMorethanThreshold == true)
                                                    {
                                                        string Subject = "Refresh Threshold for " + datasetName;
                                                        string EmailContent = "Threshold Alert";
                                                        // The builder was cleared when the history lookup
                                                        // returned, so this alert line is the only text it
                                                        // holds here. SendAlertScheduled mails the logged-in
                                                        // user's address.
                                                        emailBodyContentBuilder.AppendLine($"{datasetName} Dataset \nRefresh took More than Threshold");
                                                        await SendAlertScheduled(LoginMain.usersDetails.EmailId ,Subject, EmailContent);
                                                    }
                                                    // ClearAll runs right after an alert is sent, before
                                                    // the confirmation dialog.
                                                    ClearAll();
                                                }
                                            }
                                        }
                                    }
                                }
                                // Reset so the flag never carries over into the next click.
                                isMorethanThreshold = false;
                                string consecutiveFailureMessage = isConsecutiveFailed ? "Consecutive Failure Detected" : "";
                                // Yes opens the recipients dialog, No offers a mail to the current
                                // user only, and Cancel sends nothing.
                                MessageBoxResult result = MessageBox.Show("Refresh Request for " + datasetName + " Accepted" + "\nStatus: " + status + "\n" + consecutiveFailureMessage + "\nDo you want to send this as Email?" +
                                     "", "Confirmation", MessageBoxButton.YesNoCancel, MessageBoxImage.Information);
                                // If the yes button is clicked then parse the recipeintEmails to body
                                if (result == MessageBoxResult.Yes)
                                {
                                    // Modal dialog owned by this window. Its EmailID list and
                                    // DialogResult are read once it closes.
                                    RecipientEmails recipientDialog = new RecipientEmails();
                                    recipientDialog.Owner = this;
                                    recipientDialog.ShowDialog();
                                    // Check the dialog result
                                    if (recipientDialog.DialogResult != null && recipientDialog.DialogResult.Value == true)
                                    {
                                        emailBody.Recipients.Clear();
                                        // The signed-in user's address is always added, and the
                                        // HashSet below drops repeats. Example: entering a@x and
                                        // the user's own address gives two recipients, not three.
                                        recipientDialog.EmailID.Add(LoginMain.usersDetails.EmailId);
                                        // Get the unique email addresses
                                        HashSet<string> uniqueRecipients = new HashSet<string>(recipientDialog.EmailID);
                                        emailBody.Recipients.AddRange(uniqueRecipients);
                                        // Both email paths in this handler use the same subject.
                                        emailBody.Subject = "Dataset Refresh";
                                        buttonClicked = "RefreshButton_Click";
                                        // buttonClicked is assigned just above, so AlertType here
                                        // is "AdocAlert".
                                        string AlertType = buttonClicked == "RefreshButton_Click" ? "AdocAlert" : "ScheduleAlert";
                                        List<AlertEmailEntry> AlertEmailentries = new List<AlertEmailEntry>();
                                        // multiple email in one day
                                        foreach (string email in recipientDialog.EmailID)
                                        {
                                            // Builds one entry per address in the dialog's list,
                                            // duplicates included, with IDs numbered 1, 2, 3 in
                                            // order.
                                            AlertEmailEntry entryemail = new AlertEmailEntry
                                            {
                                                ID = AlertEmailentries.Count + 1,
                                                Timestamp = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"),
                                                DatasetID = datasetID,
                                                DatasetName = datasetName,
                                                EmailContent = email,
                                            };
                                            AlertEmailentries.Add(entryemail);
                                        }
                                        // check if the recipients and refresh details are empty
                                        if (emailBody.Recipients.Count > 0 && emailBody.RefreshDetails.Count > 0)
                                        {
                                            // sendemail
                                            SendEmail(emailBody, isConsecutiveFailed);
                                            // Only the first entry is kept, so the log records
                                            // just the first address in the dialog's list. That is
                                            // the first address typed, or the user's own if none
                                            // was typed.
                                            if (AlertEmailentries.Count > 1)
                                            {
                                                AlertEmailentries = new List<AlertEmailEntry> { AlertEmailentries.First() };
                                            }
                                            // EmailContent holds an address here, and it becomes
                                            // the RecipientEmail of the single log record.
                                            string firstrefreshDetail = AlertEmailentries.First().EmailContent;
                                            var alertCreation = new List<object>
                                        {
                                new { DatasetName = datasetName, datasetid = datasetID, AlertCategory = "Dataset Refresh Alert", RecipientEmail = firstrefreshDetail, EmailSendTime = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"),  AlertType = AlertType }
                                        };
                                            // Create json for generating alert logs
                                            createjsonfile(alertCreation);
                                            // Shown after SendEmail returns and the log record is
                                            // written.
                                            MessageBox.Show("Mails have been sent. Please check your inbox for more information.", "Email Sent", MessageBoxButton.OK, MessageBoxImage.Information);
                                        }
                                        else
                                        {
                                            // RefreshDetails is filled by the history lookup, so
                                            // an empty list means it produced nothing to mail.
                                            if (emailBody.RefreshDetails.Count == 0)
                                            {
                                                MessageBox.Show("Dataset refresh has been failed");
                                            }
                                            else
                                            {
                                                // Atleast one recepient should be given
                                                MessageBox.Show("Atleast provide one Recipient Email");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Close the input dialog if user clicked cancel
                                        recipientDialog.Close();
                                    }
                                }
                                else if (result == MessageBoxResult.No)
                                {
                                    // A second prompt. Yes sends the same body to the logged-in
                                    // user only and writes one log record.
                                    var Dialog = MessageBox.Show("Do you want to send an Email to DatasetOwner?", "Confirmation", MessageBoxButton.YesNoCancel, MessageBoxImage.Information);
                                    if (Dialog == MessageBoxResult.Yes)
                                    {
                                        // Cleared before SendEmail is called on this path.
                                        showmessagebox = false;
                                        emailBody.Recipients.Clear();
                                        emailBody.Recipients.Add(LoginMain.usersDetails.EmailId);
                                        emailBody.Subject = "Dataset Refresh";
                                        SendEmail(emailBody, isConsecutiveFailed);
                                        buttonClicked = "RefreshButton_Click";
                                        // As on the Yes path, the value just assigned makes
                                        // AlertType "AdocAlert".
                                        string AlertType = buttonClicked == "RefreshButton_Click" ? "AdocAlert" : "ScheduleAlert";
                                        // Create json for generating alert logs
                                        var alertCreation = new List<object>
                        {
                                new { DatasetName = datasetName, datasetid = datasetID, AlertCategory = "Dataset Refresh Alert", RecipientEmail = LoginMain.usersDetails.EmailId, EmailSendTime = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"),  AlertType = AlertType }
                                        };
                                        createjsonfile(alertCreation);
                                    }
                                }
                                // Reached whether or not any mail was sent, so the checkboxes are
                                // cleared after every accepted refresh with a valid row.
                                Uncheckcheckbox();
                            }
                        }
                        else
                        {
                            // Reached when 8 or more attempts started today or when the POST
                            // failed. Both cases show the same rate-limit text.
                            loadingscreen.IsSplashScreenShown = false;
                            MessageBox.Show("Failed to refresh dataset. The consecutive number of API request attempts has exceeded the permitted limit of 8 times.");
                            Uncheckcheckbox();
                        }
                    }
                    else
                    {
                        // The service's error body is shown as it was received.
                        string errorContent = await response.Content.ReadAsStringAsync();
                        loadingscreen.IsSplashScreenShown = false;
                        MessageBox.Show("Failed to refresh dataset. Error message: " + errorContent);
                        Uncheckcheckbox();
                    }
                    // Runs after every branch above, so the splash screen is hidden and the
                    // checkboxes cleared even when an inner branch already did so.
                    loadingscreen.IsSplashScreenShown = false;
                    Uncheckcheckbox();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including parse failures on the time fields or a refresh history
                // that could not be read, ends the click here. It is logged and shown to the user.
                logger.LogError(ex, "RefreshButton_Click");
                // The exception is logged before the splash screen is hidden and the message is
                // shown.
                loadingscreen.IsSplashScreenShown = false;
                MessageBox.Show("Error : " + ex.Message);
            }
        }
        /// <summary>
        /// Polls the refresh history for the newly requested refresh and returns one row for the
        /// grid. It fills emailBody.RefreshDetails with eight fields in a fixed order: name, ID,
        /// request ID, type, start, end, status, reason. Outcomes are an in-progress row, a
        /// completed row with duration and average, a "No Data" row after three polls, or null when
        /// an exception is caught.
        /// </summary>
        private async Task<ScheduledDatasets> GetUpdatedScheduledDatasethistory(string datasetId, string datasetname)
        {
            try
            {
                // Same endpoint the click handler used for its GET and POST.
                string url = $"https://api.powerbi.com/v1.0/myorg/datasets/" + datasetId + "/refreshes";
                using (HttpClient client = new HttpClient())
                {
                    // Uses the accessToken field as it stands at call time. The handler renews it
                    // before calling.
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
                    JObject recentFlow = null;
                    int retryCount = 0;
                    do
                    {
                        // Each poll first waits 3 seconds, giving the service time to list the
                        // refresh just posted. Three polls take at least 9 seconds.
                        await Task.Delay(TimeSpan.FromSeconds(3));
                        HttpResponseMessage response = await client.GetAsync(url);
                        // A failed response or an empty list only uses up one of the three polls.
                        if (response.IsSuccessStatusCode)
                        {
                            string responseBody = await response.Content.ReadAsStringAsync();
                            JObject responseJson = JObject.Parse(responseBody);
                            JArray refreshes = (JArray)responseJson["value"];
                            TimeSpan totalDuration = TimeSpan.Zero;
                            if (refreshes.Count > 0)
                            {
                                // The code treats entry 0 as the newest refresh. Its fields feed
                                // both in-progress branches and the email text for the completed
                                // branch.
                                JObject firstRefresh = (JObject)refreshes.First;
                                string RefreshId = (string)firstRefresh["requestId"];
                                string refreshtype = (string)firstRefresh["refreshType"];
                                string starttime = (string)firstRefresh["startTime"];
                                string status = (string)firstRefresh["status"];
                                // The service's "Unknown" status is reported as "In Progress".
                                status = status == "Unknown" ? "In Progress" : status;
                                string firstRefreshEndTime = (string)firstRefresh["endTime"];

                                // Running refresh with at least one older entry. The older entry's
                                // duration is stored as PreviousRefreshTime; example: 10:00:00 to
                                // 10:04:00 gives 00:04:00. If that entry has no endTime,
                                // ParseExact throws and the method returns null through the catch.
                                if (refreshes.Count >= 2 && firstRefreshEndTime == null && RefreshId != null)
                                {
                                    JObject secondRefresh = refreshes[1].ToObject<JObject>();

                                    string firstStartTime = secondRefresh.Value<string>("startTime");
                                    string firstendTime = secondRefresh.Value<string>("endTime");
                                    TimeSpan firstrefreshDuration = DateTime.ParseExact(firstendTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) - DateTime.ParseExact(firstStartTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                                    var attempt = new RefreshHistoryAttempt
                                    {
                                        DatasetID = datasetId,
                                        DatasetName = datasetname,
                                        RefreshID = RefreshId,
                                        PreviousRefreshTime = firstrefreshDuration
                                    };
                                    // One record is appended each time a running refresh is found.
                                    // Nothing here removes records.
                                    RefreshHistoryAttempts.Add(attempt);
                                    // capturing body to send email
                                    emailBodyContentBuilder.AppendLine("DatasetName:" + datasetname);
                                    emailBodyContentBuilder.AppendLine("DatasetID:" + datasetId);
                                    emailBodyContentBuilder.AppendLine("RequestID:" + RefreshId);
                                    emailBodyContentBuilder.AppendLine("StartTime:" + starttime);
                                    emailBodyContentBuilder.AppendLine("EndTime:" + "Refresh in Progress");
                                    emailBodyContentBuilder.AppendLine("RefreshStatus:" + status);
                                    emailBodyContentBuilder.AppendLine("Reason:" + "Refresh in Progress");
                                    emailBodyContentBuilder.AppendLine();
                                    // The click handler mails from RefreshDetails.
                                    emailBody.RefreshDetails.Clear();
                                    // End and reason are fixed to "Refresh in Progress" because
                                    // the newest entry has not finished.
                                    emailBody.RefreshDetails.AddRange(new[] { datasetname, datasetId, RefreshId, refreshtype, starttime, "Refresh in Progress", status, "Refresh in Progress" });

                                    // return updated value.
                                    return new ScheduledDatasets
                                    {
                                        RefreshType = refreshtype,
                                        StartTime = starttime,
                                        Status = status,
                                        DatasetID = datasetId
                                    };
                                }
                                // The only entry is running, so there is no older duration and a
                                // fixed 60 seconds is stored instead.
                                if (firstRefreshEndTime == null && RefreshId != null)
                                {
                                    TimeSpan refreshduration = TimeSpan.FromSeconds(60);
                                    var attempt = new RefreshHistoryAttempt
                                    {
                                        DatasetID = datasetId,
                                        DatasetName = datasetname,
                                        RefreshID = RefreshId,
                                        PreviousRefreshTime = refreshduration
                                    };
                                    // Same record as above, but with the 60-second placeholder
                                    // duration.
                                    RefreshHistoryAttempts.Add(attempt);
                                    emailBodyContentBuilder.AppendLine("DatasetName:" + datasetname);
                                    emailBodyContentBuilder.AppendLine("DatasetID:" + datasetId);
                                    emailBodyContentBuilder.AppendLine("RequestID:" + RefreshId);
                                    emailBodyContentBuilder.AppendLine("StartTime:" + starttime);
                                    emailBodyContentBuilder.AppendLine("EndTime:" + "Refresh in Progress");
                                    emailBodyContentBuilder.AppendLine("RefreshStatus:" + status);
                                    emailBodyContentBuilder.AppendLine("Reason:" + "Refresh in Progress");
                                    emailBodyContentBuilder.AppendLine();
                                    // The click handler mails from RefreshDetails.
                                    emailBody.RefreshDetails.Clear();
                                    // Same eight-field layout as the branch above.
                                    emailBody.RefreshDetails.AddRange(new[] { datasetname, datasetId, RefreshId, refreshtype, starttime, "Refresh in Progress", status, "Refresh in Progress" });
                                    return new ScheduledDatasets
                                    {
                                        RefreshType = refreshtype,
                                        StartTime = starttime,
                                        Status = status,
                                        DatasetID = datasetId
                                    };
                                }
                                // getting average refresh
                                foreach (JToken refresh in refreshes)
                                {
                                    // Averages over every entry. An entry without endTime counts
                                    // as zero but is still in the divisor. Example: 2 min, 4 min
                                    // and one open entry give (2+4+0)/3 = 2 min.
                                    string startTime = (string)refresh["startTime"];
                                    string endTime = (string)refresh["endTime"];
                                    if (endTime == null)
                                    {
                                        endTime = startTime;
                                    }
                                    TimeSpan duration = DateTime.ParseExact(endTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) - DateTime.ParseExact(startTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                    // Add the duration to the total duration
                                    totalDuration += duration;
                                }
                                int totalCount = refreshes.Count;
                                // totalCount is at least 1 here because of the Count > 0 check, so
                                // the division cannot be by zero.
                                TimeSpan averageDuration = TimeSpan.FromTicks(totalDuration.Ticks / totalCount);
                                string averageDurationString = FormatTime(averageDuration);
                                recentFlow = (JObject)refreshes[0]; // Get the most recent refresh
                                string flowstatus = (string)recentFlow["status"];
                                flowstatus = flowstatus == "Unknown" ? "In Progress" : flowstatus;
                                // A newest entry still shown as running leaves recentFlow null,
                                // which makes the do-while poll again.
                                if (flowstatus == "In Progress")
                                {
                                    recentFlow = null;
                                }

                                // Process and store the required details of the recent refresh
                                if (recentFlow != null)
                                {
                                    string RequestId = (string)recentFlow["requestId"];
                                    string recentRefreshType = (string)recentFlow["refreshType"];
                                    string recentStartTime = (string)recentFlow["startTime"];
                                    string Endtime = (string)recentFlow["endTime"];
                                    string recentStatus = (string)recentFlow["status"];
                                    string errorCode = null;
                                    string reason = null;

                                    // Check if there are any error codes associated with the recent refresh
                                    if (recentStatus == "Failed" && recentFlow["serviceExceptionJson"] != null)
                                    {
                                        errorCode = (string)JObject.Parse(recentFlow["serviceExceptionJson"].ToString())["errorCode"];
                                        switch (errorCode)
                                        {
                                            case "ModelRefreshFailed_CredentialsNotSpecified":
                                                reason = "Refresh failed because at least one data source is missing credentials";
                                                break;
                                            case "Gateway_Offline":
                                                reason = "Your data gateway (personal mode) is offline or could not be reached";
                                                break;
                                            case "DMTS_MonikerWithUnboundDataSources":
                                                reason = "There is no available gateway";
                                                break;
                                            case "ModelRefreshDisabled_CredentialNotSpecified":
                                                reason = "This error is caused due to least one data source is missing credentials.";
                                                break;
                                            case "ModelRefresh_ShortMessage_ProcessingError":
                                                reason = "There was an error when processing the data in the dataset.";
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        // Every other case, including a Failed entry without
                                        // serviceExceptionJson, is reported with these success
                                        // values.
                                        errorCode = "Refresh Success";
                                        reason = "Success";
                                    }
                                    // capturing body to send email
                                    emailBodyContentBuilder.AppendLine("DatasetName:" + datasetname);
                                    emailBodyContentBuilder.AppendLine("DatasetID:" + datasetId);
                                    // RefreshId, starttime and status come from firstRefresh,
                                    // which is the same entry 0 as recentFlow.
                                    emailBodyContentBuilder.AppendLine("RequestID:" + RefreshId);
                                    emailBodyContentBuilder.AppendLine("StartTime:" + starttime);
                                    emailBodyContentBuilder.AppendLine("EndTime:" + Endtime);
                                    emailBodyContentBuilder.AppendLine("RefreshStatus:" + status);
                                    emailBodyContentBuilder.AppendLine("Reason:" + reason);
                                    emailBodyContentBuilder.AppendLine();
                                    emailBody.RefreshDetails.Clear();
                                    // Unlike the in-progress branches, this list carries the real
                                    // end time and the mapped reason.
                                    emailBody.RefreshDetails.AddRange(new[] { datasetname, datasetId, RequestId, recentRefreshType, recentStartTime, Endtime, recentStatus, reason });

                                    // return the updated value
                                    return new ScheduledDatasets
                                    {
                                        RefreshType = recentRefreshType,
                                        StartTime = recentStartTime,
                                        EndTime = Endtime,
                                        Status = recentStatus,
                                        DatasetID = datasetID,
                                        RefreshTime = DateTime.ParseExact(Endtime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) - DateTime.ParseExact(recentStartTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                                        AvgRefreshTime = averageDurationString
                                    };
                                }
                            }
                        }
                        // Polling stops when a completed entry is found or after the third
                        // attempt.
                        retryCount++;
                    } while (recentFlow == null && retryCount < 3);
                    // After three polls without a completed entry, eight fields are appended, the
                    // name and ID followed by six "No Data". The list is not cleared first.
                    if (recentFlow == null)
                    {
                        emailBody.RefreshDetails.Add(datasetName);
                        emailBody.RefreshDetails.Add(datasetID);
                        emailBody.RefreshDetails.Add("No Data");
                        emailBody.RefreshDetails.Add("No Data");
                        emailBody.RefreshDetails.Add("No Data");
                        emailBody.RefreshDetails.Add("No Data");
                        emailBody.RefreshDetails.Add("No Data");
                        emailBody.RefreshDetails.Add("No Data");
                        // If no data available
                        return new ScheduledDatasets
                        {
                            RefreshType = "No Data",
                            StartTime = "No Data",
                            EndTime = "No Data",
                            Status = "No Data",
                            DatasetID = datasetID
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and the method falls through to return null, which the
                // click handler turns into its own error message.
                logger.LogError(ex, "GetUpdatedScheduledDatasethistory");
                loadingscreen.IsSplashScreenShown = false;
            }
            finally
            {
                // Runs on every exit, returns included, so emailBodyContentBuilder is empty by the
                // time the caller continues.
                emailBodyContentBuilder.Clear();
            }
            // if no data found.
            return null;
        }
    }
}
