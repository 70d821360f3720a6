/*
 * Dialog that adds a user to the currently selected Power BI workspace through the Power BI REST
 * API and, on success, sends two notices: one to the added user and one to the signed-in account.
 * It also appends a record of the share to an AlertDetails.json file in a per-client folder. Most
 * of its inputs live in static members of AlertsNotifications: the access token, the selected
 * workspace ID and name, the workspace user list, and the shared email body builder, which this
 * dialog fills before each send and clears in a finally block. Closing the window in any way
 * reloads the workspace user list.
 */
using DevExpress.Xpf.Core;
using PowerAutomateFlowGenerator.Models;
using PowerAutomateFlowGenerator.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using System.IO;
using Newtonsoft.Json;

namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Interaction logic for AddUserWorkspace.xaml
    /// </summary>
    public partial class AddUserWorkspace : Window
    {
        public string buttonClicked = "";
        public bool isDialogClosed = false;
        public Workspace workspace = new Workspace();
        public Logs logger = new Logs(); //Logger.
        /// <summary>
        /// Static, so all instances share one EmailBody; its Body is overwritten from the shared
        /// builder just before each send.
        /// </summary>
        public static EmailBody emailBody = new EmailBody();

        public AddUserWorkspace()
        {
            InitializeComponent();
            // Hooked here so that every close reloads the workspace's user list with the shared
            // access token, whether it comes from Cancel, a successful add or the title bar.
            Closed += EditUserAccess_Closed;
        }
        private async void EditUserAccess_Closed(object sender, EventArgs e)
        {
            await AlertsNotifications.UI_Instance.GetWorkspaceUsers(AlertsNotifications.accessToken);
        }

        public string EmailID { get; set; }
        public string Granttype { get; set; }
        public string accessToken { get; set; }
        public string WorkspaceID { get; set; }

        private async void SbtButton_Click(object sender, RoutedEventArgs e)
        {
            // Read from the shared static on each click rather than at construction, so the value
            // current at click time is used.
            accessToken = AlertsNotifications.accessToken;
            try
            {
                // SelectedIndex -1 means no grant type is chosen. This early return still passes
                // through the finally block, which clears the shared builder.
                if (cmbGrantType.SelectedIndex == -1 || txtUserEmail.Text == "")
                {
                    MessageBox.Show("All fields required to proceed");
                    return;
                }
                // An address that fails the pattern reaches the return in the else branch, and no
                // message is shown.
                bool isEmail = IsEmailValid(txtUserEmail.Text);
                if (isEmail == true)
                {
                    EmailID = txtUserEmail.Text;
                    // The grant type sent to the API is the display text of the chosen
                    // ComboBoxItem, such as "Viewer" or "Admin", sent unchanged.
                    Granttype = (cmbGrantType.SelectedItem as ComboBoxItem)?.Content?.ToString();

                    // Request body with the two fields emailAddress and groupUserAccessRight,
                    // built by concatenating the typed address and the chosen grant name.
                    string AccessObj = "{ \"emailAddress\": \"" + EmailID + "\", \"groupUserAccessRight\": \"" + Granttype + "\" }";
                    string Subject = "Workspace Access Shared";
                    if (string.IsNullOrEmpty(EmailID) && string.IsNullOrEmpty(Granttype))
                    {
                        return;
                    }
                    var GetHeader = "Workspace";
                    using (HttpClient client = new HttpClient())
                    {
                        // POST to the workspace's users endpoint, keyed by the shared selected
                        // workspace ID rather than this window's WorkspaceID property.
                        var addusers = "https://api.powerbi.com/v1.0/myorg/groups/" + AlertsNotifications.selectedWorkspaceID + "/users";
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        var AddToPowerBIServer = new StringContent(AccessObj, Encoding.UTF8, "application/json");
                        HttpResponseMessage getAccessObjResponse = await client.PostAsync(addusers, AddToPowerBIServer);
                        // A success status runs these steps in order: invite email, JSON record,
                        // confirmation email to the signed-in account, then close. A non-success
                        // status skips all of them.
                        if (getAccessObjResponse.IsSuccessStatusCode)
                        {
                            // Body of the first email, addressed to the new user. The workspace
                            // name comes from this window's own Workspace instance, while the
                            // record below uses the shared selected workspace name.
                            AlertsNotifications.emailBodyContentBuilder.AppendLine("You have been granted " + Granttype + " access to \nWorkspace " + workspace.WorkspaceName + " \nby " + LoginMain.usersDetails.EmailId + " \n<br><br>");
                            emailBody.Body = AlertsNotifications.emailBodyContentBuilder.ToString();
                            AlertsNotifications.SendAlertScheduled(EmailID, GetHeader, Subject);
                            buttonClicked = "btn_share_Click";
                            // buttonClicked is set on the line above, so on this path the result
                            // is always "AdocAlert".
                            var boolButtonClickType = buttonClicked == "btn_share_Click" ? "AdocAlert" : "ScheduleAlert";
                            var SharingAlerts = new List<object>();
                            var SharingAlert = new List<object>();
                            // Property names of this anonymous record become the JSON keys written
                            // to the file below.
                            SharingAlert.Add(new
                            {
                                WorkspaceID = AlertsNotifications.selectedWorkspaceID,
                                WorkspaceName = AlertsNotifications.selectedWorkspaceName,
                                sharingAccessUserEmail = EmailID,
                                GrantTypeAccess = Granttype,
                                AlertCategory = GetHeader + " Sharing  alert",
                                EmailSendTime = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"),
                                AlertType = boolButtonClickType
                            });
                            var inputlist = SharingAlert;
                            SharingAlerts.Add(inputlist);
                            var clientName = AlertsNotifications.GetClientName();
                            // The folder is rootFolderPath joined with the client name. It is
                            // created on first use, so the file write below does not fail on a
                            // missing directory.
                            string clientFolderPath = System.IO.Path.Combine(AlertsNotifications.rootFolderPath, clientName);
                            if (!System.IO.Directory.Exists(clientFolderPath))
                            {
                                System.IO.Directory.CreateDirectory(clientFolderPath);
                            }

                            string designFilePath = System.IO.Path.Combine(clientFolderPath, "AlertDetails.json");
                            if (System.IO.File.Exists(designFilePath))
                            {
                                // The existing file is parsed and the record is appended to its
                                // WorkspaceSharingAlert array, which is created if the key is
                                // absent. The whole document is then rewritten indented, so other
                                // top-level keys are kept.
                                var jsonObject = JObject.Parse(System.IO.File.ReadAllText(designFilePath));
                                if (jsonObject.ContainsKey("WorkspaceSharingAlert"))
                                {
                                    // The cast assumes the key holds an array. Any other JSON type
                                    // throws into the outer catch, after the user has already been
                                    // added and the first email sent.
                                    var WorkspaceSharingAlertArray = (JArray)jsonObject["WorkspaceSharingAlert"];
                                    dynamic sharingAlert = inputlist[0];
                                    WorkspaceSharingAlertArray.Add(JObject.FromObject(sharingAlert));
                                }
                                else
                                {
                                    var newAlertSection = new JArray();
                                    dynamic newAlert = inputlist[0];
                                    newAlertSection.Add(JObject.FromObject(newAlert));
                                    jsonObject["WorkspaceSharingAlert"] = newAlertSection;
                                }
                                var updatedJsonData = Newtonsoft.Json.JsonConvert.SerializeObject(jsonObject, Newtonsoft.Json.Formatting.Indented);
                                System.IO.File.WriteAllText(designFilePath, updatedJsonData);
                            }
                            else
                            {
                                // Create a new JSON file with headers if it does not exist
                                var jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(new
                                {
                                    ClientName = AlertsNotifications.GetClientName(),
                                    AccountId = LoginMain.usersDetails.EmailId,
                                    WorkspaceSharingAlert = inputlist,
                                }, Formatting.Indented);
                                // A new file starts with ClientName and AccountId headers, plus
                                // the one-record list as WorkspaceSharingAlert.
                                System.IO.File.WriteAllText(designFilePath, jsonData);
                            }

                            AlertsNotifications.ClearAll();
                            // Body of the second email, a confirmation sent to the signed-in
                            // account.
                            AlertsNotifications.emailBodyContentBuilder.AppendLine("You have shared Workspace " + AlertsNotifications.selectedWorkspaceName + " with user " + EmailID + " and \nUser access type " + Granttype + ".");
                            // After this reassignment, EmailID holds the signed-in account's
                            // address, no longer the added user's.
                            EmailID = LoginMain.usersDetails.EmailId;
                            emailBody.Body = AlertsNotifications.emailBodyContentBuilder.ToString();
                            AlertsNotifications.SendAlertScheduled(EmailID, GetHeader, Subject);

                            AlertsNotifications.ClearAll();
                            MessageBox.Show("Mails have been sent. Please check your inbox for more information.", "Email Sent", MessageBoxButton.OK, MessageBoxImage.Information);
                            this.Close();

                        }
                        else
                        {
                            // Error responses are parsed as JSON, and a message is shown only when
                            // an "error" object exists. A body that is not JSON throws into the
                            // catch below, which shows the parser's message.
                            var response = JObject.Parse(await getAccessObjResponse.Content.ReadAsStringAsync());
                            if (response["error"] != null)
                            {
                                MessageBox.Show((string)response["error"]["message"] ?? "");
                            }
                            return;
                        }
                    }
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the HTTP call, the file access or the email sending is logged
                // and its message shown, and the window stays open.
                logger.LogError(ex, "SbtButton_Click");
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs on every exit, including the early returns, so the shared builder never
                // carries text into the next attempt.
                AlertsNotifications.emailBodyContentBuilder.Clear();
            }
        }

        private bool IsEmailValid(string email)
        {
            // The address must start with a letter and have at least two characters before the @.
            // The domain needs at least two characters, starting and ending with a letter or
            // digit. Then comes a dot and a final part of at least two characters that starts and
            // ends with a letter. A one-character name before the @ is therefore rejected.
            string pattern = @"^[a-zA-Z][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$";
            return Regex.IsMatch(email, pattern);
        }

        private async void CnclButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Shows a description of the chosen access level in lblDescription, the same label
        /// Check_User uses for its warning, so each overwrites the other.
        /// </summary>
        private void cmbGrantType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Get the selected ComboBoxItem
            ComboBoxItem selectedItem = cmbGrantType.SelectedItem as ComboBoxItem;

            if (selectedItem != null)
            {
                // Get the content of the selected item
                string selectedValue = selectedItem.Content.ToString();

                // Update the label with the corresponding description
                string description = GetDescriptionForSelectedItem(selectedValue);
                lblDescription.Content = description;

            }
        }
        /// <summary>
        /// Any unlisted value, including an empty string, gives the "Select Grant type" prompt.
        /// </summary>
        private string GetDescriptionForSelectedItem(string selectedItem)
        {
            switch (selectedItem)
            {
                case "Admin":
                    return "Administrator rights to workspace content";
                case "Contributor":
                    return "Read and explore (ReadExplore) access to workspace";
                case "Member":
                    return "Read,reshare and explore access rights to workspace";
                case "None":
                    return "No access to workspace content";
                case "Viewer":
                    return "Read-only (Read) access to workspace content";
                default:
                    return "Select Grant type";
            }
        }

        /// <summary>
        /// Runs on every keystroke. The match against the shared workspace user list is exact and
        /// case-sensitive, so an address with different casing is not flagged. While an address is
        /// flagged, btnYes stays hidden.
        /// </summary>
        private void Check_User(object sender, TextChangedEventArgs e)
        {
            string textcheck = txtUserEmail.Text;
            bool exists = AlertsNotifications.Workspaceuser.Any(txt => txt.EmailID == textcheck);
            if (exists)
            {
                lblDescription.Content = "This user already has access to the workspace";
                btnYes.Visibility = Visibility.Hidden;
            }
            else
            {
                btnYes.Visibility = Visibility.Visible;
                // Clearing here also removes any grant description shown by the selection handler.
                lblDescription.Content = "";


            }
        }
    }
}
