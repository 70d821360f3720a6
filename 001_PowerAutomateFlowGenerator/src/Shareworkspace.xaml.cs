/*
 * Lets a workspace admin add, edit and remove users of the selected Power BI workspace through the
 * Power BI REST groups/users endpoints, then sends mail about each change through
 * AlertsNotifications. The window takes its access token, workspace ID and cached user list from
 * static members of AlertsNotifications, and the signed-in email from LoginMain.usersDetails, so
 * these must be set before it opens. The constructor starts the admin check without awaiting it,
 * so isAdmin stays false, and every button refuses, until that request returns and lists the
 * signed-in user as Admin. Deleting re-reads the admin list from the service, while editing checks
 * the last-admin rule against the cached AlertsNotifications.Workspaceuser list.
 */
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using PowerAutomateFlowGenerator.Services;
using PowerAutomateFlowGenerator.Models;

namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Interaction logic for Shareworkspace.xaml
    /// </summary>
    public partial class Shareworkspace : Window
    {
        /// <summary>
        /// Static, so every Shareworkspace window shares one UI_Instance.
        /// </summary>
        public static UI_Instance Instance { get; set; } = new UI_Instance();
        private bool adminDeletedUser;
        public string selectedwrkspcID { get; set; }

        public string accessToken { get; set; }
        public string useremail { get; set; }


        public bool isAdmin { get; set; } = false;
        public string EmailID { get; set; }

        public string Granttype { get; set; }

        public string WorkspaceID { get; set; }
        public string SelectedEmail { get; set; }
        public string SelectedAccess { get; set; }

        /// <summary>
        /// One static logger shared by all instances; each catch block passes its method name as
        /// the context.
        /// </summary>
        public static Logs logger = new Logs();
        public bool isDialogClosed = false;

        public Shareworkspace()
        {
            InitializeComponent();
            // The returned task is not awaited, so the constructor returns before the request
            // finishes and isAdmin is set later by the continuation.
            isUserWorkspaceAdmin();
        }

        private async void btn_AddUser_Click(object sender, RoutedEventArgs e)
        {
            if (isAdmin)
            {
                AddUserWorkspace addUserWorkspace = new AddUserWorkspace() { Owner = this };
                addUserWorkspace.ShowDialog();
            }
            else
            {
                MessageBox.Show("You can't do this..\nSince you are not an admin to this workspace");
            }

        }

        private async void btn_Deleteuser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isAdmin)
                {
                    // The token is read again from AlertsNotifications here and not reused from
                    // the constructor's check.
                    accessToken = AlertsNotifications.accessToken;

                    var selectedItem = dxg_Workspaceusers.SelectedItem as PowerAutomateFlowGenerator.Models.Workspaceusers;

                    if (selectedItem == null)
                    {
                        MessageBox.Show("Please select a user to delete.");
                        return;
                    }

                    SelectedEmail = selectedItem.EmailID;
                    string selectedName = selectedItem.Name;

                    // Only Yes continues; No, Cancel and closing the box all fall through and
                    // nothing is deleted.
                    MessageBoxResult res = MessageBox.Show("You are about to Delete " + selectedName + " from this Workspace \n\nDo you want to continue?", "Confirmation", MessageBoxButton.YesNoCancel);


                    if (res == MessageBoxResult.Yes)
                    {
                        // The admin list is fetched live from the service instead of read from the
                        // grid. If that request fails, the error is shown and nothing is deleted.
                        List<PowerAutomateFlowGenerator.Models.Workspaceusers> adminUsers = await GetAdminUsersAsync();

                        // Guards against removing the last admin, judged by the admin list just
                        // fetched and not by the grid.
                        if (CanDeleteUser(adminUsers, SelectedEmail))
                        {
                            ShareDataset shareDataset = new ShareDataset();
                            var userAccess = shareDataset.UserAccess;

                            // The user is addressed by email in the path, against the workspace ID
                            // stored in AlertsNotifications.
                            string url = $"https://api.powerbi.com/v1.0/myorg/groups/{AlertsNotifications.selectedWorkspaceID}/users/{SelectedEmail}";

                            using (HttpClient httpClient = new HttpClient())
                            {
                                httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {accessToken}");

                                HttpResponseMessage response = await httpClient.DeleteAsync(url);

                                // Any non-success status shows a generic failure message; the
                                // status code and body are not read.
                                if (response.IsSuccessStatusCode)
                                {
                                    // Awaited, so an exception from the email sending or the grid
                                    // refresh is caught by the try block here.
                                    await HandleSuccessDeleteAsync(SelectedEmail);
                                }
                                else
                                {
                                    MessageBox.Show("Failed to delete user. Please try again.");
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show("You cannot delete the last admin user. At least one admin user must remain in the workspace.");
                        }
                    }
                }
                else
                {
                    MessageBox.Show("You can't do this. Since you are not an admin to this workspace");
                }


            }
            catch (Exception Ex)
            {
                logger.LogError(Ex, "btn_Deleteuser_Click");
                MessageBox.Show(Ex.Message);
            }
        }

        /// <summary>
        /// Allows the delete when two or more admins exist, or when the only admin is someone else.
        /// With admins [a@x, b@x] deleting a@x gives true; with [a@x] deleting a@x gives false and
        /// deleting b@x gives true; with an empty list it gives false. The email comparison is
        /// exact and case-sensitive.
        /// </summary>
        private bool CanDeleteUser(List<PowerAutomateFlowGenerator.Models.Workspaceusers> adminUsers, string selectedEmail)
        {
            return adminUsers.Count > 1 || (adminUsers.Count == 1 && adminUsers[0].EmailID != selectedEmail);
        }

        /// <summary>
        /// Returns only the users whose groupUserAccessRight is exactly "Admin", each carrying only
        /// EmailID. An empty "value" array gives an empty list, which makes CanDeleteUser refuse.
        /// </summary>
        private async Task<List<PowerAutomateFlowGenerator.Models.Workspaceusers>> GetAdminUsersAsync()
        {
            List<PowerAutomateFlowGenerator.Models.Workspaceusers> adminUsers = new List<PowerAutomateFlowGenerator.Models.Workspaceusers>();
            try
            {
                string url = $"https://api.powerbi.com/v1.0/myorg/groups/{AlertsNotifications.selectedWorkspaceID}/users";

                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {accessToken}");

                    HttpResponseMessage response = await httpClient.GetAsync(url);

                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        JObject jsonContent = JObject.Parse(content);
                        JArray value = (JArray)jsonContent["value"];
                        foreach (JObject userObject in value)
                        {
                            string displayName = (string)userObject["displayName"];
                            string email = (string)userObject["emailAddress"];
                            string access = (string)userObject["groupUserAccessRight"];
                            string principalType = (string)userObject["principalType"];

                            if (access == "Admin")
                            {
                                PowerAutomateFlowGenerator.Models.Workspaceusers adminObj = new PowerAutomateFlowGenerator.Models.Workspaceusers()
                                {
                                    EmailID = email,
                                };
                                adminUsers.Add(adminObj);
                            }
                        }
                    }
                    else
                    {
                        Console.WriteLine($"Error: {response.StatusCode} - {response.ReasonPhrase}");
                        // Thrown inside the try, so it is logged below and rethrown to
                        // btn_Deleteuser_Click, which shows its message instead of deleting.
                        throw new HttpRequestException($"Failed to read the workspace users: {response.StatusCode} - {response.ReasonPhrase}");
                    }
                }
            }
            catch (Exception Ex)
            {
                logger.LogError(Ex, "GetAdminUsersAsync");
                Console.WriteLine("Exception: " + Ex.Message);
                // Rethrow keeps the original stack trace for the caller's catch.
                throw;
            }

            return adminUsers;
        }

        private async Task HandleSuccessDeleteAsync(string selectedEmail)
        {
            // Handle success scenario, for example, refresh the UI
            string subject = "Access removed";
            string header = "Workspace Access has been removed";
            // The acting user's email is copied into the EmailID property and used as the second
            // mail recipient.
            EmailID = LoginMain.usersDetails.EmailId;

            // One body line is built in the shared static builder and both mails below use it;
            // ClearAll runs only after both sends.
            AlertsNotifications.emailBodyContentBuilder.AppendLine(AlertsNotifications.selectedWorkspaceName + " Workspace access has been removed for the user " + selectedEmail + " by " + EmailID + ".");
            AlertsNotifications.SendAlertScheduled(selectedEmail, subject, header);
            AlertsNotifications.SendAlertScheduled(EmailID, subject, header);
            AlertsNotifications.ClearAll();
            MessageBox.Show("Mails have been sent. Please check your inbox for more information.", "Email Sent", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            // Reloads the workspace users with the current token after the mails are sent.
            await AlertsNotifications.UI_Instance.GetWorkspaceUsers(accessToken);
        }

        private async void btn_Edituser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isAdmin)
                {
                    var selectedItem = dxg_Workspaceusers.SelectedItem as PowerAutomateFlowGenerator.Models.Workspaceusers;
                    // SelectedItem is cast with as, so with no row selected this line throws and
                    // the catch below shows the message.
                    SelectedEmail = selectedItem.EmailID;
                    SelectedAccess = selectedItem.UserAccess;
                    // This local hides the useremail property; it is the acting user shown in the
                    // mail text and used as the second recipient.
                    string useremail = LoginMain.usersDetails.EmailId;

                    // Uses the cached list, so the count reflects the last load of
                    // AlertsNotifications.Workspaceuser, not the service.
                    if (IsLastAdmin(SelectedEmail))
                    {
                        MessageBox.Show("Cannot edit the last admin user. At least one admin is required in the workspace.");
                        return;
                    }

                    EditUserAccess editUserAccess = new EditUserAccess();
                    editUserAccess.userEmail = SelectedEmail;
                    editUserAccess.txtUserEmail.Text = SelectedEmail;
                    editUserAccess.previousaccess = SelectedAccess;
                    editUserAccess.Owner = this;
                    // ShowDialog blocks until the edit window closes, so previousaccess is read
                    // below only after the user is done.
                    editUserAccess.ShowDialog();

                    // Mail and refresh happen only when previousaccess on the dialog no longer
                    // equals the access read from the grid; otherwise nothing further happens.
                    if (SelectedAccess != editUserAccess.previousaccess)
                    {
                        string subject = "Access Updated";
                        string header = "Workspace Access has been updated";
                        // The two mails get different bodies, the second also naming the affected
                        // user, with ClearAll called after each send before the next AppendLine.
                        AlertsNotifications.emailBodyContentBuilder.AppendLine(AlertsNotifications.selectedWorkspaceName + " Workspace access has been updated to " + editUserAccess.previousaccess + " by " + useremail + ".");
                        AlertsNotifications.SendAlertScheduled(SelectedEmail, subject, header);
                        AlertsNotifications.ClearAll();
                        AlertsNotifications.emailBodyContentBuilder.AppendLine(AlertsNotifications.selectedWorkspaceName + " Workspace access has been updated to " + editUserAccess.previousaccess + " by " + useremail + " for the user: " + SelectedEmail);
                        AlertsNotifications.SendAlertScheduled(useremail, subject, header);
                        AlertsNotifications.ClearAll();
                        MessageBox.Show("Mails have been sent. Please check your inbox for more information.", "Email Sent", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        await AlertsNotifications.UI_Instance.GetWorkspaceUsers(accessToken);
                        // The grid is rebound to the reloaded static list so it shows the new
                        // access.
                        dxg_Workspaceusers.ItemsSource = AlertsNotifications.Workspaceuser;
                    }
                }
                else
                {
                    MessageBox.Show("You can't do this..\nSince you are not an admin to this workspace");
                }
            }
            catch (Exception Ex)
            {
                logger.LogError(Ex, "btn_Edituser_Click");
                MessageBox.Show(Ex.Message);
            }
        }

        /// <summary>
        /// True only when exactly one cached user is Admin and that user is the given email, e.g.
        /// one admin a@x and userEmail a@x.
        /// </summary>
        private bool IsLastAdmin(string userEmail)
        {
            return GetAdminCount() == 1 && IsUserAdmin(userEmail);
        }

        private int GetAdminCount()
        {
            // Matches "Admin" exactly, so a differently cased value is not counted.
            return AlertsNotifications.Workspaceuser.Count(user => user.UserAccess == "Admin");
        }

        private bool IsUserAdmin(string userEmail)
        {
            return AlertsNotifications.Workspaceuser.Any(user => user.EmailID == userEmail && user.UserAccess == "Admin");
        }

        /// <summary>
        /// Sets isAdmin and returns it: true only if some entry's email equals the signed-in email
        /// and its access right is Admin, both compared ignoring case.
        /// </summary>
        public async Task<bool> isUserWorkspaceAdmin()
        {
            accessToken = AlertsNotifications.accessToken;
            selectedwrkspcID = AlertsNotifications.selectedWorkspaceID;
            useremail = LoginMain.usersDetails.EmailId;
            string apiUrl = "https://api.powerbi.com/v1.0/myorg/groups/" + selectedwrkspcID + "/users";

            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                HttpResponseMessage response = await client.GetAsync(apiUrl);

                if (response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    JObject parsedResult = JObject.Parse(content);
                    JArray datasetsArray = (JArray)parsedResult["value"];

                    // Reset before the scan so an earlier true does not carry over when the user
                    // is no longer listed as Admin.
                    isAdmin = false;
                    foreach (var item in datasetsArray)
                    {
                        string emailAddress = (string)item["emailAddress"];
                        string userAccessRole = (string)item["groupUserAccessRight"];

                        if (string.Equals(emailAddress, useremail, StringComparison.OrdinalIgnoreCase) && string.Equals(userAccessRole, "Admin", StringComparison.OrdinalIgnoreCase))
                        {
                            isAdmin = true;
                            // The first match is enough, so the scan stops there.
                            break;
                        }
                    }



                    return isAdmin;
                }
                else
                {
                    // Handle error response
                    return false;
                }
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception)
            {
            }

        }
    }
}
