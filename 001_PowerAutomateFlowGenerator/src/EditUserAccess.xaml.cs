/*
 * Edits one user's role in the currently selected Power BI workspace through the Power BI REST
 * API, using the workspace ID and bearer token held statically on AlertsNotifications. The caller
 * sets userEmail before showing the window, and the combo box choice becomes Access on submit. A
 * role of "None" sends a POST with an emailAddress body; any other role sends a PUT with an
 * identifier body, both to the same workspace users endpoint. On success previousaccess takes the
 * new role and the window closes, and every close asks the shared AlertsNotifications instance for
 * the workspace users again.
 */
namespace PowerAutomateFlowGenerator
{
    using Microsoft.IdentityModel.Tokens;
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for EditUserAccess.xaml
    /// </summary>
    public partial class EditUserAccess : Window

    {
        public EditUserAccess()
        {
            this.InitializeComponent();
            // Binding the window to itself lets the XAML reach AccessTypes and the other
            // properties declared here.
            this.DataContext = this;
            // These five roles are the same ones GetDescriptionForSelectedItem knows; any other
            // value would show its default prompt.
            AccessTypes = new List<string> {"Admin","Contributor","Member","None","Viewer"};
            this.Closed += EditUserAccess_Closed;
        }

        private async void EditUserAccess_Closed(object sender, EventArgs e)
        {
            await AlertsNotifications.UI_Instance.GetWorkspaceUsers(AlertsNotifications.accessToken);
        }

        public List<string> AccessTypes { get; set; }

        public string userEmail { get; set; }

        public string Access { get; set; }

        public string previousaccess { get; set; }

        private async void SbtButton_Click(object sender, RoutedEventArgs e)
        {
            // Access is read from the text shown in the closed combo box rather than from
            // SelectedItem.
            Access = cmbGrantType.SelectionBoxItem.ToString();

            // An empty role shows a message and sends nothing; an empty userEmail falls past both
            // branches, so the click does nothing.
            if (string.IsNullOrEmpty(Access))
            {
                MessageBox.Show("Access can be null");
            }
            else if(!string.IsNullOrEmpty(userEmail))
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                    
                        string apiUrl = $"https://api.powerbi.com/v1.0/myorg/groups/{AlertsNotifications.selectedWorkspaceID}/users";

                   
                        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", AlertsNotifications.accessToken);
                        client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                        string requestBody = $"{{ \"identifier\": \"{userEmail}\", \"principalType\": \"User\", \"groupUserAccessRight\": \"{Access}\" }}";

                        string deleteRequestBody = $"{{ \"emailAddress\": \"{userEmail}\", \"groupUserAccessRight\": \"{Access}\" }}";

                    
                       
                            // The body is chosen by the same Access test that chooses the verb
                            // below, so the two tests must stay in step.
                            using (HttpContent content = new StringContent(Access=="None"? deleteRequestBody : requestBody, Encoding.UTF8, "application/json"))
                            {
                                HttpResponseMessage response;

                                if (Access == "None")
                                {
                                    response = await client.PostAsync(apiUrl, content);
                                }
                                else
                                     response = await client.PutAsync(apiUrl, content);

                                // On a failure status nothing is shown, the window stays open and
                                // previousaccess keeps its earlier value.
                                if (response.IsSuccessStatusCode)
                                {
                                    // The caller compares previousaccess with the old role to decide
                                    // whether to mail. Closing raises Closed, which reloads the
                                    // workspace user list.
                                    previousaccess = Access;
                                    this.Close();
                                }
                            }
                    
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the request is logged and shown, and the window stays
                    // open for another try.
                    AlertsNotifications.logger.LogError(ex, "SbtButton_Click");
                    MessageBox.Show("Error : " + ex.Message);
                }
            }
        }

        private async void CnclButton_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Closed, whose handler also calls GetWorkspaceUsers, so cancelling
            // requests the list there and again here.
            this.Close();
            await AlertsNotifications.UI_Instance.GetWorkspaceUsers(AlertsNotifications.accessToken);
        }

        private void cmbGrantType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null when the selection is cleared, and then the label keeps its
            // previous text.
            var selectedItem = cmbGrantType.SelectedItem?.ToString();
            if (selectedItem != null)
            {
                var description = GetDescriptionForSelectedItem(selectedItem);
                lblDescription.Content = description;
            }
        }

        private string GetDescriptionForSelectedItem(string selectedItem)
        {
            // Return description based on the selected item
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

                // Any text outside the five roles falls back to this prompt.
                default:
                    return "Select Grant type"; 
            }
        }
    }
}
