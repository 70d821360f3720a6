/*
 * Gathers Power BI data over its REST API for the workspace grids and alert e-mails, and sends
 * those e-mails over SMTP. RefreshHistoryforSchAlert turns one of three things into plain text: a
 * dataset's user list, a workspace's user list, or a dataset's recent refresh history. The send
 * methods then replace its line breaks with <br>, add a greeting and heading, pass the result
 * through the common e-mail template and mail it to one address. Every Power BI call first runs
 * the token through CheckAndRefreshAccessToken and sends it as a bearer header. Changing the
 * workspace reloads datasets, reports, schedules and dashboards in that order, and dashboard tiles
 * take their names from reportslist and the dataset lists.
 */
using DevExpress.Xpf.Grid;
using Newtonsoft.Json.Linq;
using PowerAutomateFlowGenerator.Models;
using PowerAutomateFlowGenerator.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Reflection.Emit;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace PowerAutomateFlowGenerator
{
    public partial class AlertsNotifications
    {
        /// <summary>
        /// Builds the plain-text body for one scheduled alert. "Dataset Access" lists the users of
        /// the dataset whose ID is given, "Workspace Access" lists the users of that workspace, and
        /// any other Alerttype reports the dataset's refresh history. Every outcome is a returned
        /// string, never an exception: the report text, a fixed failure message on a non-success
        /// status or exception, or a login prompt when no token is available.
        /// </summary>
        private async Task<string> RefreshHistoryforSchAlert(string selectedDatasetId, string Alerttype)
        {
            try
            {
                // The refreshed token is written back to the shared field so later calls reuse it;
                // an empty result skips the whole switch and falls through to the login message.
                accessToken = CheckAndRefreshAccessToken(accessToken);
                if (!string.IsNullOrEmpty(accessToken))
                {
                    // The result is built in this local builder, which is separate from the shared
                    // emailBodyContentBuilder that the finally block clears.
                    StringBuilder emailContentBuilder = new StringBuilder();

                    switch (Alerttype)
                    {
                        case "Dataset Access":
                            // In this case selectedDatasetId is a dataset ID; the users endpoint
                            // returns one entry per principal that has access.
                            string accessurl = $"https://api.powerbi.com/v1.0/myorg/datasets/{selectedDatasetId}/users";

                            // A new HttpClient is created for each call, with the bearer token set
                            // as a default header for its single request.
                            var httpClient_accessurl = new HttpClient
                            {
                                DefaultRequestHeaders = { { "Authorization", "Bearer " + accessToken } }
                            };

                            // The await resumes on the captured context, so the builder and fields
                            // are touched from the caller's thread.
                            var reportResponse_accessurl = await httpClient_accessurl.GetAsync(accessurl);

                            if (reportResponse_accessurl.IsSuccessStatusCode)
                            {
                                var reportRoot_accessurl = JObject.Parse(await reportResponse_accessurl.Content.ReadAsStringAsync());
                                // The users sit in the "value" array; a body without it gives a
                                // null array, the foreach throws, and the outer catch returns the
                                // failure message.
                                JArray reportslist = (JArray)reportRoot_accessurl["value"];

                                DateTime currentDateTime = DateTime.Now;
                                DateTime currentDate = currentDateTime.Date;

                                // currentDate is local midnight, so the heading prints the date
                                // with a zero time part in the current culture's format.
                                emailContentBuilder.AppendLine($"Dataset Access on {currentDate}");

                                foreach (JToken report in reportslist)
                                {
                                    // A missing property casts to null and prints as empty text
                                    // after its label.
                                    string datasetUserAccessRight = (string)report["datasetUserAccessRight"];
                                    string identifier = (string)report["identifier"];
                                    string principalType = (string)report["principalType"];

                                    // Append information to the content builder
                                    emailContentBuilder.AppendLine($"Dataset User Access Right: {datasetUserAccessRight}");
                                    emailContentBuilder.AppendLine($"Identifier: {identifier}");
                                    emailContentBuilder.AppendLine($"Principal Type: {principalType}");
                                    emailContentBuilder.AppendLine();
                                }
                                // Check if there are no relevant datasets
                                if (reportslist.Count() == 0)
                                {
                                    // Append information that no data was found
                                    emailContentBuilder.AppendLine("No relevant Data found");
                                }


                                // With users present, the text is the heading followed by a
                                // three-line block and a blank line for each user; with none, it
                                // is the heading plus "No relevant Data found".
                                return emailContentBuilder.ToString();
                            }
                            else
                            {
                                // Any non-success status, including a rejected token, yields this
                                // fixed message instead of an exception.
                                return "Failed to fetch data from PowerBI";
                            }

                        case "Workspace Access":
                            // Here the same parameter is used as a workspace (group) ID rather
                            // than a dataset ID.
                            string accessurl_Workspace = $"https://api.powerbi.com/v1.0/myorg/groups/{selectedDatasetId}/users";

                            var httpClient_accessurl_Workspace = new HttpClient
                            {
                                DefaultRequestHeaders = { { "Authorization", "Bearer " + accessToken } }
                            };

                            var reportResponse_accessurl_Workspace = await httpClient_accessurl_Workspace.GetAsync(accessurl_Workspace);

                            if (reportResponse_accessurl_Workspace.IsSuccessStatusCode)
                            {
                                var reportRoot_accessurl_Workspace = JObject.Parse(await reportResponse_accessurl_Workspace.Content.ReadAsStringAsync());
                                JArray reportslist = (JArray)reportRoot_accessurl_Workspace["value"];

                                DateTime currentDateTime = DateTime.Now;
                                DateTime currentDate = currentDateTime.Date;

                                emailContentBuilder.AppendLine($"Workspace Access on {currentDate}");

                                foreach (JToken report in reportslist)
                                {
                                    // Workspace entries carry e-mail, display name and group role
                                    // in place of the dataset fields read above.
                                    string emailAddress = (string)report["emailAddress"];
                                    string displayName = (string)report["displayName"];
                                    string groupUserAccessRight = (string)report["groupUserAccessRight"];

                                    // Append information to the content builder
                                    emailContentBuilder.AppendLine($"Email Address: {emailAddress}");
                                    emailContentBuilder.AppendLine($"Display Name: {displayName}");
                                    emailContentBuilder.AppendLine($"Group User Access Right: {groupUserAccessRight}");
                                    emailContentBuilder.AppendLine();
                                }
                                // Check if there are no relevant datasets
                                if (reportslist.Count() == 0)
                                {
                                    // Append information that no data was found
                                    emailContentBuilder.AppendLine("No Data found");
                                }


                                // An empty workspace is reported as "No Data found", worded
                                // differently from the dataset case.
                                return emailContentBuilder.ToString();
                            }
                            else
                            {
                                return "Failed to fetch data from PowerBI";
                            }

                        // Every Alerttype other than the two access kinds, including null or any
                        // other spelling, ends up here and reports refresh history.
                        default:
                            string refreshUrl = $"https://api.powerbi.com/v1.0/myorg/datasets/{selectedDatasetId}/refreshes";

                            var httpClient = new HttpClient
                            {
                                DefaultRequestHeaders = { { "Authorization", "Bearer " + accessToken } }
                            };

                            // The refreshes endpoint returns the dataset's refresh entries in its
                            // "value" array.
                            var reportResponse = await httpClient.GetAsync(refreshUrl);
                            if (reportResponse.IsSuccessStatusCode)
                            {
                                var reportRoot = JObject.Parse(await reportResponse.Content.ReadAsStringAsync());
                                JArray reportslist = (JArray)reportRoot["value"];

                                // "Today" here is the UTC date, while the access headings use
                                // local dates, so near midnight the two can name different days.
                                DateTime currentDateTime = DateTime.UtcNow;
                                DateTime currentDate = currentDateTime.Date;

                                // Both branches below end in break, so only the first entry in the
                                // list is examined: it is either written out or replaced by a "No
                                // Data Avaliable" line, and later entries are never read.
                                foreach (JObject report in reportslist)
                                {
                                    string startTimeValue = (string)report["startTime"];
                                    // startTime must match MM/dd/yyyy HH:mm:ss exactly under the
                                    // invariant culture; any other shape throws FormatException,
                                    // and the outer catch returns the failure message.
                                    DateTime startTimeValue_dt = DateTime.ParseExact(startTimeValue, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                    
                                    // This holds yesterday's date. If today is day D, an entry
                                    // that started on D or D-1 passes the test below, and one from
                                    // D-2 or earlier does not.
                                    DateTime currentDateTime_dt = currentDate.AddDays(-1);

                                    if (startTimeValue_dt.Date == currentDate.Date || currentDateTime_dt.Date == startTimeValue_dt.Date)
                                    {
                                        string requestId = (string)report["requestId"];
                                        string endTimeValue = (string)report["endTime"];
                                        string status = (string)report["status"];
                                        string errorMessage = null;
                                        string errorCode = null;

                                        // Only a Failed entry that carries serviceExceptionJson
                                        // gets an error code; that field is itself a JSON string,
                                        // so it is parsed again to read errorCode.
                                        if (status == "Failed" && report["serviceExceptionJson"] != null)
                                        {
                                            errorCode = (string)JObject.Parse(report["serviceExceptionJson"].ToString())["errorCode"];

                                            // Any code not listed leaves errorMessage null, so the
                                            // Reason line ends empty.
                                            switch (errorCode)
                                            {
                                                case "ModelRefreshFailed_CredentialsNotSpecified":
                                                    errorMessage = "Refresh failed because at least one data source is missing credentials";
                                                    break;
                                                case "Gateway_Offline":
                                                    errorMessage = "Your data gateway (personal mode) is offline or could not be reached";
                                                    break;
                                                case "DMTS_MonikerWithUnboundDataSources":
                                                    errorMessage = "There is no available gateway";
                                                    break;
                                                case "ModelRefreshDisabled_CredentialNotSpecified":
                                                    errorMessage = "This error is caused due to least one data source is missing credentials";
                                                    break;
                                                case "ModelRefresh_ShortMessage_ProcessingError":
                                                    errorMessage = "There was an error when processing the data in the dataset";
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            // Every entry that does not meet the condition above,
                                            // whatever its status, gets "Success" as its reason.
                                            errorMessage = "Success";
                                        }
                                        // Append information to the content builder
                                        emailContentBuilder.AppendLine($"RequestID: {requestId}");
                                        emailContentBuilder.AppendLine($"startTime: {startTimeValue}");
                                        emailContentBuilder.AppendLine($"EndTime: {endTimeValue}");
                                        emailContentBuilder.AppendLine($"Status: {status}");
                                        emailContentBuilder.AppendLine($"Reason: {errorMessage}");


                                        emailContentBuilder.AppendLine();
                                        break;
                                    }
                                    else
                                    {
                                        // Written when the first entry started before yesterday;
                                        // both dates print with a zero time part.
                                        emailContentBuilder.AppendLine($"No Data Avaliable for {currentDateTime_dt.Date} && {currentDate.Date}");
                                        break;
                                    }
                                }

                                // An empty list never enters the loop, so an empty string is
                                // returned.
                                return emailContentBuilder.ToString();
                            }
                            else
                            {
                                return "Failed to fetch data from PowerBI";
                            }
                    }
                }

                // Reached only when CheckAndRefreshAccessToken returned null or empty.
                return "Can't able to access the PowerBI server you need to Login again";
            }
            catch (Exception ex)
            {
                // Network errors, parse errors and missing arrays all end here with the same text
                // the non-success branches return.
                logger.LogError(ex, "RefreshHistoryforSchAlert");
                return "Failed to fetch data from PowerBI";
            }
            finally
            {
                // Runs on every exit, returns included. It empties the shared builder, not the
                // local one whose text was returned.
                emailBodyContentBuilder.Clear();
            }
        }

        /// <summary>
        /// Mails the text held in the shared emailBodyContentBuilder to one address, using the
        /// static SMTP settings. It returns true only when Send completes, and a null userEmail
        /// sends nothing and returns false. Send failures are only logged; failures elsewhere, such
        /// as building the template, are also shown in a message box.
        /// </summary>
        public static async Task<Boolean> SendAlertScheduled(string userEmail, string Emailhead, string subject)
        {
            try
            {
                bool sent = false;

                using (SmtpClient smtpClient = new SmtpClient(smtpHost, smtpPort))
                {
                    // Connects over SSL with the configured account, and the same account is used
                    // as the sender below.
                    smtpClient.EnableSsl = true;
                    smtpClient.Credentials = new NetworkCredential(smtpUsername, smtpPassword);

                    // The null check comes after the client is created, so a null address still
                    // opens and disposes an SmtpClient.
                    if (userEmail != null)
                    {
                        // StringBuilder.Replace changes the shared builder in place, so after this
                        // call it holds <br> where it had line breaks.
                        string emailBodyContent = $"Hi {LoggedInUserFullName},<br><br>" +
                           $"<strong>{Emailhead}</strong><br><br>" +
                           $"{emailBodyContentBuilder.Replace(Environment.NewLine, "<br>")}<br><br>";

                        // The subject also serves as the template title here, while the two
                        // methods below pass Emailhead.
                        string emailBodyStructure = await App.CommonService.GenerateEmailContentAsync(subject, emailBodyContent);

                        using (MailMessage mailMessage = new MailMessage())
                        {
                            mailMessage.From = new MailAddress(smtpUsername);
                            mailMessage.To.Add(userEmail);
                            // A null subject becomes an empty one.
                            mailMessage.Subject = subject ?? "";
                            mailMessage.IsBodyHtml = true;
                            mailMessage.Body = emailBodyStructure;

                            try
                            {
                                // A synchronous send, which blocks the calling thread until the
                                // SMTP exchange ends.
                                smtpClient.Send(mailMessage);
                                sent = true;
                            }
                            catch (Exception ex)
                            {
                                // Only logged, so sent stays false and the caller sees a failed
                                // send without a message box.
                                logger.LogError(ex, "SendAlertScheduled");
                            }
                        }
                    }
                }

                return sent;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "SendAlertScheduled");
                MessageBox.Show("Error : " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Follows the same flow as SendAlertScheduled, but reads the shared
        /// emailBodyContentBuilder_BackgroundDetails and titles the template with Emailhead.
        /// </summary>
        public static async Task<Boolean> SendAlertBackground(string userEmail, string Emailhead, string subject)
        {
            try
            {
                bool sent = false;

                using (SmtpClient smtpClient = new SmtpClient(smtpHost, smtpPort))
                {
                    smtpClient.EnableSsl = true;
                    smtpClient.Credentials = new NetworkCredential(smtpUsername, smtpPassword);

                    if (userEmail != null)
                    {
                        // That builder is also rewritten in place, with line breaks becoming <br>.
                        string emailBodyContent = $"Hi {LoggedInUserFullName},<br><br>" +
                           $"<strong>{Emailhead}</strong><br><br>" +
                           $"{emailBodyContentBuilder_BackgroundDetails.Replace(Environment.NewLine, "<br>")}<br><br>";

                        // Emailhead serves as both the bold heading inside the body and the
                        // template title.
                        string emailBodyStructure = await App.CommonService.GenerateEmailContentAsync(Emailhead, emailBodyContent);

                        using (MailMessage mailMessage = new MailMessage())
                        {
                            mailMessage.From = new MailAddress(smtpUsername);
                            mailMessage.To.Add(userEmail);
                            // A null subject becomes an empty one.
                            mailMessage.Subject = subject ?? "";
                            mailMessage.IsBodyHtml = true;
                            mailMessage.Body = emailBodyStructure;

                            try
                            {
                                // A synchronous send; sent is set only if it returns without
                                // throwing.
                                smtpClient.Send(mailMessage);

                                sent = true;
                            }
                            catch (Exception ex)
                            {
                                logger.LogError(ex, "SendAlertBackground");
                            }
                        }
                    }
                }

                return sent;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "SendAlertBackground");
                MessageBox.Show("Error : " + ex.ToString());
                return false;
            }
        }


        /// <summary>
        /// Follows the same send flow with a body builder supplied by the caller. Failures in
        /// either catch are logged without a message box and give false.
        /// </summary>
        public static async Task<Boolean> SendEmail_Common(string userEmail, string Emailhead, string subject, StringBuilder EmailContentBuilder)
        {
            try
            {
                bool sent = false;

                using (SmtpClient smtpClient = new SmtpClient(smtpHost, smtpPort))
                {
                    smtpClient.EnableSsl = true;
                    smtpClient.Credentials = new NetworkCredential(smtpUsername, smtpPassword);

                    if (userEmail != null)
                    {
                        // Replace rewrites the caller's builder, so a builder reused after this
                        // call holds <br> where it had line breaks.
                        string emailBodyContent = $"Hi {LoggedInUserFullName},<br><br>" +
                           $"<strong>{Emailhead}</strong><br><br>" +
                           $"{EmailContentBuilder.Replace(Environment.NewLine, "<br>")}<br><br>";

                        // Emailhead serves as the template title, as in SendAlertBackground.
                        string emailBodyStructure = await App.CommonService.GenerateEmailContentAsync(Emailhead, emailBodyContent);

                        using (MailMessage mailMessage = new MailMessage())
                        {
                            mailMessage.From = new MailAddress(smtpUsername);
                            mailMessage.To.Add(userEmail);
                            mailMessage.Subject = subject ?? "";
                            mailMessage.IsBodyHtml = true;
                            mailMessage.Body = emailBodyStructure;

                            try
                            {
                                // A synchronous send; sent becomes true only if it returns without
                                // throwing.
                                smtpClient.Send(mailMessage);
                                sent = true;

                            }
                            catch (Exception ex)
                            {
                                logger.LogError(ex, "SendEmailBodyCommon");
                            }
                        }
                    }
                }


                return sent;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "SendEmailBodyCommon");
                return false;
            }
        }


        /// <summary>
        /// Reloads every grid for the workspace picked in the combo box. The splash screen stays up
        /// for the whole reload and is hidden in finally, even after an error.
        /// </summary>
        private async void cmbWorkspace_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Shown before any await, so it covers all four loads below.
                loadingscreen.IsSplashScreenShown = true;
                // Capture the selected workspace name
                selectedWorkspaceName = (string)cmbWorkspace.SelectedItem;
                // Get the corresponding workspace ID
                selectedWorkspaceID = uniqueWorkspaces.FirstOrDefault(x => x.Value == selectedWorkspaceName).Key;
                // The grids are emptied first, so rows from the previous workspace don't show
                // while the loads are awaited.
                dxg_datasetDetails.ItemsSource = null;
                dxg_ScheduleList.ItemsSource = null;
                // Without a token the loads are skipped, but the label and checkbox resets below
                // still run.
                if (accessToken != null)
                {
                    // The loads run one after another in this order. GetDashboards comes last, and
                    // its tile lookups read reportslist and the dataset lists.
                    await GetDatasets(accessToken);
                    await GetReportDetails(accessToken);
                    await GetScheduleList(accessToken);
                    await GetDashboards(accessToken);
                }

                // SelectionBoxItem is the text shown in the closed combo box.
                lbl_WorkspaceName.Content = cmbWorkspace.SelectionBoxItem;
                Uncheckcheckbox();
                // Dataset IDs checked in the previous workspace are dropped so none carry over to
                // the new one.
                CheckBoxData.CheckedDatasetIds.Clear();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "cmbWorkspace_SelectionChanged");
                MessageBox.Show("Error : " + ex.ToString());
            }
            finally
            {
                loadingscreen.IsSplashScreenShown = false;
            }
        }

        private void btn_ConfigSettings_Click(object sender, RoutedEventArgs e)
        {


        }

        /// <summary>
        /// Rebuilds the dashboard and tile grids for selectedWorkspaceID, or for the user's own
        /// workspace when no ID is set. It sends one request for the dashboards and one more for
        /// each dashboard's tiles. Exceptions are only logged, leaving whatever was filled so far.
        /// </summary>
        public async Task GetDashboards(string accessToken)
        {
            try
            {
                string dashboardsUrl = null;
                // All three collections and both grids are reset first, so each run starts empty
                // even when the request below fails.
                dashboardlist.Clear();
                dashboardTileslist.Clear();
                dashboardDetails.Clear();
                dxg_DashboardDetails.ItemsSource = null;
                dxg_TileDetails.ItemsSource = null;
                // The refreshed token is stored only in the parameter, which hides the shared
                // accessToken field inside this method.
                accessToken = CheckAndRefreshAccessToken(accessToken);
                if (!string.IsNullOrEmpty(accessToken))
                {
                    // Set up the HTTP client with proper headers
                    if (selectedWorkspaceID == null || selectedWorkspaceID == string.Empty) { dashboardsUrl = $"https://api.powerbi.com/v1.0/myorg/dashboards"; }
                    else { dashboardsUrl = $"https://api.powerbi.com/v1.0/myorg/groups/{selectedWorkspaceID}/dashboards"; }

                    var httpClient = new HttpClient
                    {
                        DefaultRequestHeaders = { { "Authorization", "Bearer " + accessToken } }
                    };

                    // A non-success status goes to the message box branch at the end; exceptions
                    // such as a network failure go to the catch.
                    var dashboardsResponse = await httpClient.GetAsync(dashboardsUrl);

                    if (dashboardsResponse.IsSuccessStatusCode)
                    {
                        var dashboardsRoot = JObject.Parse(await dashboardsResponse.Content.ReadAsStringAsync());
                        JArray dashboards = (JArray)dashboardsRoot["value"];

                        // An empty list yields one placeholder dashboard row and one placeholder
                        // tile row instead of empty grids.
                        if (dashboards.Count > 0)
                        {
                            foreach (JObject dashboardObject in dashboards)
                            {
                                // These fields hold the values of the last dashboard read once the
                                // loop ends.
                                DashboardsID = (string)dashboardObject["id"];
                                DashboardsName = (string)dashboardObject["displayName"];
                                DashboardsWebURL = (string)dashboardObject["webUrl"];
                                // dashboardDetails maps each dashboard ID to its name, alongside
                                // the list bound to the grid.
                                dashboardDetails.Add(DashboardsID, DashboardsName);
                                dashboardlist.Add(new DashboardList
                                {
                                    DashboardID = DashboardsID,
                                    DashboardName = DashboardsName,
                                    DashboardWebUrl = DashboardsWebURL,
                                });

                                // The URL and response variables are reused for this dashboard's
                                // tiles request.
                                if (selectedWorkspaceID == null || selectedWorkspaceID == string.Empty) { dashboardsUrl = $"https://api.powerbi.com/v1.0/myorg/dashboards/{DashboardsID}/tiles"; }
                                else { dashboardsUrl = $"https://api.powerbi.com/v1.0/myorg/groups/{selectedWorkspaceID}/dashboards/{DashboardsID}/tiles"; }

                                dashboardsResponse = await httpClient.GetAsync(dashboardsUrl);
                                // A failed tiles request is skipped without a message, and no tile
                                // row is added for that dashboard.
                                if (dashboardsResponse.IsSuccessStatusCode)
                                {
                                    // Parse the JSON string to a JObject
                                    var dashboardsTiles = JObject.Parse(await dashboardsResponse.Content.ReadAsStringAsync());
                                    JArray tiles = (JArray)dashboardsTiles["value"];
                                    if (tiles.Count > 0)
                                    {
                                        foreach (JObject tilesObject in tiles)
                                        {
                                            TilesID = (string)tilesObject["id"];
                                            TilesTitle = (string)tilesObject["title"];
                                            TilesSubTitle = (string)tilesObject["subTitle"];
                                            TileReportID = (string)tilesObject["reportId"];
                                            TileDatasetID = (string)tilesObject["datasetId"];

                                            // Use LINQ to find a matching report
                                            string matchingReportName = reportslist.FirstOrDefault(report => report.ReportID == TileReportID)?.ReportName;
                                            // Tiles carry only IDs. The dataset name is looked up
                                            // by matching a dataset's Name to the tile's dataset
                                            // ID, first in sharedData.datasetlist and then in
                                            // Scheduleddatasetlist.
                                            string matchingDatasetName = sharedData.datasetlist.FirstOrDefault(dataset => dataset.Name == TileDatasetID)?.DisplayName;
                                            if (matchingDatasetName == null)
                                            {
                                                matchingDatasetName = Scheduleddatasetlist.FirstOrDefault(dataset => dataset.Name == TileDatasetID)?.DisplayName;
                                            }

                                            // ReportID and DatasetID receive display names rather
                                            // than IDs, and either is null when no match was
                                            // found.
                                            dashboardTileslist.Add(new DashboardTiles
                                            {
                                                TileID = TilesID,
                                                TileTitle = TilesTitle,
                                                TileSubTitle = TilesSubTitle,
                                                ReportID = matchingReportName,
                                                DatasetID = matchingDatasetName
                                            });
                                        }
                                    }
                                    else
                                    {
                                        // A dashboard without tiles still gets one placeholder
                                        // tile row.
                                        TilesID = "No tiles availabe";
                                        TilesTitle = "No tiles availabe";
                                        TilesSubTitle = "No tiles availabe";
                                        TileReportID = "No tiles availabe";
                                        TileDatasetID = "No tiles availabe";

                                        dashboardTileslist.Add(new DashboardTiles
                                        {
                                            TileID = TilesID,
                                            TileTitle = TilesTitle,
                                            TileSubTitle = TilesSubTitle,
                                            ReportID = TileReportID,
                                            DatasetID = TileDatasetID,
                                        });
                                    }
                                    // The grid is rebound after each dashboard; the tiles of every
                                    // dashboard accumulate in this one list.
                                    dxg_TileDetails.ItemsSource = dashboardTileslist;
                                }
                            }
                        }
                        else
                        {
                            DashboardsID = "No dashboards to dispay";
                            DashboardsName = "No dashboards to dispay";
                            DashboardsWebURL = "No dashboards to dispay";

                            dashboardlist.Add(new DashboardList
                            {
                                DashboardID = DashboardsID,
                                DashboardName = DashboardsName,
                                DashboardWebUrl = DashboardsWebURL,
                            });

                            TilesID = "No tiles availabe";
                            TilesTitle = "No tiles availabe";
                            TilesSubTitle = "No tiles availabe";
                            TileReportID = "No tiles availabe";
                            TileDatasetID = "No tiles availabe";

                            dashboardTileslist.Add(new DashboardTiles
                            {
                                TileID = TilesID,
                                TileTitle = TilesTitle,
                                TileSubTitle = TilesSubTitle,
                                ReportID = TileReportID,
                                DatasetID = TileDatasetID,
                            });

                            dxg_TileDetails.ItemsSource = dashboardTileslist;
                        }

                        // Bound once, after all dashboards and their tiles have been read.
                        dxg_DashboardDetails.ItemsSource = dashboardlist;
                    }
                    else
                    {
                        // Handle the case where the request for dashboards was not successful
                        MessageBox.Show("Failed to fetch dashboard. Status code: " + dashboardsResponse.StatusCode.ToString());
                        // After the error message, the method waits three seconds before
                        // returning.
                        await Task.Delay(TimeSpan.FromSeconds(3));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "GetDashboards");
            }
        }

        /// <summary>
        /// Exports the report selected in the grid as a .pbix file and mails it to each recipient
        /// chosen in a dialog. With no row selected, the cast gives null and reading ReportName
        /// throws; the catch logs this and finally hides the splash screen.
        /// </summary>
        public async void btn_ShareReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ClearAll runs before the token check, so it runs even when no token is
                // available.
                ClearAll();
                accessToken = CheckAndRefreshAccessToken(accessToken);
                if (!string.IsNullOrEmpty(accessToken))
                {
                    loadingscreen.IsSplashScreenShown = true;
                    Reports selectedreport = dxg_ReportDetails.SelectedItem as Reports;
                    selectedReportName = selectedreport.ReportName;
                    // Set up the HTTP client with proper headers
                    string downloadUrl;
                    string reportID = selectedreport.ReportID;
                    // Without a workspace ID, the export uses the path for the user's own
                    // workspace.
                    if (selectedWorkspaceID == null || selectedWorkspaceID == string.Empty) { downloadUrl = $"https://api.powerbi.com/v1.0/myorg/reports/{reportID}/Export"; }
                    else { downloadUrl = $"https://api.powerbi.com/v1.0/myorg/groups/{selectedWorkspaceID}/reports/{reportID}/Export"; }
                    // The timeout is infinite, so a long export is never cut off. Buffering is
                    // capped at 500 × 1024 × 1024 = 524,288,000 bytes, and a larger response makes
                    // GetAsync throw, which the catch logs.
                    var httpClient = new HttpClient
                    {
                        DefaultRequestHeaders = { { "Authorization", "Bearer " + accessToken } },
                        Timeout = Timeout.InfiniteTimeSpan,
                        MaxResponseContentBufferSize = 500 * 1024 * 1024, // 500MB
                    };

                    // GetAsync buffers the whole body before returning, so the stream read below
                    // comes from memory.
                    var response = await httpClient.GetAsync(downloadUrl);

                    if (response.IsSuccessStatusCode)
                    {
                        // Create a temporary folder to store the downloaded file
                        string tempFolderPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                        // A folder named by a new GUID keeps one export's files apart from any
                        // other's, even when two reports share a name.
                        Directory.CreateDirectory(tempFolderPath);

                        using (var memoryStream = await response.Content.ReadAsStreamAsync())
                        {
                            // Save the downloaded file
                            string tempFileName = selectedReportName + ".pbix";
                            // The report name is used unchanged as the file name, with .pbix
                            // appended.
                            string filePath = Path.Combine(tempFolderPath, tempFileName);

                            using (var fileStream = new FileStream(filePath, FileMode.Create))
                            {
                                // The whole export is written to disk before its size is measured
                                // below.
                                memoryStream.CopyTo(fileStream);
                            }
                            if (File.Exists(filePath))
                            {
                                RecipientEmails recipientEmails = new RecipientEmails();
                                // The splash screen is hidden while the modal dialog waits for
                                // input, and shown again only if the user confirms.
                                loadingscreen.IsSplashScreenShown = false;
                                // Set the owner of the recipient dialog to this window
                                recipientEmails.Owner = this;
                                recipientEmails.ShowDialog();
                                // If the dialog is closed or cancelled, nothing is sent.
                                if (recipientEmails.DialogResult != null)
                                {
                                    if ((bool)recipientEmails.DialogResult)
                                    {
                                        loadingscreen.IsSplashScreenShown = true;
                                        shareDownloadedFile = true;
                                        // Recipients are handled one at a time, and each gets a
                                        // separate call.
                                        foreach (var item in recipientEmails.EmailID)
                                        {
                                            shareDownloadedFile = true;
                                            // The file size in MB decides how the report goes out.
                                            // A 30,000,000-byte file is 28.6 MB, above 24, so
                                            // file_size is true, download_link takes the report's
                                            // web URL and FileName gets only the report name. At
                                            // 20,000,000 bytes (19.1 MB), FileName gets the full
                                            // file path.
                                            if (((new FileInfo(filePath)).Length) / 1048576.0 > 24.00)
                                            {
                                                file_size = true;
                                                download_link = selectedreport.WebURL;
                                                RecipientEmails.FileName = selectedReportName;
                                            }
                                            else
                                            {
                                                file_size = false;
                                                RecipientEmails.FileName = filePath;
                                            }
                                            // file_size, download_link and
                                            // RecipientEmails.FileName are set just before this
                                            // call, for each recipient in turn.
                                            await SendEmailAlertEntry(emailBody, item);
                                        }
                                        // The export is removed once every recipient has had it.
                                        if (Directory.Exists(tempFolderPath)) { Directory.Delete(tempFolderPath, true); }
                                        loadingscreen.IsSplashScreenShown = false;
                                        // Reset only after every recipient has been handled.
                                        shareDownloadedFile = false;
                                        MessageBox.Show("Mails have been sent. Please check your inbox for more information.", "Email Sent", MessageBoxButton.OK, MessageBoxImage.Information);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Handle the case where the download request was not successful
                        MessageBox.Show("Error Sharing the report: " + response.ReasonPhrase);
                    }
                }

            }
            catch (Exception ex)
            {
                logger.LogError(ex, "btn_ShareReport_Click");
            }
            finally
            {
                // Hides the splash screen on every path, including the exception path and the
                // dialog's cancel path.
                loadingscreen.IsSplashScreenShown = false;
            }
        }

        /// <summary>
        /// Reports whether the file can't be opened exclusively. An open with FileShare.None
        /// succeeds only if no other handle holds the file, which gives false. An IOException,
        /// including the FileNotFoundException raised for a missing file, gives true. Other
        /// exception types, such as UnauthorizedAccessException, are not caught and reach the
        /// caller.
        /// </summary>
        private static bool IsFileInUse(string filePath)
        {
            try
            {
                // The stream is disposed right away, so the check leaves no handle open.
                using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException ex)
            {
                logger.LogError(ex, "IsFileInUse");
                return true;
            }
        }
        public async void Window_Closing(object sender, CancelEventArgs e)
        {
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                // Hands the link's absolute URI to Process.Start, and marks the event handled only
                // if that call did not throw.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Hyperlink_RequestNavigate");
            }
        }

        /// <summary>
        /// Closing this window ends the whole application, not just the window.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Fills AllDatasetsList_Admin with each dataset ID mapped to its configuredBy value, using
        /// the tenant-wide admin datasets endpoint. For non-admins it does nothing at all, not even
        /// the cursor change. Being async void, callers can't await it, so the dictionary may still
        /// be filling when they continue.
        /// </summary>
        public async void GetAllDatasets_Admin()
        {
            if (LoginMain.IsAdmin)
            {
                try
                {
                    // Cleared before the token check, so an empty token leaves the dictionary
                    // empty.
                    AllDatasetsList_Admin.Clear();
                    this.Cursor = System.Windows.Input.Cursors.Wait;
                    loadingscreen.IsSplashScreenShown = true;
                    // The refreshed token is stored back in the shared field.
                    accessToken = CheckAndRefreshAccessToken(accessToken);
                    if (!string.IsNullOrEmpty(accessToken))
                    {
                        // Set up the HTTP client with proper headers
                        string downloadUrl = $"https://api.powerbi.com/v1.0/myorg/admin/datasets";

                        var httpClient = new HttpClient
                        {
                            DefaultRequestHeaders = { { "Authorization", "Bearer " + accessToken } }
                        };

                        var response = await httpClient.GetAsync(downloadUrl);

                        if (response.IsSuccessStatusCode)
                        {
                            var root = JObject.Parse(await response.Content.ReadAsStringAsync());

                            // Only the first page the endpoint returns is read; the entries sit in
                            // the "value" array.
                            JArray datasets = (JArray)root["value"];

                            foreach (JToken dataset in datasets)
                            {
                                string id = (string)dataset["id"];
                                string configuredBy = (string)dataset["configuredBy"];
                                // A repeated dataset ID keeps the first configuredBy value seen,
                                // instead of throwing on the duplicate key.
                                if (!AllDatasetsList_Admin.ContainsKey(id))
                                {
                                    AllDatasetsList_Admin.Add(id, configuredBy);
                                }
                            }
                        }
                        else
                        {
                            // Handle the case where the request for datasets was not successful
                            MessageBox.Show("Failed to fetch All Datasets. Status code: " + response.StatusCode.ToString() + "\n Recheck your WorkspaceID");
                            // After the error message, the method waits three seconds before
                            // returning.
                            await Task.Delay(TimeSpan.FromSeconds(3));
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "GetAllDatasets_Admin");
                }
                finally
                {
                    // Reset on every path, including an empty token and an exception.
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                    loadingscreen.IsSplashScreenShown = false;
                }
            }
        }
    }
}
