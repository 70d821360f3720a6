/*
 * Refreshes the Power BI datasets the user has ticked in this WPF window, then reports the results
 * by message box and optional email. For each ticked dataset id, the button handler reads the
 * refresh history from the Power BI REST API. It checks that history for three failures in a row
 * and counts today's attempts, then posts a new refresh. ProcessDatasetUpdate then polls the
 * history again, copies the newest status into the matching grid row and adds a line to
 * bulkResponseMessage. The methods share static builders, lists and flags, which ClearAll resets.
 * The file also holds an SMTP sender for alert and report-share mails, and a logout handler that
 * ends other processes of a named executable and exits.
 */
using DevExpress.Xpf.Grid;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PowerAutomateFlowGenerator.Models;
using PowerAutomateFlowGenerator.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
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

namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Interaction logic for AlertsNotifications.xaml
    /// </summary>
    public partial class AlertsNotifications : Window
    {       
        /// <summary>
        /// Button handler for refreshing the ticked datasets. It is async void, so the try/catch
        /// below is the only place its errors are handled: they are logged, the shared state is
        /// cleared and the splash is hidden, with no message to the user.
        /// </summary>
        private async void btn_CheckBoxSelected_Refresh(object sender, RoutedEventArgs e)
        {
            try
            {
                // The token is checked and refreshed once, before the batch starts, and the result
                // replaces the field, so every request in the loop uses this value.
                accessToken = CheckAndRefreshAccessToken(accessToken);
                // The handler goes on only when the token is non-empty. With an empty token it
                // ends with no message and no cleanup.
                if(!(string.IsNullOrEmpty(accessToken)) && !(string.IsNullOrEmpty(accessToken)))
                {
                    // Emptied at the start so that text from an earlier run is not mailed again.
                    // The finally block also empties it on every exit.
                    emailBodyContentBuilder_SelectedRefresh.Clear();
                    // With nothing ticked, the else branch shows a message, and ClearAll and
                    // Uncheckcheckbox are not called.
                    if (CheckBoxData.CheckedDatasetIds.Count != 0)
                    {
                        // The count shown is the number of ticked ids. The user's answer decides
                        // whether anything is sent to the API.
                        MessageBoxResult result = MessageBox.Show("You are about to Refresh " + CheckBoxData.CheckedDatasetIds.Count + " Datasets selected using checkbox.\n\nDo you want to continue?", "Confirmation", MessageBoxButton.YesNo);
                        // The splash screen is shown before the answer is checked. If the answer
                        // is No, the else branch below hides it again.
                        loadingscreen.IsSplashScreenShown = true;
                        if (result == MessageBoxResult.Yes)
                        {
                            StringBuilder responseMessage = new StringBuilder();
                            // CheckedDatasetIds and CheckedDatasetNames are read at the same index
                            // i, so the two lists must stay in step and the names list must be at
                            // least as long as the ids list. The bound is re-read on every pass,
                            // which matters when the error branch clears the lists.
                            for (int i = 0; i < CheckBoxData.CheckedDatasetIds.Count; i++)
                            {
                                var datasetId = CheckBoxData.CheckedDatasetIds[i];
                                var datasetName = CheckBoxData.CheckedDatasetNames[i];
                                // Shown again for each dataset, because the scheduled branch of
                                // ProcessDatasetUpdate and the polling method can hide it partway
                                // through the batch.
                                loadingscreen.IsSplashScreenShown = true;
                                // The same URL serves two calls: a GET reads the refresh history
                                // and a POST to it starts a new refresh.
                                var envuri = "https://api.powerbi.com/v1.0/myorg/datasets/" + datasetId + "/refreshes";
                                using HttpClient client = new HttpClient();
                                // A new client is made for each dataset and carries the bearer
                                // token taken at the start of the handler.
                                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
                                // If this history request fails, the dataset is skipped: no
                                // refresh is posted and no status line is written for it.
                                using var response = await client.GetAsync(envuri);
                                if (response.IsSuccessStatusCode)
                                {
                                    var jsonContent = await response.Content.ReadAsStringAsync();
                                    var json = JObject.Parse(jsonContent);
                                    // The refresh entries sit under "value". Everything below
                                    // indexes into this array, so a body without "value" throws
                                    // and ends the whole batch in the catch block.
                                    var flowsArray = (JArray)json["value"];
                                    // The awaited text for this dataset is added to the
                                    // selected-refresh mail body before any new refresh is posted.
                                    var stringBuilder = await RefreshHistoryForaSingleDataset(datasetId, datasetName);
                                    emailBodyContentBuilder_SelectedRefresh.Append(stringBuilder);
                                    var totalAttempts = flowsArray?.Count;
                                    var today = DateTime.Today;
                                    // Counts the entries whose parsed startTime is at or after
                                    // local midnight today. For example, entries that started
                                    // today at 08:00 and 09:30 plus one from yesterday give 2.
                                    // DateTime.Parse uses the current culture here, unlike the
                                    // fixed-format parsing in the polling method.
                                    var todayRefreshAttempts = flowsArray.Where(attempt => DateTime.Parse(attempt["startTime"].ToString()) >= today).ToList().Count();
                                    // The consecutive-failure check only looks at the three newest
                                    // entries, and only runs when there are at least three. With
                                    // fewer entries, isConsecutiveFailed stays false.
                                    isConsecutiveFailed = false;
                                    if (flowsArray.Count >= 3)
                                    {
                                        // A non-failed entry resets the count. Because only three
                                        // entries are read, the count reaches 3 only when all
                                        // three say "Failed". For example, Failed, Completed,
                                        // Failed ends with a count of 1, and the flag stays false.
                                        var failureCount = 0;
                                        for (int j = 0; j < 3; j++)
                                        {
                                            if ((string)((JObject)flowsArray[j])["status"] == "Failed")
                                            {
                                                failureCount++;
                                                if (failureCount >= 3)
                                                {
                                                    isConsecutiveFailed = true;
                                                    // The id is kept in a shared list that the polling
                                                    // method reads later to add a three-failures note.
                                                    // ClearAll empties the list.
                                                    isConsecutiveFailedID.Add(datasetId);
                                                }
                                            }
                                            else
                                            {
                                                failureCount = 0;
                                            }
                                        }
                                    }
                                    // The daily limit is tested first, so no refresh is requested
                                    // when todayRefreshAttempts is 8 or more. A rejected POST and
                                    // eight or more attempts today both land in the same error
                                    // branch.
                                    if (todayRefreshAttempts < 8 && (await client.PostAsync(envuri, null)).IsSuccessStatusCode)
                                    {
                                        // The lookup order picks the grid: the scheduled list
                                        // first, then datasethistories, then the monthly list. A
                                        // dataset found in more than one list is handled as
                                        // scheduled.
                                        var SchIndex = sharedData.SchList.FindIndex(item => item.DatasetID == datasetId);
                                        var nonSchIndex = datasethistories.FindIndex(item => item.DatasetId == datasetId);
                                        var monIndex = monthlyList.FindIndex(item => item.DatasetID == datasetId);
                                        if (SchIndex != -1)
                                        {
                                            // isConsecutiveFailed was set for this dataset just
                                            // above, and ProcessDatasetUpdate reads it. That is
                                            // why the failure check must run before this call.
                                            await ProcessDatasetUpdate(datasetId, datasetName, SchIndex, "Sch");
                                        }
                                        else if (nonSchIndex != -1)
                                        {
                                            await ProcessDatasetUpdate(datasetId, datasetName, nonSchIndex, "NonSch");
                                        }
                                        else
                                        {
                                            // ProcessDatasetUpdate acts only on "NonSch" and
                                            // "Sch", so this call updates no grid and adds no
                                            // status line, whatever monIndex holds.
                                            await ProcessDatasetUpdate(datasetId, datasetName, monIndex, "Mon");
                                        }
                                    }
                                    else
                                    {
                                        var responseData = await response.Content.ReadAsStringAsync();
                                        // The daily-limit branch hides the splash and shows its
                                        // message for this dataset.
                                        loadingscreen.IsSplashScreenShown = false;
                                        MessageBox.Show("Failed to refresh dataset.The consecutive number of API request attempts has exceeded the permitted limit of 8 times.");
                                        // Clearing the ticked lists makes the loop condition false
                                        // on the next pass, so the datasets after this one are not
                                        // processed.
                                        CheckBoxData.CheckedDatasetIds.Clear();
                                        CheckBoxData.CheckedDatasetNames.Clear();
                                        Uncheckcheckbox();
                                    }
                                }
                            }
                            // bulkResponseMessage is filled only by ProcessDatasetUpdate. When no
                            // dataset reached it, the summary and email steps are skipped and only
                            // the splash is hidden.
                            if (!(string.IsNullOrEmpty(bulkResponseMessage.ToString())))
                            {
                                // Yes opens the recipient dialog, No mails only the logged-in
                                // user, and Cancel sends nothing. All three still reach the
                                // clean-up lines after this block.
                                var User = MessageBox.Show("Refresh Request response are as : \n\n" + bulkResponseMessage.ToString() + "\nDo you want to send this as Email?", "Confirmation", MessageBoxButton.YesNoCancel);
                                if (User == MessageBoxResult.Yes)
                                {
                                    // The boxes are unticked before the recipient dialog opens.
                                    // The ids to report on were already used in the loop above.
                                    Uncheckcheckbox();
                                    RecipientEmails recipientEmails = new RecipientEmails();
                                    recipientEmails.Owner = this;
                                    recipientEmails.ShowDialog();
                                    if (recipientEmails.DialogResult.HasValue && recipientEmails.DialogResult.Value)
                                    {
                                        // The HashSet drops repeated addresses and adds the
                                        // logged-in user once. Its default string comparer is
                                        // case-sensitive, so "Ops@x" and "ops@x" both stay.
                                        var uniqueEmails = new HashSet<string>(recipientEmails.EmailID);
                                        uniqueEmails.Add(LoggedInUserEmailId);
                                        // Recipients are cleared and refilled from the
                                        // de-duplicated set. The dialog's own list is also
                                        // replaced, so the loop below sees each address once.
                                        emailBody.Recipients.Clear();
                                        recipientEmails.EmailID.Clear();
                                        recipientEmails.EmailID.AddRange(uniqueEmails);
                                        emailBody.Recipients.AddRange(recipientEmails.EmailID);
                                        // One AlertEmailEntry is made for each pair of address and
                                        // refreshed dataset. IDs follow the list's current count:
                                        // with an empty list, 2 addresses and 3 datasets give IDs
                                        // 1 to 6. groupedRecipients then maps each dataset id to
                                        // every address.
                                        foreach (var emailAddress in recipientEmails.EmailID)
                                        {
                                            foreach (var ds in refreshedDatasetHistories)
                                            {
                                                var alertEntry = new AlertEmailEntry
                                                {
                                                    ID = alertEmails.Count + 1,
                                                    Timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                                                    DatasetID = ds.DatasetId,
                                                    DatasetName = ds.DatasetName,
                                                    EmailContent = emailAddress
                                                };
                                                alertEmails.Add(alertEntry);
                                                if (!groupedRecipients.ContainsKey(alertEntry.DatasetID))
                                                {
                                                    groupedRecipients[alertEntry.DatasetID] = new List<string>();
                                                }
                                                groupedRecipients[alertEntry.DatasetID].Add(alertEntry.EmailContent);
                                            }
                                        }
                                        // Send email to recipients, including one copy for the logged-in user
                                        bool allEmailsSent = true;
                                        // Each recipient gets the same selected-refresh body in a
                                        // separate send.
                                        foreach (var recipient in emailBody.Recipients)
                                        {
                                            var IsEmailSent = await SendEmail_Common(recipient, "Refresh Details", "Selected Refresh", emailBodyContentBuilder_SelectedRefresh);
                                            if (!IsEmailSent)
                                            {
                                                allEmailsSent = false;
                                                // The first failed send stops the loop. No success
                                                // message is shown then, and no failure message is
                                                // shown here either.
                                                break; // Exit loop if email sending fails  
                                            }
                                        }
                                        if (allEmailsSent)
                                        {
                                            MessageBox.Show("Mails have been sent. Please check your inbox for more information.", "Email Sent", MessageBoxButton.OK, MessageBoxImage.Information);
                                        }
                                    }
                                    else
                                    {
                                        // Reached when the recipient dialog is closed without a
                                        // true result, so nothing is sent.
                                        MessageBox.Show("Can't proceed further to send Email");
                                    }
                                }
                                else if (User == MessageBoxResult.No)
                                {
                                    // The result of this send is not checked, so the user gets no
                                    // message whether it works or not.
                                    await SendEmail_Common(LoginMain.usersDetails.EmailId, "Refresh Details", "Selected Refresh", emailBodyContentBuilder_SelectedRefresh);
                                    loadingscreen.IsSplashScreenShown = false;
                                }
                                // These run after Yes, No or Cancel alike, so the alert entries
                                // and the body never carry over to the next run.
                                alertEmails.Clear();
                                emailBody.Body = null;
                            }
                            else
                            {
                                loadingscreen.IsSplashScreenShown = false;
                            }
                        }
                        else
                        {
                            loadingscreen.IsSplashScreenShown = false;
                        }
                        // Runs whether the user confirmed or declined, so the ticked lists and the
                        // shared builders are reset after every confirmed prompt.
                        ClearAll();
                        Uncheckcheckbox();
                        loadingscreen.IsSplashScreenShown = false;
                    }
                    else
                    {
                        MessageBox.Show("No checkBox selected to refresh dataset.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Only logged. The user sees the splash disappear with no error message.
                logger.LogError(ex, "btn_CheckBoxSelected_Refresh");
                ClearAll();
                loadingscreen.IsSplashScreenShown = false;
            }
            finally
            {
                // Runs on every path, including the early exits above.
                emailBodyContentBuilder_SelectedRefresh.Clear();
            }
        }

        /// <summary>
        /// Refreshes one grid row after a refresh was posted, and adds one status entry to
        /// bulkResponseMessage. "NonSch" updates datasethistories, "Sch" updates
        /// sharedData.SchList, and any other value does nothing. index must be valid for the chosen
        /// list. isConsecutiveFailed is read as the caller left it for this dataset.
        /// </summary>
        private async Task ProcessDatasetUpdate(string datasetId, string datasetName, int index, string GridtoUpdate)
        {
            try
            {
                if (GridtoUpdate == "NonSch")
                {
                    // Polls the history until a finished or in-progress entry is found, or the
                    // tries run out, in which case it returns null.
                    var updatedHistory = await GetUpdatedDatasethistoryForAlerts(datasetId, datasetName);
                    if (updatedHistory != null)
                    {
                        // Only the time, type and status are copied. The row object stays in
                        // place, so the grid needs the RefreshData call to redraw.
                        datasethistories[index].RefreshTime = updatedHistory.RefreshTime;
                        datasethistories[index].RefreshType = updatedHistory.RefreshType;
                        datasethistories[index].Status = updatedHistory.Status;
                        dxg_datasetDetails.RefreshData();
                    }
                    // There are three possible entries. Status plus "Consecutive Failure
                    // Detected", status alone, or "Status information not available" when the
                    // status is null. For example, a dataset "Sales" that failed three times in a
                    // row adds "Sales: Failed", the failure line, and a blank line.
                    if (isConsecutiveFailed && updatedHistory?.Status != null)
                    {
                        bulkResponseMessage.AppendLine(datasetName + ": " + updatedHistory.Status);
                        bulkResponseMessage.AppendLine("Consecutive Failure Detected");
                        bulkResponseMessage.AppendLine();
                        return;
                    }
                    if (updatedHistory?.Status != null)
                    {                        
                        bulkResponseMessage.AppendLine(datasetName + ": " + updatedHistory.Status);
                        bulkResponseMessage.AppendLine();
                        return;
                    }
                    bulkResponseMessage.AppendLine(datasetName + ": Status information not available");
                    bulkResponseMessage.AppendLine();
                    return;
                }
                else if (GridtoUpdate == "Sch")
                {
                    // Scheduled datasets take their history from a separate method, and the same
                    // three outcomes follow.
                    var updatedHistory = await GetUpdatedScheduledDatasethistory(datasetId, datasetName);
                    if (updatedHistory != null)
                    {
                        // The id is written back too, so the row matches the dataset that was
                        // refreshed.
                        sharedData.SchList[index].DatasetID = datasetId;
                        sharedData.SchList[index].RefreshTime = updatedHistory.RefreshTime;
                        sharedData.SchList[index].RefreshType = updatedHistory.RefreshType;
                        sharedData.SchList[index].Status = updatedHistory.Status;
                        dxg_ScheduleList.RefreshData();
                    }
                    // Only this branch hides the splash here. The caller turns it on again for the
                    // next dataset.
                    loadingscreen.IsSplashScreenShown = false;
                    if (isConsecutiveFailed && updatedHistory?.Status != null)
                    {
                        bulkResponseMessage.AppendLine(datasetName + ": " + updatedHistory.Status);
                        bulkResponseMessage.AppendLine("Consecutive Failure Detected");
                        bulkResponseMessage.AppendLine();
                        return;
                    }
                    if (updatedHistory?.Status != null)
                    {
                        bulkResponseMessage.AppendLine(datasetName + ": " + updatedHistory.Status);
                        bulkResponseMessage.AppendLine();
                        return;
                    }
                    bulkResponseMessage.AppendLine(datasetName + ": Status information not available");
                    bulkResponseMessage.AppendLine();
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so no status line appears for this dataset in the
                // summary.
                logger.LogError(ex, "ProcessDatasetUpdate");
            }
        }

        /// <summary>
        /// Waits three seconds, reads the refresh history, and tries up to three times. An
        /// in-progress newest entry is stored as a RefreshHistoryAttempt with an expected duration
        /// and returned without a refresh time. A finished entry is returned with its duration and
        /// the average over all entries. A null return means no usable entry was found in three
        /// tries, or an error occurred.
        /// </summary>
        private async Task<Datasethistory> GetUpdatedDatasethistoryForAlerts(string datasetId, string datasetName)
        {
            try
            {
                loadingscreen.IsSplashScreenShown = true;
                string url = "https://api.powerbi.com/v1.0/myorg/datasets/" + datasetId + "/refreshes";
                using (HttpClient client = new HttpClient())
                {
                    // The token field is read at each call, so this uses whatever token the
                    // handler last stored.
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                    int retryCount = 0;
                    JObject recentFlow = null;
                    do
                    {
                        // The delay comes before every request, including the first. The minimum
                        // wait is 3 s, and three empty or unfinished polls take about 9 s plus
                        // request time.
                        await Task.Delay(TimeSpan.FromSeconds(3));
                        HttpResponseMessage response = await client.GetAsync(url);
                        if (response.IsSuccessStatusCode)
                        {
                            var jsonResult = await response.Content.ReadAsStringAsync();
                            var resultData = JObject.Parse(jsonResult);
                            var flowsArray = (JArray)resultData["value"];
                            TimeSpan totalTimestamp = TimeSpan.Zero;
                            // An empty array leaves recentFlow null, so the loop polls again.
                            if (flowsArray.Count > 0)
                            {
                                var mostRecentAttempt = (JObject)flowsArray.First;
                                var mostRecentRequestID = (string)mostRecentAttempt["requestId"];
                                var mostRecentRefreshType = (string)mostRecentAttempt["refreshType"];
                                var mostRecentStartTime = (string)mostRecentAttempt["startTime"];
                                var mostRecentStatus = (string)mostRecentAttempt["status"];
                                var mostRecentEndTime = (string)mostRecentAttempt["endTime"];
                                // A newest entry with a requestId but no endTime counts as still
                                // running. The second entry's duration becomes the expected time:
                                // a start of 10:00:00 and an end of 10:04:30 on the same day give
                                // 00:04:30. Both values must match MM/dd/yyyy HH:mm:ss. A
                                // different format or a null endTime throws, and the call ends in
                                // the catch block with null.
                                if (flowsArray.Count >= 2 && mostRecentEndTime == null && mostRecentRequestID != null)
                                {
                                    var mostRecentAttempt_ScndIndex = flowsArray[1].ToObject<JObject>();
                                    var scndIndex_StartTime = mostRecentAttempt_ScndIndex.Value<string>("startTime");
                                    var scndIndex_EndTime = DateTime.ParseExact(mostRecentAttempt_ScndIndex.Value<string>("endTime"), "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) - DateTime.ParseExact(scndIndex_StartTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                    var attempt = new RefreshHistoryAttempt
                                    {
                                        DatasetID = datasetId,
                                        DatasetName = datasetName,
                                        RefreshID = mostRecentRequestID,
                                        PreviousRefreshTime = scndIndex_EndTime
                                    };
                                    // Each in-progress dataset adds one attempt to
                                    // RefreshHistoryAttempts, whether or not the same refresh is
                                    // already listed there.
                                    this.RefreshHistoryAttempts.Add(attempt);
                                    emailBodyContentBuilder.AppendLine("DatasetName:" + datasetName);
                                    emailBodyContentBuilder.AppendLine("DatasetID:" + datasetId);
                                    emailBodyContentBuilder.AppendLine("RequestID:" + mostRecentRequestID);
                                    emailBodyContentBuilder.AppendLine("StartTime:" + mostRecentStartTime);
                                    emailBodyContentBuilder.AppendLine("EndTime:" + "Refresh in Progress");
                                    emailBodyContentBuilder.AppendLine("Status:" + mostRecentStatus);
                                    emailBodyContentBuilder.AppendLine("Reason:" + "Refresh in Progress");
                                    emailBodyContentBuilder.AppendLine();
                                    return new Datasethistory
                                    {
                                        RefreshType = mostRecentRefreshType,
                                        StartTime = mostRecentStartTime,
                                        Status = mostRecentStatus,
                                        DatasetId = datasetId
                                    };
                                }
                                // Reached when a running refresh is the only entry, so there is no
                                // earlier duration to copy. Sixty seconds is used as the expected
                                // time.
                                if (mostRecentEndTime == null && mostRecentRequestID != null)
                                {
                                    var attempt = new RefreshHistoryAttempt
                                    {
                                        DatasetID = datasetId,
                                        DatasetName = datasetName,
                                        RefreshID = mostRecentRequestID,
                                        PreviousRefreshTime = TimeSpan.FromSeconds(60)
                                    };
                                    this.RefreshHistoryAttempts.Add(attempt);
                                    emailBodyContentBuilder.AppendLine("DatasetName:" + datasetName);
                                    emailBodyContentBuilder.AppendLine("DatasetID:" + datasetId);
                                    emailBodyContentBuilder.AppendLine("RequestID:" + mostRecentRequestID);
                                    emailBodyContentBuilder.AppendLine("StartTime:" + mostRecentStartTime);
                                    emailBodyContentBuilder.AppendLine("EndTime:" + "Refresh in Progress");
                                    emailBodyContentBuilder.AppendLine("Status:" + mostRecentStatus);
                                    emailBodyContentBuilder.AppendLine("Reason:" + "Refresh in Progress");
                                    emailBodyContentBuilder.AppendLine();
                                    return new Datasethistory
                                    {
                                        RefreshType = mostRecentRefreshType,
                                        StartTime = mostRecentStartTime,
                                        Status = mostRecentStatus,
                                        DatasetId = datasetId
                                    };
                                }
                                // Sums the duration of every entry. An entry with no endTime uses
                                // its startTime, so it adds zero. Every startTime must parse in
                                // the fixed format, or the whole call fails.
                                foreach (var attempt in flowsArray)
                                {
                                    var startTime = (string)attempt["startTime"];
                                    var endTime = (string)attempt["endTime"];
                                    if (endTime == null)
                                    {
                                        endTime = startTime;
                                    }
                                    var timestamp = DateTime.ParseExact(endTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) - DateTime.ParseExact(startTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                    totalTimestamp += timestamp;
                                }
                                var totalAttempts = flowsArray.Count;
                                // The array is not empty here, so the division is defined. Entries
                                // lasting 2, 4 and 6 minutes total 12 minutes, and the average is
                                // 4 minutes.
                                var averagetotalTimestamp = TimeSpan.FromTicks(totalTimestamp.Ticks / totalAttempts);
                                var avg = FormatTime(averagetotalTimestamp);
                                recentFlow = (JObject)flowsArray[0];
                                string status = (string)recentFlow["status"];
                                // "Unknown" is treated as in progress, and recentFlow is set to
                                // null so the do-while loop polls again.
                                status = status == "Unknown" ? "In Progress" : status;
                                if (status == "In Progress") recentFlow = null;
                                else if (recentFlow != null)
                                {
                                    var requestId = (string)recentFlow["requestId"];
                                    var refreshType = (string)recentFlow["refreshType"];
                                    var startTime = (string)recentFlow["startTime"];
                                    var endTime = (string)recentFlow["endTime"];
                                    string statusReason = null;
                                    string statusMessage = null;
                                    // The error code comes from the JSON text held in
                                    // serviceExceptionJson. Only three codes get a message, so any
                                    // other code leaves the Reason line empty. Every case other
                                    // than a Failed entry carrying serviceExceptionJson gets the
                                    // success reason and message.
                                    if (status == "Failed" && recentFlow["serviceExceptionJson"] != null)
                                    {
                                        statusReason = (string)JObject.Parse(recentFlow["serviceExceptionJson"].ToString())["errorCode"];
                                        switch (statusReason)
                                        {
                                            case "ModelRefreshFailed_CredentialsNotSpecified":
                                                statusMessage = "Refresh failed because at least one data source is missing credentials";
                                                break;
                                            case "Gateway_Offline":
                                                statusMessage = "Your data gateway (personal mode) is offline or could not be reached";
                                                break;
                                            case "DMTS_MonikerWithUnboundDataSources":
                                                statusMessage = "There is no available gateway";
                                                break;
                                            default:
                                                break;

                                        }
                                    }
                                    else
                                    {
                                        statusReason = "Refresh Success";
                                        statusMessage = "Success";
                                    }
                                    emailBodyContentBuilder.AppendLine("DatasetName:" + datasetName);
                                    emailBodyContentBuilder.AppendLine("DatasetID:" + datasetId);                                   
                                    emailBodyContentBuilder.AppendLine("RequestID:" + requestId);
                                    emailBodyContentBuilder.AppendLine("StartTime:" + startTime);
                                    emailBodyContentBuilder.AppendLine("EndTime:" + endTime);
                                    emailBodyContentBuilder.AppendLine("Status:" + status);
                                    emailBodyContentBuilder.AppendLine("Reason:" + statusMessage);
                                    emailBodyContentBuilder.AppendLine();
                                    // RefreshTime is endTime minus startTime for the newest entry.
                                    // AvgRefreshTime is the formatted average worked out above.
                                    return new Datasethistory
                                    {
                                        RefreshType = refreshType,
                                        StartTime = startTime,
                                        EndTime = endTime,
                                        Status = status,
                                        DatasetId = datasetId,
                                        RefreshTime = DateTime.ParseExact(endTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) - DateTime.ParseExact(startTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                                        AvgRefreshTime = avg,
                                    };
                                }
                            }
                        }
                        // Counts one try even when the GET fails, so an HTTP error also uses up
                        // one of the three tries.
                        retryCount++;
                    } while (recentFlow == null && retryCount < 3);
                    if (recentFlow != null)
                    {
                        var requestId = (string)recentFlow["requestId"];
                        var refreshType = (string)recentFlow["refreshType"];
                        var startTime = (string)recentFlow["startTime"];
                        var endTime = (string)recentFlow["endTime"];
                        string status = (string)recentFlow["status"];
                        string statusReason = null;
                        string response = null;
                        if (status == "Failed" && recentFlow["serviceExceptionJson"] != null)
                        {
                            statusReason = (string)JObject.Parse(recentFlow["serviceExceptionJson"].ToString())["errorCode"];
                            switch (statusReason)
                            {
                                case "ModelRefreshFailed_CredentialsNotSpecified":
                                    response = "Refresh failed because at least one data source is missing credentials";
                                    break;
                                case "Gateway_Offline":
                                    response = "Your data gateway (personal mode) is offline or could not be reached";
                                    break;
                                case "DMTS_MonikerWithUnboundDataSources":
                                    response = "There is no available gateway";
                                    break;
                                case "ModelRefreshDisabled_CredentialNotSpecified":
                                    response = "This error is caused due to least one data source is missing credentials.";
                                    break;
                                case "ModelRefresh_ShortMessage_ProcessingError":
                                    response = $"There was an error when processing the data in the dataset.";
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            statusReason = "Refresh Success";
                            response = "Success";
                        }
                        emailBodyContentBuilder.AppendLine("DatasetName: " + datasetName);
                        emailBodyContentBuilder.AppendLine("DatasetID: " + datasetId);
                        emailBodyContentBuilder.AppendLine("RefreshID: " + requestId);
                        emailBodyContentBuilder.AppendLine("Start Time: " + startTime);
                        emailBodyContentBuilder.AppendLine("End Time: " + endTime);
                        emailBodyContentBuilder.AppendLine("Refresh Status: " + status);
                        emailBodyContentBuilder.AppendLine("Reason: " + response);
                        emailBodyContentBuilder.AppendLine();
                        if (isConsecutiveFailedID != null)
                        {
                            StringBuilder sb = new StringBuilder();
                            for (int k = 0; k < isConsecutiveFailedID.Count; k++)
                            {
                                if (datasetId == isConsecutiveFailedID[k])
                                {
                                    sb.AppendLine(datasetName + " has a consecutive three failures.\nFor more details refer Refresh History");
                                }
                            }
                            emailBodyContentBuilder.Append(sb.ToString());
                        }  
                        emailBodyContentBuilder.AppendLine();
                        emailBody.Body = emailBodyContentBuilder.ToString();
                        return new Datasethistory
                        {
                            RefreshType = refreshType,
                            StartTime = startTime,
                            EndTime = endTime,
                            Status = status,
                            DatasetId = datasetId,
                            RefreshTime = DateTime.ParseExact(endTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) - DateTime.ParseExact(startTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)
                       };
                    }                   
                }
                // Reached only when no return happened inside the block above. The splash is
                // hidden, and null is returned below.
                loadingscreen.IsSplashScreenShown = false;
            }
            catch (Exception ex) 
            {
                logger.LogError(ex, "GetUpdatedDatasethistoryForAlerts");
                loadingscreen.IsSplashScreenShown = false;
            }
            finally 
            {
                // Runs after every return in the try block, so emailBodyContentBuilder is empty
                // when the caller resumes.
                emailBodyContentBuilder.Clear();
            }
            return null;
        }

        /// <summary>
        /// Sends one mail to one recipient and returns true when the sends finish. In share mode
        /// (shareDownloadedFile), the mail offers the downloaded report as an attachment or, when
        /// file_size is true, as a link. Otherwise it sends the alert text held in
        /// emailBodyContentBuilder. An admin who shares a report also gets a notice afterwards.
        /// </summary>
        public async Task<bool> SendEmailAlertEntry(EmailBody emailBody, string recipient)
        {
            try
            {
                // The greeting uses the part before '@' with its first letter in upper case, so
                // "ops.team@host" gives "Ops.team". An address that starts with '@' leaves an
                // empty name, and name[0] then throws into the outer catch, which returns false.
                string name = recipient.Split('@')[0];
                name = char.ToUpper(name[0]) + name.Substring(1);
                using (SmtpClient smtpClient = new SmtpClient(smtpHost, smtpPort))
                {
                    smtpClient.EnableSsl = true;
                    // Host, port and credentials come from fields, and SSL is turned on before any
                    // send.
                    smtpClient.Credentials = new NetworkCredential(smtpUsername, smtpPassword);
                    Shareworkspace shareworkspace = new Shareworkspace();
                    // The admin check runs for every message sent. When it is true and a report
                    // is shared, a second notice goes to the logged-in user after the main email.
                    await shareworkspace.isUserWorkspaceAdmin();
                    // isAdmin is a field, so its last value stays for other code in the class
                    // after this call.
                    isAdmin = shareworkspace.isAdmin;
                    using (MailMessage mailMessage = new MailMessage())
                    {
                        mailMessage.From = new MailAddress(smtpUsername);                       
                        mailMessage.Subject = "Dataset Refresh Alert";
                        mailMessage.IsBodyHtml = true;
                        try
                        {   
                            // Starts as the name taken from the recipient dialog. The extension is
                            // removed only when the file is attached, so the link text keeps the
                            // name as it is.
                            DownloadedReportName = RecipientEmails.FileName;
                            if (shareDownloadedFile)
                            {
                                mailMessage.To.Clear();
                                // When file_size is false, the file at RecipientEmails.FileName is
                                // attached. When it is true, only download_link is put in the
                                // body.
                                if (!file_size)
                                {
                                    DownloadedReportName = Path.GetFileNameWithoutExtension(RecipientEmails.FileName);
                                    Attachment attachment = new Attachment(RecipientEmails.FileName);
                                    mailMessage.Attachments.Add(attachment);
                                }
                                // With a null body no recipient is added. SmtpClient then refuses
                                // a message that has no recipients, and the inner catch returns
                                // false.
                                if (emailBody.Body != null)
                                {
                                    mailMessage.To.Add(recipient);
                                    mailMessage.Subject = "Update - Report Share";
                                    // The builder is replaced with the share notice, so any alert
                                    // text in it is dropped from this mail.
                                    emailBodyContentBuilder.Clear();
                                    if (file_size)
                                    {
                                        emailBodyContentBuilder.AppendLine(LoginMain.usersDetails.EmailId.Split('@')[0] + " has shared the " + DownloadedReportName + " report with you. Please  click on link to navigate : \n <a href='" + download_link + "'>" + download_link + "</a>");
                                    }
                                    else
                                    {
                                        emailBodyContentBuilder.AppendLine(LoginMain.usersDetails.EmailId.Split('@')[0] + " has shared the " + DownloadedReportName + " report with you. Please find the attachment.");
                                    }
                                    emailBody.Body = emailBodyContentBuilder.ToString();
                                    // StringBuilder.Replace changes the builder itself, so after
                                    // this line it holds the HTML line-break version.
                                    var emailBodyContent = string.Format("Hi {0},<br><br><strong>Information:</strong><br><br>{1}<br><br>",name, emailBodyContentBuilder.Replace(Environment.NewLine, "<br>"));
                                    mailMessage.Body = await App.CommonService.GenerateEmailContentAsync(mailMessage.Subject, emailBodyContent);
                                }
                            }
                            else
                            {
                                if (emailBody.Body != null)
                                {
                                    mailMessage.To.Add(recipient);
                                    mailMessage.Subject = "Dataset Refresh Alert";
                                    // The alert body is the builder's current content with each
                                    // newline turned into <br>, wrapped in a greeting and a fixed
                                    // footer. An empty builder gives a mail with only those parts.
                                    mailMessage.Body = "Hi " + name + ",<br><br><strong>Technical Information:</strong><br><br>" + string.Format("{0}<br><br>", emailBodyContentBuilder.Replace(Environment.NewLine, "<br>")) + "<a href=\"https://www.company.example/\">Example Corp</a> <br>100 Main Street,<br>Suite 100, Springfield 00000<br><a href=\"https://www.company.example/\"><img src=\"" + PelletoLiveLogo + "\"/></a><br><br>";

                                }
                            }
                            await smtpClient.SendMailAsync(mailMessage);
                            if (isAdmin && shareDownloadedFile)
                            {
                                // Only a shared report is reported to the admin. The same message
                                // object is reused for that notice, so the attachment and the
                                // first recipient are removed before the second send.
                                mailMessage.Attachments.Clear();
                                mailMessage.To.Clear();
                                mailMessage.To.Add(LoginMain.usersDetails.EmailId);
                                if (emailBody.Body != null)
                                {
                                    mailMessage.Subject = "Report has been shared";
                                    emailBodyContentBuilder.Clear();
                                    emailBodyContentBuilder.AppendLine(DownloadedReportName + " report has been shared with " + name + ".");
                                    emailBody.Body = emailBodyContentBuilder.ToString();
                                    var adminBodyContent = "Hi " + LoginMain.usersDetails.EmailId.Split('@')[0] + ",<br><br><strong>Technical Information:</strong><br><br>" + string.Format("{0}<br><br>", emailBodyContentBuilder.Replace(Environment.NewLine, "<br>"));
                                    mailMessage.Body = await App.CommonService.GenerateEmailContentAsync(mailMessage.Subject, adminBodyContent);

                                }
                                // This second send goes only to the logged-in user. If it fails,
                                // the inner catch returns false even though the first mail was
                                // already sent.
                                await smtpClient.SendMailAsync(mailMessage);
                            }                           
                            return true;
                        }
                        catch (Exception)
                        {
                            // Send errors are not logged here. Only errors raised before this try,
                            // such as in the admin check or the SMTP setup, reach the logging
                            // catch below.
                            return false;
                        }
                    }
                }
               
            }
            catch(Exception ex)
            {
                logger.LogError(ex, "SendEmailAlertEntry");
                loadingscreen.IsSplashScreenShown = false;
                return false;
            }
            finally
            {
                // Runs on every exit, so each call starts with an empty builder unless text is
                // added between calls.
                emailBodyContentBuilder.Clear();
            }
        }

        /// <summary>
        /// Static reset of the shared refresh and email state. It leaves alertEmails,
        /// groupedRecipients and the isConsecutiveFailed flag as they are. emailBody.Body becomes
        /// an empty string rather than null, so later null checks on the body pass.
        /// </summary>
        public static void ClearAll()
        {
            try
            {
                CheckBoxData.CheckedDatasetIds.Clear();
                CheckBoxData.CheckedDatasetNames.Clear();
                emailBody.Body = "";
                emailBody.Subject = "";
                refreshedDatasetHistories.Clear();
                emailBodyContentBuilder.Clear();
                emailBodyContentBuilder_BulkRefresh.Clear();
                bulkResponseMessage.Clear();
                emailBodyContentBuilder_Alerts.Clear();
                isConsecutiveFailedID.Clear();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "ClearAll");
            }
        }

        private async void logOut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Session data is cleared and the logout is counted for the lower-cased address
                // before any process is stopped.
                uniqueWorkspaces.Clear();
                MSData=false;
                specificClaims.Clear();
               await App.CommonService.IncrementLogoutCount(LoginMain.usersDetails.EmailId.ToLower());
                // Every process with this name except the current one is stopped, and each stop
                // waits until that process has exited.
                Process[] processes = Process.GetProcessesByName("PowerIQ");
                foreach (var process in processes)
                {
                    // Only kill processes that are not the current process
                    if (process.Id != Process.GetCurrentProcess().Id)
                    {
                        process.Kill(); // Terminate the process
                        process.WaitForExit(); // Optionally wait for it to exit
                        logger.LogNormalError($"PowerIQ.exe with PID {process.Id} was terminated.");
                    }
                }
                // Ends the whole application with code 0. No window-closing logic runs after this.
                Environment.Exit(0);

            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, is shown to the user.
                MessageBox.Show("Error : " + ex.ToString());
                loadingscreen.IsSplashScreenShown = false;
            }
        }
    }
}
