/*
 * Polls the Power BI REST refreshes endpoint for one dataset and turns its newest refresh into
 * either a ScheduledMonthly or a Datasethistory row. Along the way it loads the shared
 * emailBody.RefreshDetails list with eight entries in a fixed order, which SendEmail later reads
 * by index. Running refreshes are also added to RefreshHistoryAttempts with an expected duration.
 * SendEmail turns the detail entries into one HTML message per recipient over SMTP and then clears
 * the shared list and the shared body builder, so a history lookup has to fill the list again
 * before each send. createjsonfile stores alert settings in a per-client AlertDetails.json, and
 * the two button handlers either reload the grids or start a history lookup for the selected row.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using PowerAutomateFlowGenerator.Helpers;
using PowerAutomateFlowGenerator.Models;
using PowerAutomateFlowGenerator.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Interaction logic for AlertsNotifications.xaml
    /// </summary>
    public partial class AlertsNotifications : Window
    {
        /// <summary>
        /// Static, so the value is shared by every instance of the window; only code inside this
        /// class can set it.
        /// </summary>
        public static string selectedDatasetName { get; private set; }

        //to get updated resfresh history of scheduleList datasets
        private async Task<ScheduledMonthly> GetUpdatedScheduledMonthlyDatasethistory(string datasetId, string datasetname)
        {

            // Makes up to three attempts, and each one waits three seconds before its GET. An
            // attempt returns early for a running refresh or for a finished newest refresh. A
            // failed HTTP status, an empty value array, or a newest entry with status Unknown
            // leaves recentFlow null and counts as a miss. Any exception, including a timestamp
            // that does not match the exact format, is logged, hides the splash screen and yields
            // null.
            try
            {
                // The code treats value[0] (also read as value.First) as the latest refresh and
                // value[1] as the one before it.
                string apiUrl = $"https://api.powerbi.com/v1.0/myorg/datasets/{datasetId}/refreshes";
                // A new HttpClient is created and disposed on every call, so the bearer header set
                // next applies only to this instance.
                using (HttpClient httpClient = new HttpClient())
                {
                    // Uses the window-level accessToken as it stands; this method does not refresh
                    // it.
                    httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
                    // Stays null until an attempt reaches a newest entry whose status is not
                    // Unknown. Both the loop condition and the No Data branch after the loop test
                    // it.
                    JObject recentFlow = null;
                    int retryCount = 0;
                    do
                    {

                        // The wait runs before every request, the first one included. A call
                        // therefore takes at least three seconds, and about nine when all three
                        // attempts miss.
                        await Task.Delay(TimeSpan.FromSeconds(3));
                        // A network failure here throws straight to the outer catch, so the
                        // remaining attempts are not made.
                        HttpResponseMessage response = await httpClient.GetAsync(apiUrl);

                        // A non-success status skips parsing and goes straight to the retry
                        // counter.
                        if (response.IsSuccessStatusCode)
                        {
                            string jsonString = await response.Content.ReadAsStringAsync();
                            JObject json = JObject.Parse(jsonString);
                            // A response without a value property makes this null, and the Count
                            // read below then throws into the outer catch, which returns null.
                            JArray value = (JArray)json["value"];

                            // Nullable only in its type. It starts at zero, and adding non-null
                            // spans keeps it non-null, so .Value below is always available.
                            TimeSpan? sumRefreshTime = TimeSpan.Zero;
                            if (value.Count > 0)
                            {
                                JObject firstFlow = (JObject)value.First;
                                string firstRequestId = (string)firstFlow["requestId"];
                                string firstRefreshType = (string)firstFlow["refreshType"];
                                string firstStartTime = (string)firstFlow["startTime"];
                                string firstStatus = (string)firstFlow["status"];
                                // A null endTime marks a refresh that has not finished. Both
                                // in-progress branches below also need a requestId.
                                string firstEndTime = (string)firstFlow["endTime"];

                                // A running refresh with at least one earlier entry takes the
                                // earlier run's duration as its expected time. For example, an
                                // earlier start of 10:00:00 and end of 10:12:30 on the same day
                                // give 00:12:30.
                                if (value.Count >= 2 && firstEndTime == null && firstRequestId != null)
                                {
                                    JObject previousFlow = value[1].ToObject<JObject>();
                                    string previousStartTime = previousFlow.Value<string>("startTime");
                                    // ParseExact demands two-digit month, day, hour, minute and
                                    // second, separated by slashes and colons. If the earlier
                                    // entry has no endTime or uses any other layout, this throws
                                    // and the catch returns null.
                                    TimeSpan previousRefreshTime = DateTime.ParseExact(previousFlow.Value<string>("endTime"), "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) - DateTime.ParseExact(previousStartTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                    RefreshHistoryAttempt attempt = new RefreshHistoryAttempt
                                    {
                                        DatasetID = datasetId,
                                        DatasetName = datasetname,
                                        RefreshID = firstRequestId,
                                        PreviousRefreshTime = previousRefreshTime
                                    };
                                    // Adds one entry to RefreshHistoryAttempts per in-progress result.
                                    // Nothing in this method checks for a duplicate RefreshID, so
                                    // repeated polls of the same running refresh add repeated
                                    // entries.
                                    RefreshHistoryAttempts.Add(attempt);
                                    // Clearing first keeps exactly eight entries in the order
                                    // SendEmail reads them: name, id, request id, type, start,
                                    // end, status, reason. Here both the end slot and the reason
                                    // slot hold the text Refresh in Progress.
                                    emailBody.RefreshDetails.Clear();
                                    emailBody.RefreshDetails.Add(datasetname);
                                    emailBody.RefreshDetails.Add(datasetId);
                                    emailBody.RefreshDetails.Add(firstRequestId);
                                    emailBody.RefreshDetails.Add(firstRefreshType);
                                    emailBody.RefreshDetails.Add(firstStartTime);
                                    emailBody.RefreshDetails.Add("Refresh in Progress");
                                    emailBody.RefreshDetails.Add(firstStatus);
                                    emailBody.RefreshDetails.Add("Refresh in Progress");
                                    ScheduledMonthly inProgressMonthly = new ScheduledMonthly
                                    {
                                        Status = firstStatus,
                                        DatasetID = datasetId,
                                    };
                                    // The service's month-first times are read with the invariant
                                    // culture. If the text does not parse, StartDate stays unset.
                                    if (DateTime.TryParse(firstStartTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedInProgressStart))
                                    {
                                        inProgressMonthly.StartDate = parsedInProgressStart;
                                    }
                                    // Returned without Type, EndDate or RefreshTime, so the caller
                                    // sees only status, id and, when it parsed, the start.
                                    return inProgressMonthly;
                                }

                                // The same running-refresh case, but as the only entry in the
                                // list, so there is no earlier duration and a fixed 60 seconds is
                                // recorded as PreviousRefreshTime.
                                if (firstEndTime == null && firstRequestId != null)
                                {
                                    RefreshHistoryAttempt attempt = new RefreshHistoryAttempt
                                    {
                                        DatasetID = datasetId,
                                        DatasetName = datasetname,
                                        RefreshID = firstRequestId,
                                        PreviousRefreshTime = TimeSpan.FromSeconds(60)
                                    };
                                    RefreshHistoryAttempts.Add(attempt);
                                    // Builds the same eight-entry layout as the branch above.
                                    emailBody.RefreshDetails.Clear();
                                    emailBody.RefreshDetails.Add(datasetname);
                                    emailBody.RefreshDetails.Add(datasetId);
                                    emailBody.RefreshDetails.Add(firstRequestId);
                                    emailBody.RefreshDetails.Add(firstRefreshType);
                                    emailBody.RefreshDetails.Add(firstStartTime);
                                    emailBody.RefreshDetails.Add("Refresh in Progress");
                                    emailBody.RefreshDetails.Add(firstStatus);
                                    emailBody.RefreshDetails.Add("Refresh in Progress");
                                    ScheduledMonthly inProgressMonthly = new ScheduledMonthly
                                    {
                                        Status = firstStatus,
                                        DatasetID = datasetId,
                                    };
                                    if (DateTime.TryParse(firstStartTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedFirstStart))
                                    {
                                        inProgressMonthly.EndDate = parsedFirstStart;
                                    }
                                    return inProgressMonthly;
                                }

                                // Reached only when the newest entry has an endTime or lacks a
                                // requestId. Every entry's duration is added, so each one needs
                                // both timestamps in the exact format; otherwise the method ends
                                // in the catch.
                                foreach (var flow in value)
                                {
                                    string flowStartTime = (string)flow["startTime"];


                                    TimeSpan refreshTime = DateTime.ParseExact((string)flow["endTime"], "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) - DateTime.ParseExact(flowStartTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                    sumRefreshTime += refreshTime;




                                }

                                // value.Count is at least one here, so the division is never by
                                // zero. Two entries lasting 2 and 4 minutes sum to 6 minutes of
                                // ticks and average to 3 minutes.
                                int totalRows = value.Count;
                                TimeSpan avgRefreshTime = TimeSpan.FromTicks(sumRefreshTime.Value.Ticks / totalRows);
                                string avg = FormatTime(avgRefreshTime);
                                // The same entry as firstFlow, now known to have an endTime or no
                                // requestId.
                                recentFlow = (JObject)value[0];

                                // An Unknown status clears recentFlow, so the loop waits and asks
                                // again until three attempts are used.
                                if ((string)recentFlow["status"] == "Unknown")
                                {
                                    recentFlow = null;
                                }

                                else if (recentFlow != null)
                                {


                                    string requestId = (string)recentFlow["requestId"];
                                    string refreshType = (string)recentFlow["refreshType"];
                                    string startTimestamp = (string)recentFlow["startTime"];
                                    string endTimestamp = (string)recentFlow["endTime"];
                                    string refreshStatus = (string)recentFlow["status"];

                                    string errorCode = null;
                                    string refreshReason = null;
                                    // Only a Failed entry that carries serviceExceptionJson gets
                                    // an error-code lookup. Every other status, including Failed
                                    // without that property, is reported as Refresh Success with
                                    // reason Success.
                                    if (refreshStatus == "Failed" && recentFlow["serviceExceptionJson"] != null)
                                    {
                                        // serviceExceptionJson holds JSON as text, so it is parsed
                                        // a second time to reach errorCode.
                                        JObject DeserializedFlow = JObject.Parse((string)recentFlow["serviceExceptionJson"].ToString());
                                        errorCode = (string)DeserializedFlow["errorCode"];
                                        // Five codes map to readable reasons. Any other code
                                        // leaves refreshReason null, and that null becomes the
                                        // entry at index 7 of RefreshDetails.
                                        switch (errorCode)
                                        {
                                            case "ModelRefreshFailed_CredentialsNotSpecified":
                                                refreshReason = "Refresh failed because at least one data source is missing credentials";
                                                break;
                                            case "Gateway_Offline":
                                                refreshReason = "Your data gateway (personal mode) is offline or could not be reached";
                                                break;
                                            case "DMTS_MonikerWithUnboundDataSources":
                                                refreshReason = "There is no available gateway";
                                                break;
                                            case "ModelRefreshDisabled_CredentialNotSpecified":
                                                refreshReason = "This error is caused due to least one data source is missing credentials.";
                                                break;
                                            case "ModelRefresh_ShortMessage_ProcessingError":
                                                refreshReason = "There was an error when processing the data in the dataset.";
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        errorCode = "Refresh Success";
                                        refreshReason = "Success";
                                    }
                                    // This order fixes the indexes SendEmail uses; index 3, the
                                    // refresh type, is the only one it never prints.
                                    emailBody.RefreshDetails.Clear();
                                    emailBody.RefreshDetails.Add(datasetname);
                                    emailBody.RefreshDetails.Add(datasetId);
                                    emailBody.RefreshDetails.Add(requestId);
                                    emailBody.RefreshDetails.Add(refreshType);
                                    emailBody.RefreshDetails.Add(startTimestamp);
                                    emailBody.RefreshDetails.Add(endTimestamp);
                                    emailBody.RefreshDetails.Add(refreshStatus);
                                    emailBody.RefreshDetails.Add(refreshReason);
                                    // Unlike the Datasethistory version, this result carries no
                                    // RefreshTime and no average. Only Type, Status, id and the
                                    // parsed start and end are set.
                                    ScheduledMonthly scheduledMonthly = new ScheduledMonthly
                                    {
                                        Type = refreshType,
                                        Status = refreshStatus,
                                        DatasetID = datasetId,
                                    };
                                    if (DateTime.TryParse(startTimestamp, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedStartTimestamp))
                                    {
                                        scheduledMonthly.StartDate = parsedStartTimestamp;

                                    }


                                    // A missing or unparsable endTime leaves EndDate unset instead
                                    // of throwing.
                                    if (DateTime.TryParse(endTimestamp, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedEndTimestamp))
                                    {
                                        scheduledMonthly.EndDate = parsedEndTimestamp;
                                    }

                                    return scheduledMonthly;
                                }
                            }


                        }
                        // Counts every pass that did not return, whatever the reason.
                        retryCount++;
                    }
                    while (recentFlow == null && retryCount < 3);

                    // Reached after three misses. The dataset name and id plus six No Data entries
                    // give the same eight-entry shape that the other branches build.
                    if (recentFlow == null)
                    {
                        emailBody.RefreshDetails.Add(datasetname);
                        emailBody.RefreshDetails.Add(datasetId);
                        emailBody.RefreshDetails.Add("No Data");
                        emailBody.RefreshDetails.Add("No Data");
                        emailBody.RefreshDetails.Add("No Data");
                        emailBody.RefreshDetails.Add("No Data");
                        emailBody.RefreshDetails.Add("No Data");
                        emailBody.RefreshDetails.Add("No Data");
                        // This No Data result uses zero for RefreshTime and null dates. The
                        // Datasethistory No Data result leaves RefreshTime null instead.
                        return new ScheduledMonthly
                        {
                            Status = "No Data",
                            RefreshTime = TimeSpan.Zero,
                            StartDate = null,
                            EndDate = null,
                            DatasetID = datasetId

                        };

                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, parse errors included, is logged and hides the splash screen, then
                // falls through to return null, so callers have to handle a null result.
                logger.LogError(ex, "GetUpdatedScheduledMonthlyDatasethistory");
                loadingscreen.IsSplashScreenShown = false;
            }
            return null;
        }


        /// <summary>
        /// Writes alert settings to AlertDetails.json under rootFolderPath/clientName. A new file
        /// receives the client name, the logged-in user's email and the whole list. An existing
        /// file only gains the list's first element, appended to its DatasetRefreshAlert array.
        /// </summary>
        private void createjsonfile(List<dynamic> DatasetRefreshAlert)
        {
            try
            {

                string clientName = GetClientName();


                string Folderpath = Path.Combine(rootFolderPath, clientName);

                // CreateDirectory also creates any missing parent folders, so rootFolderPath does
                // not need to exist beforehand.
                if (!Directory.Exists(Folderpath))
                {
                    Directory.CreateDirectory(Folderpath);
                }
                string filePath = Path.Combine(Folderpath, "AlertDetails.json");
                if (File.Exists(filePath))
                {
                    // The whole file is read and parsed. Text that is not a JSON object throws and
                    // ends in the catch without writing anything.
                    JObject existingData = JObject.Parse(File.ReadAllText(filePath));

                    if (existingData.ContainsKey("DatasetRefreshAlert"))
                    {
                        JArray existingDatasetRefreshAlert = (JArray)existingData["DatasetRefreshAlert"];
                        // Only index 0 is taken. An empty list throws ArgumentOutOfRangeException,
                        // which is caught below, and any further elements are not stored in this
                        // branch.
                        existingDatasetRefreshAlert.Add((JObject)JObject.FromObject(DatasetRefreshAlert[0]));

                    }
                    else
                    {
                        JArray newDatasetRefreshAlert = new JArray();
                        newDatasetRefreshAlert.Add((JObject)JObject.FromObject(DatasetRefreshAlert[0]));
                        // Adds the property to a file that lacks it and keeps the other top-level
                        // properties as they were.
                        existingData["DatasetRefreshAlert"] = newDatasetRefreshAlert;
                    }

                    string newJson = existingData.ToString(Newtonsoft.Json.Formatting.Indented);
                    // Rewrites the whole file with the merged content.
                    File.WriteAllText(filePath, newJson);
                }
                else
                {

                    // The anonymous type's properties are serialized in declaration order, so
                    // ClientName, Email and DatasetRefreshAlert appear in that order in the file.
                    var orderedData = new
                    {
                        ClientName = GetClientName(),
                        Email = (string)PowerAutomateFlowGenerator.LoginMain.usersDetails.EmailId,
                        DatasetRefreshAlert = DatasetRefreshAlert
                    };

                    var json = JsonConvert.SerializeObject(orderedData, Newtonsoft.Json.Formatting.Indented);
                    File.WriteAllText(filePath, json);
                }
            }
            catch(Exception ex)
            {
                // An IO or JSON failure is logged and hides the splash screen. Nothing is
                // rethrown, so the caller cannot tell that the write failed.
                logger.LogError(ex, "createjsonfile");
                loadingscreen.IsSplashScreenShown = false;
            }
        }


        private async Task<Datasethistory> GetUpdatedDatasethistory(string datasetId, string datasetname)
        {

            // Follows the same polling, retry and RefreshDetails rules as
            // GetUpdatedScheduledMonthlyDatasethistory. The result keeps times as the service's
            // strings, and for a finished refresh it adds that refresh's duration and the
            // formatted average over all listed refreshes.
            try
            {
                string apiUrl = $"https://api.powerbi.com/v1.0/myorg/datasets/{datasetId}/refreshes";
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
                    JObject recentFlow = null;
                    int retryCount = 0;
                    do
                    {

                        // As in the scheduled version, the three-second wait comes before every
                        // request.
                        await Task.Delay(TimeSpan.FromSeconds(3));
                        HttpResponseMessage response = await httpClient.GetAsync(apiUrl);

                        if (response.IsSuccessStatusCode)
                        {
                            string jsonString = await response.Content.ReadAsStringAsync();
                            JObject json = JObject.Parse(jsonString);
                            JArray value = (JArray)json["value"];

                            TimeSpan? sumRefreshTime = TimeSpan.Zero;
                            if (value.Count > 0)
                            {
                                JObject firstFlow = (JObject)value.First;
                                string firstRequestId = (string)firstFlow["requestId"];
                                string firstRefreshType = (string)firstFlow["refreshType"];
                                string firstStartTime = (string)firstFlow["startTime"];
                                string firstStatus = (string)firstFlow["status"];
                                string firstEndTime = (string)firstFlow["endTime"];

                                // For a running refresh with an earlier entry, the earlier
                                // duration goes to RefreshHistoryAttempts. The returned row has no
                                // EndTime, RefreshTime or AvgRefreshTime.
                                if (value.Count >= 2 && firstEndTime == null && firstRequestId != null)
                                {
                                    JObject previousFlow = value[1].ToObject<JObject>();
                                    string previousStartTime = previousFlow.Value<string>("startTime");
                                    TimeSpan previousRefreshTime = DateTime.ParseExact(previousFlow.Value<string>("endTime"), "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) - DateTime.ParseExact(previousStartTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                    RefreshHistoryAttempt attempt = new RefreshHistoryAttempt
                                    {
                                        DatasetID = datasetId,
                                        DatasetName = datasetname,
                                        RefreshID = firstRequestId,
                                        PreviousRefreshTime = previousRefreshTime
                                    };
                                    RefreshHistoryAttempts.Add(attempt);
                                    emailBody.RefreshDetails.Clear();
                                    emailBody.RefreshDetails.Add(datasetname);
                                    emailBody.RefreshDetails.Add(datasetId);
                                    emailBody.RefreshDetails.Add(firstRequestId);
                                    emailBody.RefreshDetails.Add(firstRefreshType);
                                    emailBody.RefreshDetails.Add(firstStartTime);
                                    emailBody.RefreshDetails.Add("Refresh in Progress");
                                    emailBody.RefreshDetails.Add(firstStatus);
                                    emailBody.RefreshDetails.Add("Refresh in Progress");
                                    return new Datasethistory
                                    {
                                        RefreshType = firstRefreshType,
                                        StartTime = firstStartTime,
                                        Status = firstStatus,
                                        DatasetId = datasetId
                                    };
                                }

                                // A running refresh that is the only entry records a fixed 60
                                // seconds as PreviousRefreshTime.
                                if (firstEndTime == null && firstRequestId != null)
                                {
                                    RefreshHistoryAttempt attempt = new RefreshHistoryAttempt
                                    {
                                        DatasetID = datasetId,
                                        DatasetName = datasetname,
                                        RefreshID = firstRequestId,
                                        PreviousRefreshTime = TimeSpan.FromSeconds(60)
                                    };
                                    RefreshHistoryAttempts.Add(attempt);
                                    emailBody.RefreshDetails.Clear();
                                    emailBody.RefreshDetails.Add(datasetname);
                                    emailBody.RefreshDetails.Add(datasetId);
                                    emailBody.RefreshDetails.Add(firstRequestId);
                                    emailBody.RefreshDetails.Add(firstRefreshType);
                                    emailBody.RefreshDetails.Add(firstStartTime);
                                    emailBody.RefreshDetails.Add("Refresh in Progress");
                                    emailBody.RefreshDetails.Add(firstStatus);
                                    emailBody.RefreshDetails.Add("Refresh in Progress");
                                    return new Datasethistory
                                    {
                                        RefreshType = firstRefreshType,
                                        StartTime = firstStartTime,
                                        Status = firstStatus,
                                        DatasetId = datasetId
                                    };
                                }

                                // An entry without an endTime uses its start as its end, so it
                                // adds zero but still counts in the divisor. For example, finished
                                // runs of 4 and 6 minutes plus one open entry sum to 10 minutes
                                // and average 10 / 3, which is 3 minutes 20 seconds.
                                foreach (var flow in value)
                                {
                                    string flowStartTime = (string)flow["startTime"];
                                    string flowEndTime = (string)flow["endTime"];
                                    if(flowEndTime==null)
                                    {
                                        flowEndTime = (string)flow["startTime"];
                                    }


                                    TimeSpan refreshTime = DateTime.ParseExact(flowEndTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) - DateTime.ParseExact(flowStartTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                    sumRefreshTime += refreshTime;




                                }

                                int totalRows = value.Count;
                                TimeSpan avgRefreshTime = TimeSpan.FromTicks(sumRefreshTime.Value.Ticks / totalRows);
                                // FormatTime turns the average into the text stored in
                                // AvgRefreshTime.
                                string avg = FormatTime(avgRefreshTime);

                                recentFlow = (JObject)value[0];

                                // An Unknown status discards this attempt and triggers another
                                // poll while attempts remain.
                                if ((string)recentFlow["status"] == "Unknown")
                                {
                                    recentFlow = null;
                                }

                                else if (recentFlow != null)
                                {


                                    string requestId = (string)recentFlow["requestId"];
                                    string refreshType = (string)recentFlow["refreshType"];
                                    string startTimestamp = (string)recentFlow["startTime"];
                                    string endTimestamp = (string)recentFlow["endTime"];
                                    string refreshStatus = (string)recentFlow["status"];

                                    string errorCode = null;
                                    string refreshReason = null;
                                    // Uses the same mapping as the scheduled version. Only Failed
                                    // with serviceExceptionJson is looked up, unmapped codes give
                                    // a null reason, and everything else reads as Success.
                                    if (refreshStatus == "Failed" && recentFlow["serviceExceptionJson"] != null)
                                    {
                                        JObject DeserializedFlow = JObject.Parse((string)recentFlow["serviceExceptionJson"].ToString());
                                        errorCode = (string)DeserializedFlow["errorCode"];
                                        switch (errorCode)
                                        {
                                            case "ModelRefreshFailed_CredentialsNotSpecified":
                                                refreshReason = "Refresh failed because at least one data source is missing credentials";
                                                break;
                                            case "Gateway_Offline":
                                                refreshReason = "Your data gateway (personal mode) is offline or could not be reached";
                                                break;
                                            case "DMTS_MonikerWithUnboundDataSources":
                                                refreshReason = "There is no available gateway";
                                                break;
                                            case "ModelRefreshDisabled_CredentialNotSpecified":
                                                refreshReason = "This error is caused due to least one data source is missing credentials.";
                                                break;
                                            case "ModelRefresh_ShortMessage_ProcessingError":
                                                refreshReason = "There was an error when processing the data in the dataset.";
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        errorCode = "Refresh Success";
                                        refreshReason = "Success";
                                    }
                                    // Refills the eight entries SendEmail reads, in the same order
                                    // as the scheduled version.
                                    emailBody.RefreshDetails.Clear();
                                    emailBody.RefreshDetails.Add(datasetname);
                                    emailBody.RefreshDetails.Add(datasetId);
                                    emailBody.RefreshDetails.Add(requestId);
                                    emailBody.RefreshDetails.Add(refreshType);
                                    emailBody.RefreshDetails.Add(startTimestamp);
                                    emailBody.RefreshDetails.Add(endTimestamp);
                                    emailBody.RefreshDetails.Add(refreshStatus);
                                    emailBody.RefreshDetails.Add(refreshReason);
                                    // RefreshTime parses the newest entry's times again with the
                                    // exact format. A missing endTime or any other layout throws
                                    // here, and the catch returns null.
                                    return new Datasethistory
                                    {
                                        RefreshType = refreshType,
                                        StartTime = startTimestamp,
                                        EndTime = endTimestamp,
                                        Status = refreshStatus,
                                        DatasetId = datasetId,
                                        RefreshTime = DateTime.ParseExact(endTimestamp, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) - DateTime.ParseExact(startTimestamp, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                                        AvgRefreshTime = avg
                                    };
                                }
                            }


                        }
                        // Incremented on every pass that did not return; three passes end the
                        // loop.
                        retryCount++;
                    }
                    while (recentFlow == null && retryCount < 3);

                    // After three misses, the row shows No Data in every text field with a null
                    // RefreshTime, and RefreshDetails gets the name, the id and six No Data
                    // entries.
                    if (recentFlow == null)
                    {
                        emailBody.RefreshDetails.Add(datasetname);
                        emailBody.RefreshDetails.Add(datasetId);
                        emailBody.RefreshDetails.Add("No Data");
                        emailBody.RefreshDetails.Add("No Data");
                        emailBody.RefreshDetails.Add("No Data");
                        emailBody.RefreshDetails.Add("No Data");
                        emailBody.RefreshDetails.Add("No Data");
                        emailBody.RefreshDetails.Add("No Data");
                        return new Datasethistory
                        {
                            RefreshType = "No Data",
                            StartTime = "No Data",
                            EndTime = "No Data",
                            Status = "No Data",
                            DatasetId = datasetId,
                            RefreshTime = null,
                            AvgRefreshTime = "No Data"

                        };

                    }




                }
            }
            catch (Exception ex)
            {
                // Errors are logged, the splash screen is hidden and null is returned.
                logger.LogError(ex, "GetUpdatedDatasethistory");
                loadingscreen.IsSplashScreenShown = false;
            }
            return null;
        }

        public async Task SendEmail(EmailBody emailBody, bool isConsecutiveFailed)
        {
            // Writes the detail lines into the shared emailBodyContentBuilder, then sends one HTML
            // mail per recipient over a single SMTP client; isMorethanThreshold chooses between
            // two ways of building the HTML. RefreshDetails needs at least seven entries for these
            // lines, and the threshold branch also needs an eighth for the reason. Fewer entries
            // throw into the outer catch.
            try
            {

                // recipients is the same list object as emailBody.Recipients, so the Clear further
                // down empties the caller's list as well.
                List<string> recipients = emailBody.Recipients;
                string subject = emailBody.Subject;

                // Index 3, the refresh type, is skipped. Index 5 holds either the end time or the
                // text Refresh in Progress.
                emailBodyContentBuilder.AppendLine("DatasetName: " + emailBody.RefreshDetails[0]);
                emailBodyContentBuilder.AppendLine("DatasetID: " + emailBody.RefreshDetails[1]);
                emailBodyContentBuilder.AppendLine("RefreshID: " + emailBody.RefreshDetails[2]);
                emailBodyContentBuilder.AppendLine("Start Time: " + emailBody.RefreshDetails[4]);
                emailBodyContentBuilder.AppendLine("End Time: " + emailBody.RefreshDetails[5]);
                emailBodyContentBuilder.AppendLine("Refresh Status: " + emailBody.RefreshDetails[6]);
                emailBodyContentBuilder.AppendLine();

                // smtpHost, smtpPort, smtpUsername and smtpPassword are window-level settings. The
                // client is disposed when sending ends, whichever branch ran.
                using (SmtpClient smtpClient = new SmtpClient(smtpHost, smtpPort))
                {
                    smtpClient.EnableSsl = true;
                    smtpClient.Credentials = new System.Net.NetworkCredential(smtpUsername, smtpPassword);

                    // Both branches send one message to each listed recipient.
                    bool allMailsSent = true;
                    // isMorethanThreshold is a field set elsewhere. When it is true, the branch
                    // below always prints a Reason line from index 7.
                    if (isMorethanThreshold == true)
                    {

                        // The consecutive-failure note is added to the builder before the body is
                        // copied, so it appears in both emailBody.Body and the HTML.
                        if (isConsecutiveFailed)
                        {
                            emailBodyContentBuilder.AppendLine("Dataset has a consecutive three failures.For more details refer Refresh History");
                            emailBody.Body = emailBodyContentBuilder.ToString();

                        }
                        else
                        {
                            emailBody.Body = emailBodyContentBuilder.ToString();
                        }

                        foreach (var input in recipients)
                        {
                            string[] parts = input.Split('@');
                            string name = parts[0];

                            // StringBuilder.Replace changes the shared builder in place and
                            // returns it. From the first recipient on, the builder therefore holds
                            // br tags instead of line breaks. Every recipient is greeted with
                            // LoggedInUserFullName.
                            string htmlBody = $"Hi {LoggedInUserFullName}," + "<br>" + "<br>" + "<strong>Technical Information:</strong>" + "<br>" + "<br>" + $"{emailBodyContentBuilder.Replace(Environment.NewLine, "<br>") + "<br>" + "<br>" + "<strong><span style=\"background-color: yellow;\">Reason: " + emailBody.RefreshDetails[7] + "</span></strong>"}" + "<br>" + "<br>" + "<br>" + "<br>";
                            // GenerateEmailContentAsync receives the subject and the HTML
                            // fragment, and its result becomes the message body unchanged.
                            string content = await App.CommonService.GenerateEmailContentAsync(emailBody.Subject, htmlBody);

                           using (MailMessage mailMessage = new MailMessage())
                            {

                                // The sender address is the SMTP user name. If that setting is not
                                // a valid address, MailAddress throws into the outer catch, and no
                                // further mails are sent.
                                mailMessage.From = new MailAddress(smtpUsername);
                                mailMessage.To.Add(input);
                                mailMessage.Subject = emailBody.Subject;
                                mailMessage.IsBodyHtml = true;
                                mailMessage.Body = content;


                                // Each send has its own try, so a rejected send only clears
                                // allMailsSent and the loop moves on to the next recipient.
                                try
                                {
                                    smtpClient.Send(mailMessage);

                                }

                                catch (Exception ex)
                                {
                                    logger.LogError(ex, "Sends email to Recipients on User Consent");
                                    allMailsSent = false;
                                }
                            }

                        }
                    }

                    else
                    {
                        // The same consecutive-failure note as the threshold branch, added before
                        // the body is copied.
                        if (isConsecutiveFailed)
                        {
                            emailBodyContentBuilder.AppendLine("Dataset has a consecutive three failures.For more details refer Refresh History");
                            emailBody.Body = emailBodyContentBuilder.ToString();
                        }
                        else
                        {
                            emailBody.Body = emailBodyContentBuilder.ToString();
                        }




                        foreach (var recipient in recipients)
                        {

                            string[] parts = recipient.Split('@');
                            string name = parts[0];

                            name = char.ToUpper(name[0]) + name.Substring(1);
                            // The HTML here is built from emailBody.Body, which is a string, so
                            // string.Replace leaves the builder untouched.
                            string htmlBody = $"Hi {LoggedInUserFullName}," + "<br>" + "<br>" + "<strong>Technical Information:</strong>" + "<br>" + "<br>" + $"{emailBody.Body.Replace(Environment.NewLine, "<br>")}" + "<br>" + "<br>";
                            // The reason line is added only when an eighth entry exists and is not
                            // empty, so a null reason from an unmapped error code produces no
                            // line.
                            if (emailBody.RefreshDetails.Count > 7 && !string.IsNullOrEmpty(emailBody.RefreshDetails[7]))
                            {
                                htmlBody += $"<strong><span style=\"background-color: yellow;\">Reason: {emailBody.RefreshDetails[7]}</span></strong>" + "<br>" + "<br>" + "<br>" + "<br>";
                            }
                            string content = await App.CommonService.GenerateEmailContentAsync(emailBody.Subject, htmlBody);

                            using (MailMessage mailMessage = new MailMessage())
                            {

                                mailMessage.From = new MailAddress(smtpUsername);
                                mailMessage.To.Add(recipient);
                                mailMessage.Subject = emailBody.Subject;
                                mailMessage.IsBodyHtml = true;
                                mailMessage.Body = content;
                                // A failure for one recipient is logged and marks the batch as
                                // partly failed without stopping the loop.
                                try
                                {
                                    smtpClient.Send(mailMessage);
                                }
                                catch (Exception ex)
                                {
                                    logger.LogError(ex, "SendEmail");
                                    allMailsSent = false;
                                }
                            }
                        }



                        
                        // Only this branch empties the recipient list. Because it is the caller's
                        // list, a later call finds it empty unless it has been refilled.
                        recipients.Clear();
                    }


                    // Resetting the shared list, builder and body means the next alert must fill
                    // RefreshDetails again before calling SendEmail.
                    emailBody.RefreshDetails.Clear();
                    emailBodyContentBuilder.Clear();
                    emailBody.Body = null;
                    // showmessagebox is a field; when it is false, send results appear only in the
                    // log.
                    if (showmessagebox && allMailsSent)
                    {

                        MessageBoxHelper.ShowMessageInformation("Mails have been sent. Please check your inbox for more information.", "Information");
                    }
                    else if (showmessagebox)
                    {
                        MessageBoxHelper.ShowMessageWarning("Some mails could not be sent. Please check the SMTP settings.", "Warning");
                    }

                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "SendEmail");
                loadingscreen.IsSplashScreenShown = false;
            }
            finally
            {
                // Also runs on the exception path, so text from a failed call does not carry over
                // into the next message.
                emailBodyContentBuilder.Clear();
            }
        }



        /// <summary>
        /// Returns void to match the routed event handler signature, so no caller can await it and
        /// every exception has to be caught here.
        /// </summary>
        public async void btn_refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                loadingscreen.IsSplashScreenShown = true;

                // If the token comes back null or empty, the lists and grids are left untouched
                // and only the splash screen is shown and hidden.
                accessToken = CheckAndRefreshAccessToken(accessToken);
                if (!string.IsNullOrEmpty(accessToken))
                {


                    // The backing lists and the grid ItemsSource values are all reset before the
                    // reload starts.
                    datasethistories.Clear();
                    sharedData.SchList.Clear();
                    monthlyList.Clear();

                    dxg_datasetDetails.ItemsSource=null;

                    dxg_ScheduleList.ItemsSource = null;

                    // Looks up the selected workspace's key from its name. With no matching value,
                    // FirstOrDefault gives a default pair and the id becomes the key type's
                    // default; with duplicate names, the first match in enumeration order wins.
                    selectedWorkspaceID = uniqueWorkspaces.FirstOrDefault(x => x.Value == selectedWorkspaceName).Key;
                    // Datasets load before the schedule list, and the awaits keep that order.
                    await GetDatasets(accessToken);

                    await GetScheduleList(accessToken);

                }

            }
            catch (Exception ex)
            {
                logger.LogError(ex, "btn_refresh_Click");
                // Unlike the other handlers, this one also shows the failure to the user with the
                // full exception text.
                MessageBox.Show("Error :" + ex.ToString());
            }
            finally
            {
                // Hides the splash screen on every path, including an empty token.
                loadingscreen.IsSplashScreenShown = false;
            }
        }




        /// <summary>
        /// The clicked button's Name decides which grid supplies the selection. The chosen row's
        /// id, name and owner are copied into window fields, and its index in the matching list
        /// goes into selectedIndex, before RefreshHistoryForDataset runs.
        /// </summary>
        private async void btn_RefreshHistory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A sender that is not a Button throws here and lands in the catch.
                string _btn = ((Button)sender).Name;

                // The token is checked before anything else; an empty result ends the handler
                // without a message.
                accessToken = CheckAndRefreshAccessToken(accessToken);
                if (!string.IsNullOrEmpty(accessToken))
                {

                    if (_btn == "Refresh_History")
                    {


                        // as yields null when nothing is selected or the row is of another type,
                        // and then nothing else happens.
                        Datasethistory selectedDataset = dxg_datasetDetails.SelectedItem as Datasethistory;


                        if (selectedDataset != null)
                        {
                            datasetID = selectedDataset.DatasetId;

                            datasetName = selectedDataset.DatasetName;
                            datasetowner = selectedDataset.DatasetOwner;
                            // IndexOf gives -1 when the row is not found in datasethistories.
                            selectedIndex = datasethistories.IndexOf(selectedDataset);
                            await RefreshHistoryForDataset(datasetID, _btn, datasetName);


                        }

                    }
                    else if (_btn == "ScheduleRefresh_History")
                    {
                        ScheduledDatasets selectedScheduleDataset = dxg_ScheduleList.SelectedItem as ScheduledDatasets;

                        if (selectedScheduleDataset != null)
                        {
                            datasetID = selectedScheduleDataset.DatasetID;

                            datasetName = selectedScheduleDataset.DatasetName;
                            datasetowner = selectedScheduleDataset.DatasetOwner;
                            selectedIndex = sharedData.SchList.IndexOf(selectedScheduleDataset);

                            await RefreshHistoryForDataset(datasetID, _btn, datasetName);

                        }
                    }
                    else
                    {
                        // Shown only when the button name matches neither expected name; an empty
                        // selection in either grid shows nothing.
                        MessageBox.Show("Please select DatasetID to get Details");
                    }

                }

            }
            catch (Exception ex)
            {
                logger.LogError(ex, "btn_RefreshHistory_Click");
                // Errors are logged and the splash screen is hidden; no message reaches the user.
                loadingscreen.IsSplashScreenShown = false;
            }

        }





    }
}
