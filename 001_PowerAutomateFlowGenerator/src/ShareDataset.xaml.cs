/*
 * Collects one sharing grant for a dataset in a modal dialog: a recipient email, a principal type
 * and an access right. Choosing an item in either combo shows a matching description in a label.
 * SbtButton_Click validates the inputs, copies them into EmailID, Principal_type and UserAccess,
 * and sets DialogResult to true, which closes the dialog so callers can read those properties.
 * Cancelling sets isDialogCancelled and closes without setting DialogResult.
 */
using System;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Windows;
using Page = System.Windows.Controls.Page;
using System.Text.Json;
using DevExpress.Xpf.Core;
using System.Windows.Threading;
using DevExpress.Xpf.Grid;
using System.Windows.Controls;
using System.Configuration.Install;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PowerAutomateFlowGenerator.Services;
using Button = System.Windows.Controls.Button;


namespace PowerAutomateFlowGenerator
{
    public partial class ShareDataset : Window
    {
        public static Logs logger = new Logs();
        /// <summary>
        /// Set only by the cancel button; closing the window another way leaves it false, so
        /// callers can tell the two apart.
        /// </summary>
        public bool isDialogCancelled = false;
        public string EmailID { get; set; }
        public string Principal_type { get; set; }
        public string UserAccess { get; set; }
        public ShareDataset()
        {
            InitializeComponent();
        }
        private void cmbPrincipaltype_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem selectedItem = cmbPrincipaltype.SelectedItem as ComboBoxItem;
            if (selectedItem != null)
            {
                string selectedContent = selectedItem.Content.ToString();
                string description = GetDescriptionForPrincipal(selectedContent);
                PrincDescription.Content = description;
            }
        }

        /// <summary>
        /// Keys are the exact ComboBoxItem texts; any other text, including an item added without a
        /// case here, falls back to the prompt.
        /// </summary>
        private string GetDescriptionForPrincipal(string selectedItem)
        {
            switch (selectedItem)
            {
                case "App":
                    return "Service principal type";
                case "Group":
                    return "Group principal type";
                case "Member":
                    return "Read,reshare and explore access rights to workspace";
                case "None":
                    return "No principal type. Use for whole organization level access.";
                case "User":
                    return "User principal type";
                default:
                    return "Select atleast one to proceed";
            }
        }

        private void cmbUserAccess_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem selectedItem = cmbUserAccess.SelectedItem as ComboBoxItem;
            if (selectedItem != null)
            {
                string selectedContent = selectedItem.Content.ToString();
                string description = GetDescriptionForUserAccess(selectedContent);
                lblDescription.Content = description;
            }
        }

        /// <summary>
        /// Matches by exact item text in the same way, with the same prompt as the fallback.
        /// </summary>
        private string GetDescriptionForUserAccess(string selectedItem)
        {
            switch (selectedItem)
            {
                case "Read":
                    return "Grants Read access to the content in the dataset";
                case "ReadExplore":
                    return "Grants Read and Explore access to the content in the dataset";
                case "ReadReshare":
                    return "Grants Read and Reshare access to the content in the dataset";
                case "ReadReshareExplore":
                    return "Grants Read, Reshare, and Explore access to the content in the dataset";
                default:
                    return "Select atleast one to proceed";
            }
        }

        /// <summary>
        /// Selections are checked before the email, so a missing selection is reported even when
        /// the address is also invalid. Setting DialogResult throws InvalidOperationException when
        /// the window was opened with Show rather than ShowDialog; the catch then logs it and shows
        /// the message.
        /// </summary>
        private void SbtButton_Click(object sender, RoutedEventArgs e)
        {
            try 
            {
                if (cmbPrincipaltype.SelectedIndex == -1 || cmbUserAccess.SelectedIndex == -1)
                {
                    System.Windows.MessageBox.Show("All fields required to proceed");

                }
                else if (IsEmailValid(txtUserEmail.Text))
                {
                    // Save the form data to properties or fields
                    EmailID = txtUserEmail.Text;
                    // The properties receive the item text, the same strings the description
                    // lookups match on.
                    Principal_type = (cmbPrincipaltype.SelectedItem as ComboBoxItem)?.Content?.ToString();
                    UserAccess = (cmbUserAccess.SelectedItem as ComboBoxItem)?.Content?.ToString();
                    // Close the dialog with DialogResult = true
                    DialogResult = true;
                }
                else
                {

                    System.Windows.MessageBox.Show("Enter a valid email address");
                }
            }
            catch (Exception ex) 
            {
                logger.LogError(ex, @"SbtButton_Click");
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void CnclButton_Click(object sender, RoutedEventArgs e)
        {
            isDialogCancelled = true;
            this.Close();
        }

        /// <summary>
        /// Same pattern as the recipient check in SetTrigger, so both forms accept and reject the
        /// same addresses.
        /// </summary>
        private bool IsEmailValid(string email)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(email, @"^[a-zA-Z][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$");
        }



    }
}
