/*
 * Exports reports, shares workspaces and datasets, opens the schedule-refresh popup, sends alert
 * mails and reads gateway status, all through the Power BI REST API, for the AlertsNotifications
 * window. Each handler first passes the accessToken field through CheckAndRefreshAccessToken and
 * only calls the API when the result is non-empty, sending it as a bearer header. While calls run,
 * the loadingscreen splash is shown, and failures go to logger rather than up to WPF. The methods
 * share class state: accessToken, selectedWorkspaceID, rootFolderPath, gateway.GatewayID, the
 * sharedData lists, and the static emailBodyContentBuilder, which callers fill before SendAlert
 * turns it into a mail and clears it. For gateways, GetGatewayDetails fills the ID list before
 * GetGatewayStatus reads it, and TimerCallback repeats the lookup to mail the logged-in user about
 * gateways that are down.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Media;
using System.Management;
using PowerAutomateFlowGenerator.Services;
using PowerAutomateFlowGenerator.Models;
using System.Collections.Generic;
using DevExpress.Xpf.Grid;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Net.Http.Headers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Net.Mail;
using System.Net;
using static System.Net.Mime.MediaTypeNames;

namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Interaction logic for AlertsNotifications.xaml
    /// </summary>
    public partial class AlertsNotifications : Window
    {
        /// <summary>
        /// Exports the report selected in dxg_ReportDetails from the Export endpoint and streams
        /// the returned pbix into a Reports folder under rootFolderPath, named after the report.
        /// Results and errors are reported through message boxes, and every path out of the method
        /// hides the splash again.
        /// </summary>
        private async void btn_download_Click(object sender, RoutedEventArgs e)
        {
            /// <summary>
            /// Downloading report as pbix file to the local rootfolder under Report Folder
            /// </summary>
            try
            {
                // The splash goes up before any work starts, and each branch below, including the
                // catch, sets IsSplashScreenShown back to false.
                loadingscreen.IsSplashScreenShown = true;
                loadingscreen.Focusable = true;


                // These stay null when no report row is selected, and a null string concatenates
                // as empty in the URL and file name built below.
                string selectedReportId = null;
                string format = "pbix";
                string targetReportURL = null;
                string reportName = null;
                // Create the request body
                var requestBody = new
                {
                    format = format,
                    paginatedReportConfiguration = new { formatSettings = new { headerText = @"en-US" } }
                };

                // Serialize the request body as JSON
                var requestBodyJson = JsonConvert.SerializeObject(requestBody);
                // The as-cast yields null both when nothing is selected and when the row is not a
                // Reports item, so the fields above keep their null values.
                var selectedItem = dxg_ReportDetails.SelectedItem as Reports;
                if (selectedItem != null)
                {
                    selectedReportId = selectedItem.ReportID;
                    var selectedReportEmbedURL = selectedItem.EmbedURL;
                    reportName = selectedItem.ReportName;
                }

                // The refreshed token replaces the field so later handlers reuse it. When it comes
                // back null or empty, no request is made and control falls through to the line
                // that hides the splash.
                accessToken = CheckAndRefreshAccessToken(accessToken);
                if (!string.IsNullOrEmpty(accessToken))
                {
                    // A null or empty workspace id matches the case GetWorkspaceUsers reports as
                    // the default workspace, so the path without a groups segment is used. Any
                    // other id selects the group-scoped export path.
                    if (selectedWorkspaceID == null || selectedWorkspaceID == string.Empty)
                    {
                        targetReportURL = "https://api.powerbi.com/v1.0/myorg/reports/" + selectedReportId + "/Export";
                    }
                    else
                    {
                        targetReportURL = "https://api.powerbi.com/v1.0/myorg/groups/" + selectedWorkspaceID + "/reports/" + selectedReportId + "/Export";
                    }

                    // The timeout is disabled so large exports are not cut off.
                    // MaxResponseContentBufferSize is 500 * 1024 * 1024 = 524,288,000 bytes; a
                    // larger response throws, and the catch below logs it.
                    var httpClient = new HttpClient
                    {
                        DefaultRequestHeaders =
                        {
                            { "Authorization", "Bearer " + accessToken},
                        },
                        Timeout = Timeout.InfiniteTimeSpan,
                        MaxResponseContentBufferSize = 500 * 1024 * 1024
                    };
                    // GetAsync with its default completion option reads the whole body into memory
                    // before returning, which is why the buffer limit above applies to the pbix
                    // size.
                    var responseMessage = await httpClient.GetAsync(targetReportURL);
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        // Define the local folder path
                        var reportsFolderPath = rootFolderPath + "\\Reports\\";
                        // CreateDirectory also creates any missing parent folders, so
                        // rootFolderPath itself need not exist yet.
                        if (!Directory.Exists(reportsFolderPath))
                        {
                            Directory.CreateDirectory(reportsFolderPath);
                        }

                        // Define the local file path
                        var localFilePath = reportsFolderPath + reportName + ".pbix";
                        // Both paths are made absolute so that relative segments in the report
                        // name are resolved before the prefix test. For example, a name of ..\x
                        // resolves rootFolderPath\Reports\..\x.pbix to rootFolderPath\x.pbix,
                        // which does not start with the Reports folder path, so the download is
                        // refused.
                        var reportsFullPath = Path.GetFullPath(reportsFolderPath);
                        if (!Path.GetFullPath(localFilePath).StartsWith(reportsFullPath, StringComparison.OrdinalIgnoreCase))
                        {
                            loadingscreen.IsSplashScreenShown = false;
                            MessageBox.Show("Error exporting the report: invalid report name " + reportName);
                            return;
                        }

                        // Download the file
                        using (var responseStream = await responseMessage.Content.ReadAsStreamAsync())
                        using (var fileStream = File.Create(localFilePath))
                        {
                            // File.Create replaces any existing file of the same name, so
                            // exporting a report again overwrites the earlier download.
                            await responseStream.CopyToAsync(fileStream);
                        }

                        // The full local path is shown so the user can find the file.
                        loadingscreen.IsSplashScreenShown = false;
                        MessageBox.Show("Report has been downloaded successfully. \nPath:" + localFilePath, "Report Downloaded Successfully", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        // On a non-success status only the HTTP reason phrase is shown and no file
                        // is created.
                        MessageBox.Show("Error exporting the report: " + responseMessage.ReasonPhrase);
                        loadingscreen.IsSplashScreenShown = false;
                    }
                }
                // Also reached when the token check fails, in which case the splash closes without
                // any message.
                loadingscreen.IsSplashScreenShown = false;

            }
            catch (Exception ex)
            {
                // The message box shows ex.ToString(), which includes the exception type and stack
                // trace, not just the message.
                logger.LogError(ex, "btn_download_Click");
                MessageBox.Show("Error : " + ex.ToString());
                loadingscreen.IsSplashScreenShown = false;
                return;
            }
        }
        /// <summary>
        /// This method will be used to load the active window to full screen on any devices
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            /// <summary>
            /// This method will be used to load the active window to full screen on any devices
            /// </summary>
            int specWidth = (int)SystemParameters.PrimaryScreenWidth;
            // SystemParameters reports the primary screen in device-independent units, and the int
            // casts drop any fraction. Width and height are scaled separately, so a screen that is
            // not 16:9 stretches the layout; 1280x1024 gives about 0.667 across and 0.948 down.
            int specHeight = (int)SystemParameters.PrimaryScreenHeight;
            // The window is designed at 1920x1080 and its content is scaled to the primary screen
            // (a Window itself takes no transform). For example, 1366x768 gives scale factors of
            // about 0.711 and 0.711.
            ((FrameworkElement)this.Content).LayoutTransform = new ScaleTransform(specWidth / 1920.0, specHeight / 1080.0);

        }
        /// <summary>
        /// Opens the workspace sharing dialog by loading the selected workspace's users. The
        /// collection is cleared here and again inside GetWorkspaceUsers, so a failed token check
        /// still leaves an empty list.
        /// </summary>
        private async void btn_share_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Workspaceuser.Clear();
                accessToken = CheckAndRefreshAccessToken(accessToken);
                if (!string.IsNullOrEmpty(accessToken))
                {
                    // Because GetWorkspaceUsers opens its dialog with ShowDialog, this await
                    // normally completes only after the user closes that dialog.
                    await GetWorkspaceUsers(accessToken);

                    return;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged only; the user sees no message from this handler.
                logger.LogError(ex, "btn_share_Click");
                loadingscreen.IsSplashScreenShown = false;
            }
        }
        /// <summary>
        /// Loads the users of selectedWorkspaceID from the groups users endpoint into the shared
        /// Workspaceuser collection and shows them in a Shareworkspace dialog. For a null or empty
        /// workspace id no request is made and a default-workspace message is shown instead.
        /// </summary>
        public async Task GetWorkspaceUsers(string accessToken)
        {
            try
            {

                Workspaceuser.Clear();
                // An empty id stands for the default workspace, which has no group users endpoint
                // to call, so control skips to the message at the end.
                if (selectedWorkspaceID != null && selectedWorkspaceID != "")
                {
                    loadingscreen.IsSplashScreenShown = true;
                    var apiUrl = "https://api.powerbi.com/v1.0/myorg/groups/" + selectedWorkspaceID + "/users";
                    var httpClient = new HttpClient
                    {
                        DefaultRequestHeaders = { { "Authorization", $"Bearer {accessToken}" } },
                    };
                    var response = await httpClient.GetAsync(apiUrl);
                    if (response.IsSuccessStatusCode)
                    {
                        // The reply is expected to hold a value array. If that key is missing, the
                        // cast yields null, the foreach throws, and the catch logs the error and
                        // hides the splash.
                        var jsonObject = JObject.Parse(await response.Content.ReadAsStringAsync());
                        var value = (JArray)jsonObject["value"];
                        foreach (JObject item in value)
                        {
                            // The explicit string conversions return null for absent properties,
                            // so a user without an email address is still added with a null
                            // EmailID.
                            string DisplayName = (string)item["displayName"];
                            string Email = (string)item["emailAddress"];
                            string GroupAccess = (string)item["groupUserAccessRight"];
                            string PrincipalType = (string)item["principalType"];
                            var workspaceUser = new Workspaceusers
                            {
                                Name = DisplayName,
                                EmailID = Email,
                                UserAccess = GroupAccess,
                                PrincipalType = PrincipalType,
                                Index = 1   //to select the Index in combobox
                            };
                            Workspaceuser.Add(workspaceUser);

                        }
                        loadingscreen.IsSplashScreenShown = false;
                        // shareWorkspaceInstance is set only in this branch and reset by
                        // ShareWorkspaceClosed, and ShowDialog blocks until the dialog closes. The
                        // else branch is therefore reached only when this method runs again while
                        // the dialog is still open.
                        if (shareWorkspaceInstance == null)
                        {
                            shareWorkspaceInstance = new Shareworkspace();
                            shareWorkspaceInstance.Owner = this;
                            // The Closed handler is attached before ShowDialog so the field is
                            // reset however the dialog is closed.
                            shareWorkspaceInstance.Closed += ShareWorkspaceClosed;
                            // The grid is bound to the same collection instance, so later Clear
                            // and Add calls on Workspaceuser change what the open grid shows.
                            shareWorkspaceInstance.dxg_Workspaceusers.ItemsSource = Workspaceuser;
                            shareWorkspaceInstance.ShowDialog();
                            return;
                        }
                        else
                        {
                            shareWorkspaceInstance.dxg_Workspaceusers.ItemsSource = Workspaceuser;
                            // RefreshData makes the already open grid re-read the collection after
                            // it was cleared and refilled above.
                            shareWorkspaceInstance.dxg_Workspaceusers.RefreshData();
                        }
                        return;

                    }
                    else
                    {
                        // Only the status code is shown; the reply body is not read.
                        MessageBox.Show("Failed to fetch \nStatus code: " + response.StatusCode.ToString());
                        loadingscreen.IsSplashScreenShown = false;
                        return;
                    }
                }
                // Reached only when the workspace id is null or empty, since every path through
                // the request branch returns.
                MessageBox.Show("This is Default Workspace");
                loadingscreen.IsSplashScreenShown = false;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "GetWorkspaceUsers");
                loadingscreen.IsSplashScreenShown = false;
            }
        }
        /// <summary>
        /// Handles the dialog's Closed event and drops the reference, so the next GetWorkspaceUsers
        /// call builds a new dialog instead of refreshing a closed one.
        /// </summary>
        private void ShareWorkspaceClosed(object sender, EventArgs e)
        {
            if (shareWorkspaceInstance != null)
            {
                shareWorkspaceInstance.Close();
                shareWorkspaceInstance = null;
            }
        }
        /// <summary>
        /// Grants a user access to the dataset selected in dxg_datasetDetails through the dataset
        /// users endpoint. On success it mails the recipient, records the grant in the client's
        /// AlertDetails.json, and mails a confirmation to the logged-in user. With no selected row,
        /// or an empty token, nothing happens.
        /// </summary>
        private async void btn_sharedataset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                accessToken = CheckAndRefreshAccessToken(accessToken);
                if (!string.IsNullOrEmpty(accessToken))
                {
                    var selecteditem = dxg_datasetDetails.SelectedItem as Datasethistory;
                    if (selecteditem != null)
                    {
                        var datasetID = selecteditem.DatasetId;
                        var datasetName = selecteditem.DatasetName;
                        // Handle the selected item as needed
                        var ShareInstance = new ShareDataset();
                        // The ShareDataset dialog collects the email, principal type and access
                        // right, which are read from its properties after ShowDialog returns.
                        ShareInstance.ShowDialog();
                        // isDialogCancelled set by the dialog means the user cancelled, so nothing is
                        // shared.
                        if (ShareInstance.isDialogCancelled)
                        {
                            return;
                        }
                        if (ShareInstance != null)
                        {
                            string UserEmail = ShareInstance.EmailID;
                            string Principaltype = ShareInstance.Principal_type;
                            string UserAccess = ShareInstance.UserAccess;
                            // The request body carries the three dialog values as the identifier,
                            // principalType and datasetUserAccessRight fields of the dataset users
                            // request.
                            string jsonPayload = $@"{{ ""identifier"": ""{UserEmail}"", ""principalType"": ""{Principaltype}"", ""datasetUserAccessRight"": ""{UserAccess}"" }}";
                            // The method stops only when all three values are empty; if just some
                            // are empty the request is still sent, and the API's error message is
                            // shown.
                            if (string.IsNullOrEmpty(UserEmail) && string.IsNullOrEmpty(Principaltype) && string.IsNullOrEmpty(UserAccess))
                            {
                                return;
                            }
                            var GetHeader = "Dataset";
                            using (var client = new HttpClient())
                            {
                                var url = $"https://api.powerbi.com/v1.0/myorg/datasets/{datasetID}/users";
                                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                                HttpContent content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

                                // POST adds the access entry to the dataset; the reply decides
                                // between the mail-and-record path and the error message below.
                                HttpResponseMessage response = await client.PostAsync(url, content);
                                if (response.IsSuccessStatusCode)
                                {
                                    // emailBodyContentBuilder is a static builder shared with
                                    // SendAlert, which reads it into the mail body and clears it
                                    // when it finishes.
                                    emailBodyContentBuilder.AppendLine("You have been granted " + UserAccess + " access to Dataset " + datasetName + " by " + LoginMain.usersDetails.EmailId);
                                    emailBody.Body = emailBodyContentBuilder.ToString();

                                    // The first mail goes to the user who was granted access, with
                                    // Dataset as both heading and subject.
                                    SendAlert(UserEmail, GetHeader); // Send the alert email
                                    buttonClicked = "btn_sharedataset_Click";
                                    // buttonClicked was set on the line above, so storeAlertName
                                    // is always AdocAlert here.
                                    string storeAlertName = buttonClicked == "btn_sharedataset_Click" ? "AdocAlert" : "ScheduleAlert";
                                    // A single anonymous record describes the grant. EmailSendTime
                                    // is local time formatted as day-month-year with a 24-hour
                                    // clock, and AlertCategory becomes Dataset Sharing alert.
                                    List<object> ItemsForJSON = new List<object>
                                    {
                                        new { DatasetID = datasetID, DatasetName = datasetName, PrincipalType = Principaltype, AccessUserEmail = UserEmail, UserAccess = UserAccess,AlertCategory=GetHeader+" Sharing alert",EmailSendTime=DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"),AlertType=storeAlertName}
                                    };
                                    // Each client gets its own folder under rootFolderPath, named
                                    // by GetClientName, holding one AlertDetails.json.
                                    var ClientFolderName = GetClientName();
                                    string ClientWiseFolder = Path.Combine(AlertsNotifications.rootFolderPath, ClientFolderName);
                                    if (!Directory.Exists(ClientWiseFolder))
                                    {
                                        Directory.CreateDirectory(ClientWiseFolder);
                                    }
                                    // The JSON file holds a Client name, a DatasetOwner and a
                                    // DatasetSharingAlert array that grows by one entry per
                                    // successful share.
                                    var filePath = Path.Combine(ClientWiseFolder, "AlertDetails.json");
                                    // Check if the JSON file exists
                                    if (File.Exists(filePath))
                                    {
                                        // Read the existing JSON data from the file
                                        var existingData = JObject.Parse(File.ReadAllText(filePath));

                                        // Check if the "DatasetSharingAlert" array key exists
                                        if (existingData.ContainsKey("DatasetSharingAlert"))
                                        {
                                            // Append the new item to the existing "DatasetSharingAlert" array
                                            var existingItems = (JArray)existingData["DatasetSharingAlert"];
                                            // ItemsForJSON holds exactly one record, so index 0 is
                                            // the new grant; JObject.FromObject keeps the
                                            // anonymous object's property names as JSON keys.
                                            existingItems.Add(JObject.FromObject(ItemsForJSON[0]));
                                        }
                                        else
                                        {
                                            // Create a new "DatasetSharingAlert" array with the item
                                            var newItems = new JArray();
                                            newItems.Add(JObject.FromObject(ItemsForJSON[0]));
                                            // The whole parsed object is written back, so any
                                            // other keys already in the file, such as Client or
                                            // other alert arrays, are kept.
                                            existingData["DatasetSharingAlert"] = newItems;
                                        }

                                        // Write the updated JSON data back to the file
                                        string updatedJson = JsonConvert.SerializeObject(existingData, Formatting.Indented);
                                        // The file is rewritten in full with indented formatting
                                        // rather than appended to.
                                        File.WriteAllText(filePath, updatedJson);
                                    }
                                    else
                                    {
                                        // Create a new JSON object with the array item
                                        var jsonTemplate = new { Client = GetClientName(), DatasetOwner = LoginMain.usersDetails.EmailId, DatasetSharingAlert = ItemsForJSON };

                                        // Serialize the template object to JSON format
                                        string newJson = JsonConvert.SerializeObject(jsonTemplate, Formatting.Indented);

                                        // Write the new JSON data to the file
                                        File.WriteAllText(filePath, newJson);
                                    }
                                    ClearAll();
                                    emailBodyContentBuilder.AppendLine("You have shared Dataset " + datasetName + " with user " + UserEmail + " and \nUser access type " + UserAccess + ".");
                                    // UserEmail is reused to address the confirmation copy to the
                                    // logged-in user instead of the recipient.
                                    UserEmail = LoginMain.usersDetails.EmailId;
                                    emailBody.Body = emailBodyContentBuilder.ToString();
                                    SendAlert(UserEmail, GetHeader);

                                    ClearAll();
                                    // SendAlert is async void, so each call returns at its first
                                    // pending await; this message can appear before the mails have
                                    // finished sending.
                                    MessageBox.Show("Mails have been sent. Please check your inbox for more information.", "Email Sent", MessageBoxButton.OK, MessageBoxImage.Information);
                                    loadingscreen.IsSplashScreenShown = false;
                                    return;
                                }
                                else
                                {
                                    // The error reply is expected to carry error.message. If it
                                    // does not, the lookup throws and the catch logs the failure.
                                    var responseBody = JObject.Parse(await response.Content.ReadAsStringAsync());
                                    var errorResponse = responseBody["error"]["message"];

                                    MessageBox.Show("Error sharing Dataset : " + errorResponse);
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged only; the user sees no message from this handler.
                logger.LogError(ex, "btn_sharedataset_Click");
                loadingscreen.IsSplashScreenShown = false;
            }
        }
        /// <summary>
        /// Shared by the btn_SchRefresh and btn_SchRefresh_SchDatasets buttons, told apart by the
        /// sender's Name. It loads the dataset's current refresh schedule into class fields, sets
        /// up a ScheduleRefreshPopup according to whether the logged-in user is the dataset owner,
        /// shows it modally, and then refreshes both grids. The finally block resets the cursor and
        /// splash on every path.
        /// </summary>
        private async void btn_SchRefresh_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            loadingscreen.IsSplashScreenShown = true;
            bool takeover = false;
            try
            {
                // The sender is cast to Button; any other sender throws InvalidCastException,
                // which the catch logs.
                SchButtonName = ((Button)sender).Name;
                List<Datasethistory> newDataList = new List<Datasethistory>();
                // selectedItem and selecteditem in the branch below read the same grid row; the
                // null check is made on the second, and the field values are taken from the first.
                var selectedItem = dxg_datasetDetails.SelectedItem as Datasethistory;



                // From the dataset grid, the id, name and owner of the row are copied into class
                // fields, and the row's position in datasethistories is stored in
                // ScheduledSelectedIndex; IndexOf gives -1 if the row is not in that list.
                if (SchButtonName == "btn_SchRefresh")
                {

                    var selecteditem = dxg_datasetDetails.SelectedItem as Datasethistory;
                    if (selecteditem != null)
                    {
                        datasetID = selectedItem.DatasetId;
                        datasetName = selectedItem.DatasetName;
                        datasetowner = selectedItem.DatasetOwner;
                        ScheduledSelectedIndex = datasethistories.IndexOf(selecteditem);
                        var tempData = new Datasethistory
                        {
                            DatasetId = selectedItem.DatasetId,
                            DatasetName = selectedItem.DatasetName,
                            DatasetOwner = selectedItem.DatasetOwner
                        };
                        newDataList.Add(tempData);

                        // Check for takeover
                        if (datasetowner == LoginMain.usersDetails.EmailId)
                        {
                            takeover = true;
                            dxg_datasetDetails.RefreshData();
                        }
                        else
                        {
                            takeover = false;
                        }

                    }
                }
                else if (SchButtonName == "btn_SchRefresh_SchDatasets")
                {
                    // From the scheduled list, the same fields are filled from a ScheduledDatasets
                    // row, and the index is taken from sharedData.SchList instead.
                    var selecteditem = dxg_ScheduleList.SelectedItem as ScheduledDatasets;
                    if (selecteditem != null)
                    {
                        datasetID = selecteditem.DatasetID;
                        datasetName = selecteditem.DatasetName;
                        ScheduledSelectedIndex = sharedData.SchList.IndexOf(selecteditem);
                        datasetowner = selecteditem.DatasetOwner;
                        if (datasetowner == LoginMain.usersDetails.EmailId)
                        {
                            takeover = true;
                            dxg_ScheduleList.RefreshData();
                        }
                        else
                        {
                            takeover = false;
                        }
                    }
                }
                // If the button name matches neither case, no schedule is fetched and the popup
                // below is still shown with takeover false and whatever the dataset fields held
                // before.
                string checkURL = null;

                accessToken = CheckAndRefreshAccessToken(accessToken);
                if (!string.IsNullOrEmpty(accessToken))
                {
                    if (SchButtonName == "btn_SchRefresh" || SchButtonName == "btn_SchRefresh_SchDatasets")
                    {
                        // A successful GET copies enabled, days, times and localTimeZoneId into
                        // class fields for the popup. A failed reply is ignored, leaving the
                        // values from the previous call.
                        checkURL = $"https://api.powerbi.com/v1.0/myorg/datasets/{datasetID}/refreshSchedule";
                        var httpClient = new HttpClient
                        {
                            DefaultRequestHeaders = { { "Authorization", $"Bearer {accessToken}" } }
                        };
                        var response = await httpClient.GetAsync(checkURL);
                        if (response.IsSuccessStatusCode)
                        {
                            var responseBody = await response.Content.ReadAsStringAsync();
                            JObject scheduleJson = JObject.Parse(responseBody);
                            // The bool cast throws if enabled is missing or null, and the catch
                            // then logs the error without showing the popup.
                            isScheduleRefreshEnabled = (bool)scheduleJson["enabled"];
                            var days = (JArray)scheduleJson["days"];
                            var times = (JArray)scheduleJson["times"];
                            Selectedlocaltimezone = (string)scheduleJson["localTimeZoneId"];
                            SelectedDays = days.ToObject<string[]>();
                            SelectedTimes = times.ToObject<string[]>();

                        }
                    }
                    var Popupwindow = new ScheduleRefreshPopup();
                    Popupwindow.Owner = this;
                    // When opened from the dataset grid, the popup's Yes button starts disabled.
                    if (SchButtonName == "btn_SchRefresh")
                    {
                        Popupwindow.btnYes.IsEnabled = false;
                    }
                    // Owner from the dataset grid: takeover panel hidden, enable checkbox usable,
                    // recurrence locked. Owner from the scheduled list: checkbox also ticked and
                    // recurrence unlocked. Anyone else: the takeover panel and a message naming
                    // the owner are shown, and both controls stay disabled.
                    if (takeover)
                    {
                        if (SchButtonName == "btn_SchRefresh")
                        {
                            Popupwindow.Takeoverpanel.Visibility = Visibility.Collapsed;
                            Popupwindow.chk_enableSchRefresh.IsEnabled = true;
                            Popupwindow.stack_Recurrence.IsEnabled = false;
                            Popupwindow.previousowner = datasetowner;
                        }
                        else
                        {
                            Popupwindow.Takeoverpanel.Visibility = Visibility.Collapsed;
                            Popupwindow.chk_enableSchRefresh.IsEnabled = true;
                            Popupwindow.chk_enableSchRefresh.IsChecked = true;
                            Popupwindow.stack_Recurrence.IsEnabled = true;
                            Popupwindow.previousowner = datasetowner;
                        }
                    }
                    else
                    {
                        Popupwindow.Takeoverpanel.Visibility = Visibility.Visible;
                        // The popup is made 50 units taller to make room for the takeover panel.
                        Popupwindow.Height = Popupwindow.Height + 50;
                        Popupwindow.chk_enableSchRefresh.IsEnabled = false;
                        Popupwindow.stack_Recurrence.IsEnabled = false;
                        Popupwindow.previousowner = datasetowner;
                        Popupwindow.TakeOver_messageText.Content = "This dataset has been configured by " + datasetowner + " \n Would you like to take over the settings to set schedule refresh ";
                    }
                    // The cursor and splash are reset before ShowDialog so they are not left on
                    // while the modal popup waits for the user.
                    this.Cursor = Cursors.Arrow;
                    loadingscreen.IsSplashScreenShown = false;
                    // Show the popup window and wait for the result
                    Popupwindow.ShowDialog();

                    // Both grids re-read their sources after the popup closes so any changes made
                    // in it show up.
                    dxg_datasetDetails.RefreshData();
                    dxg_ScheduleList.RefreshData();
                    loadingscreen.IsSplashScreenShown = false;

                }

            }
            catch (Exception ex)
            {
                // Errors are logged only; the finally block still clears the cursor and splash.
                logger.LogError(ex, "btn_SchRefresh_Click");
                loadingscreen.IsSplashScreenShown = false;
            }
            finally
            {
                // An empty token or an error must not leave the wait cursor and splash up.
                this.Cursor = Cursors.Arrow;
                loadingscreen.IsSplashScreenShown = false;
            }
        }
        /// <summary>
        /// Sends one HTML mail to userEmail, using GetHeader as the subject and heading and the
        /// text gathered in the static emailBodyContentBuilder as the body. Send failures are
        /// logged; other failures are also shown in a message box. The builder is cleared on every
        /// path.
        /// </summary>
        public static async void SendAlert(string userEmail, string GetHeader)
        {
            try
            {
                // Host, port and credentials come from static fields. With EnableSsl set,
                // SmtpClient upgrades the connection with STARTTLS.
                using (SmtpClient smtpClient = new SmtpClient(smtpHost, smtpPort))
                {
                    smtpClient.EnableSsl = true;
                    smtpClient.Credentials = new NetworkCredential(smtpUsername, smtpPassword);
                    // With a null address, nothing is sent, but the finally block still clears the
                    // builder.
                    if (userEmail != null)
                    {
                        var UsernameOnly = userEmail.Split('@');

                        // StringBuilder.Replace changes the builder itself, so every AppendLine
                        // break becomes an HTML line break. For example, A followed by a newline
                        // and B becomes A<br>B. The greeting uses LoggedInUserFullName even when
                        // the mail goes to another user.
                        var mailbody1 = "Hi " + LoggedInUserFullName + @",<br><br><strong>" + GetHeader + @"</strong><br><br>" + $"{emailBodyContentBuilder.Replace(Environment.NewLine, "<br>")}<br><br>";
                        // The header and the inner HTML go to
                        // App.CommonService.GenerateEmailContentAsync, and its result becomes the
                        // final mail body.
                        var mailbody = await App.CommonService.GenerateEmailContentAsync(GetHeader,mailbody1); //CommonService


                        using (var mailMessage = new MailMessage())
                        {
                            mailMessage.From = new MailAddress(smtpUsername);
                            mailMessage.To.Add(userEmail);
                            mailMessage.Subject = GetHeader;
                            mailMessage.IsBodyHtml = true;
                            mailMessage.Body = mailbody;
                            try
                            {
                                // Send is synchronous. An SMTP failure is caught here and only
                                // logged, so the outer catch and its message box are not reached.
                                smtpClient.Send(mailMessage);
                            }
                            catch (Exception ex)
                            {
                                logger.LogError(ex, "SendAlert Method");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "SendAlert");
                // Failures outside the send, such as an address MailAddress cannot parse, are
                // shown in full to the user.
                MessageBox.Show("Error : " + ex.ToString());
                return;
            }
            finally
            {
                // Clearing in finally means the next alert starts from an empty builder whether or
                // not this one was sent.
                emailBodyContentBuilder.Clear();
            }
        }

        /// <summary>
        /// Lists the gateways visible to the token, replaces gateway.GatewayID with their ids, and
        /// then calls GetGatewayStatus to fill the gateway grid. This order is needed because
        /// GetGatewayStatus reads only that list.
        /// </summary>
        public async Task GetGatewayDetails(string accessToken)
        {
            try
            {
                var gatewayURL = $"https://api.powerbi.com/v1.0/myorg/gateways";
                accessToken = CheckAndRefreshAccessToken(accessToken);
                if (!string.IsNullOrEmpty(accessToken))
                {
                    var httpClient = new HttpClient
                    {
                        DefaultRequestHeaders = { { "Authorization", $"Bearer {accessToken}" } }
                    };
                    var response = await httpClient.GetAsync(gatewayURL);
                    if (response.IsSuccessStatusCode)
                    {
                        var jsonObject = JObject.Parse(await response.Content.ReadAsStringAsync());
                        var value = (JArray)jsonObject["value"];
                        // A new list replaces the previous ids, so repeated calls do not pile up
                        // duplicate ids.
                        gateway.GatewayID = new List<string>();
                        foreach (var item in value)
                        {
                            string id = (string)item["id"];
                            gateway.GatewayID.Add(id);
                        }
                        await GetGatewayStatus(accessToken);
                        return;
                    }
                    else
                    {
                        // The 3-second delay starts only after the message box is dismissed, since
                        // MessageBox.Show blocks.
                        MessageBox.Show("Failed to fetch flow. Status code: " + response.StatusCode.ToString() + "\n Recheck your WorkspaceID");
                        await Task.Delay(TimeSpan.FromSeconds(3));
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged only; GetGatewayStatus is then not called.
                logger.LogError(ex, "GetGatewayDetails");
            }
        }
        /// <summary>
        /// For each distinct id in gateway.GatewayID, fetches that gateway, builds a Gateway row
        /// from its name, first contact, machine and status, and appends it to
        /// sharedData.GatewayList. The list is then bound to dxg_GatewayDetails. With no ids, a
        /// single placeholder row is shown instead.
        /// </summary>
        private async Task GetGatewayStatus(string accessToken)
        {
            try
            {
                string gateID = null;
                // The set skips repeated ids, so a list of A, B, A leads to two requests.
                HashSet<string> processedGatewayIDs = new HashSet<string>();

                // Iterate over each gateway ID and call the GatewayByID API to fetch the gateway status
                if (gateway.GatewayID.Count > 0)
                {
                    for (int i = 0; i < gateway.GatewayID.Count; i++)
                    {
                        gateID = gateway.GatewayID[i];
                        // Check for duplicates and skip if already processed
                        if (!processedGatewayIDs.Contains(gateID))
                        {
                            processedGatewayIDs.Add(gateID);

                            // Perform the API call here using the current gateID
                            var apiUrl = $"https://api.powerbi.com/v1.0/myorg/gateways/{gateID}";
                            // The token is checked again before each gateway, so a long list keeps
                            // using a fresh token; an empty result skips that gateway.
                            accessToken = CheckAndRefreshAccessToken(accessToken);
                            if (!string.IsNullOrEmpty(accessToken))
                            {
                                var httpClient = new HttpClient
                                {
                                    DefaultRequestHeaders = { { "Authorization", $"Bearer {accessToken}" } }
                                };
                                var response = await httpClient.GetAsync(apiUrl);
                                if (response.IsSuccessStatusCode)
                                {
                                    var jsonObject = JObject.Parse(await response.Content.ReadAsStringAsync());
                                    string ID = jsonObject["id"].ToString();
                                    string name;
                                    // A missing name is shown as the literal text Null.
                                    if (jsonObject.TryGetValue("name", out JToken nameToken) && nameToken != null)
                                    {
                                        name = nameToken.ToString();
                                    }
                                    else
                                    {
                                        name = "Null"; // or any default value you prefer
                                    }
                                    // The annotation's text is parsed again as its own JSON object
                                    // before contact and machine are read from it.
                                    var gatewayAnnotationObject = JObject.Parse(jsonObject["gatewayAnnotation"].ToString());
                                    // Only the first contact entry is kept. An empty or missing
                                    // array throws, and the catch then ends the whole loop, so the
                                    // grid is not bound.
                                    var gatewayContactInformation = ((JArray)gatewayAnnotationObject["gatewayContactInformation"])[0].ToString();
                                    var gatewayMachine = gatewayAnnotationObject["gatewayMachine"].ToString();
                                    var GatewayStatus = jsonObject["gatewayStatus"].ToString();

                                    var gatewayDetails = new Gateway
                                    {
                                        GateID = ID,
                                        GatewayName = name,
                                        GatewayContact = gatewayContactInformation,
                                        GatewayMachine = gatewayMachine,
                                        GatewayStatus = GatewayStatus
                                    };
                                    // Rows are appended; this method does not clear
                                    // sharedData.GatewayList first.
                                    sharedData.GatewayList.Add(gatewayDetails);
                                }
                                else
                                {
                                    var responseBody = JObject.Parse(await response.Content.ReadAsStringAsync());
                                    var errorResponse = responseBody["error"]["message"];
                                    // A failed gateway shows the API's error message, and the loop
                                    // moves on to the next id.
                                    MessageBox.Show("Error sharing Dataset : " + errorResponse);
                                }
                            }
                        }
                    }
                    // The grid is bound to the same list instance that later calls append to.
                    dxg_GatewayDetails.ItemsSource = sharedData.GatewayList;
                    return;
                }
                // An empty id list gets one row with every column set to No Gateway (standard
                // mode), so the grid is not left blank.
                var gatewayDetail = new Gateway
                {
                    GateID = "No Gateway (standard mode)",
                    GatewayName = "No Gateway (standard mode)",
                    GatewayContact = "No Gateway (standard mode)",
                    GatewayMachine = "No Gateway (standard mode)",
                    GatewayStatus = "No Gateway (standard mode)"
                };
                sharedData.GatewayList.Add(gatewayDetail);
                dxg_GatewayDetails.ItemsSource = sharedData.GatewayList;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "GetGatewayStatus");
            }
        }
        /// <summary>
        /// Has the signature of a System.Threading.TimerCallback. It reloads the gateway ids,
        /// fetches each gateway, and mails the logged-in user for every gateway whose status is
        /// Offline or NotReachable. Errors are logged only.
        /// </summary>
        private async void TimerCallback(object state)
        {
            try
            {
                var url = $"https://api.powerbi.com/v1.0/myorg/gateways";
                accessToken = CheckAndRefreshAccessToken(accessToken);
                if (!string.IsNullOrEmpty(accessToken))
                {
                    var httpClient = new HttpClient();
                    httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {accessToken}");
                    var response = await httpClient.GetAsync(url);
                    // If the listing fails, gateway.GatewayID keeps its earlier ids and the loop
                    // below checks those.
                    if (response.IsSuccessStatusCode)
                    {
                        var jsonObject = JObject.Parse(await response.Content.ReadAsStringAsync());
                        var value = (JArray)jsonObject["value"];
                        gateway.GatewayID = new List<string>();
                        foreach (var item in value)
                        {
                            string id = (string)item["id"];
                            gateway.GatewayID.Add(id);
                        }
                    }
                    // Unlike GetGatewayStatus, ids are not de-duplicated here, so an id listed
                    // twice is checked and can be mailed about twice.
                    foreach (var gatewayID in gateway.GatewayID)
                    {
                        // API URL
                        var apiUrl = $"https://api.powerbi.com/v1.0/myorg/gateways/{gatewayID}";
                        accessToken = CheckAndRefreshAccessToken(accessToken);
                        // Make the API call
                        if (!string.IsNullOrEmpty(accessToken))
                        {
                            response = await httpClient.GetAsync(apiUrl);

                            // Check if the API call was successful
                            if (response.IsSuccessStatusCode)
                            {
                                var jsonObject = JObject.Parse(await response.Content.ReadAsStringAsync());
                                string ID = jsonObject["id"].ToString();
                                string name;
                                if (jsonObject.TryGetValue("name", out JToken nameToken) && nameToken != null)
                                {
                                    name = nameToken.ToString();
                                }
                                else
                                {
                                    name = "Null"; // or any default value you prefer
                                }
                                var gatewayAnnotationObject = JObject.Parse(jsonObject["gatewayAnnotation"].ToString());
                                var gatewayContactInformation = ((JArray)gatewayAnnotationObject["gatewayContactInformation"])[0].ToString();
                                var gatewayMachine = gatewayAnnotationObject["gatewayMachine"].ToString();
                                var GatewayStatus = jsonObject["gatewayStatus"].ToString();
                                // The status is compared exactly; a gateway with any other status
                                // sends no mail.
                                if (GatewayStatus == "Offline" || GatewayStatus == "NotReachable")
                                {
                                    // ClearAll runs before the body is built from
                                    // emailBodyContentBuilder.
                                    ClearAll();
                                    using (SmtpClient smtpClient = new SmtpClient(smtpHost, smtpPort))
                                    {
                                        smtpClient.EnableSsl = true; // or false based on the server configuration
                                        smtpClient.Credentials = new NetworkCredential(smtpUsername, smtpPassword);
                                        // Send a message when gateway is Offline
                                        var UsernameOnly = LoginMain.usersDetails.EmailId.Split('@');

                                        // The body joins the builder text, with newlines turned
                                        // into line breaks, to a highlighted notice naming the
                                        // gateway and asking the user to check that the gateway
                                        // machine is running.
                                        var mailbody1 = "Hi " + UsernameOnly[0] + @",<br><br><strong>" + "Technical Information:" + @"</strong><br><br>" + $"{emailBodyContentBuilder.Replace(Environment.NewLine, "<br>")}" + @"<br><br><strong><span style=""background-color: yellow;"">Your " + name + @" Gateway is offline or could not be reached.</span></strong><br><br><br><br>Kindly ensure that your Gateway computer is on and you are logged on to it to perform further actions.<br><br><br>";
                                        var mailbody = await App.CommonService.GenerateEmailContentAsync("Gateway Status Alert", mailbody1); //CommonService

                                        using (var mailMessage = new MailMessage())
                                        {
                                            mailMessage.From = new MailAddress(smtpUsername);
                                            // The mail always goes to the logged-in user, never to
                                            // the gateway contact.
                                            mailMessage.To.Add(LoginMain.usersDetails.EmailId);
                                            mailMessage.Subject = "Gateway Status Alert";
                                            mailMessage.IsBodyHtml = true;
                                            mailMessage.Body = mailbody;


                                            try
                                            {
                                                // A failed send is logged, and the loop goes on to
                                                // the next gateway.
                                                smtpClient.Send(mailMessage);
                                            }
                                            catch (Exception ex)
                                            {
                                                logger.LogError(ex, "TimerCallback");
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                    Dispatcher.Invoke(() =>
                    {
                    });
                }
            }
            catch(Exception ex)
            {
                // Errors are logged only, which also ends the pass over the remaining gateways.
                logger.LogError(ex, "TimerCallback");
            }
        }

        /// <summary>
        /// Opens the SetTrigger dialog modally, owned by this window; errors are logged only.
        /// </summary>
        private void btn_SetTrigger_Click(object sender, RoutedEventArgs e)
        {
            try

            {
                var gatewayData = new SetTrigger();
                gatewayData.Owner = this;
                gatewayData.ShowDialog();
                return;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "btn_SetTrigger_Click");
            }
        }

    }
}
