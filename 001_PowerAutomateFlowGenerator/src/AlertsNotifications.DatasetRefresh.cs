/*
 * Reads dataset refresh records from the Power BI REST API, shows them in a dialog and builds
 * per-owner summary emails for a bulk action. RefreshHistoryForDataset turns every returned record
 * into a RefreshHistoryModel row for the RefreshHistory dialog. RefreshHistoryForaSingleDataset
 * reduces only the first record to a text block, which btn_RefreshAll_Click appends to
 * emailBodyContentBuilder_BulkRefresh and mails once per DatasetOwner. Both readers call
 * CheckAndRefreshAccessToken first, overwrite EndTimeForHistory, RefreshTimeForHistory and
 * StatusTimeForHistory as they go, and drive the shared loadingscreen splash flag. The checkbox
 * handlers pass the selected row of dxg_datasetDetails or dxg_ScheduleList to CheckBoxData, and
 * Uncheckcheckbox clears the checkboxes in both grids.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Text;
using Newtonsoft.Json;
using PowerAutomateFlowGenerator.Models;
using Newtonsoft.Json.Linq;
using static PowerAutomateFlowGenerator.Services.Logs;
using System.Windows.Markup;
using System.Windows.Media;
using System.Globalization;
using System.Linq.Expressions;
using static PowerAutomateFlowGenerator.LoginMain;
using CheckBox = System.Windows.Controls.CheckBox;

namespace PowerAutomateFlowGenerator
{
    public partial class AlertsNotifications : Window
    {
        /// <summary>
        /// Fetches every refresh record of one dataset and shows it in a modal RefreshHistory
        /// dialog, with the rows sorted newest first. If the refreshed token comes back null or
        /// empty, the method does nothing and shows no message. Errors are only logged, and the
        /// splash screen is hidden. The shared emailBodyContentBuilder field collects text for each
        /// row and is always cleared in finally, whichever way the method exits.
        /// </summary>
        private async Task RefreshHistoryForDataset(string selectedDatasetId, string buttonname, string dataSetName)
        {
            try
            {
                accessToken = CheckAndRefreshAccessToken(accessToken);
                if (!string.IsNullOrEmpty(accessToken))
                {
                    loadingscreen.IsSplashScreenShown = true;
                    // The dataset id is placed straight into the refreshes endpoint path, and a
                    // GET on that path returns the history as a JSON object with a "value" array.
                    string apiUrl = $"https://api.powerbi.com/v1.0/myorg/datasets/{selectedDatasetId}/refreshes";
                    using (var client = new HttpClient())
                    {
                        // Each call builds and disposes its own HttpClient, so the bearer header
                        // is added to this client only.
                        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
                        HttpResponseMessage response = await client.GetAsync(apiUrl);

                        if (response.IsSuccessStatusCode)
                        {
                            string responseBody = await response.Content.ReadAsStringAsync();
                            JObject jsonResponse = JObject.Parse(responseBody);

                            // If the response has no "value" property, the cast gives null and
                            // value.Count throws, which the catch below logs.
                            JArray value = (JArray)jsonResponse["value"];
                            List<RefreshHistoryModel> refreshHistoryEntries = new List<RefreshHistoryModel>();

                            if (value.Count > 0)
                            {
                                // Loop through the JSON array
                                foreach (JObject entry in value)
                                {
                                    string requestId = (string)entry["requestId"];
                                    int id = (int)entry["id"];
                                    string startTime = (string)entry["startTime"];
                                    string endTime = (string)entry["endTime"];
                                    string status = (string)entry["status"];
                                    // A record with status "Unknown" is treated as a running
                                    // refresh from here on. The In Progress branch below depends
                                    // on this mapping.
                                    status = status == "Unknown" ? "In Progress" : status;
                                    string jsontemp = null;
                                    string reason = null;
                                    string errorCode = null;

                                    // serviceExceptionJson holds a JSON document as a string, so
                                    // its text is parsed a second time to read errorCode. An
                                    // errorCode not named in the switch leaves reason null in this
                                    // method.
                                    if (status == "Failed" && entry["serviceExceptionJson"] != null)
                                    {
                                        jsontemp = (entry["serviceExceptionJson"]).ToString();
                                        JObject json = JObject.Parse(jsontemp);
                                        errorCode = (string)json.GetValue("errorCode");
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
                                    else if (status == "In Progress" && endTime == null)
                                    {
                                        // The first running refresh with no end time stops the
                                        // whole method: entries already built are dropped, the
                                        // dialog is never shown, and only the message box appears.
                                        // The finally block still clears emailBodyContentBuilder.
                                        EndTimeForHistory = endTime;
                                        RefreshTimeForHistory = default(TimeSpan?);
                                        StatusTimeForHistory = status;
                                        MessageBox.Show("Refresh is InProgress, Please wait until it is completed.");
                                        loadingscreen.IsSplashScreenShown = false;
                                        return;
                                    }
                                    else
                                    {
                                        // Every other case lands here and is labelled a success.
                                        // That includes Completed and other statuses, a Failed
                                        // record without serviceExceptionJson, and an In Progress
                                        // record that already has an end time.
                                        errorCode = "Refresh Success";
                                        reason = "Success";
                                        EndTimeForHistory = endTime;
                                        // Both times must match "MM/dd/yyyy HH:mm:ss" exactly, or
                                        // ParseExact throws and the catch below only logs it. For
                                        // example, a start of 01/05/2024 10:00:00 and an end of
                                        // 01/05/2024 10:03:30 give 00:03:30. An entry with no end
                                        // time has no duration.
                                        RefreshTimeForHistory = endTime == null ? (TimeSpan?)null : DateTime.ParseExact(endTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) - DateTime.ParseExact(startTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                        StatusTimeForHistory = status;
                                    }

                                    // RefreshTime is parsed again here for every entry. An entry
                                    // with a null endTime, such as a failed one, has none.
                                    RefreshHistoryModel refreshHistory = new RefreshHistoryModel
                                    {
                                        DataSetId = selectedDatasetId,
                                        RequestId = requestId,
                                        Id = id,
                                        StartTime = startTime,
                                        EndTime = endTime,
                                        RefreshTime = endTime == null ? (TimeSpan?)null : DateTime.ParseExact(endTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) - DateTime.ParseExact(startTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                                        Status = status,
                                        ServiceExceptionJson = errorCode,
                                        Reason = reason,
                                        DataSetName = datasetName
                                    };
                                    // Each record adds a block of labelled lines to the
                                    // class-level builder. The builder keeps its text until the
                                    // finally clause clears it after the dialog closes.
                                    emailBodyContentBuilder.AppendLine($"RequestId: {refreshHistory.RequestId}");
                                    emailBodyContentBuilder.AppendLine($"Id: {refreshHistory.Id}");
                                    emailBodyContentBuilder.AppendLine($"StartTime: {refreshHistory.StartTime}");
                                    emailBodyContentBuilder.AppendLine($"EndTime: {refreshHistory.EndTime}");
                                    emailBodyContentBuilder.AppendLine($"RefreshTime: {refreshHistory.RefreshTime}");
                                    emailBodyContentBuilder.AppendLine($"Status: {refreshHistory.Status}");
                                    emailBodyContentBuilder.AppendLine($"DataSetName: {refreshHistory.DataSetName}");
                                    // jsontemp is set only in the Failed branch, so this extra
                                    // line appears only for failures that carried
                                    // serviceExceptionJson.
                                    if (jsontemp != null)
                                    {
                                        emailBodyContentBuilder.AppendLine($"Status: {refreshHistory.ServiceExceptionJson}");
                                    }
                                    refreshHistoryEntries.Add(refreshHistory);
                                }
                            }
                            else
                            {
                                // An empty history still gives the grid one row, a placeholder
                                // with "No Data" in its text fields and no RefreshTime or
                                // DataSetName. For example, a dataset that has never been
                                // refreshed shows this single row.
                                RefreshHistoryModel refreshHistory_Norecord = new RefreshHistoryModel
                                {
                                    DataSetId = selectedDatasetId,
                                    RequestId = "No Data",
                                    Id = 123,
                                    StartTime = "No Data",
                                    EndTime = "No Data",
                                    RefreshTime = null,
                                    Status = "No Data",
                                    ServiceExceptionJson = "No Data",
                                    Reason = "No Data"
                                };
                                refreshHistoryEntries.Add(refreshHistory_Norecord);
                            }
                            // The splash screen is hidden before the modal dialog opens, because
                            // ShowDialog blocks until the user closes it.
                            loadingscreen.IsSplashScreenShown = false;
                            RefreshHistory dialog = new RefreshHistory { Owner = this };
                            // The list is passed through the dialog's
                            // UpdateExistingRefreshHistory, and its return value replaces
                            // refreshHistoryEntries before sorting and binding.
                            refreshHistoryEntries = dialog.UpdateExistingRefreshHistory(refreshHistoryEntries);
                            // Sorts newest first by parsing StartTime. A StartTime that does not
                            // parse, such as the placeholder row's "No Data", sorts last.
                            refreshHistoryEntries = refreshHistoryEntries.OrderByDescending(x => DateTime.TryParseExact(x.StartTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime startTime) ? startTime : DateTime.MinValue).ToList();
                            // Assuming refreshHistoryEntries is a list of RefreshHistoryModel objects
                            dialog.DataContext = refreshHistoryEntries;
                            // The same sorted list is both the DataContext and the grid's
                            // ItemsSource.
                            dialog.dxg_datasethistory.ItemsSource = refreshHistoryEntries;
                            // rowcounter is a static member of RefreshHistory, so it is set on the
                            // class, not on this dialog instance. It is assigned before
                            // Refreshhistorycount is called.
                            RefreshHistory.rowcounter = refreshHistoryEntries.Count();
                            RefreshHistory.Refreshhistorycount();
                            dialog.ShowDialog();
                        }
                        else
                        {
                            MessageBox.Show("Failed to fetch refresh history. Status code: " + response.StatusCode);
                            loadingscreen.IsSplashScreenShown = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse errors, HTTP exceptions and bad casts all end here. They are logged
                // without a message to the user.
                logger.LogError(ex, nameof(RefreshHistoryForDataset));
                loadingscreen.IsSplashScreenShown = false;
            }
            finally
            {
                emailBodyContentBuilder.Clear();
            }
        }
        /// <summary>
        /// Reads the refresh history of one dataset and returns a text summary of its first record
        /// only, used as one block of a bulk email. It never throws: a failed request, an expired
        /// login and any exception each return a one-line failure message instead. The splash
        /// screen is switched on here but not off, and btn_RefreshAll_Click turns it off in its own
        /// finally.
        /// </summary>
        private async Task<string> RefreshHistoryForaSingleDataset(string selectedDatasetId, string datasetName)
        {
            try
            {
                // This local builder shadows the class field of the same name, so each call starts
                // from an empty buffer. Nothing written here reaches the shared
                // emailBodyContentBuilder.
                StringBuilder emailBodyContentBuilder = new StringBuilder();
                accessToken = CheckAndRefreshAccessToken(accessToken);
                if (!string.IsNullOrEmpty(accessToken))
                {
                    loadingscreen.IsSplashScreenShown = true;
                    string apiUrl = $"https://api.powerbi.com/v1.0/myorg/datasets/{selectedDatasetId}/refreshes";
                    using (var client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
                        HttpResponseMessage response = await client.GetAsync(apiUrl);

                        if (response.IsSuccessStatusCode)
                        {
                            string responseBody = await response.Content.ReadAsStringAsync();
                            JObject jsonResponse = JObject.Parse(responseBody);

                            JArray value = (JArray)jsonResponse["value"];

                            if (value.Count > 0)
                            {
                                // Only value[0], the first record in the service's reply, is
                                // summarised. Any further records are ignored.
                                JObject firstEntry = (JObject)value[0];
                                // Extract values
                                string requestId = (string)firstEntry["requestId"];
                                int id = (int)firstEntry["id"];
                                string startTime = (string)firstEntry["startTime"];
                                string endTime = (string)firstEntry["endTime"];
                                string statusTemp = (string)firstEntry["status"];
                                statusTemp = (statusTemp == "Unknown") ? "In Progress" : statusTemp; // Change "Unknown" to "In Progress"
                                string jsontemp = null;
                                string reason = null;
                                string errorCode = null;

                                // Uses the same errorCode-to-text mapping as
                                // RefreshHistoryForDataset, plus a default. An unrecognised code
                                // therefore still gets a reason here.
                                if (statusTemp == "Failed" && firstEntry["serviceExceptionJson"] != null)
                                {
                                    jsontemp = (firstEntry["serviceExceptionJson"]).ToString();
                                    JObject json = JObject.Parse(jsontemp);
                                    errorCode = (string)json.GetValue("errorCode");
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
                                        default:
                                            reason = "Unknow failure from Microsoft API";
                                            break;
                                    }
                                }
                                else if (statusTemp == "In Progress" && endTime == null)
                                {
                                    // Unlike the dialog version, a running refresh does not end
                                    // the method: it is reported as in progress and the summary is
                                    // still returned.
                                    errorCode = "Refresh in progress";
                                    reason = "Refresh is still in progress";
                                    EndTimeForHistory = endTime;
                                    RefreshTimeForHistory = default(TimeSpan?);
                                    StatusTimeForHistory = statusTemp;
                                }
                                else
                                {
                                    // This branch parses endTime without a null check. A
                                    // completed-looking record with no end time makes ParseExact
                                    // throw, and the catch returns the failure message. With a
                                    // start of 03/10/2024 08:00:00 and an end of 03/10/2024
                                    // 08:12:45, RefreshTimeForHistory is 00:12:45.
                                    errorCode = "Refresh Success";
                                    reason = "Success";
                                    EndTimeForHistory = endTime;
                                    RefreshTimeForHistory = DateTime.ParseExact(endTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) - DateTime.ParseExact(startTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                    StatusTimeForHistory = statusTemp;
                                }

                                RefreshHistoryModel refreshHistory = new RefreshHistoryModel
                                {
                                    DataSetId = selectedDatasetId,
                                    RequestId = requestId,
                                    Id = id,
                                    StartTime = startTime,
                                    EndTime = endTime,
                                    RefreshTime = endTime == null ? (TimeSpan?)null : DateTime.ParseExact(endTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) - DateTime.ParseExact(startTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                                    Status = statusTemp,
                                    ServiceExceptionJson = errorCode,
                                    Reason = reason,
                                    DataSetName = datasetName
                                };
                                // The block starts with the dataset name so that several blocks
                                // can be told apart when they are joined into one owner's email.
                                emailBodyContentBuilder.AppendLine($"DataSetName: {refreshHistory.DataSetName}");
                                emailBodyContentBuilder.AppendLine($"RequestId: {refreshHistory.RequestId}");
                                emailBodyContentBuilder.AppendLine($"Id: {refreshHistory.Id}");
                                emailBodyContentBuilder.AppendLine($"StartTime: {refreshHistory.StartTime}");
                                emailBodyContentBuilder.AppendLine($"EndTime: {refreshHistory.EndTime}");
                                emailBodyContentBuilder.AppendLine($"RefreshTime: {refreshHistory.RefreshTime}");
                                emailBodyContentBuilder.AppendLine($"Status: {refreshHistory.Status}");
                                // The Reason line is written only when serviceExceptionJson was
                                // parsed, so success and in-progress summaries omit it.
                                if (jsontemp != null)
                                {
                                    emailBodyContentBuilder.AppendLine($"Reason: {refreshHistory.Reason}");
                                }
                                // The blank line ends the block, so consecutive datasets appended
                                // by the caller stay visually separate.
                                emailBodyContentBuilder.AppendLine();
                                return emailBodyContentBuilder.ToString();
                            }
                            else
                            {
                                // A dataset with no refresh records still returns a block, so the
                                // bulk email lists it alongside the others.
                                emailBodyContentBuilder.AppendLine($"DataSetID: {datasetName}");
                                emailBodyContentBuilder.AppendLine($"DataSetID: {selectedDatasetId}");
                                emailBodyContentBuilder.AppendLine("No Data Avaliable");
                                emailBodyContentBuilder.AppendLine();
                                return emailBodyContentBuilder.ToString();
                            }
                        }
                        else
                        {
                            // A non-success HTTP status is returned as text rather than thrown, so
                            // the caller appends it to the email like any other block.
                            return "Failed to fetch " + datasetName + " data from PowerBI";
                        }
                    }
                }
                else
                {
                    // A null or empty token after the refresh check is reported as an expired
                    // PowerBI login.
                    return "Failed to fetch " + datasetName + " data from PowerBI since PowerBI login has expired.";
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, nameof(RefreshHistoryForaSingleDataset));
                return "Failed to fetch " + datasetName + " data from PowerBI";
            }
        }
        /// <summary>
        /// Shows the signed-in user's name, email and licence expiry in dataGrid1 inside the popup.
        /// The grid is cleared first, so reopening the popup shows one row, not an extra row each
        /// time. The wait cursor is restored in finally even if the licence lookup throws.
        /// </summary>
        private async void btn_profile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;
                List<UserData> userList = new List<UserData>();
                UserData userData = new UserData
                {
                    Name = LoginMain.usersDetails.FirstName + ' ' + LoginMain.usersDetails.LastName,
                    ClientEmail = LoginMain.usersDetails.EmailId,
                    LicenseKeyExpires = await App.CommonService.GetLicenseExpiryDays(LoginMain.usersDetails.EmailId),
                };
                userList.Add(userData);
                dataGrid1.Items.Clear();
                foreach (UserData data in userList)
                {
                    dataGrid1.Items.Add(data);
                }
                popup.IsOpen = true;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, nameof(btn_profile_Click));
                loadingscreen.IsSplashScreenShown = false;
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }
        /// <summary>
        /// Marking the preview (tunnelling) left-button-down as handled stops that press from being
        /// routed further inside the popup.
        /// </summary>
        private void popup_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                e.Handled = true;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, nameof(popup_PreviewMouseLeftButtonDown));
            }
        }
        /// <summary>
        /// Opens the Alerts list as a modal child of this window. Control returns here only after
        /// it closes.
        /// </summary>
        private void btn_Gridalertlist_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Alerts dialog = new Alerts { Owner = this };
                dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, nameof(btn_Gridalertlist_Click));
            }
        }
        /// <summary>
        /// Asks for confirmation, then, for each owner, reads the history summary of every dataset
        /// that owner has and emails all of them together. Datasets are processed one at a time,
        /// because each history call is awaited before the next starts. For example, datasets owned
        /// by A, A and B give two emails: A's with two blocks, B's with one. The RefreshAll window
        /// then lists three rows.
        /// </summary>
        private async void btn_RefreshAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The question is asked before the token check, and the answer is read only after
                // the check succeeds. If the token comes back empty, nothing else happens
                // whichever button was pressed.
                MessageBoxResult messageBox = System.Windows.MessageBox.Show("You are about to Refresh " + ListofDatasets.Count.ToString() + " Datasets at a time. Do you want to continue?", "Confirmation", System.Windows.MessageBoxButton.YesNo);
                // The splash screen is turned on before the token check and turned off in finally.
                loadingscreen.IsSplashScreenShown = true;
                accessToken = CheckAndRefreshAccessToken(accessToken);
                if (!string.IsNullOrEmpty(accessToken))
                {
                    if (messageBox == MessageBoxResult.Yes)
                    {
                        List<DatasetRefreshStatus> refreshStatuses = new List<DatasetRefreshStatus>();
                        // Grouping by DatasetOwner sends one email per distinct owner, with
                        // group.Key as the recipient passed to SendEmail_Common.
                        var groupedDatasets = ListofDatasets.GroupBy(dataset => dataset.DatasetOwner);
                        // Email Refresh Details for grouped Owners
                        foreach (var group in groupedDatasets)
                        {
                            foreach (var dataset in group)
                            {
                                // A failure inside the call comes back as a message string, so one
                                // bad dataset does not stop the loop or the owner's email.
                                string responseStatus = await RefreshHistoryForaSingleDataset(dataset.DatasetID, dataset.DatasetName);
                                emailBodyContentBuilder_BulkRefresh.Append(responseStatus);
                                // Every dataset gets the same fixed status text here, whatever
                                // text the history call returned.
                                refreshStatuses.Add(new DatasetRefreshStatus { DatasetId = dataset.DatasetID, DatasetName = dataset.DatasetName, ResponseStatus = "Refresh request sent" });
                            }

                            string emailHeader = "Refresh Details";
                            string emailSubject = "Consolidate Report";
                            await SendEmail_Common(group.Key, emailHeader, emailSubject, emailBodyContentBuilder_BulkRefresh);
                            // ClearAll runs after each owner's email is sent and before the next
                            // group's blocks are appended to emailBodyContentBuilder_BulkRefresh.
                            ClearAll();
                        }

                        // The status window opens only after all owners have been mailed. It
                        // receives the full list across all groups.
                        RefreshAll window = new RefreshAll { RefreshAllEntries = refreshStatuses, Owner = this };
                        window.ShowDialog();
                        loadingscreen.IsSplashScreenShown = false;
                    }
                    else
                    {
                        loadingscreen.IsSplashScreenShown = false;
                    }
                }

            }
            catch (Exception ex)
            {
                logger.LogError(ex, nameof(btn_RefreshAll_Click));
                loadingscreen.IsSplashScreenShown = false;
            }
            finally
            {
                // This clears emailBodyContentBuilder, not the bulk builder used above. The splash
                // screen is hidden again here, whichever path was taken.
                emailBodyContentBuilder.Clear();
                loadingscreen.IsSplashScreenShown = false;
            }

        }

        /// <summary>
        /// Opens the hyperlink's target with Process.Start. A sender that is not a Hyperlink is
        /// ignored, and a failed launch is only logged.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Hyperlink hyperlink = sender as Hyperlink;
                if (hyperlink != null)
                {
                    Process.Start(new ProcessStartInfo(hyperlink.NavigateUri.AbsoluteUri));
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, nameof(Hyperlink_Click));
            }
        }
        /// <summary>
        /// The Name of the checkbox that raised the event picks the grid. The data passed on comes
        /// from that grid's SelectedItem, not from the row that holds the checkbox. Each matching
        /// branch also overwrites the class-level selectedDatasetName.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
               // If the event source is not a FrameworkElement, this cast throws and the catch
               // logs it.
               string chkSource = ((FrameworkElement)e.OriginalSource).Name;
                if (chkSource == "chk_dataset")
                {
                    // Check if an item is selected
                    Datasethistory selectedItem = dxg_datasetDetails.SelectedItem as Datasethistory;
                    if (selectedItem != null)
                    {
                        // Get the value of the selected item
                        string selectedDatasetId = selectedItem.DatasetId;
                        selectedDatasetName = selectedItem.DatasetName;
                        // IsChecked is nullable, so a null state is passed as false.
                        CheckBoxData.HandleCheckBoxChecked(((CheckBox)e.OriginalSource).IsChecked.GetValueOrDefault(), selectedDatasetId, selectedDatasetName);
                    }
                }
                else if(chkSource == "chk_Scheduledataset") 
                {
                    // Check if an item is selected
                    ScheduledDatasets selectedItem = dxg_ScheduleList.SelectedItem as ScheduledDatasets;
                    if (selectedItem != null)
                    {
                        // Get the value of the selected item
                        string selectedDatasetId = selectedItem.DatasetID;
                        selectedDatasetName = selectedItem.DatasetName;
                        CheckBoxData.HandleCheckBoxChecked(((CheckBox)e.OriginalSource).IsChecked.GetValueOrDefault(), selectedDatasetId, selectedDatasetName);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, nameof(CheckBox_Checked));
                loadingscreen.IsSplashScreenShown = false;
            }
        }
        /// <summary>
        /// As in CheckBox_Checked, the checkbox's Name picks the grid whose selected row is used.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // A checkbox not named chk_Scheduledataset falls through to the dataset-history
                // grid, unlike CheckBox_Checked, which ignores other names. This handler reads the
                // sender rather than OriginalSource.
                if (sender is CheckBox scheduledCheckBox && scheduledCheckBox.Name == "chk_Scheduledataset")
                {
                    ScheduledDatasets selectedItem = dxg_ScheduleList.SelectedItem as ScheduledDatasets;
                    if (selectedItem != null)
                    {
                        selectedDatasetName = selectedItem.DatasetName;
                        // In an Unchecked event IsChecked is normally false, so
                        // CheckBoxData.UncheckDataset receives that state along with the selected
                        // schedule row's id and name.
                        CheckBoxData.UncheckDataset(scheduledCheckBox.IsChecked.GetValueOrDefault(), selectedItem.DatasetID, selectedDatasetName);
                    }
                }
                else if (sender is CheckBox checkBox)
                {
                    // Check if an item is selected
                    Datasethistory selectedItem = dxg_datasetDetails.SelectedItem as Datasethistory;
                    if (selectedItem != null)
                    {
                        // Get the value of the selected item
                        string selectedDatasetId = selectedItem.DatasetId;
                        selectedDatasetName = selectedItem.DatasetName;
                        CheckBoxData.UncheckDataset(checkBox.IsChecked.GetValueOrDefault(), selectedDatasetId, selectedDatasetName);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, nameof(CheckBox_Unchecked));
                loadingscreen.IsSplashScreenShown = false;
            }
        }
        /// <summary>
        /// Clears the checkboxes in both the dataset-history grid and the schedule grid. It walks
        /// each grid's visual tree in turn.
        /// </summary>
        public void Uncheckcheckbox()
        {
            UncheckCheckBoxesInVisualTree(dxg_datasetDetails);
            UncheckCheckBoxesInVisualTree(dxg_ScheduleList);
        }
        /// <summary>
        /// Walks the visual tree depth first and sets every CheckBox it finds to unchecked. It does
        /// not descend into a CheckBox's own children. Only elements currently in the visual tree
        /// are reached.
        /// </summary>
        public void UncheckCheckBoxesInVisualTree(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is CheckBox checkBox)
                {
                    // Setting IsChecked to false on a box that was checked raises its Unchecked
                    // event, as a user click would.
                    checkBox.IsChecked = false;
                }
                else
                {
                    UncheckCheckBoxesInVisualTree(child);
                }
            }
        }
    }
}
