/*
 * Loads a client's saved alert records from a JSON file and shows them in a grid, sorted by when
 * each alert email was sent. The constructor finds the client folder under
 * AlertsNotifications.rootFolderPath, reads AlertDetails.json into one AlertslistDetails object
 * that holds several per-category alert lists, and passes it to MergeAlerts. MergeAlerts flattens
 * those category lists into one list of AlertslistDetails rows with a shared set of columns,
 * writing "NA" where a category has no matching value. The merged list is sorted in place and
 * bound to the grid once, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Globalization;
using Newtonsoft.Json;
using PowerAutomateFlowGenerator.Models;
using System.IO;
using System.Windows.Documents;
using DevExpress.Xpf.Core;

namespace PowerAutomateFlowGenerator
{
    public partial class Alerts : Window
    {


        public List<AlertslistDetails> AlertlistDetailsobj { get; set; }
        /// <summary>
        /// Read by the sort comparer in the constructor: true puts the earliest-sent alerts first,
        /// false the latest first.
        /// </summary>
        private bool isAscending = true;

        /// <summary>
        /// Collects the flattened rows built by MergeAlerts; that method returns this same list
        /// object, so the grid ends up bound to it.
        /// </summary>
        private List<AlertslistDetails> allAlerts = new List<AlertslistDetails>();  
        public Alerts()
        {
            InitializeComponent();
            // Binding against the window itself lets the XAML reach its public properties such as
            // AlertlistDetailsobj.
            this.DataContext = this;

            // The client name picks the subfolder that holds this account's alert file.
            string clientFolderName = AlertsNotifications.GetClientName();

            string clientFolderPath = Path.Combine(AlertsNotifications.rootFolderPath, clientFolderName);
            // Combine the root folder path with the client-specific folder name = client Name
            if (!Directory.Exists(clientFolderPath))
            {
                // With no client folder the window still opens, but the grid is given no items
                // source.
                MessageBox.Show(" sorry We couldn't find any alerts for your account.   ");
                return;
            }


            string filePath = Path.Combine(clientFolderPath, "AlertDetails.json");

            if (File.Exists(filePath))
            {
                var jsonData = File.ReadAllText(filePath);
                // The date format applies only to DateTime members of the model; EmailSendTime is
                // read as text and parsed separately during the sort.
                JsonSerializerSettings settings = new JsonSerializerSettings { DateFormatString = "dd-MM-yyyy HH:mm:ss" };
                // The file holds one object whose properties are the per-category alert arrays,
                // not a top-level array of alerts.
                var alertDetailsList = Newtonsoft.Json.JsonConvert.DeserializeObject<AlertslistDetails>(jsonData,settings);

                List<AlertslistDetails> alertsListfetched = MergeAlerts(alertDetailsList);

                alertsListfetched.Sort((alert1, alert2) =>
                {
                    // Both times must match the exact day-month-year, 24-hour pattern; if either
                    // fails to parse, the pair is reported as equal instead of throwing.
                    if (!DateTime.TryParseExact(alert1.EmailSendTime, "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime firstAlertTime) ||
                        !DateTime.TryParseExact(alert2.EmailSendTime, "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime secondAlertTime))
                    {
                        return 0;
                    }

                    // With isAscending true, DateTime.Compare of first against second puts earlier
                    // send times first.
                    return isAscending
                        ? DateTime.Compare(firstAlertTime, secondAlertTime) // Ascending
                        : DateTime.Compare(secondAlertTime, firstAlertTime); // Descending
                });

                dxg_alertList_datagrid.ItemsSource = alertsListfetched;
            }
            else
            {
                // A client folder without AlertDetails.json shows this message and leaves the grid
                // empty.
                MessageBox.Show(" Sorry we couldn't find any alerts for your account.");
            }

        }
        private bool isSortingAscending = true; // Initial sorting order

        /// <summary>
        /// Maps each non-null category array on alertParameters into common rows and appends them
        /// to allAlerts in a fixed order: workspace sharing, dataset refresh, dataset sharing,
        /// dataset take-over, refresh-history share. A null category is skipped. Columns that a
        /// category does not supply are set to "NA", so those cells show "NA" rather than blank.
        /// </summary>
        private List<AlertslistDetails> MergeAlerts(AlertslistDetails alertParameters)
        {
            // Add workspace sharing alerts
            if (alertParameters.WorkspaceSharingAlert != null)
            {
                // Workspace sharing rows carry workspace details but no dataset, so both dataset
                // columns are "NA".
                allAlerts.AddRange(alertParameters.WorkspaceSharingAlert.Select(alt => new AlertslistDetails
                {
                    WorkspaceID = alt.WorkspaceID,
                    WorkspaceName = alt.WorkspaceName,
                    sharingAccessUserEmail = alt.sharingAccessUserEmail,
                    GrantTypeAccess = alt.GrantTypeAccess,
                    AlertType = alt.AlertType,
                    EmailSendTime = alt.EmailSendTime,
                    AlertCategory = alt.AlertCategory,
                    datasetname = "NA",
                    datasetid="NA",

                }));
            }

            // Add dataset refresh alerts
            if (alertParameters.DatasetRefreshAlert != null)
            {
                // sharingAccessUserEmail falls back to username only when RecipientEmail is null;
                // an empty RecipientEmail string is still used as is.
                allAlerts.AddRange(alertParameters.DatasetRefreshAlert.Select(alt => new AlertslistDetails
                {
                    
                    WorkspaceID = "NA",
                    WorkspaceName = "NA",
                    GrantTypeAccess = "NA",
                    sharingAccessUserEmail = alt.RecipientEmail != null ? alt.RecipientEmail : alt.username,
                    AlertType = alt.AlertType,
                    EmailSendTime = alt.EmailSendTime,
                    AlertCategory = alt.AlertCategory,
                    datasetname = alt.datasetname,
                    datasetid = alt.datasetid
                }));
            }

            // Add dataset sharing alerts
            if (alertParameters.DatasetSharingAlert != null)
            {
                // PrincipalType fills the GrantTypeAccess column for dataset sharing rows.
                allAlerts.AddRange(alertParameters.DatasetSharingAlert.Select(alt => new AlertslistDetails
                {
                    WorkspaceID = "NA", // Placeholder for WorkspaceID
                    WorkspaceName = "NA", // Placeholder for WorkspaceName
                    sharingAccessUserEmail = alt.AccessUserEmail,
                    GrantTypeAccess = alt.PrincipalType,
                    AlertType = alt.AlertType,
                    EmailSendTime = alt.EmailSendTime,
                    AlertCategory = alt.AlertCategory,
                    datasetname = alt.datasetname,
                    datasetid = alt.datasetid
                }));
            }

            // Add dataset take-over alerts
            if (alertParameters.DatasetTake_Over != null)
            {
                // Take-over rows put Datasettakeover_Email into the shared email column and take
                // the workspace name from Workspacename.
                allAlerts.AddRange(alertParameters.DatasetTake_Over.Select(alt => new AlertslistDetails
                {
                    WorkspaceID = alt.WorkspaceID,
                    WorkspaceName = alt.Workspacename,
                    sharingAccessUserEmail = alt.Datasettakeover_Email,
                    GrantTypeAccess = "NA", // Placeholder for GrantTypeAccess
                    AlertType = alt.AlertType,
                    EmailSendTime = alt.EmailSendTime,
                    AlertCategory = alt.AlertCategory,
                    datasetname = alt.datasetname,
                    datasetid = alt.datasetid
                }));
            }

            // Add dataset refresh history share alerts
            if (alertParameters.DatasetRefreshHistoryShareAlert != null)
            {
                // This category supplies the dataset name and id under DataSetName and DatasetID.
                allAlerts.AddRange(alertParameters.DatasetRefreshHistoryShareAlert.Select(alt => new AlertslistDetails
                {
                    WorkspaceID = "NA", // Placeholder for WorkspaceID
                    WorkspaceName = "NA", // Placeholder for WorkspaceName
                    GrantTypeAccess = "NA",
                    sharingAccessUserEmail = alt.AccessUserEmail,
                    AlertType = alt.AlertType,
                    EmailSendTime = alt.EmailSendTime,
                    AlertCategory = alt.AlertCategory,
                    datasetname = alt.DataSetName,
                    datasetid = alt.DatasetID
                }));
            }

            // Returns the field itself, not a copy, so a second call on the same window would
            // append to the rows already collected.
            return allAlerts;
        }
    }

}
