/*
 * Reads workspaces, reports, datasets, refresh schedules and refresh history from the Power BI
 * REST API and binds them to DevExpress grids and a workspace combo box, and also decodes the
 * signed-in user's token claims and saves them to disk. GetDatasets splits each dataset by its
 * refreshSchedule enabled flag, then awaits LoadData, which reads the unscheduled list it built;
 * GetScheduleList reads the scheduled list, so it depends on GetDatasets having run first. Each
 * network method first passes its token through CheckAndRefreshAccessToken, which reads the JWT
 * expiry and, when it has passed, fetches a new token synchronously with the stored refresh token.
 * GetClientEmailFromAccessToken fills specificClaims, which BindInitials, GetClientName and
 * SaveUserLoginDetails read by position. Methods with try blocks log exceptions through logger and
 * don't rethrow them.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Newtonsoft.Json.Linq;
using PowerAutomateFlowGenerator.Models;
using PowerAutomateFlowGenerator.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace PowerAutomateFlowGenerator
{   
    public partial class AlertsNotifications : Window
    {
        //Retrieve all schdeduled refreshes datasets
        public async Task GetScheduleList(string accessToken)
        {
            try
            {
                // The splash screen shows while every scheduled dataset is queried; the finally
                // block hides it again whether the loop completes or throws.
                loadingscreen.IsSplashScreenShown = true;
                // The possibly refreshed token replaces the parameter for this call only; an empty
                // result skips the whole load, leaving SchList and the grid as they were.
                accessToken = CheckAndRefreshAccessToken(accessToken);
                if (!string.IsNullOrEmpty(accessToken))
                {
                    // Cleared first so each call rebuilds the list instead of appending to the
                    // rows of a previous call.
                    sharedData.SchList.Clear();
                    // Scheduleddatasetlist is filled by GetDatasets with every dataset whose
                    // schedule was not reported as disabled, so GetDatasets has to run before this
                    // method to give it anything to iterate. Datasets are handled one at a time,
                    // each awaiting its own requests before the next one starts.
                    foreach (var ScheduleddatasetID in Scheduleddatasetlist)
                    {
                        var datasetID = ScheduleddatasetID.Name;
                        string Datasetsurl = ScheduleddatasetID.Dataseturl;
                        string apiUrl = $"https://api.powerbi.com/v1.0/myorg/datasets/{datasetID}/refreshSchedule";

                        // A new client per dataset carries the bearer header built from the
                        // current token.
                        var httpClient = new HttpClient
                        {
                            DefaultRequestHeaders =
                         {
                            { "Authorization", $"Bearer {accessToken}" }
                         }
                        };
                        
                        HttpResponseMessage response = await httpClient.GetAsync(apiUrl);
                        // A dataset whose schedule request fails is skipped without a row or a
                        // message.
                        if (response.IsSuccessStatusCode)
                        {
                            string jsonResponse = await response.Content.ReadAsStringAsync();
                            JObject datasetsResult = JObject.Parse(jsonResponse);
                            // Casting a boolean JSON value to string gives its .NET text, so true
                            // becomes "True" and false becomes "False"; a missing enabled property
                            // gives null.
                            string RefreshEnabled = (string)datasetsResult["enabled"];

                            // Only an explicitly enabled schedule produces a row; null or "False"
                            // is skipped, and a null can reach this point because GetDatasets also
                            // routes datasets with a missing flag into the scheduled list.
                            if (RefreshEnabled == "True")
                            {
                                var DatasetName = ScheduleddatasetID.DisplayName;
                                var datasetId = ScheduleddatasetID.Name;

                                var Days = datasetsResult["days"];
                                // string.Join calls ToString on each JSON token, and string tokens
                                // print without quotes, so a days array of Monday and Friday
                                // becomes "Monday, Friday".
                                var ScheduledDays = string.Join(", ", (JArray)Days);
                                var times = datasetsResult["times"];
                                // Times join the same way, so the two entries 07:00 and 19:00
                                // become "07:00, 19:00".
                                var ScheduledTime = string.Join(", ", (JArray)times);
                                var ScheduledTimeZone = (string)datasetsResult["localTimeZoneId"];
                                var DatasetOwner = ScheduleddatasetID.DatasetOwner;
                                string SchedDataseturl = Datasetsurl;

                                // The history lookup runs only for enabled schedules and is
                                // awaited before the row is built; its RefreshType, RefreshTime,
                                // AvgRefreshTime and Status fill the history columns of the row.
                                var refreshTime = await GetUpdatedDatasethistory(datasetId, DatasetName);
                                var newSched = new ScheduledDatasets
                                {
                                    DatasetName = DatasetName,
                                    DatasetID = datasetId,
                                    ScheduledDays = ScheduledDays,
                                    ScheduledTime = ScheduledTime,
                                    ScheduledTimeZone = ScheduledTimeZone,
                                    DatasetOwner = DatasetOwner,
                                    RefreshType = refreshTime.RefreshType,
                                    RefreshTime = refreshTime.RefreshTime,
                                    AvgRefreshTime = refreshTime.AvgRefreshTime,
                                    Status = refreshTime.Status,
                                    SchedDataseturl = SchedDataseturl
                                };

                                sharedData.SchList.Add(newSched);
                            }
                        }
                    }
                    // Bind data to the grid
                    dxg_ScheduleList.ItemsSource = sharedData.SchList;
                }

            }
            catch (Exception ex)
            {
                // An exception ends the whole loop; rows added before it stay in SchList, and the
                // ItemsSource assignment after the loop is skipped.
                logger.LogError(ex, "GetScheduleList");
            }
            finally { loadingscreen.IsSplashScreenShown = false; }
        }
        //to get the workspacename
        private async Task GetWorkspaceName(string accessToken)
        {
            try
            {
                // Same refresh step as the other loaders; an empty token leaves the combo box and
                // all workspace lists untouched.
                accessToken = CheckAndRefreshAccessToken(accessToken);
                if (!string.IsNullOrEmpty(accessToken))
                {
                    // Only uniqueWorkspaces is cleared here; sharedData.WorkspaceList and
                    // WorkspacesList keep whatever earlier calls added.
                    uniqueWorkspaces.Clear();
                    string url = $"https://api.powerbi.com/v1.0/myorg/groups";
                    using (var client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                        HttpResponseMessage response = await client.GetAsync(url);
                        if (response.IsSuccessStatusCode)
                        {
                            JObject jsonResponse = JObject.Parse(await response.Content.ReadAsStringAsync());
                            // A groups response normally carries its items in value; when that
                            // property is absent, the response is read as one workspace object
                            // instead.
                            JArray workspaces = (JArray)jsonResponse["value"];
                            if (workspaces == null)
                            {
                                string WorkspaceID = (string)jsonResponse["id"];
                                string name = (string)jsonResponse["name"];
                                string workspaceName = name;
                                // In this branch only the label is set; uniqueWorkspaces stays
                                // empty after the Clear above, so the combo box below is bound to
                                // no names.
                                lbl_WorkspaceName.Content = workspaceName;
                            }
                            else
                            {
                                foreach (JObject workspace in workspaces)
                                {
                                    string WorkspaceID = (string)workspace["id"];
                                    string name = (string)workspace["name"];
                                    string workspaceName = name;
                                    var workspacenames = new Workspace
                                    {
                                        WorkspaceID = WorkspaceID,
                                        WorkspaceName = workspaceName
                                    };
                                    // WorkspaceList gets one entry per returned item, while the ID
                                    // check below keeps uniqueWorkspaces and WorkspacesList to one
                                    // entry per workspace ID.
                                    sharedData.WorkspaceList.Add(workspacenames);
                                    
                                    if (!uniqueWorkspaces.ContainsKey(WorkspaceID))
                                    {
                                        uniqueWorkspaces.Add(WorkspaceID, workspaceName);
                                        WorkspacesList.Add(workspaceName);
                                    }

                                }
                                // The personal workspace is added to WorkspaceList with a null ID,
                                // after all returned groups.
                                var currentworkspacenames = new Workspace
                                {
                                    WorkspaceID = null,
                                    WorkspaceName = "MY Workspace"
                                };
                                sharedData.WorkspaceList.Add(currentworkspacenames);

                                // In uniqueWorkspaces the personal workspace uses an empty-string
                                // key, matching the null-or-empty selectedWorkspaceID test that
                                // GetReportDetails and GetDatasets use to pick the endpoints
                                // without a group ID.
                                uniqueWorkspaces.Add("", "My Workspace");
                                WorkspacesList.Add("My Workspace");
                            }
                            #region Workspace sorting
                            // Sort the dictionary by its values (workspace names)
                            uniqueWorkspaces = uniqueWorkspaces = uniqueWorkspaces.OrderBy(x => x.Value)
                                .ToDictionary(x => x.Key, x => x.Value);
                            #endregion
                            // The dictionary was rebuilt in name order just above, so the combo
                            // box lists names sorted by the default string comparer; Sales, My
                            // Workspace and Finance become Finance, My Workspace, Sales.
                            cmbWorkspace.ItemsSource = uniqueWorkspaces.Values;
                            // Index 0 selects the first name in sorted order, not necessarily the
                            // personal workspace.
                            cmbWorkspace.SelectedIndex = 0;
                        }
                        else
                        {
                            // Only the HTTP status code is shown; the response body is not read.
                            MessageBox.Show($"Error: {response.StatusCode}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "GetWorkspaceName");
            }
        }
        
        //to bind users email and intials in login profile header
        private string BindInitials()
        {
            // Stays empty when fewer than two claim values are stored, so the header then gets no
            // initials.
            string ClientName = string.Empty;
            if (specificClaims.Count > 1)
            {
                // specificClaims is filled in token order by GetClientEmailFromAccessToken, so
                // position 1 is the second matching claim found in the token, not a fixed claim
                // type.
                string[] words = specificClaims[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Takes the upper-cased first letter of each space-separated word, so "sales team"
                // becomes "ST".
                ClientName = string.Join("", words.Select(word => word.Length > 0 ? char.ToUpper(word[0]) : '\0'));
                // The fourth stored claim value, when present, becomes the email on
                // LoginMain.usersDetails as a side effect of building the initials.
                if (specificClaims.Count > 3)
                    LoginMain.usersDetails.EmailId = specificClaims[3];
            }
            return ClientName;
        }
        
        //To Check the token is expired or nots
        private string CheckAndRefreshAccessToken(string accessToken)
        {
            try
            {
                // Expiry is judged only from the token's own exp time; IsAccessTokenExpired
                // returns false for a token it cannot read, so such a token is passed on
                // unchanged.
                if (IsAccessTokenExpired(accessToken))
                {
                    // RefreshAccessToken returns the class-level accessToken member when the
                    // refresh throws, so the caller may get an older token rather than an
                    // exception.
                    accessToken = RefreshAccessToken(refreshToken);
                }
                return accessToken;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "CheckAndRefreshAccessToken");
                // Falls back to the token that was passed in.
                return accessToken;
            }
        }

       //to check if acess token is epired or not
        private bool IsAccessTokenExpired(string accessToken)
        {
            try
            {
                var jwtHandler = new JwtSecurityTokenHandler();
                // ReadJwtToken only decodes the token without checking its signature, so the
                // expiry can be read without any signing keys.
                var token = jwtHandler.ReadJwtToken(accessToken);

                // ValidTo is in UTC, so it is compared with UtcNow; a token with no exp claim
                // gives DateTime.MinValue and counts as expired.
                return token.ValidTo < DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "IsAccessTokenExpired");
                // A malformed, empty or null token counts as not expired, so
                // CheckAndRefreshAccessToken returns it as is.
                return false;
            }
        }

        //to generate new tokens when current token is expired
        private string RefreshAccessToken(string refreshToken)
        {
            try
            {
                // Token endpoint of the tenant in TenantID, used with the refresh-token grant.
                var authority = $"https://login.microsoftonline.com/{TenantID}/oauth2/v2.0/token";
                var resource = "https://analysis.windows.net/powerbi/api/.default";
                string grantType = "refresh_token";
                // Each form field is URL-escaped so values containing '&', '=' or '+' survive form
                // encoding; the .default scope asks for the Power BI permissions already granted
                // to ClientID.
                var postData = $"client_id={Uri.EscapeDataString(ClientID)}&client_secret={Uri.EscapeDataString(ClientSecret)}&scope={Uri.EscapeDataString(resource)}&refresh_token={Uri.EscapeDataString(refreshToken)}&grant_type={Uri.EscapeDataString(grantType)}";

                using (var client = new HttpClient())
                {
                    var content = new StringContent(postData, Encoding.UTF8, "application/x-www-form-urlencoded");
                    var responseTask = client.PostAsync(authority, content);
                    // The request and the body read are waited on synchronously, so the calling
                    // thread blocks until the token endpoint answers; this lets the synchronous
                    // CheckAndRefreshAccessToken return the new token directly.
                    var response = responseTask.GetAwaiter().GetResult();
                    var responseContentTask = response.Content.ReadAsStringAsync();
                    var responseContent = responseContentTask.GetAwaiter().GetResult();
                    var jsonResponse = JObject.Parse(responseContent);
                    // The new token is stored in the class-level accessToken member as well as
                    // returned; an error response without access_token stores and returns null,
                    // which the callers' IsNullOrEmpty checks then treat as no token.
                    accessToken = (string)jsonResponse["access_token"];
                    return accessToken;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "RefreshAccessToken");
                // On an exception the class-level accessToken is returned unchanged.
                return accessToken;
            }
        }

        //To Retrieve email from the access token
        public List<string> GetClientEmailFromAccessToken(string accessToken)
        {
            try
            {
                // ClaimNameEmail is rebuilt from scratch on each call, while specificClaims is
                // appended to and not cleared in this method.
                ClaimNameEmail.Clear();
                var tokenHandler = new JwtSecurityTokenHandler();
                var token = tokenHandler.ReadJwtToken(accessToken);
                // Only these claim types are kept; a token lacking some of them yields fewer
                // values, which shifts the positions BindInitials and GetClientName read.
                var specificClaimTypes = new[] { "name", "upn", "tid","appid","secId" };
                var Userdetails = new Dictionary<string, string>();
                // Values are added in the order the claims appear in the token, not in the order
                // of the array above.
                foreach (var claim in token.Claims)
                {
                    if (specificClaimTypes.Contains(claim.Type))
                    {
                        ClaimNameEmail.Add(claim.Value);
                        specificClaims.Add(claim.Value);
                        // Dictionary.Add throws if the token carries one of these claim types
                        // twice; the catch then logs it, and SaveUserLoginDetails is not called.
                        Userdetails.Add(claim.Type, claim.Value);
                    }
                }
                // The dictionary keyed by claim type is what gets written to disk, not the
                // positional list.
                SaveUserLoginDetails(Userdetails);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "GetClientEmailFromAccessToken");
            }
            // Returned even after an exception, holding whatever was appended before the failure.
            return specificClaims;
        }

        //save user login details in userdetails file and folder on login
        public void SaveUserLoginDetails(Dictionary<string, string> userDetails)
        {
            try
            {              
                // System.Text.Json writes the dictionary as one flat JSON object mapping each kept
                // claim type to its value.
                string ClientInformation = JsonSerializer.Serialize(userDetails);

                if (ClientInformation != null)
                {

                    // The folder name is the second stored claim value; with fewer than two values
                    // it is empty, and Path.Combine then returns rootFolderPath itself, so the
                    // file lands directly in the root folder.
                    string clientName = GetClientName();
                    string clientrootpath = Path.Combine(rootFolderPath, clientName);
                    if (!Directory.Exists(clientrootpath))
                    {
                        Directory.CreateDirectory(clientrootpath);
                    }
                    string UserDetailsFilePath = Path.Combine(clientrootpath, "UserDetails.json");
                    // Either branch leaves one UserDetails.json holding only this login's claims;
                    // an existing file is deleted and rewritten rather than merged.
                    if (File.Exists(UserDetailsFilePath))
                    {
                        File.Delete(UserDetailsFilePath);
                        Directory.CreateDirectory(clientrootpath);
                        using (var userdetailstxt = File.CreateText(Path.Combine(clientrootpath, "UserDetails.json")))
                        {
                            userdetailstxt.Write(ClientInformation);
                        }
                    }
                    else
                    {
                        using (var userdetailstxt = File.CreateText(UserDetailsFilePath))
                        {
                            userdetailstxt.Write(ClientInformation);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "SaveUserLoginDetails");
            }
        }

        //to bind columnms and initial dataset refresh history in datagrid
        public async Task LoadData(string accessToken)
        {
            try
            {
                loadingscreen.IsSplashScreenShown = true;
                accessToken = CheckAndRefreshAccessToken(accessToken);
                if (!string.IsNullOrEmpty(accessToken))
                {
                    // Both lists are rebuilt on each run, so the grid and FailedDatasets describe
                    // only the datasets queried now.
                    datasethistories.Clear();
                    // FailedDatasets holds the failed latest refreshes of this run only.
                    FailedDatasets.Clear();
                    // sharedData.datasetlist holds the datasets GetDatasets found with scheduled
                    // refresh disabled, so this history covers those, while scheduled ones go
                    // through GetScheduleList.
                    for (int i = 0; i < sharedData.datasetlist.Count; i++)
                    {
                        var datasetId = (string)sharedData.datasetlist[i].Name;
                        // The refresh-history endpoint is called once per dataset, one after
                        // another, with a new client each time.
                        string apiUrl = $"https://api.powerbi.com/v1.0/myorg/datasets/{datasetId}/refreshes";
                        using (var client = new HttpClient())
                        {
                            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                            HttpResponseMessage response = await client.GetAsync(apiUrl);
                            if (response.IsSuccessStatusCode)
                            {
                                string jsonResponse = await response.Content.ReadAsStringAsync();
                                JObject result = JObject.Parse(jsonResponse);
                                // A response without value leaves this null, and the Count check
                                // below then throws, ending the whole run in the outer catch.
                                JArray value = (JArray)result["value"];
                                TimeSpan totalAverageTime = TimeSpan.Zero;
                                // With at least one refresh, the first entry is used as the latest
                                // and all entries feed the average; with none, a placeholder row
                                // is added instead.
                                if (value.Count > 0)
                                {
                                    foreach (var token in value)
                                    {

                                        // JObject.Parse turns ISO date strings into date values by
                                        // default, and casting those to string formats them with
                                        // the invariant culture as MM/dd/yyyy HH:mm:ss, which is
                                        // the pattern ParseExact below expects.
                                        var endTime1 = (string)token["endTime"];
                                        var startTime1 = (string)token["startTime"];
                                        // A refresh still running has no end time yet; it counts
                                        // as zero duration but still counts toward the divisor.
                                        if (endTime1 == null)
                                        {
                                            endTime1 = startTime1;
                                        }
                                        DateTime parsedStartTime = DateTime.ParseExact(startTime1, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                        // Durations are whole-second differences, because the
                                        // invariant string form drops fractions of a second.
                                        TimeSpan tokenDuration = DateTime.ParseExact(endTime1, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) - parsedStartTime;
                                        totalAverageTime += tokenDuration;
                                    }
                                    int valueCount = value.Count;
                                    // Integer tick division spreads the total over every returned
                                    // refresh, running ones included; for 60 s, 120 s and one
                                    // running refresh, 180 s over 3 gives 60 s, formatted as "1
                                    // Min 0.0 Sec".
                                    TimeSpan averageTime = TimeSpan.FromTicks(totalAverageTime.Ticks / valueCount);
                                    string averageTimeFormatted = FormatTime(averageTime);
                                    // value[0] is taken to be the latest refresh, so its type,
                                    // times and status describe the row.
                                    var RecentRefresh = (JObject)value[0];
                                    var requestId = (string)RecentRefresh["requestId"];
                                    var refreshType = (string)RecentRefresh["refreshType"];
                                    var startTime = (string)RecentRefresh["startTime"];
                                    var endTime = (string)RecentRefresh["endTime"];
                                    var status = (string)RecentRefresh["status"];
                                    // datasethistories was cleared at the start, so a match exists
                                    // only when datasetlist repeats a dataset ID; RequestID holds
                                    // the dataset ID here, not a refresh request ID.
                                    var existingHistory = datasethistories.FirstOrDefault(history => history.RequestID == datasetId);
                                    // RefreshTime is the duration of the latest refresh only,
                                    // unlike AvgRefreshTime, which covers all returned refreshes.
                                    // It stays empty while that refresh is still running.
                                    var refreshTime = endTime == null ? (TimeSpan?)null : DateTime.ParseExact(endTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) - DateTime.ParseExact(startTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                                    // An existing row gets only its type, times and status
                                    // updated; its RefreshTime and AvgRefreshTime keep their first
                                    // values, and it is not added to FailedDatasets.
                                    if (existingHistory != null)
                                    {
                                        existingHistory.RefreshType = refreshType;
                                        existingHistory.StartTime = startTime;
                                        existingHistory.EndTime = endTime;
                                        existingHistory.Status = status;
                                    }
                                    else
                                    {
                                        var newHistory = new Datasethistory
                                        {
                                            DatasetOwner = sharedData.datasetlist[i].DatasetOwner,
                                            DatasetName = sharedData.datasetlist[i].DisplayName,
                                            RequestID = datasetId,
                                            RefreshType = refreshType,
                                            StartTime = startTime,
                                            EndTime = endTime,
                                            RefreshTime = refreshTime,
                                            AvgRefreshTime = averageTimeFormatted,
                                            Status = status,
                                            DatasetId = datasetId,
                                            DatasetURL = sharedData.datasetlist[i].Dataseturl
                                        };

                                        datasethistories.Add(newHistory);
                                        // Only new rows whose latest refresh status is exactly
                                        // Failed are collected.
                                        if (status == "Failed")
                                        {
                                            FailedDatasets.Add(newHistory);
                                        }
                                    }
                                }
                                else if (value.Count == 0)
                                {
                                    // A dataset with no refresh history still gets a row, with No
                                    // Data in every text column and an empty RefreshTime.
                                    var RefreshType = "No Data";
                                    TimeSpan? RefreshTime = null;
                                    var AvgRefreshTime = "No Data";
                                    var StartTime = "No Data";
                                    var EndTime = "No Data";
                                    var status = "No Data";
                                    var recentHistory = new Datasethistory
                                    {

                                        DatasetOwner = sharedData.datasetlist[i].DatasetOwner,
                                        DatasetName = sharedData.datasetlist[i].DisplayName,
                                        RequestID = datasetId,
                                        RefreshType = RefreshType,
                                        RefreshTime = RefreshTime,
                                        AvgRefreshTime = AvgRefreshTime,
                                        StartTime = StartTime,
                                        EndTime = EndTime,
                                        Status = status,
                                        DatasetId = datasetId,
                                        DatasetURL = sharedData.datasetlist[i].Dataseturl
                                    };
                                    // The row is added only if no row with the same dataset ID and
                                    // the same No Data values exists, so a repeated ID yields a
                                    // single placeholder.
                                    if (!datasethistories.Any(history =>
                                      history.RequestID == recentHistory.RequestID &&
                                      history.RefreshType == recentHistory.RefreshType &&
                                      history.StartTime == recentHistory.StartTime &&
                                      history.Status == recentHistory.Status &&
                                      history.EndTime == recentHistory.EndTime &&
                                      history.DatasetId == recentHistory.DatasetId))
                                    {
                                        // Add the recentHistory to the datasethistories list
                                        datasethistories.Add(recentHistory);

                                    }
                                }
                            }
                            else
                            {
                                // A failed history call shows one message box for that dataset,
                                // and the loop moves on to the next one.
                                MessageBox.Show("Failed to fetch data for dataset ID: " + datasetId);
                            }
                        }
                    }
                  
                    // The grid is bound after a fixed three-second wait, once every dataset has
                    // been queried.
                    await Task.Delay(TimeSpan.FromSeconds(3));
                    dxg_datasetDetails.ItemsSource = datasethistories;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "LoadData");
            }
        }

        //to format the time for datasethistory
        public string FormatTime(TimeSpan timeSpan)
        {
            try
            {
                // The largest unit that reaches 1 picks the format; hours come from TotalHours
                // truncated, so 26 hours prints as 26 Hrs, while minutes and seconds are the
                // remaining components.
                if (timeSpan.TotalHours >= 1)
                {                   
                    // Milliseconds / 100 keeps only the tenths digit, so 1 h 5 min 7.45 s prints
                    // as "1 Hrs 5 Min 7.4 Sec".
                    return $"{(int)timeSpan.TotalHours} Hrs {timeSpan.Minutes} Min {timeSpan.Seconds}.{timeSpan.Milliseconds / 100} Sec";
                }
                else if (timeSpan.TotalMinutes >= 1)
                {
                  
                    // Under an hour the whole minutes are shown, so 90.25 s gives "1 Min 30.2
                    // Sec".
                    return $"{(int)timeSpan.TotalMinutes} Min {timeSpan.Seconds}.{timeSpan.Milliseconds / 100} Sec";
                }
                else
                {               
                    // Under a minute only seconds and tenths appear, so 4.9 s gives "4.9 Sec".
                    return $"{timeSpan.Seconds}.{timeSpan.Milliseconds / 100} Sec";
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "FormatTime");
                return string.Empty;
            }
        }

        //to get the reportdetails
        public async Task GetReportDetails(string accessToken)
        {
            try
            {
                loadingscreen.IsSplashScreenShown = true;
                string apiUrl = null;
                // The list and the grid binding are cleared before any request, so stale reports
                // disappear even if the call below fails.
                reportslist.Clear();
                dxg_ReportDetails.ItemsSource = null;
                accessToken = CheckAndRefreshAccessToken(accessToken);
                if (!string.IsNullOrEmpty(accessToken))
                {
                    // A null or empty selectedWorkspaceID means the personal workspace, queried
                    // without a group in the path.
                    if (selectedWorkspaceID == null || selectedWorkspaceID == string.Empty)
                    {
                        apiUrl = $"https://api.powerbi.com/v1.0/myorg/reports";
                    }
                    else
                    {
                        apiUrl = $"https://api.powerbi.com/v1.0/myorg/groups/{selectedWorkspaceID}/reports";
                    }

                    var httpClient = new HttpClient
                    {
                        DefaultRequestHeaders =
                                        {
                                            { "Authorization", $"Bearer {accessToken}" }
                                        }
                    };

                    HttpResponseMessage response = await httpClient.GetAsync(apiUrl);
                    if (response.IsSuccessStatusCode)
                    {
                        string jsonResponse = await response.Content.ReadAsStringAsync();
                        JObject result = JObject.Parse(jsonResponse);
                        JArray value = (JArray)result["value"];
                        foreach (JObject report in value)
                        {
                            string ReportId = (string)report["id"];
                            string ReportName = (string)report["name"];
                            string ReportWebURL = (string)report["webUrl"];
                            string ReportEmbedURL = (string)report["embedUrl"];
                            reportslist.Add(new Reports { ReportID = ReportId, ReportName = ReportName, WebURL = ReportWebURL, EmbedURL = ReportEmbedURL });
                        }
                        // Each row carries the id, name, webUrl and embedUrl of one report item.
                        dxg_ReportDetails.ItemsSource = reportslist;
                    }
                    else
                    {
                        // The three-second wait starts only after the message box is closed.
                        MessageBox.Show($"Failed to fetch flow. Status code: {response.StatusCode}\n Recheck your WorkspaceID");
                        await Task.Delay(TimeSpan.FromSeconds(3));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "GetReportDetails");
            }
        }

        //toget all the availablem datasets in workspace
        public async Task GetDatasets(string accessToken)
        {
            try
            {
                // ListofDatasets is cleared before the token check, so it is emptied even when no
                // token is available; the other lists are cleared only after a successful dataset
                // call.
                ListofDatasets.Clear();
                string apiUrl = null;
                accessToken = CheckAndRefreshAccessToken(accessToken);
                if (!string.IsNullOrEmpty(accessToken))
                {
                    // Same endpoint choice as GetReportDetails: no group path for the personal
                    // workspace.
                    if (selectedWorkspaceID == null || selectedWorkspaceID == string.Empty)
                    {
                        apiUrl = $"https://api.powerbi.com/v1.0/myorg/datasets";
                    }
                    else
                    {
                        apiUrl = $"https://api.powerbi.com/v1.0/myorg/groups/{selectedWorkspaceID}/datasets";
                    }

                    var httpClient = new HttpClient
                    {
                        DefaultRequestHeaders =
                                        {
                                            { "Authorization", $"Bearer {accessToken}" }
                                        }
                    };

                    HttpResponseMessage response = await httpClient.GetAsync(apiUrl);
                    if (response.IsSuccessStatusCode)
                    {
                        string jsonResponse = await response.Content.ReadAsStringAsync();
                        JObject result = JObject.Parse(jsonResponse);
                        JArray value = (JArray)result["value"];
                        // Both sharedData.datasetlist and SharedData.Instance.datasetlist are
                        // cleared, and this method then fills only the sharedData one.
                        sharedData.datasetlist.Clear();
                        SharedData.Instance.datasetlist.Clear();
                        datasetname.Clear();
                        NonScheduleddataset.Clear();
                        Scheduleddatasetlist.Clear();
                        foreach (JObject datasetItem in value)
                        {
                            // The Flow* members are overwritten for each dataset, so after the
                            // loop they hold the last dataset's values.
                            FlowDatasetID = (string)datasetItem["id"];
                            FlowDatasetName = (string)datasetItem["name"];
                            FlowDatasetConfiguredBy = (string)datasetItem["configuredBy"];
                            // The details suffix is appended to webUrl, and this link is what
                            // ListofDatasets and the split lists below carry.
                            FlowDatasetUrl = (string)datasetItem["webUrl"] + "/details?experience=power-bi";
                            ListofDatasets.Add(new CompleteDatasets
                            {
                                DatasetID = FlowDatasetID,
                                DatasetName = FlowDatasetName,
                                DatasetOwner = FlowDatasetConfiguredBy,
                                DatasetUrl = FlowDatasetUrl
                            });
                            // The same client and its bearer header are reused for each dataset's
                            // schedule request, one dataset after another.
                            apiUrl = $"https://api.powerbi.com/v1.0/myorg/datasets/{FlowDatasetID}/refreshSchedule";
                            response = await httpClient.GetAsync(apiUrl);
                            // When the schedule request fails, the dataset appears only in
                            // ListofDatasets and in neither split list.
                            if (response.IsSuccessStatusCode)
                            {
                                jsonResponse = await response.Content.ReadAsStringAsync();
                                JObject datasetsResult = JObject.Parse(jsonResponse);
                                string RefreshEnabled = (string)datasetsResult["enabled"];
                                // Only an explicit false routes a dataset to the unscheduled
                                // lists; true, a missing flag or any other value lands in
                                // Scheduleddatasetlist, where GetScheduleList later keeps only
                                // "True".
                                if (RefreshEnabled == "False")
                                {
                                    // Unscheduled datasets go to three lists at once: full details
                                    // for LoadData, the ID alone, and the display name alone.
                                    sharedData.datasetlist.Add(new Datasets
                                    {
                                        Name = FlowDatasetID,
                                        DisplayName = FlowDatasetName,
                                        DatasetOwner = FlowDatasetConfiguredBy,
                                        Dataseturl = FlowDatasetUrl
                                    });
                                    NonScheduleddataset.Add(new NonScheduledDatasets
                                    {
                                        Name = FlowDatasetID
                                    });
                                    datasetname.Add(new DatasetsName
                                    { DisplayName = FlowDatasetName });
                                }
                                else
                                {
                                    Scheduleddatasetlist.Add(new Datasets
                                    {
                                        Name = FlowDatasetID,
                                        DisplayName = FlowDatasetName,
                                        DatasetOwner = FlowDatasetConfiguredBy,
                                        Dataseturl = FlowDatasetUrl
                                    });
                                }
                            }
                        }                     
                        // LoadData runs only after every dataset has been sorted, because it reads
                        // the sharedData.datasetlist built in this loop.
                        await LoadData(accessToken);
                    }
                    else
                    {
                        // On failure the error is logged rather than shown, and the window closes
                        // after three seconds.
                        logger.LogNormalError($"Failed to fetch flow. Status code: {response.StatusCode}\n Recheck your WorkspaceID");
                        await Task.Delay(TimeSpan.FromSeconds(3));
                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "GetDatasets");
            }
        }
               
        //Get Client Name from the token claims
        public static string GetClientName()
        {
            string ClientName = "";
            // Returns the second stored claim value, the same entry BindInitials turns into
            // initials and SaveUserLoginDetails uses as the folder name, or an empty string when
            // fewer than two values exist.
            if (specificClaims.Count > 1)
            {
                ClientName = specificClaims[1];
            }
            return ClientName;
        }

        public static TimeSpan ParseTimeSpan(string timeString)
        {
            // The Configuration page saves a refresh threshold as "hours:minutes", e.g. "2:30".
            string[] hoursMinutes = timeString.Split(':');
            // Both parts are parsed as decimals in the current culture, and minutes are not
            // limited to 59, so "2:30" gives 150 minutes and "0:90" gives 90 minutes; a string
            // with more than one colon falls through to the next form.
            if (hoursMinutes.Length == 2 && decimal.TryParse(hoursMinutes[0], out decimal hours) && decimal.TryParse(hoursMinutes[1], out decimal thresholdMinutes))
            {
                return TimeSpan.FromMinutes((double)(hours * 60 + thresholdMinutes));
            }
            // Empty entries are removed, so extra spaces between the number and the unit still
            // give two tokens.
            string[] parts = timeString.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Otherwise only exactly two tokens with the unit "minute" are accepted, so "5 minute"
            // gives 5 minutes. "5 minutes", "1.5 minute" or anything else gives TimeSpan.Zero.
            if (parts.Length == 2 && parts[1].Equals("minute", StringComparison.OrdinalIgnoreCase))
            {
                if (int.TryParse(parts[0], out int minutes))
                {
                    return TimeSpan.FromMinutes(minutes);
                }
            }
            // Any string matching neither form yields TimeSpan.Zero, the same value "0:00"
            // produces.
            return TimeSpan.Zero;
        }
    }
}
