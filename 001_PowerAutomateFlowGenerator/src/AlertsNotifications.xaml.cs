/*
 * Runs the background jobs of a Power BI alert window. It polls the Power BI REST API for dataset
 * refresh history, starts monthly dataset refreshes, and sends or stores scheduled alert mails
 * driven by JSON files on disk. A timer handler calls CheckJsonFile, which walks the Scheduled
 * Alerts subfolders and compares each file's dates and times with the clock. For each file it then
 * mails, appends refresh history to a companion text file, or moves the finished alert to a
 * completed folder. ChkRHistoryList drains RefreshHistoryAttempts by polling each dataset until
 * its newest refresh has ended, then updates grid rows and mails the details. All of them share
 * the accessToken field, rootFolderPath and StringBuilder fields that collect mail bodies.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PowerAutomateFlowGenerator.Models;
using PowerAutomateFlowGenerator.Services;
using System.Windows.Forms.Design;
using System.Collections.Concurrent;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Shell;
using System.Windows.Threading;
using DevExpress.Xpf.Gauges;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Net.Http.Headers;
using NodaTime.TimeZones;
using NodaTime;
using System.Timers;

namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Interaction logic for AlertsNotifications.xaml
    /// </summary>
    public partial class AlertsNotifications : Window
    {
        /// <summary>
        /// Walks RefreshHistoryAttempts and reads each dataset's refresh history. Once the latest refresh has
        /// finished, it updates the matching grid row and mails the details. Only entries whose
        /// mail went out are removed, so the rest are tried again on the next call.
        /// </summary>
        private async void ChkRHistoryList(object state)
        {
            // An empty list returns at once. Otherwise each entry gets its own HTTP client and
            // retry loop. IDs whose mail went out are gathered in DatasetID_toRemove, so the list
            // is not changed while it is being indexed.
            if (RefreshHistoryAttempts.Count > 0)
            {
                List<string> DatasetID_toRemove = new List<string>();

                // Loop through each item in the RefreshHistoryAttempts list
                for (int i = RefreshHistoryAttempts.Count - 1; i >= 0; i--)
                {
                    // The loop runs from the last entry down to the first. Each entry supplies the
                    // dataset ID used in the request URL, and the name and refresh ID printed in
                    // the mail body.
                    var item = RefreshHistoryAttempts[i];
                    string DatasetID = item.DatasetID;
                    string DatasetName = item.DatasetName;
                    string RefreshID = item.RefreshID;

                    // Any exception for one entry lands in the catch below, which logs it, shows
                    // it and moves on to the next entry. This covers a failed request, unparsable
                    // JSON or a time string in another format. The finally clears the background
                    // mail body either way.
                    try
                    {
                        // URL to fetch refresh history for a dataset
                        string url = $"https://api.powerbi.com/v1.0/myorg/datasets/{DatasetID}/refreshes";

                        // The client carries the accessToken field as a bearer token on every
                        // request it sends for this entry.
                        using (HttpClient client = new HttpClient())
                        {
                            // Add the authorization header
                            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
                            // recentFlow stays null until a finished newest refresh is found. That
                            // null keeps the do-while loop going, and it also decides afterwards
                            // whether mail is sent.
                            JObject recentFlow = null;
                            int retryCount = 0;

                            // Up to three GET requests are sent back to back, with no wait between
                            // them. A non-success status counts as one try, and so does a newest
                            // refresh that is still running. For example, a refresh that is still
                            // running on all three reads leaves recentFlow null.
                            do
                            {
                                // Send GET request
                                HttpResponseMessage response = await client.GetAsync(url);

                                // Check if the response is successful
                                if (response.IsSuccessStatusCode)
                                {
                                    // Read response content
                                    string content = await response.Content.ReadAsStringAsync();
                                    // The body is read as an object whose value array lists
                                    // refreshes, and the code treats index 0 as the newest one.
                                    JObject json = JObject.Parse(content);
                                    JArray flows = (JArray)json["value"];
                                    TimeSpan totalDuration = TimeSpan.Zero;

                                    foreach (var flow in flows)
                                    {
                                        // Summing stops at the first entry with no endTime, so
                                        // entries after it are left out of the total. Both times
                                        // must be in the MM/dd/yyyy HH:mm:ss form; any other form
                                        // throws, and the catch handles the entry.
                                        string startTime = (string)flow["startTime"];
                                        string endTime = (string)flow["endTime"];

                                        if (endTime != null)
                                        {
                                            // Example: a start of 10:00:00 and an end of 10:12:30
                                            // on the same day give 00:12:30, which is added to
                                            // totalDuration.
                                            TimeSpan duration = DateTime.ParseExact((string)flow["endTime"], "MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) -
                                                DateTime.ParseExact(startTime, "MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);


                                            totalDuration += duration; // Sum the durations
                                        }
                                        else
                                        {
                                            // Found a Dataset partially updated.. Endtime is null..
                                            break;
                                        }

                                    }

                                    // The divisor is the count of every returned entry, not only
                                    // the summed ones. Example: three entries where the first two
                                    // took 10 and 20 minutes and the third has no endTime give 30
                                    // minutes over 3, an average of 10 minutes.
                                    int count = flows.Count;
                                    TimeSpan averageTimeSpan = TimeSpan.FromTicks(totalDuration.Ticks / count);
                                    // FormatTime turns the average into the text stored in the
                                    // grid row's AvgRefreshTime.
                                    string averageDurationString = FormatTime(averageTimeSpan);


                                    // Get the most recent flow
                                    recentFlow = (JObject)flows[0];

                                    // Get the status of the most recent refresh
                                    string status = (string)recentFlow["status"];

                                    // Display status as "In Progress" if it's "Unknown"
                                    status = (status == "Unknown") ? "In Progress" : status;

                                    // Check if the refresh is still in progress
                                    if (status == "In Progress")
                                    {
                                        // Handle in-progress refresh
                                        recentFlow = null;
                                    }
                                    else if (recentFlow != null)
                                    {
                                        // Only a newest refresh that is not running reaches here,
                                        // so its startTime and endTime are expected to be present
                                        // for the parse below.
                                        string requestId = (string)recentFlow["requestId"];
                                        string startTime = (string)recentFlow["startTime"];
                                        string endTime = (string)recentFlow["endTime"];

                                        // Calculate the duration of the refresh if times are available
                                        TimeSpan duration = DateTime.ParseExact(endTime, "MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) -
                                            DateTime.ParseExact(startTime, "MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                                        // Handle based on status
                                        string message = (string)recentFlow["status"];

                                        // refreshstatus holds the service error code of a failed
                                        // refresh, and refreshreason holds the readable text put
                                        // into the mail.
                                        string refreshstatus = null;
                                        string refreshreason = null;

                                        // For a failed refresh with a serviceExceptionJson, that
                                        // JSON text is parsed again to read errorCode. Three known
                                        // codes get a reason text; any other code leaves
                                        // refreshreason null, so the mail line reads just
                                        // "Reason:". Every other status, and a failure with no
                                        // serviceExceptionJson, is reported as Success.
                                        if (message == "Failed" && recentFlow["serviceExceptionJson"] != null)
                                        {
                                            // Parse the serviceExceptionJson to get the errorCode
                                            refreshstatus = (string)JObject.Parse(recentFlow["serviceExceptionJson"].ToString())["errorCode"];

                                            switch (refreshstatus)
                                            {
                                                case "ModelRefreshFailed_CredentialsNotSpecified":
                                                    refreshreason = "Refresh failed because at least one data source is missing credentials";
                                                    break;

                                                case "Gateway_Offline":
                                                    refreshreason = "Your data gateway (personal mode) is offline or could not be reached";
                                                    break;

                                                case "DMTS_MonikerWithUnboundDataSources":
                                                    refreshreason = "There is no available gateway";
                                                    break;

                                                default:
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            // Status is not "Failed" or serviceExceptionJson is missing
                                            refreshstatus = "Refresh Success";
                                            refreshreason = "Success";
                                        }



                                        {
                                            // The background mail body is rebuilt from scratch for
                                            // this dataset. It prints status, the value after
                                            // Unknown was mapped. The grid rows below get message
                                            // instead, the raw status text from the response.
                                            emailBodyContentBuilder_BackgroundDetails.Clear();
                                            emailBodyContentBuilder_BackgroundDetails.AppendLine("DatasetName: " + DatasetName);
                                            emailBodyContentBuilder_BackgroundDetails.AppendLine("DatasetID: " + DatasetID);
                                            emailBodyContentBuilder_BackgroundDetails.AppendLine("RefreshID: " + RefreshID);
                                            emailBodyContentBuilder_BackgroundDetails.AppendLine("Start Time: " + startTime);
                                            emailBodyContentBuilder_BackgroundDetails.AppendLine("End Time: " + endTime);
                                            emailBodyContentBuilder_BackgroundDetails.AppendLine("Refresh Status: " + status);
                                            emailBodyContentBuilder_BackgroundDetails.AppendLine("Reason: " + refreshreason);
                                            emailBodyContentBuilder_BackgroundDetails.AppendLine();
                                        }

                                        // The dataset is looked up first among datasethistories
                                        // and then in sharedData.SchList. Only one row is updated,
                                        // and a match in datasethistories wins over a schedule
                                        // entry with the same ID.
                                        var foundFlow = datasethistories.FirstOrDefault(data => data.DatasetId == DatasetID);
                                        var scheddata = sharedData.SchList.FirstOrDefault(data => data.DatasetID == DatasetID);

                                        if (foundFlow != null)
                                        {
                                            // The row gets the raw time strings, the raw status,
                                            // the formatted average and the TimeSpan of the newest
                                            // refresh. The grid is then told to reread its rows.
                                            foundFlow.StartTime = startTime;
                                            foundFlow.EndTime = endTime;
                                            foundFlow.Status = message;
                                            foundFlow.AvgRefreshTime = averageDurationString;
                                            foundFlow.RefreshTime = duration;


                                            // RefreshData touches a WPF control. Off the UI
                                            // thread, the call goes through the grid's
                                            // Dispatcher.Invoke, which waits until the UI thread
                                            // has run it.
                                            if (dxg_datasetDetails.Dispatcher.CheckAccess()) // Check if it's the UI thread
                                            {
                                                dxg_datasetDetails.RefreshData();
                                            }
                                            else
                                            {
                                                dxg_datasetDetails.Dispatcher.Invoke(() => dxg_datasetDetails.RefreshData());
                                            }


                                        }

                                        else if (scheddata != null)
                                        {
                                            // Update the found schedule item with the retrieved data
                                            if (scheddata != null)
                                            {
                                                // Update the found schedule item with the retrieved data
                                                scheddata.StartTime = startTime;
                                                scheddata.EndTime = endTime;
                                                scheddata.Status = message;
                                                scheddata.AvgRefreshTime = averageDurationString;
                                                scheddata.RefreshTime = duration;

                                                // As with the dataset grid, the schedule grid is
                                                // refreshed on the UI thread, either directly or
                                                // through its Dispatcher.
                                                if (dxg_ScheduleList.Dispatcher.CheckAccess()) // Check if it's the UI thread
                                                {
                                                    dxg_ScheduleList.RefreshData();
                                                }
                                                else
                                                {
                                                    dxg_ScheduleList.Dispatcher.Invoke(() => dxg_ScheduleList.RefreshData());
                                                }
                                            }

                                        }



                                    }
                                }

                                // The counter rises after every try, successful or not, so the
                                // loop ends after the third request at most.
                                retryCount++;

                            } while ((recentFlow == null) && (retryCount < 3));

                            // After three tries with no finished refresh, this break leaves the
                            // for loop itself, not just this entry. Entries at lower indexes are
                            // then not looked at until the next call. The finally still clears the
                            // mail body.
                            if (recentFlow == null)
                            {
                                break;
                            }

                            // Mail is sent only once a finished refresh has been found. If sending
                            // fails, the dataset stays in RefreshHistoryAttempts.
                            bool isMailSend = await SendAlertBackground(LoginMain.usersDetails.EmailId, "Dataset Refresh Details", "Background Refresh Details");

                            // Only a successful send marks the dataset for removal; a false result
                            // keeps it in RefreshHistoryAttempts for the next call.
                            if (isMailSend == true)
                            {
                                ClearAll();
                                DatasetID_toRemove.Add(DatasetID);
                            }

                            recentFlow = null;

                        }

                        ClearAll();

                    }
                    catch (Exception ex)
                    {
                        // The exception is logged under the method name and shown in full in a
                        // message box. The loop then goes on with the next lower index.
                        logger.LogError(ex, "ChkRHistoryList");
                        MessageBox.Show("Error:" + ex.ToString());
                        continue;
                    }
                    finally
                    {
                        emailBodyContentBuilder_BackgroundDetails.Clear();
                    }
                }


                // Removal runs once, after the loop. An entry is removed when any collected ID
                // contains its DatasetID as a substring, so every entry sharing a sent dataset ID
                // goes at the same time.
                if (DatasetID_toRemove.Count > 0)
                {
                    RefreshHistoryAttempts.RemoveAll(item => DatasetID_toRemove.Any(list => list.Contains(item.DatasetID)));
                }
            }

            return;
        }

        /// <summary>
        /// Reads isexecutedToday.txt in rootFolderPath and parses its text with bool.Parse, so the
        /// file is expected to hold True or False in any letter case. A missing file gives false.
        /// Unparsable text or a read error is logged and also gives false.
        /// </summary>
        private bool LoadFlagState()
        {
            try
            {
                string executionFlagFilePath = Path.Combine(AlertsNotifications.rootFolderPath, "isexecutedToday.txt");

                if (File.Exists(executionFlagFilePath))
                {
                    return bool.Parse(File.ReadAllText(executionFlagFilePath));
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "LoadFlagState");

            }

            return false;
        }

        /// <summary>
        /// Adds the minutes left to the next half hour and keeps the seconds as they are. Examples:
        /// 10:17 gives 30 - 17 = 13 and returns 10:30; 10:45 gives 15 and returns 11:00. 10:30
        /// gives 30 - 0 = 30 and returns 11:00, so a time already on a mark moves to the following
        /// one.
        /// </summary>
        static DateTime CalculateNext30MinuteTime(DateTime currentTime)
        {
            // Calculate the next 30-minute mark
            int minutes = 30 - currentTime.Minute % 30;
            return currentTime.AddMinutes(minutes);
        }

        /// <summary>
        /// Timer handler. It awaits one full CheckJsonFile pass, then sets the interval to
        /// 1,800,000 ms, which is 30 minutes. CheckJsonFile catches its own exceptions, so the
        /// await itself does not throw from a failed pass.
        /// </summary>
        private async void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            await CheckJsonFile();
            // Reset the timer for the next interval
            timer.Interval = 1800000;
        }





        /// <summary>
        /// One pass over the alert files, each JSON file read fresh on every pass. Monthly Refresh
        /// files start a dataset refresh and mail the owner. The other four subfolders share one
        /// set of rules: they mail refresh history, store it in a text file, or retire the alert.
        /// </summary>
        private async Task CheckJsonFile()
        {
            try
            {
                // Main subfolder path
                string baseDirectory = Path.Combine(rootFolderPath, "Scheduled Alerts");
                // Subfolders that do not exist are skipped. The order here is the order in which
                // alerts are handled within one pass.
                string[] mainSubfolderNames = { "Dataset Access", "Dataset Refresh", "Workspace Access", "Scheduled Datasets", "Monthly Refresh" };

                // Current date
                DateTime currentDate = DateTime.Now;

                // currentDate is read once, so every file in the pass is compared with the same
                // moment. The 23:30 checks further down read DateTime.Now again instead.
                foreach (var mainSubfolderName in mainSubfolderNames)
                {
                    string mainSubfolderPath = Path.Combine(baseDirectory, mainSubfolderName);

                    // These locals are reused for each file; each branch fills them from its own
                    // JSON field names.
                    string DatasetID;
                    string DatasetName;
                    DateTime StartDate;
                    DateTime EndDate;
                    string Time;
                    string Occurance;
                    string DatasetOwner;
                    string Type;


                    // Monthly Refresh files use their own fields: DatasetID, DatasetName,
                    // StartDate, EndDate, Timezone, Occurance, Time, Type and DatasetOwner.
                    if (mainSubfolderName == "Monthly Refresh")
                    {
                        if (Directory.Exists(mainSubfolderPath))
                        {
                            // Get all JSON preferences in the subfolder
                            string[] filePaths = Directory.GetFiles(mainSubfolderPath, "*.json");

                            foreach (string filePath in filePaths)
                            {
                                // Read the content of the JSON preferences
                                string jsonContent = File.ReadAllText(filePath);
                                // A file that is not valid JSON throws here. The outer catch then
                                // ends the whole pass, so later files wait for the next tick.
                                JObject jsonObject = JObject.Parse(jsonContent);

                                // Extract relevant data
                                DatasetID = (string)jsonObject["DatasetID"];
                                DatasetName = (string)jsonObject["DatasetName"];
                                StartDate = (DateTime)jsonObject["StartDate"];
                                EndDate = (DateTime)jsonObject["EndDate"];

                                // Formatting to yyyy-MM-dd and parsing back drops the time of day,
                                // so startDate and endDate both sit at midnight. For example, a
                                // StartDate at 14:20 becomes 00:00 of the same day.
                                var schStartDate = StartDate.ToString("yyyy-MM-dd");
                                var schEndDate = EndDate.ToString("yyyy-MM-dd");


                                DateTime startDate = DateTime.ParseExact(schStartDate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

                                DateTime endDate = DateTime.ParseExact(schEndDate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

                                // Extract Timezone (assuming it's a string)
                                string availTimeZones = ((object)jsonObject["Timezone"]).ToString();

                                // Occurance holds a month count here. After a run, EndDate moves
                                // forward by that many months, and int.Parse throws on any text
                                // that is not a whole number.
                                Occurance = (string)jsonObject["Occurance"];

                                Time = (string)jsonObject["Time"];
                                // Time is an HH:mm string. ScheduledTime keeps today's date with
                                // that hour and minute, and only its Hour and Minute are used
                                // below.
                                DateTime ScheduledTime = DateTime.ParseExact(Time, "HH:mm", System.Globalization.CultureInfo.InvariantCulture);

                                Type = (string)jsonObject["Type"];
                                DatasetOwner = (string)jsonObject["DatasetOwner"];

                                // Calculate the difference in days between current date and start date
                                int daysDifference = (currentDate - startDate).Days;

                                // Three gates must all hold: today is the stored EndDate, the
                                // whole days since startDate are a multiple of 30, and the clock
                                // is in the scheduled hour at or past its minute. Example: 60 days
                                // after startDate at 09:20 with Time 09:15 passes, but 09:10 does
                                // not.
                                if (currentDate.Date == endDate.Date)
                                {
                                    if (daysDifference % 30 == 0)
                                    {
                                        if (currentDate.Hour == ScheduledTime.Hour && ScheduledTime.Minute <= currentDate.Minute)
                                        {
                                            DateTime startDateZoneTime;
                                            //Its time to compare ... matching the time and time zone...
                                            string[] timeZoneParts = availTimeZones.Split(new[] { ')', ',' });

                                            // The Timezone text is split at each closing
                                            // parenthesis and comma, and each piece is tried in
                                            // turn. A piece is trimmed and its spaces become
                                            // underscores, so New York becomes New_York. That
                                            // matches a zone ID such as America/New_York by
                                            // substring, and the first matching zone location is
                                            // taken.
                                            foreach (var zone in timeZoneParts)
                                            {
                                                // Replace spaces with underscores in the timezone name
                                                string timeZoneName = zone.Trim().Replace(" ", "_");

                                                // Access the time zone source
                                                var tzdbSource = TzdbDateTimeZoneSource.Default;

                                                // Filter the zone locations to find the matching one
                                                var matchingZoneId = tzdbSource.ZoneLocations
                                                    .Where(location => location.ZoneId.Contains(timeZoneName))
                                                    .Select(location => location.ZoneId)
                                                    .FirstOrDefault();

                                                // Get the DateTimeZone for the matching zone id
                                                if (matchingZoneId != null && matchingZoneId.Contains(timeZoneName))
                                                {
                                                    // The current instant is converted to the local time
                                                    // of the matched zone. The Time check below
                                                    // therefore uses that zone's wall clock rather than
                                                    // the machine's.
                                                    var timeZoneId = tzdbSource.ForId(matchingZoneId);
                                                    // Get the current instant in the desired time zone
                                                    var now = SystemClock.Instance.GetCurrentInstant();
                                                    ZonedDateTime zonedDateTime = now.InZone(timeZoneId);

                                                    // Display the result in the desired time zone
                                                    var localDateTime = zonedDateTime.LocalDateTime;

                                                    startDateZoneTime = localDateTime.ToDateTimeUnspecified();
                                                    TimeSpan timeOfDay = startDateZoneTime.TimeOfDay;

                                                    // TimeSpan.Parse reads HH:mm as hours and minutes,
                                                    // so 07:45 gives 465 minutes. If the zone's time of
                                                    // day is earlier, the break stops the zone loop, and
                                                    // no later zone in the list is tried on this pass.
                                                    if (timeOfDay.TotalMinutes < TimeSpan.Parse(Time).TotalMinutes)
                                                    {
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        // Create a new HttpClient
                                                        using (var client = new HttpClient()
                                                        {
                                                            DefaultRequestHeaders = { { "Authorization", $"Bearer {accessToken}" } }
                                                        })
                                                        {
                                                            // Construct the URL for the HTTP POST request
                                                            string url = $"https://api.powerbi.com/v1.0/myorg/datasets/{DatasetID}/refreshes";

                                                            // Send the HTTP POST request
                                                            HttpResponseMessage response = await client.PostAsync(url, null);

                                                            // Check if the request was successful
                                                            if (response.IsSuccessStatusCode)
                                                            {
                                                                // Only a success status sends the owner mail, with
                                                                // its body text appended to emailBodyContentBuilder.
                                                                string subj = $"Monthly Schedule Refresh";


                                                                string Header1 = $"Information :";

                                                                emailBodyContentBuilder.AppendLine("Monthly Refresh Processed for " + DatasetName);



                                                                await SendAlertScheduled(DatasetOwner, Header1, subj);

                                                            }

                                                            // The EndDate update below runs whether or not the
                                                            // POST succeeded, so a failed request is not retried
                                                            // at this EndDate.
                                                            ClearAll();
                                                            // Add the number of months to the end date
                                                            var updatedEndDate = EndDate.AddMonths(int.Parse(Occurance));
                                                            // The new EndDate is saved back to the alert file.
                                                            jsonObject["EndDate"] = updatedEndDate;
                                                            // Writing back overwrites the file with the
                                                            // JObject's indented JSON. The gate above needs
                                                            // today to equal EndDate, so the file fires again
                                                            // only on the moved date. With Occurance 2, an
                                                            // EndDate on the 10th of one month moves to the 10th
                                                            // two months later.
                                                            File.WriteAllText(filePath, jsonObject.ToString());
                                                            // Once one zone has triggered, the break stops
                                                            // trying further zones for this file.
                                                            break;
                                                        }
                                                    }

                                                }
                                            }



                                        }
                                    }
                                }
                            }
                        }
                    }

                    else
                    {
                        if (Directory.Exists(mainSubfolderPath))
                        {
                            // Get all JSON files in the subfolder
                            string[] filePaths = Directory.GetFiles(mainSubfolderPath, "*.json");

                            foreach (string filePath in filePaths)
                            {
                                // Read the content of the JSON file
                                string jsonContent = File.ReadAllText(filePath);
                                // Alert files use different field names: Alerton is read into
                                // Occurance, Alerttype into DatasetName and ReferenceID into
                                // DatasetID. Occurance also names the companion Occurance.txt in
                                // the same subfolder, which collects refresh history between
                                // sends.
                                JObject jsonObject = JObject.Parse(jsonContent);

                                // Extract relevant data
                                Occurance = (string)jsonObject["Alerton"];
                                DatasetName = (string)jsonObject["Alerttype"];
                                DatasetID = (string)jsonObject["ReferenceID"];
                                string reccurence = (string)jsonObject["Reccurence"];

                                var emailIds = (JArray)jsonObject["AlertEmail"];    //Formatbit alert email - only email
                                StartDate = (DateTime)jsonObject["startDate"];
                                // startTime and endTime are parsed as HH:mm. A missing or
                                // differently shaped value throws, and the outer catch ends the
                                // pass.
                                DateTime startTime = DateTime.ParseExact((string)jsonObject["startTime"], "HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                                DateTime endTime = DateTime.ParseExact((string)jsonObject["endTime"], "HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                                EndDate = (DateTime)jsonObject["endDate"];

                                // Every entry of the AlertEmail array becomes one recipient, and
                                // each recipient gets a separate mail with the same body.
                                var alertEmailList = jsonObject["AlertEmail"].Select(email => email.ToString()).ToList();

                                // Calculate the difference in days between current date and start date
                                int daysDifference = (currentDate - StartDate).Days;

                                // Daily alerts need the tick to land in the exact hour and minute
                                // of startTime, up to and including the EndDate day. A Daily file
                                // at any other time does not match the Weekly group either, and
                                // falls to the final else below.
                                if (reccurence == "Daily" && currentDate.Date <= EndDate.Date && currentDate.Hour == startTime.Hour && startTime.Minute == currentDate.Minute)
                                {
                                    // The current refresh history becomes the mail body, which is
                                    // sent to each address before ClearAll runs.
                                    string refreshHistoryResult = await RefreshHistoryforSchAlert(DatasetID, DatasetName);
                                    emailBodyContentBuilder_Alerts.Append(refreshHistoryResult);

                                    string subj = $"Daily Scheduled Alert for {DatasetName}";


                                    string Header1 = $"Scheduled Alert for {Occurance}";

                                    foreach (string email in alertEmailList)
                                    {
                                        await SendEmail_Common(email, Header1, subj, emailBodyContentBuilder_Alerts);
                                    }

                                    ClearAll();
                                }

                                else if (reccurence == "Weekly" || reccurence == "WorkDays(Mon-Fri)" || reccurence == "Monthly")
                                {
                                    // Weekly, WorkDays and Monthly need the same hour with the
                                    // minute within 30 minutes from the start minute, so only one
                                    // half-hourly tick matches.
                                    if (reccurence == "Weekly" && currentDate.Date <= EndDate.Date && currentDate.Hour == startTime.Hour && startTime.Minute <= currentDate.Minute && currentDate.Minute < startTime.Minute + 30)
                                    {
                                        // A send day is every seventh whole day from StartDate.
                                        // Example: StartDate plus 14 days gives 14 % 7 == 0 and
                                        // sends; StartDate plus 10 days does not, and goes to the
                                        // else.
                                        if (daysDifference % 7 == 0)
                                        {
                                            // The body is today's history followed by the stored
                                            // text collected on earlier nights.
                                            string refreshHistoryResult = await RefreshHistoryforSchAlert(DatasetID, DatasetName);
                                            emailBodyContentBuilder_Alerts.Append(refreshHistoryResult);


                                            string Header1 = $"{reccurence} Scheduled Alert for {DatasetName}";
                                            string subj = $"Scheduled Alert for {Occurance}";


                                            // The text file is named after Occurance and sits in
                                            // the same subfolder. If it is missing it is created
                                            // empty, and this alert is skipped without mail: the
                                            // builder is cleared and the next alert file follows.
                                            string filePath_Alerts = mainSubfolderPath + "\\" + Occurance + ".txt";
                                            if (!File.Exists(filePath_Alerts))
                                            {
                                                File.WriteAllText(filePath_Alerts, string.Empty);
                                                ClearAll();
                                                continue;
                                            }

                                            // The stored text is everything appended on earlier
                                            // 23:30 ticks since the last send.
                                            string textContent = File.ReadAllText(filePath_Alerts);

                                            // Check if textContent is empty
                                            if (string.IsNullOrEmpty(textContent))
                                            {
                                                // An empty stored file also skips this alert
                                                // without sending mail.
                                                ClearAll();
                                                continue;
                                            }

                                            emailBodyContentBuilder_Alerts.Append(textContent);


                                            foreach (string email in alertEmailList)
                                            {
                                                await SendEmail_Common(email, subj, Header1, emailBodyContentBuilder_Alerts);
                                            }

                                            ClearAll();

                                            // On the last day, the stored text file is deleted
                                            // after mailing. The JSON file stays until the date is
                                            // past EndDate, when the branch further down moves it.
                                            if (currentDate.Date == EndDate.Date)
                                            {
                                                File.Delete(filePath_Alerts);
                                            }
                                        }
                                        else
                                        {
                                            // Check if current time is 23:30 PM
                                            TimeSpan targetTime = new TimeSpan(23, 30, 0); // Specify the target time (23:30)

                                            // Get the current time
                                            TimeSpan currentTime = DateTime.Now.TimeOfDay;

                                            // True from 23:30 on, so of the half-hourly ticks only
                                            // the 23:30 one stores the day's history. For example,
                                            // 23:00 (no) and 23:30 (yes).
                                            if (currentTime >= targetTime)
                                            {
                                                // Call RefreshHistoryforSchAlert and append the result to the text file
                                                string refreshHistoryResult = await RefreshHistoryforSchAlert(DatasetID, DatasetName);
                                                // This branch runs only inside the send hour, so it
                                                // stores history only when startTime falls in hour
                                                // 23. For other start times, the nightly store
                                                // happens in the final else of this group.
                                                string outputFileWeek = mainSubfolderPath + "\\" + Occurance + ".txt";

                                                // Append the result to the text file
                                                if (File.Exists(outputFileWeek))
                                                    File.AppendAllText(outputFileWeek, refreshHistoryResult);
                                                else
                                                    File.WriteAllText(outputFileWeek, refreshHistoryResult);

                                                ClearAll();

                                            }

                                        }
                                    }

                                    else if (reccurence == "WorkDays(Mon-Fri)" && currentDate.Date <= EndDate.Date && currentDate.Hour == startTime.Hour && startTime.Minute <= currentDate.Minute && currentDate.Minute < startTime.Minute + 30)
                                    {
                                        // Counts Monday-to-Friday days from StartDate, so the send
                                        // falls on every fifth work day and never on a weekend.
                                        int workDaysDifference = Enumerable.Range(0, Math.Max(daysDifference, 0)).Count(day => StartDate.AddDays(day).DayOfWeek != DayOfWeek.Saturday && StartDate.AddDays(day).DayOfWeek != DayOfWeek.Sunday);
                                        // Example: StartDate on a Monday and today the next Monday
                                        // gives daysDifference 7. The range covers Monday to
                                        // Sunday, five of them weekdays, so 5 % 5 == 0 and, with
                                        // today a weekday, mail goes out. On the Friday before,
                                        // the count is 4 and nothing is sent. The start day itself
                                        // counts 0 and sends if it is a weekday.
                                        if (workDaysDifference % 5 == 0 && currentDate.DayOfWeek != DayOfWeek.Saturday && currentDate.DayOfWeek != DayOfWeek.Sunday)
                                        {
                                            // Same steps as the Weekly send: history plus stored
                                            // text go to every address. The text file is created
                                            // empty, and the alert skipped, if it is missing or
                                            // empty. It is deleted on the EndDate day.
                                            string refreshHistoryResult = await RefreshHistoryforSchAlert(DatasetID, DatasetName);
                                            emailBodyContentBuilder_Alerts.Append(refreshHistoryResult);


                                            string Header1 = $"{reccurence} Scheduled Alert for {DatasetName}";
                                            string subj = $"Scheduled Alert for {Occurance}";


                                            string filePath_Alerts = mainSubfolderPath + "\\" + Occurance + ".txt";
                                            if (!File.Exists(filePath_Alerts))
                                            {
                                                File.WriteAllText(filePath_Alerts, string.Empty);
                                                ClearAll();
                                                continue;
                                            }

                                            string textContent = File.ReadAllText(filePath_Alerts);
                                            // Check if textContent is empty
                                            if (string.IsNullOrEmpty(textContent))
                                            {
                                                ClearAll();
                                                continue;
                                            }

                                            emailBodyContentBuilder_Alerts.Append(textContent);

                                            foreach (string email in alertEmailList)
                                            {
                                                await SendEmail_Common(email, subj, Header1, emailBodyContentBuilder_Alerts);
                                            }

                                            ClearAll();


                                            if (currentDate.Date == EndDate.Date)
                                            {
                                                File.Delete(filePath_Alerts);
                                            }

                                        }
                                        else
                                        {
                                            // Check if current time is 23:30 PM
                                            TimeSpan targetTime = new TimeSpan(23, 30, 0); // Specify the target time (23:30)

                                            // Get the current time
                                            TimeSpan currentTime = DateTime.Now.TimeOfDay;

                                            // As in the Weekly case, this nightly store sits
                                            // inside the send hour, so it only runs for a
                                            // startTime in hour 23.
                                            if (currentTime >= targetTime)
                                            {
                                                // Call RefreshHistoryforSchAlert and append the result to the text file
                                                string refreshHistoryResult = await RefreshHistoryforSchAlert(DatasetID, DatasetName);
                                                string outputFileWorkingWeek = mainSubfolderPath + "\\" + Occurance + ".txt";

                                                // Append the result to the text file
                                                if (File.Exists(outputFileWorkingWeek))
                                                    File.AppendAllText(outputFileWorkingWeek, refreshHistoryResult);
                                                else
                                                    File.WriteAllText(outputFileWorkingWeek, refreshHistoryResult);

                                                ClearAll();

                                            }
                                        }
                                    }

                                    else if (reccurence == "Monthly" && currentDate.Date <= EndDate.Date && currentDate.Hour == startTime.Hour && startTime.Minute <= currentDate.Minute && currentDate.Minute < startTime.Minute + 30)
                                    {
                                        // Monthly counts 30-day steps from StartDate, so sends
                                        // fall at 30, 60, 90 days and so on, not on the same
                                        // calendar day each month.
                                        if (daysDifference % 30 == 0) // 30 days approx..
                                        {
                                            string refreshHistoryResult = await RefreshHistoryforSchAlert(DatasetID, DatasetName);


                                            string Header1 = $"{reccurence} Scheduled Alert for {DatasetName}";
                                            string subj = $"Scheduled Alert for {Occurance}";


                                            string outputFileMonth = mainSubfolderPath + "\\" + Occurance + ".txt";
                                            if (!File.Exists(outputFileMonth))
                                            {
                                                File.WriteAllText(outputFileMonth, string.Empty);
                                                ClearAll();
                                                continue;
                                            }

                                            // The stored text gathered on earlier nights is what
                                            // goes into the mail body for this case.
                                            string textContent = File.ReadAllText(outputFileMonth);
                                            // Check if textContent is empty
                                            if (string.IsNullOrEmpty(textContent))
                                            {
                                                ClearAll();
                                                continue;
                                            }
                                            emailBodyContentBuilder_Alerts.Append(textContent);

                                            foreach (string email in alertEmailList)
                                            {
                                                await SendEmail_Common(email, subj, Header1, emailBodyContentBuilder_Alerts);
                                            }

                                            ClearAll();


                                            if (currentDate.Date == EndDate.Date)
                                            {
                                                File.Delete(outputFileMonth);
                                            }

                                        }
                                        else
                                        {
                                            // Check if current time is 23:30 PM
                                            TimeSpan targetTime = new TimeSpan(23, 30, 0); // Specify the target time (23:30)

                                            // Get the current time
                                            TimeSpan currentTime = DateTime.Now.TimeOfDay;

                                            // Same nightly store as in the other cases, again only
                                            // reachable for a startTime in hour 23.
                                            if (currentTime >= targetTime)
                                            {
                                                // Call RefreshHistoryforSchAlert and append the result to the text file
                                                string refreshHistoryResult = await RefreshHistoryforSchAlert(DatasetID, DatasetName);
                                                string outputFileMonth = mainSubfolderPath + "\\" + Occurance + ".txt";

                                                // Append the result to the text file
                                                if (File.Exists(outputFileMonth))
                                                    File.AppendAllText(outputFileMonth, refreshHistoryResult);
                                                else
                                                    File.WriteAllText(outputFileMonth, refreshHistoryResult);

                                                ClearAll();
                                            }
                                        }
                                    }

                                    else
                                    {
                                        // Reached when a Weekly, WorkDays or Monthly alert is
                                        // outside its send hour. After EndDate, the JSON and its
                                        // text file move to the completed folder. Otherwise,
                                        // history is added to the text file at the 23:30 tick.
                                        if (currentDate.Date > EndDate.Date)
                                        {
                                            // Moving the JSON and TXT files to the completed folders
                                            string completionFolderPath = Path.Combine(new[] { rootFolderPath + "\\Scheduled Alerts Completed" });

                                            // Check if the directory exists
                                            if (!Directory.Exists(completionFolderPath))
                                            {
                                                // If not, create the directory
                                                Directory.CreateDirectory(completionFolderPath);
                                            }

                                            // The companion text path comes from Occurance,
                                            // matching the path used when history is stored. Both
                                            // files go to Scheduled Alerts Completed, and a name
                                            // already taken there gets a counter suffix from
                                            // GetUniqueFilePath.
                                            string filePath_Alerts = mainSubfolderPath + "\\" + Occurance + ".txt";
                                            string newFilePath = Path.Combine(completionFolderPath, Path.GetFileName(filePath));  //Json File
                                            string newFilePathText = Path.Combine(completionFolderPath, Path.GetFileName(filePath_Alerts));  // There is a text file associated with the Alert file.

                                            //incase exists .. already...
                                            if (File.Exists(newFilePath))
                                            {
                                                newFilePath = GetUniqueFilePath(newFilePath);
                                            }
                                            File.Move(filePath, newFilePath);


                                            if (File.Exists(newFilePathText))
                                            {
                                                newFilePathText = GetUniqueFilePath(newFilePathText);
                                            }
                                            File.Move(filePath_Alerts, newFilePathText);

                                            // This break leaves the loop over JSON files in this
                                            // subfolder, so any remaining files there are handled
                                            // on the next tick.
                                            break;
                                        }

                                        // Not yet past EndDate: from 23:30 on, the day's history
                                        // is added to the text file, which is created when absent.
                                        // This is where Weekly, WorkDays and Monthly alerts with
                                        // start times outside hour 23 collect their nightly
                                        // history.
                                        if (DateTime.Now.TimeOfDay >= new TimeSpan(23, 30, 0))
                                        {
                                            // Call RefreshHistoryforSchAlert and append the result to the text file
                                            string refreshHistoryResult = await RefreshHistoryforSchAlert(DatasetID, DatasetName);
                                            string outputFile = mainSubfolderPath + "\\" + Occurance + ".txt";

                                            // Append the result to the text file
                                            if (File.Exists(outputFile))
                                                File.AppendAllText(outputFile, refreshHistoryResult);
                                            else
                                                File.WriteAllText(outputFile, refreshHistoryResult);

                                            ClearAll();
                                        }
                                    }
                                }
                                else
                                {
                                    // Reached by Daily alerts outside their minute and by any
                                    // Reccurence value not handled above. Each visit writes a log
                                    // line with Occurance and EndDate.
                                    logger.LogNormalError($"i've entered for {Occurance} and my endDate is {EndDate.Date} this else loop stupidly have more attention on this stupidity.");

                                    // After EndDate, one closing mail goes to every address, with
                                    // current history and a note that the alert ended. Both files
                                    // are then moved as in the branch above.
                                    if (currentDate.Date > EndDate.Date)
                                    {
                                        string refreshHistoryResult = await RefreshHistoryforSchAlert(DatasetID, DatasetName);
                                        emailBodyContentBuilder_Alerts.Append(refreshHistoryResult);
                                        emailBodyContentBuilder_Alerts.AppendLine();
                                        emailBodyContentBuilder_Alerts.AppendLine("Alerts on " + Occurance + " reached the endDate. Schedule a new alert now if needed.");




                                        string Header1 = $"Daily Scheduled Alert for {DatasetName}";
                                        string subj = $"Scheduled Alert for {Occurance}";

                                        foreach (string email in alertEmailList)
                                        {
                                            await SendEmail_Common(email, subj, Header1, emailBodyContentBuilder_Alerts);
                                        }

                                        ClearAll();


                                        // Moving the JSON and TXT files to the completed folders and delete from the actual folder..
                                        string completionFolderPath = Path.Combine(new[] { rootFolderPath + "\\Scheduled Alerts Completed" });

                                        // Check if the directory exists
                                        if (!Directory.Exists(completionFolderPath))
                                        {
                                            // If not, create the directory
                                            Directory.CreateDirectory(completionFolderPath);
                                        }

                                        string filePath_Alerts = mainSubfolderPath + "\\" + Occurance + ".txt";
                                        string newFilePath = Path.Combine(completionFolderPath, Path.GetFileName(filePath));  //Json File
                                        string newFilePathText = Path.Combine(completionFolderPath, Path.GetFileName(filePath_Alerts));  // There is a text file associated with the Alert file.

                                        //incase exists .. already...
                                        if (File.Exists(newFilePath))
                                        {
                                            newFilePath = GetUniqueFilePath(newFilePath);
                                        }
                                        File.Move(filePath, newFilePath);


                                        if (File.Exists(newFilePathText))
                                        {
                                            newFilePathText = GetUniqueFilePath(newFilePathText);
                                        }
                                        File.Move(filePath_Alerts, newFilePathText);

                                        // As above, the break stops handling the other JSON files
                                        // in this subfolder until the next tick.
                                        break;

                                    }

                                    // Check if current time is 23:30 PM
                                    TimeSpan targetTime = new TimeSpan(23, 30, 0); // Specify the target time (23:30)

                                    // Get the current time
                                    TimeSpan currentTime = DateTime.Now.TimeOfDay;

                                    // From 23:30 on, history for these alerts is stored under a
                                    // line with the current date and time, so the text file holds
                                    // one dated section per night.
                                    if (currentTime >= targetTime)
                                    {
                                        StringBuilder  builder = new StringBuilder();
                                        builder.AppendLine("Data as on Date:" + currentDate.ToString());
                                        // Call RefreshHistoryforSchAlert and append the result to the text file
                                        string refreshHistoryResult = await RefreshHistoryforSchAlert(DatasetID, DatasetName);
                                        builder.AppendLine(refreshHistoryResult);
                                        string outputFileDay = mainSubfolderPath + "\\" + Occurance + ".txt";

                                        // Append the result to the text file
                                        if (File.Exists(outputFileDay))
                                            File.AppendAllText(outputFileDay, builder.ToString());
                                        else
                                            File.WriteAllText(outputFileDay, builder.ToString());

                                        ClearAll();
                                    }

                                }
                            }
                        }
                    }



                }
                return;

            }
            catch (Exception ex)
            {
                // Any exception ends the whole pass and files not yet reached wait for the next
                // tick. It is logged with the method name, followed by a second plain log line.
                logger.LogError(ex, "CheckJsonFile");
                logger.LogNormalError($"i've created just now at CheckJsonFile");
            }
            finally
            {
                // The builder used for Monthly Refresh mail is cleared on every exit, including
                // after an exception.
                emailBodyContentBuilder.Clear();
            }
        }

           
        /// <summary>
        /// Adds a counter in parentheses before the extension, starting at 1, until no file has
        /// that name. Example: with report.json and report (1).json present, report.json gives
        /// report (2).json. The path passed in is not itself checked, and callers only use this
        /// when it exists.
        /// </summary>
        private string GetUniqueFilePath(string filePath)
        {
            string directory = Path.GetDirectoryName(filePath);
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
            string extension = Path.GetExtension(filePath);

            int count = 1;
            string newFilePath;

            // Find a unique file path by appending a counter to the filename
            do
            {
                newFilePath = Path.Combine(directory, $"{fileNameWithoutExtension} ({count}){extension}");
                count++;
            } while (File.Exists(newFilePath));

            return newFilePath;
        }



        /// <summary>
        /// Runs behind the splash screen. With a non-empty accessToken it calls
        /// GetClientEmailFromAccessToken and then reads isAuthenticated. A true value loads
        /// workspaces and then gateways while the taskbar shows indeterminate progress; a false
        /// value shows a message and closes the window.
        /// </summary>
        public async void LoginpageAuth()
        {
            try
            {
                // Show the loading splash screen until authentication is done and all requisite api's are read...
                this.loadingscreen.IsSplashScreenShown = true;

                // An empty or null token skips all loading, and the finally still hides the splash
                // screen.
                if (!string.IsNullOrEmpty(accessToken))
                {
                    GetClientEmailFromAccessToken(accessToken);
                    if (isAuthenticated)
                    {

                        taskBarItem.ProgressState = TaskbarItemProgressState.Indeterminate;

                        // Workspaces are loaded before gateways; both are awaited in turn with the
                        // same token.
                        await GetWorkspaceName(accessToken);
                        int workspacecount = uniqueWorkspaces.Count;
                       
                        await GetGatewayDetails(accessToken);

                        taskBarItem.ProgressState = TaskbarItemProgressState.None;
                    }

                    else
                    {
                        MessageBox.Show($"Not a Pro user .. Need a Pro account to use Application..");
                        Close();

                    }
                }

            }
            catch (Exception ex)
            {
                // As async void, this method has no caller that could observe an exception, so
                // errors are only logged here.
                logger.LogError(ex, "LoginpageAuth");

            }
            finally
            {
                //  Hide the loading splash screen...
                this.loadingscreen.IsSplashScreenShown = false;
            }

            return;

        }
    }



    
}
