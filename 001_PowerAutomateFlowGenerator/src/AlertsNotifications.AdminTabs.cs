/*
 * Fills three admin-only grids with unused Power BI artifacts, dashboard subscriptions and report
 * subscriptions, and also handles the settings popup and the upload of a .SemanticModel folder.
 * Each grid loader refreshes the shared accessToken, asks the Power BI admin API for a list of
 * workspaces, dashboards or reports, then sends one request per item and flattens the results into
 * a list field bound to a DevExpress grid. A successful load is written to a JSON file in a
 * per-client folder under rootFolderPath. A throttled response that carries Retry-After shows that
 * file's contents instead. When the dashboard loader is not throttled, it calls the report loader
 * at its end, so one tab load fills both subscription grids.
 */
using DevExpress.Xpf.Grid;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PowerAutomateFlowGenerator.Helpers;
using PowerAutomateFlowGenerator.Models;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Application = System.Windows.Application;
using Window = System.Windows.Window;

namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Interaction logic for AlertsNotifications.xaml
    /// </summary>
    public partial class AlertsNotifications : Window
    {
        /// <summary>
        /// Builds the unused-artifact grid. It walks every workspace the admin API returns, asks
        /// for each workspace's unused artifacts, and keeps only the artifacts whose id is a key in
        /// AllDatasetsList_Admin. It then saves the result as the cache that
        /// LoadUnUsedDataDetailsFromJson reads.
        /// </summary>
        private async void tab_UnUsedDetails_Admin_Loaded(object sender, RoutedEventArgs e)
        {
            // Non-admins get nothing: the handler returns without touching the grid or calling the
            // API.
            if (MS_login_IsAdmin == true)
            {
                try
                {
                    // The wait cursor and the splash screen stay up until the finally block, which
                    // also covers the early returns below.
                    Cursor = System.Windows.Input.Cursors.Wait;
                    loadingscreen.IsSplashScreenShown = true;

                    // The grid is unbound and all three collections are emptied first, so
                    // reloading the tab rebuilds the rows instead of appending to the last load.
                    dxg_UnUsedData.ItemsSource = null;
                    AllWorkspaces_Admin.Clear();
                    WorkspaceDetails_Admin.Clear();
                    UnUsedDataList.Clear();

                    // An empty token after the refresh skips the whole fetch, and the grid stays
                    // empty.
                    accessToken = CheckAndRefreshAccessToken(accessToken);
                    if (!string.IsNullOrEmpty(accessToken))
                    {
                        // This client is used only for the workspace list; each per-workspace
                        // request below builds its own client with the same bearer header.
                        var httpClient = new HttpClient();
                        httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);

                        // Holds the per-workspace request address, rebuilt on each pass of the
                        // loop.
                        string unUsedDetails = null;

                        // URL to fetch all workspaces; 5000 is the most the service returns at once.
                        var groupsUrl = $"https://api.powerbi.com/v1.0/myorg/admin/groups?$top=5000";

                        // Call the Workspaces/Admin API to get all workspaces
                        var workspacesResponse = await httpClient.GetAsync(groupsUrl);
                        // Success leads into the per-workspace loop. Any other status goes to the
                        // else branch, which either shows the cache or reports the status code.
                        if (workspacesResponse.IsSuccessStatusCode)
                        {
                            var jsonContent = await workspacesResponse.Content.ReadAsStringAsync();
                            var data = JObject.Parse(jsonContent);
                            // The workspace array sits under "value" in the response body.
                            var workspaces = (JArray)data["value"];
                            // An empty workspace list skips the loop, so an empty UnUsedDataList
                            // is bound and then saved over the previous cache.
                            if (workspaces.Count > 0)
                            {
                                var getAllDatasetIDs = new HashSet<string>();

                                // Iterate across each workspace to fetch the artifacts
                                foreach (var workspace in workspaces)
                                {
                                    // These are shared fields, overwritten on every pass, so after
                                    // the loop they hold the last workspace seen.
                                    WorkspaceID_Admin = (string)workspace["id"];
                                    WorkspaceName_Admin = (string)workspace["name"];

                                    // The guard stops Dictionary.Add from throwing when the same
                                    // workspace id appears twice in one response.
                                    if (!WorkspaceDetails_Admin.ContainsKey(WorkspaceID_Admin))
                                    {
                                        WorkspaceDetails_Admin.Add(WorkspaceID_Admin, WorkspaceName_Admin);
                                    }

                                    // Builds the address of the unused-artifacts endpoint for the
                                    // current workspace id.
                                    unUsedDetails = $"https://api.powerbi.com/v1.0/myorg/admin/groups/" + WorkspaceID_Admin + "/unused";
                                    var unusedArtifacts_Response = await new HttpClient
                                    {
                                        DefaultRequestHeaders = { { "Authorization", "Bearer " + accessToken } }
                                    }.GetAsync(unUsedDetails);
                                    // A 429 with Retry-After ends the whole load. The cached list
                                    // replaces any rows gathered for earlier workspaces, and the
                                    // save below is skipped, so the cache keeps its old contents.
                                    if ((int)unusedArtifacts_Response.StatusCode == 429)
                                    {
                                        if (unusedArtifacts_Response.Headers.TryGetValues("Retry-After", out IEnumerable<string> values))
                                        {
                                            List<UnUsedDataDetails_Admin> unUsedData = LoadUnUsedDataDetailsFromJson();

                                            dxg_UnUsedData.ItemsSource = unUsedData;
                                            return;
                                        }
                                    }
                                    else if (unusedArtifacts_Response.IsSuccessStatusCode)
                                    {
                                        // Reads and parses the body only after a success status.
                                        var jsonContent_Unused = await unusedArtifacts_Response.Content.ReadAsStringAsync();
                                        var data_Unused = JObject.Parse(jsonContent_Unused);
                                        // Unused artifacts are listed under
                                        // "unusedArtifactEntities" rather than "value".
                                        var UnUsedArtifacts = (JArray)data_Unused["unusedArtifactEntities"];
                                        // A workspace with no unused artifacts adds no rows and no
                                        // ids.
                                        if (UnUsedArtifacts.Count > 0)
                                        {
                                            foreach (var UnUsedArtifact in UnUsedArtifacts)
                                            {
                                                string ArtifactID_Admin = (string)UnUsedArtifact["artifactId"];
                                                string DisplayName_Admin = (string)UnUsedArtifact["displayName"];
                                                string ArtifactType_Admin = (string)UnUsedArtifact["artifactType"];
                                                string ArtifactSizeInMB_Admin = (string)UnUsedArtifact["artifactSizeInMB"];
                                                // The casts throw if either timestamp is missing or
                                                // not a date; the catch below then ends the load
                                                // with nothing bound or saved.
                                                DateTime createdDateTime = (DateTime)UnUsedArtifact["createdDateTime"];
                                                DateTime lastAccessedDateTime = (DateTime)UnUsedArtifact["lastAccessedDateTime"];
                                                // Formatting to yyyy-MM-dd and parsing back with
                                                // ParseExact drops the time of day. For example, a
                                                // timestamp at 13:45 becomes the same day at 00:00,
                                                // and that midnight value is what the row stores.
                                                string formatted_createdDateTime = createdDateTime.ToString("yyyy-MM-dd");
                                                string formatted_lastAccessedDateTime = lastAccessedDateTime.ToString("yyyy-MM-dd");
                                                DateTime createdDateTimeFormat = DateTime.ParseExact(formatted_createdDateTime, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                                                DateTime lastAccessedDateTimeFormat = DateTime.ParseExact(formatted_lastAccessedDateTime, "yyyy-MM-dd", CultureInfo.InvariantCulture);

                                                // Copies the shared field so each row keeps the name
                                                // of the workspace it came from.
                                                var WorkspaceName = WorkspaceName_Admin;

                                                // Only artifacts known in AllDatasetsList_Admin get
                                                // a row, and the dictionary's value becomes
                                                // DatasetOwner. Other artifacts are dropped from the
                                                // grid, which also keeps the owner column from ever
                                                // being empty.
                                                if (AllDatasetsList_Admin.TryGetValue(ArtifactID_Admin, out string datasetOwnerList))
                                                {
                                                    // Each row combines the artifact's fields, the two
                                                    // truncated dates, the workspace name and the owner
                                                    // looked up above.
                                                    UnUsedDataList.Add(new UnUsedDataDetails_Admin { ArtifactID_Admin = ArtifactID_Admin, DisplayName_Admin = DisplayName_Admin, ArtifactSizeInMB_Admin = ArtifactSizeInMB_Admin, ArtifactType_Admin = ArtifactType_Admin, createdDateTime_Admin = createdDateTimeFormat, lastAccessedDateTime_Admin = lastAccessedDateTimeFormat, WorkspaceName = WorkspaceName, DatasetOwner = datasetOwnerList });

                                                }

                                                // Every unused artifact id is recorded here,
                                                // including those that got no row above.
                                                AllWorkspaces_Admin.Add(ArtifactID_Admin);

                                            }

                                        }
                                    }
                                }
                            }

                            // Binds the list itself, so later changes to UnUsedDataList reach the
                            // grid only when it is bound again.
                            dxg_UnUsedData.ItemsSource = UnUsedDataList;

                            // The splash screen and cursor are reset here, and again in finally.
                            loadingscreen.IsSplashScreenShown = false;
                            Cursor = Cursors.Arrow;
                        }
                        else
                        {
                            // A refused workspace list that carries Retry-After is treated like
                            // throttling: the cached rows are shown and nothing is saved.
                            if (workspacesResponse.Headers.TryGetValues("Retry-After", out IEnumerable<string> values))
                            {
                                // If the cache file is missing or unreadable, the loader returns
                                // an empty list, so the grid shows no rows.
                                List<UnUsedDataDetails_Admin> unUsedData = LoadUnUsedDataDetailsFromJson();

                                dxg_UnUsedData.ItemsSource = unUsedData;
                                return;
                            }

                            // Any other failure only reports the status code and leaves the grid
                            // unbound.
                            MessageBox.Show("Failed to fetch UnUsed Details. Status code: " + workspacesResponse.StatusCode.ToString());
                            // The last saved cache is kept, as on the Retry-After path.
                            return;
                        }

                        // Call the method to save data
                        SaveUnUsedDataDetailsToJson(UnUsedDataList);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged, not shown, so a failed load simply leaves whatever was
                    // bound before the exception.
                    logger.LogError(ex, "tab_UnUsedDetails_Admin_Loaded");
                    loadingscreen.IsSplashScreenShown = false;
                }
                finally
                {
                    // The early returns for a throttled or refused request land here too.
                    loadingscreen.IsSplashScreenShown = false;
                    // Runs on every exit path, including the returns above and the catch.
                    Cursor = Cursors.Arrow;
                }
            }
        }

        // Save Unused Details Data

        public static void SaveUnUsedDataDetailsToJson(List<UnUsedDataDetails_Admin> UnUsedDataList)
        {
            // Writes the list as JSON to UnusedDataDetails.json in the client's folder under
            // rootFolderPath, replacing any earlier file, so the cache holds only the latest
            // successful load.
            try
            {
                // System.Text.Json writes each row's public properties;
                // LoadUnUsedDataDetailsFromJson reads them back into the same type.
                string json = System.Text.Json.JsonSerializer.Serialize(UnUsedDataList);

                if (json != null)
                {
                    // GetClientName picks the per-client subfolder, so each client keeps its own
                    // cache file.
                    string clientName = GetClientName();

                    // The folder path is rootFolderPath joined with the client name.
                    string clientFolderPath = System.IO.Path.Combine(rootFolderPath, clientName);

                    // Creates the folder on the first save, because File.CreateText does not
                    // create missing directories.
                    if (!Directory.Exists(clientFolderPath))
                    {
                        Directory.CreateDirectory(clientFolderPath);
                    }

                    // This file name must match the one LoadUnUsedDataDetailsFromJson reads.
                    var filePath = Path.Combine(clientFolderPath, "UnusedDataDetails.json");

                    // An existing file is deleted and then written again from scratch, so no text
                    // from a longer earlier cache is left over.
                    if (System.IO.File.Exists(filePath))
                    {
                        System.IO.File.Delete(filePath);
                        Directory.CreateDirectory(clientFolderPath);
                        using StreamWriter outputFile = File.CreateText(Path.Combine(clientFolderPath, "UnusedDataDetails.json"));
                        // The using declaration disposes the writer at the end of this block,
                        // which flushes the JSON to disk.
                        outputFile.Write(json);
                    }
                    else
                    {
                        using StreamWriter outputFile = File.CreateText(filePath);
                        // First save for this client: the file is created here.
                        outputFile.Write(json);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged. The caller has already bound its grid, so a failed
                // save loses nothing on screen, only the cache.
                logger.LogError(ex, "SaveUnUsedDataDetailsToJson");
            }
        }

        /// <summary>
        /// Reads the cache that SaveUnUsedDataDetailsToJson writes. A missing file or any read or
        /// parse error yields an empty list, so callers can bind the result without checking for
        /// failure.
        /// </summary>
        public static List<UnUsedDataDetails_Admin> LoadUnUsedDataDetailsFromJson()
        {
            try
            {
                // Uses the same client folder as the save, so both methods resolve to the same
                // file.
                var clientName = GetClientName();

                var clientFolderPath = Path.Combine(rootFolderPath, clientName);

                // This is the file to read; it is not deleted here, despite the variable name.
                var fileToDelete = Path.Combine(clientFolderPath, "UnusedDataDetails.json");

                // Check if file exists and then read it
                if (System.IO.File.Exists(fileToDelete))
                {
                    // Reads the whole file in one call; the files are single JSON arrays.
                    var json = System.IO.File.ReadAllText(fileToDelete);
                    // Deserializes back into the row type that the save serialized.
                    return System.Text.Json.JsonSerializer.Deserialize<List<UnUsedDataDetails_Admin>>(json);
                }
                else
                {
                    // No file yet, for example before the first successful load, so an empty list
                    // is returned.
                    return new List<UnUsedDataDetails_Admin>();
                }

            }
            catch (Exception ex)
            {
                // Corrupt or unreadable JSON is logged and treated as an empty cache.
                logger.LogError(ex, "LoadUnUsedDataDetailsFromJson");
                return new List<UnUsedDataDetails_Admin>();
            }
        }

        /// <summary>
        /// Emails the owner of the selected unused dataset. It composes a body that states how many
        /// whole days have passed since the last access.
        /// </summary>
        private void btn_SendUnUsedDataAlert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The arrow cursor is restored at the end of the try block.
                Cursor = System.Windows.Input.Cursors.Wait;
                // With no row selected, or a selected item of another type, nothing is sent and no
                // message appears.
                if (dxg_UnUsedData.SelectedItem is UnUsedDataDetails_Admin selectedChange)
                {
                    var WorkspaceName = selectedChange.WorkspaceName;
                    var DisplayName = selectedChange.DisplayName_Admin;
                    var ArtifactID = selectedChange.ArtifactID_Admin;
                    // DatasetOwner is the owner string that the unused-data loader copied from
                    // AllDatasetsList_Admin; it is used as the recipient.
                    var emailAddress = selectedChange.DatasetOwner;
                    var emailSubject = "Unused Data Alert";
                    // The elapsed time is measured from now to the stored last-access midnight.
                    TimeSpan timeDifference = DateTime.Now - selectedChange.lastAccessedDateTime_Admin;

                    // Get the days since last use
                    int daysSinceLastUsed = (int)timeDifference.TotalDays;

                    // The builder is a shared field, so it is cleared first to keep an earlier
                    // alert's text out of this one.
                    emailBodyContentBuilder.Clear();
                    emailBodyContentBuilder.AppendLine($"It appears that the {DisplayName}({ArtifactID}) dataset in your {WorkspaceName} has not been utilized for the last {daysSinceLastUsed} days from {selectedChange.lastAccessedDateTime_Admin}. \n Kindly review it.");

                    // The body is placed on the shared emailBody before SendAlert, which receives
                    // only the address and the subject.
                    emailBody.Body = emailBodyContentBuilder.ToString();

                    SendAlert(emailAddress, emailSubject);

                    // Split('@')[0] shows only the text before the first '@', so an address of the
                    // form name@domain is shown as "name".
                    MessageBox.Show("An email has be sent to " + emailAddress.Split('@')[0] + " successfully.");
                }
                Cursor = System.Windows.Input.Cursors.Arrow;
            }
            catch (Exception ex)
            {
                // A failure in building or sending is logged, and no success message is shown.
                logger.LogError(ex, "btn_SendUnUsedDataAlert_Click");
            }
        }

        /// <summary>
        /// Opens the Configuration window as a modal dialog owned by this window; the call blocks
        /// until that dialog is closed.
        /// </summary>
        private void btnHL_configSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Configuration configForm = new Configuration();
                configForm.Owner = this;
                configForm.ShowDialog();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "btnHL_configSettings_Click");
            }
        }

        /// <summary>
        /// Reveals the admin tab, switches to it and closes the settings popup, in that order, so
        /// the popup does not stay over the tab.
        /// </summary>
        private void btnHL_AdminSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                tab_AdminDetails.Visibility = Visibility.Visible;
                tab_AdminDetails.IsSelected = true;
                popup_Settings.IsOpen = false;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "btnHL_AdminSettings_Click");
            }
        }

        /// <summary>
        /// Opens the settings popup, which holds the configuration and admin links handled above.
        /// </summary>
        private void btn_Settings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                popup_Settings.IsOpen = true;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "btn_Settings_Click");
            }
        }

        /// <summary>
        /// Builds the dashboard subscription grid from the admin dashboards list plus one
        /// subscriptions request per dashboard, then saves it as the dashboard cache. Unless the
        /// first response is throttled, it then starts the report subscription load.
        /// </summary>
        private async void tab_Subscriptions_Loaded(object sender, RoutedEventArgs e)
        {
            if (MS_login_IsAdmin == true)
            {
                try
                {
                    // The cursor and splash screen are reset by hand on each exit path, because
                    // this method has no finally block.
                    Cursor = System.Windows.Input.Cursors.Wait;
                    loadingscreen.IsSplashScreenShown = true;

                    // Holds the per-dashboard subscriptions address, rebuilt on each pass.
                    string reportSubscriptionApiUrl = null;

                    dxg_SubscriptionDetails.ItemsSource = null;
                    // Holds the comma-joined recipient list of the current subscription.
                    string Email_Admin = null;
                    // Both collections are cleared so a reload rebuilds them instead of appending.
                    AllDashboardList_Admin.Clear();
                    DashboardSubscriptionList.Clear();

                    // An empty token skips the fetch, and with it the report load at the end of
                    // this method.
                    accessToken = CheckAndRefreshAccessToken(accessToken);
                    if (!string.IsNullOrEmpty(accessToken))
                    {
                        var dashboards_adminUrl = $"https://api.powerbi.com/v1.0/myorg/admin/dashboards";

                        // Call the Admin API to get dashboards
                        var dashboardResponse = await new HttpClient
                        {
                            DefaultRequestHeaders = { { "Authorization", "Bearer " + accessToken } }
                        }.GetAsync(dashboards_adminUrl);

                        // A throttled dashboard list with Retry-After shows the cached
                        // subscriptions and returns. In that case, the report subscriptions are
                        // not loaded.
                        if ((int)dashboardResponse.StatusCode == 429)
                        {
                            if (dashboardResponse.Headers.TryGetValues("Retry-After", out IEnumerable<string> values))
                            {
                                List<DashboardSubscription_Admin> dashSub = LoadDashboardsSubscriptionFromJson();
                                dxg_SubscriptionDetails.ItemsSource = dashSub;
                                Cursor = System.Windows.Input.Cursors.Arrow;
                                loadingscreen.IsSplashScreenShown = false;

                                return;
                            }
                        }
                        else
                        {
                            // The report load at the end runs after either the success or the
                            // failure branch below.
                            if (dashboardResponse.IsSuccessStatusCode)
                            {
                                var jsonContent_dashb = await dashboardResponse.Content.ReadAsStringAsync();
                                var data_Dash = JObject.Parse(jsonContent_dashb);
                                // Dashboards are listed under "value".
                                var dashboards = (JArray)data_Dash["value"];
                                // Subscriptions are listed once each; a dashboard may have several.
                                var listedSubscriptionIds = new HashSet<string>();

                                // One subscriptions request is made per dashboard, one after
                                // another, each awaited before the next.
                                foreach (var dashboard in dashboards)
                                {
                                    var id = (string)dashboard["id"];
                                    var dashboardName = (string)dashboard["displayName"];
                                    // The guard keeps Dictionary.Add from throwing on a repeated
                                    // dashboard id.
                                    if (!AllDashboardList_Admin.ContainsKey(id))
                                    {
                                        AllDashboardList_Admin.Add(id, dashboardName);
                                    }

                                    // Builds the address of the subscriptions endpoint for this
                                    // dashboard id.
                                    reportSubscriptionApiUrl = $"https://api.powerbi.com/v1.0/myorg/admin/dashboards/" + id + "/subscriptions";

                                    // Call the Admin API to get subscriptions
                                    var subscriptionsResponse = await new HttpClient
                                    {
                                        DefaultRequestHeaders = { { "Authorization", "Bearer " + accessToken } }
                                    }.GetAsync(reportSubscriptionApiUrl);

                                    // A dashboard whose subscriptions request fails adds no rows,
                                    // and the loop moves on to the next dashboard.
                                    if (subscriptionsResponse.IsSuccessStatusCode)
                                    {
                                        var subscriptionsJson = await subscriptionsResponse.Content.ReadAsStringAsync();
                                        var subscriptionsData = JObject.Parse(subscriptionsJson);
                                        var subscriptions = (JArray)subscriptionsData["value"];
                                        if (subscriptions.Count > 0)
                                        {
                                            foreach (var subscription in subscriptions)
                                            {
                                                string ArtifactDashID = (string)subscription["artifactId"];
                                                string ArtifactDashName_Admin = (string)subscription["artifactDisplayName"];
                                                // A missing isEnabled, startDate or endDate makes
                                                // these casts throw, which ends the whole load in
                                                // the catch below.
                                                bool IsEnabled = (bool)subscription["isEnabled"];
                                                string Frequency = (string)subscription["frequency"];
                                                DateTime StartDate = (DateTime)subscription["startDate"];
                                                DateTime EndDate = (DateTime)subscription["endDate"];
                                                string formatted_StartDate = StartDate.ToString("yyyy-MM-dd");
                                                string formatted_EndDate = EndDate.ToString("yyyy-MM-dd");
                                                DateTime StartDateFormat = DateTime.ParseExact(formatted_StartDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                                                DateTime EndDateFormat = DateTime.ParseExact(formatted_EndDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);


                                                // The owner's address is read from the nested owner
                                                // object of each subscription.
                                                string OwnerEmail_Admin = (string)subscription["owner"]["emailAddress"];
                                                JArray users = (JArray)subscription["users"];
                                                // A subscription without users lists no recipients.
                                                Email_Admin = null;
                                                // The recipients are comma-joined: two users become
                                                // one string such as "first,second".
                                                if (users.Count > 0)
                                                {
                                                    List<string> emailAddresses = new List<string>();
                                                    foreach (var user in users)
                                                    {
                                                        var emailAddress = (string)user["emailAddress"];
                                                        emailAddresses.Add(emailAddress);
                                                    }
                                                    Email_Admin = string.Join(",", emailAddresses);
                                                }

                                                // Check if this subscription is already listed

                                                if (!listedSubscriptionIds.Add((string)subscription["id"]))
                                                {
                                                    // A subscription id already seen in this load is
                                                    // only logged to the console and does not get a
                                                    // second row.
                                                    Console.WriteLine($"DashboardSubscriptionList already contains subscription: {subscription["id"]}");
                                                }
                                                else
                                                {
                                                    // The row stores the original StartDate and EndDate,
                                                    // with their time of day.
                                                    DashboardSubscriptionList.Add(new DashboardSubscription_Admin { ArtifactID_Admin = ArtifactDashID, ArtifactDashName_Admin = ArtifactDashName_Admin, IsEnabled = IsEnabled, Frequency = Frequency, StartDate = StartDate, EndDate = EndDate, OwnerEmail_Admin = OwnerEmail_Admin, UserEmail_Admin = Email_Admin });
                                                }
                                            }
                                        }
                                    }
                                }
                                // Binds the list, and then writes it as the cache that the 429
                                // path above reads.
                                dxg_SubscriptionDetails.ItemsSource = DashboardSubscriptionList;
                                SaveDashboardSubscriptionDetailsToJson(DashboardSubscriptionList);
                            }
                            else
                            {
                                // After the message, the handler waits three seconds and then goes
                                // on to the report subscriptions.
                                MessageBox.Show("Failed to fetch data for Dashboard Subscriptions. Status code: " + dashboardResponse.StatusCode.ToString());
                                await Task.Delay(TimeSpan.FromSeconds(3));

                            }

                            // These resets are briefly undone, because
                            // GetReportSubscriptionDetails raises the cursor and splash screen
                            // again as soon as it starts.
                            Cursor = System.Windows.Input.Cursors.Arrow;
                            loadingscreen.IsSplashScreenShown = false;
                            // The call is not awaited, since the method is async void; it runs on
                            // and handles its own errors.
                            GetReportSubscriptionDetails();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while loading dashboards resets the UI, reports the message
                    // and skips the report subscription load.
                    logger.LogError(ex, "tab_Subscriptions_Loaded");
                    Cursor = System.Windows.Input.Cursors.Arrow;
                    loadingscreen.IsSplashScreenShown = false;
                    MessageBox.Show("Failed to load Dashboard Subscriptions: " + ex.Message);
                }
            }

        }

        /// <summary>
        /// Builds the report subscription grid in the same way as the dashboard loader, but with
        /// the reports list. It uses the current accessToken as it is, without refreshing it. Being
        /// async void and called without await, it catches its own exceptions and resets the UI in
        /// finally.
        /// </summary>
        public async void GetReportSubscriptionDetails()
        {
            try
            {
                Cursor = System.Windows.Input.Cursors.Wait;
                loadingscreen.IsSplashScreenShown = true;

                // The name lookup and the row list are cleared so a reload starts from nothing.
                AllReportsList_Admin.Clear();

                dxg_ReportSubscriptionDetails.ItemsSource = null;
                ReportSubscriptionList.Clear();
               
                // Holds the per-report subscriptions address.
                string reportSubscriptionApiUrl = null;
                // Holds the comma-joined recipients of the current subscription.
                string Email_Admin = null;



                // Address of the admin endpoint that lists reports.
                var reportsUrl = $"https://api.powerbi.com/v1.0/myorg/admin/reports";

                // Call the Admin API to get reports
                var reports_Response = await new HttpClient
                {
                    DefaultRequestHeaders = { { "Authorization", "Bearer " + accessToken } }
                }.GetAsync(reportsUrl);

                // Throttling shows the cached report list and returns; finally resets the wait
                // cursor and splash screen.
                if ((int)reports_Response.StatusCode == 429)
                {
                    // Throttling with Retry-After binds the cached report subscriptions, and the
                    // save below is skipped.
                    if (reports_Response.Headers.TryGetValues("Retry-After", out IEnumerable<string> values))
                    {
                        List<ReportSubscription> repSub = LoadReportsSubscriptionFromJson();
                        dxg_ReportSubscriptionDetails.ItemsSource = repSub;

                        return;
                    }
                }
                else
                {
                    // Failure shows the status code, and the grid stays unbound.
                    if (reports_Response.IsSuccessStatusCode)
                    {
                        var jsonContent_reports = await reports_Response.Content.ReadAsStringAsync();
                        var data_Reports = JObject.Parse(jsonContent_reports);
                        // Reports are listed under "value".
                        var reports = (JArray)data_Reports["value"];
                        // Subscriptions are listed once each; a report may have several.
                        var listedSubscriptionIds = new HashSet<string>();

                        // Reports are processed one at a time, each subscriptions request awaited
                        // in turn.
                        foreach (var report in reports)
                        {
                            var Report_id_Admin = (string)report["id"];
                            var reportName_Admin = (string)report["name"];
                            // The guard keeps Dictionary.Add from throwing on a repeated report
                            // id.
                            if (!AllReportsList_Admin.ContainsKey(Report_id_Admin))
                            {
                                AllReportsList_Admin.Add(Report_id_Admin, reportName_Admin);
                            }

                            // Builds the address of the subscriptions endpoint for this report id.
                            reportSubscriptionApiUrl = $"https://api.powerbi.com/v1.0/myorg/admin/reports/" + Report_id_Admin + "/subscriptions";

                            // Call the Admin API to get subscriptions
                            var subscriptionsResponse = await new HttpClient
                            {
                                DefaultRequestHeaders = { { "Authorization", "Bearer " + accessToken } }
                            }.GetAsync(reportSubscriptionApiUrl);

                            // A report whose subscriptions request fails is skipped without a
                            // message.
                            if (subscriptionsResponse.IsSuccessStatusCode)
                            {
                                var subscriptionsJson = await subscriptionsResponse.Content.ReadAsStringAsync();
                                var subscriptionsData = JObject.Parse(subscriptionsJson);
                                var subscriptions = (JArray)subscriptionsData["value"];
                                if (subscriptions.Count > 0)
                                {
                                    foreach (var subscription in subscriptions)
                                    {
                                        string ArtifactDashID = (string)subscription["artifactId"];
                                        string ArtifactRepName_Admin = (string)subscription["artifactDisplayName"];
                                        // Missing fields make these casts throw, and the catch
                                        // below reports the failure.
                                        bool IsEnabled = (bool)subscription["isEnabled"];
                                        string Frequency = (string)subscription["frequency"];
                                        DateTime StartDate = (DateTime)subscription["startDate"];
                                        DateTime EndDate = (DateTime)subscription["endDate"];
                                        string formatted_StartDate = StartDate.ToString("yyyy-MM-dd");
                                        string formatted_EndDate = EndDate.ToString("yyyy-MM-dd");
                                        DateTime StartDateFormat = DateTime.ParseExact(formatted_StartDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                                        DateTime EndDateFormat = DateTime.ParseExact(formatted_EndDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);

                                        // The owner's address is read from the nested owner
                                        // object.
                                        string OwnerEmail_Admin = (string)subscription["owner"]["emailAddress"];
                                        JArray users = (JArray)subscription["users"];
                                        // A subscription without users lists no recipients.
                                        Email_Admin = null;
                                        // No users leaves Email_Admin null, because it is reset
                                        // before this check for each subscription.
                                        if (users.Count > 0)
                                        {
                                            List<string> emailAddresses = new List<string>();
                                            foreach (var user in users)
                                            {
                                                var emailAddress = (string)user["emailAddress"];
                                                emailAddresses.Add(emailAddress);
                                            }
                                            // Several recipients become one comma-separated
                                            // string.
                                            Email_Admin = string.Join(",", emailAddresses);
                                        }

                                        // Check if this subscription is already listed

                                        if (!listedSubscriptionIds.Add((string)subscription["id"]))
                                        {
                                            // A repeated subscription id is logged to the console
                                            // and skipped.
                                            Console.WriteLine($"ReportSubscriptionList already contains subscription: {subscription["id"]}");
                                        }
                                        else
                                        {
                                            // The row keeps the untruncated start and end dates.
                                            ReportSubscriptionList.Add(new ReportSubscription { ArtifactID_Admin = ArtifactDashID, ArtifactRepName_Admin=ArtifactRepName_Admin, IsEnabled = IsEnabled, Frequency = Frequency, StartDate = StartDate, EndDate = EndDate, OwnerEmail_Admin = OwnerEmail_Admin, UserEmail_Admin = Email_Admin });
                                        }

                                    }
                                }
                            }
                        }
                        // Binds the rows, then replaces the report cache file with them.
                        dxg_ReportSubscriptionDetails.ItemsSource = ReportSubscriptionList;
                        SaveReportSubscriptionDetailsToJson(ReportSubscriptionList);
                    }
                    else
                    {
                        // After the message, it waits three seconds before the cursor is reset.
                        MessageBox.Show("Failed to fetch data for Report Subscriptions. Status code: " + reports_Response.StatusCode.ToString());
                        await Task.Delay(TimeSpan.FromSeconds(3));
                    }
                    // Resets the UI here; the finally block does the same for the throttled return
                    // and for exceptions.
                    Cursor = System.Windows.Input.Cursors.Arrow;
                    loadingscreen.IsSplashScreenShown = false;
                }
            }
            catch (Exception ex)
            {
                // Errors are both logged and shown, with the exception's message.
                logger.LogError(ex, "GetReportSubscriptionDetails");
                MessageBox.Show("Failed to load Report Subscriptions: " + ex.Message);
            }
            finally
            {
                // Runs on every exit, including the early return on throttling.
                Cursor = System.Windows.Input.Cursors.Arrow;
                loadingscreen.IsSplashScreenShown = false;
            }
        }

        /// <summary>
        /// Writes the dashboard subscription cache that LoadDashboardsSubscriptionFromJson reads
        /// back when requests are throttled.
        /// </summary>
        public static void SaveDashboardSubscriptionDetailsToJson(List<DashboardSubscription_Admin> DashboardSubscriptionList)
        {
            // Writes the list to DashboardSubscriptionDetails.json in the client folder, replacing
            // any earlier file; errors are logged and otherwise ignored.
            try
            {
                string json = System.Text.Json.JsonSerializer.Serialize(DashboardSubscriptionList);

                if (json != null)
                {
                    string clientName = GetClientName();

                    string clientFolderPath = System.IO.Path.Combine(rootFolderPath, clientName);

                    // Creates the client folder on first use, because File.CreateText needs it to
                    // exist.
                    if (!Directory.Exists(clientFolderPath))
                    {
                        Directory.CreateDirectory(clientFolderPath);
                    }

                    // The file name must match the one LoadDashboardsSubscriptionFromJson reads.
                    var filePath = Path.Combine(clientFolderPath, "DashboardSubscriptionDetails.json");

                    // An existing cache is deleted and written fresh, so it holds only the latest
                    // load.
                    if (System.IO.File.Exists(filePath))
                    {
                        System.IO.File.Delete(filePath);
                        Directory.CreateDirectory(clientFolderPath);
                        using StreamWriter outputFile = File.CreateText(Path.Combine(clientFolderPath, "DashboardSubscriptionDetails.json"));
                        outputFile.Write(json);
                    }
                    else
                    {
                        using StreamWriter outputFile = File.CreateText(filePath);
                        outputFile.Write(json);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed save leaves the bound grid untouched; only the cache is not updated.
                logger.LogError(ex, "SaveDashboardSubscriptionDetailsToJson");
            }
        }

        /// <summary>
        /// Writes the report subscription rows to ReportSubscriptionDetails.json in the client
        /// folder, replacing any earlier file. This is the cache LoadReportsSubscriptionFromJson
        /// reads when the reports request is throttled.
        /// </summary>
        public static void SaveReportSubscriptionDetailsToJson(List<ReportSubscription> ReportSubscriptionList)
        {
            try
            {
                string json = System.Text.Json.JsonSerializer.Serialize(ReportSubscriptionList);

                if (json != null)
                {
                    string clientName = GetClientName();

                    string clientFolderPath = System.IO.Path.Combine(rootFolderPath, clientName);

                    // Creates the client folder on first use.
                    if (!Directory.Exists(clientFolderPath))
                    {
                        Directory.CreateDirectory(clientFolderPath);
                    }

                    // The file name must match the one the report loader reads.
                    var filePath = Path.Combine(clientFolderPath, "ReportSubscriptionDetails.json");

                    // Deletes and rewrites an existing cache, so only the latest load remains.
                    if (System.IO.File.Exists(filePath))
                    {
                        System.IO.File.Delete(filePath);
                        Directory.CreateDirectory(clientFolderPath);
                        using StreamWriter outputFile = File.CreateText(Path.Combine(clientFolderPath, "ReportSubscriptionDetails.json"));
                        outputFile.Write(json);
                    }
                    else
                    {
                        using StreamWriter outputFile = File.CreateText(filePath);
                        outputFile.Write(json);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the caller carries on.
                logger.LogError(ex, "SaveReportSubscriptionDetailsToJson");
            }
        }

        /// <summary>
        /// Reads the dashboard subscription cache back. A missing file, or any read or parse error,
        /// returns an empty list, so the throttled path always has something to bind.
        /// </summary>
        public static List<DashboardSubscription_Admin> LoadDashboardsSubscriptionFromJson()
        {
            try
            {
                var clientName = GetClientName();

                var clientFolderPath = System.IO.Path.Combine(rootFolderPath, clientName);

                // This file is read, not deleted.
                var fileToDelete = Path.Combine(clientFolderPath, "DashboardSubscriptionDetails.json");

                // Check if file exists and then read it
                if (System.IO.File.Exists(fileToDelete))
                {
                    var json = System.IO.File.ReadAllText(fileToDelete);
                    // Deserializes into the same row type that
                    // SaveDashboardSubscriptionDetailsToJson wrote.
                    return System.Text.Json.JsonSerializer.Deserialize<List<DashboardSubscription_Admin>>(json);
                }
                else
                {
                    // No cache yet, so the grid shows no rows.
                    return new List<DashboardSubscription_Admin>();
                }

            }
            catch (Exception ex)
            {
                // Unreadable JSON is logged and treated as an empty cache.
                logger.LogError(ex, "LoadDashboardsSubscriptionFromJson");
                return new List<DashboardSubscription_Admin>();
            }
        }

        /// <summary>
        /// Reads the report subscription cache back. Like the dashboard loader, it returns an empty
        /// list when the file is missing or cannot be read.
        /// </summary>
        public static List<ReportSubscription> LoadReportsSubscriptionFromJson()
        {
            try
            {
                var clientName = GetClientName();

                var clientFolderPath = System.IO.Path.Combine(rootFolderPath, clientName);

                // This file is read, not deleted.
                var fileToDelete = Path.Combine(clientFolderPath, "ReportSubscriptionDetails.json");

                // Check if file exists and then read it
                if (System.IO.File.Exists(fileToDelete))
                {
                    var json = System.IO.File.ReadAllText(fileToDelete);
                    // Deserializes into the type that SaveReportSubscriptionDetailsToJson wrote.
                    return System.Text.Json.JsonSerializer.Deserialize<List<ReportSubscription>>(json);
                }
                else
                {
                    // No cache yet, so the grid shows no rows.
                    return new List<ReportSubscription>();
                }

            }
            catch (Exception ex)
            {
                // Unreadable JSON is logged and treated as an empty cache.
                logger.LogError(ex, "LoadReportsSubscriptionFromJson");
                return new List<ReportSubscription>();
            }
        }
        /// <summary>
        /// Lets the user pick a folder whose name ends in .SemanticModel, records it, runs
        /// LoadBPAnalyzer and switches the window from the home grid to the analysis tabs.
        /// </summary>
        private void btn_Upload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The finally block restores the cursor on every path, including cancel and the
                // invalid-folder return.
                Cursor = System.Windows.Input.Cursors.Wait;

                // Create the folder browser dialog
                var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
                {
                    Description = "Select a folder with a .SemanticModel name",
                    RootFolder = Environment.SpecialFolder.MyComputer
                };

                // Show the dialog and get the result
                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Get the selected folder path
                    var selectedFolderPath = folderBrowserDialog.SelectedPath;

                    // Check if the selected folder name ends with .SemanticModel
                    if (!Path.GetFileName(selectedFolderPath).EndsWith(".SemanticModel", StringComparison.OrdinalIgnoreCase))
                    {
                        // Only the last path segment is checked, ignoring case, so a folder named
                        // model.semanticmodel is accepted.
                        System.Windows.MessageBox.Show("The selected folder does not have a .SemanticModel extension.", "Invalid Folder", MessageBoxButton.OK, MessageBoxImage.Warning);
                        // Returning here leaves folderPath and the file list as they were.
                        return;
                    }

                    // folderPath is assigned before LoadBPAnalyzer, which takes no arguments.
                    folderPath = selectedFolderPath;
                    LoadBPAnalyzer();

                    // The folder's own name, such as Sales.SemanticModel, becomes the entry shown
                    // in the combo box.
                    string FolderName_New = Path.GetFileName(folderPath);
                    var nameOfFolder = FolderName_New;
                    string nameOfFolderPath = folderPath;

                    FilePath filepath = new FilePath
                    {
                        FileName = nameOfFolder,
                        FolderPath = nameOfFolderPath
                    };
                    // filepathInfo accumulates across uploads, so uploading the same folder twice
                    // adds two entries.
                    filepathInfo.Add(filepath);
                    // ListofFiles is rebuilt from every recorded entry, not only the new one.
                    ListofFiles.Clear();

                    foreach (FilePath eachFilePathData in filepathInfo)
                    {
                        ListofFiles.Add(Path.GetFileName(eachFilePathData.FileName));
                    }

                    // Resetting ItemsSource to null before assigning the list again makes the
                    // combo box rebind to its rebuilt contents, because WPF does not react when
                    // the same list object is assigned again.
                    cmb_BPAFilesList.ItemsSource = null;
                    // The selection is set to the new folder's name before the list is bound.
                    cmb_BPAFilesList.SelectedItem = Path.GetFileName(filepath.FileName);
                    cmb_BPAFilesList.ItemsSource = ListofFiles;

                    // The seven analysis tabs are hidden until a model folder has been loaded.
                    OverviewTabItem.Visibility = Visibility.Visible;
                    PerformanceTabItem.Visibility = Visibility.Visible;
                    FormattingTabItem.Visibility = Visibility.Visible;
                    maintenanceTabItem.Visibility = Visibility.Visible;
                    DAXExpressionsTabItem.Visibility = Visibility.Visible;
                    ErrorPreventionTabItem.Visibility = Visibility.Visible;
                    NamingConventionsTabItem.Visibility = Visibility.Visible;
                    // The confirmation shows the folder name, not the full path.
                    MessageBoxHelper.ShowMessageInformation($"{nameOfFolder} folder uploaded successfully.", "Information");

                    // The home grid and the data grid are hidden, and the details tab and rule
                    // panels are shown in their place.
                    grd_Home.Visibility = Visibility.Collapsed;
                    tab_Details.Visibility = Visibility.Visible;

                    DropDown_StackPanel.Visibility = Visibility.Visible;
                    Rules_Panel.Visibility = Visibility.Visible;
                    grd_MSData.Visibility = Visibility.Collapsed;
                }
                // Reached after either a completed upload or a cancelled dialog; finally still
                // runs.
                return;
            }
            catch (Exception ex)
            {
                // Errors from the dialog or the analyzer are logged without a message to the user.
                logger.LogError(ex, "btn_Upload_Click");
            }
            finally
            {
                // Restores the normal cursor however the handler ends.
                Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }
    }
}
