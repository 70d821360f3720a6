/*
 * Lets a signed-in user register a license key or have their stored key emailed to them again.
 * Submit decrypts the typed key and derives an expiry date from its last two characters. It then
 * updates the current user's document in the MongoDB "Users" collection and reports the result
 * through the public flags. Resend fetches the user's details through App.CommonService and mails
 * the stored key back to the same address. Both paths identify the user by LoginMain.userid, so
 * that value must be set before this window is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using PowerAutomateFlowGenerator.Services;
using static PowerAutomateFlowGenerator.App;
using PowerAutomateFlowGenerator.Models;
using Newtonsoft.Json.Linq;
using MongoDB.Driver;
using Application = System.Windows.Application;
using PowerAutomateFlowGenerator.Helpers;

namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Interaction logic for LicenseRegister.xaml
    /// </summary>
    public partial class LicenseRegister : Window
    {
        public PowerAutomateFlowGenerator.Services.Logs logger = new PowerAutomateFlowGenerator.Services.Logs();
        public readonly PowerAutomateFlowGenerator.Services.MongoDbContext _dbContext;
        /// <summary>
        /// Becomes true only when the database update reports exactly one modified document, so a
        /// caller can check it after the window closes.
        /// </summary>
        public bool islicenseRegisterd = false;
        /// <summary>
        /// Static, so it outlives this window; it is set together with islicenseRegisterd and is
        /// never reset here.
        /// </summary>
        public static bool popupvisible = false;

        public LicenseRegister()
        {
            InitializeComponent();
            txtLicenseKey.Focus();
            // Every window shares the MongoDbContext.Instance connection rather than opening its
            // own.
            _dbContext = PowerAutomateFlowGenerator.Services.MongoDbContext.Instance;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void SubmitButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                string clientLicenseKey = txtLicenseKey.Text;
                // Registration goes ahead only when the typed text equals
                // LoginMain._fullRegistryPath exactly; any other input falls through to Close with
                // no message.
                if (clientLicenseKey == LoginMain._fullRegistryPath)
                {
                    string decryptRegistryValue = License_Helper.LicenseKeyDecrypt(txtLicenseKey.Text);
                    // The last two characters of the decrypted key are read as a day count. A
                    // value ending in "30" gives an expiry 30 days from now in UTC, stored as a
                    // yyyy-MM-dd string. Non-digit endings make Convert throw, and the catch below
                    // handles that.
                    int appendValue = Convert.ToInt32(decryptRegistryValue.Substring(decryptRegistryValue.Length - 2));
                    DateTime licenseExpiry = DateTime.UtcNow.AddDays(appendValue);
                    String ss = licenseExpiry.ToString("yyyy-MM-dd");
                    String aa = decryptRegistryValue + licenseExpiry.ToString("yyyy-MM-dd");
                    var filter = MongoDB.Driver.Builders<PowerAutomateFlowGenerator.Models.Users>.Filter.Eq(u => u.EmailId, LoginMain.userid);
                    // The three Set calls form one update, so expiry, active flag and key are
                    // written together in a single UpdateOne on the document matched by email.
                    var update = MongoDB.Driver.Builders<Users>.Update.Combine(MongoDB.Driver.Builders<PowerAutomateFlowGenerator.Models.Users>.Update.Set(u => u.LicenseKey_Expiry, ss).Set(u => u.IsActive, true).Set(u => u.LicenseKey, clientLicenseKey));
                    UpdateResult updateResult = _dbContext.GetCollection<PowerAutomateFlowGenerator.Models.Users>("Users").UpdateOne(filter, update);
                    // MongoDB counts a document as modified only if a value actually changed, so
                    // resubmitting identical values yields zero and shows the failure message.
                    if (updateResult.ModifiedCount == 1)
                    {
                        MessageBoxHelper.ShowMessageInformation("Registered successfully", "Information");
                        islicenseRegisterd = true;
                        popupvisible = true;
                    }
                    else
                    {
                        MessageBoxHelper.ShowMessageError("Failed to register. Please try again.", "Error");
                    }
                }
                // The window closes whether registration succeeded, failed or was skipped.
                this.Close();
            }
            catch (Exception ex)
            {
                // Exceptions are logged only: Close is skipped, so the window stays open and the
                // user sees no error.
                logger.LogError(ex, "SubmitButton_Click");
            }
        }

        private async void ResendButton_Click(object sender, RoutedEventArgs e)
        {
            List<string> recipients = new List<string>();
            StringBuilder emailBodyContentBuilder = new StringBuilder();
            try
            {
                Cursor = System.Windows.Input.Cursors.Wait;
                recipients.Add(LoginMain.userid);
                var resultset = await App.CommonService.GetUserDetails(LoginMain.userid);
                // A stored key equal to this fixed marker is treated as expired, and the user gets
                // a warning instead of an email.
                if (resultset.LicenseKey != "[=eXp!rEd=]")
                {
                    // First and last names are joined with no space between them. If both are null
                    // the greeting reads "Hi PowerIQuser,".
                    emailBodyContentBuilder.Append("Hi " + (resultset.FirstName ?? "PowerIQ") + "" + (resultset.LastName ?? "user") + ",<br/><br/>");
                    emailBodyContentBuilder.Append("Please find the License key registered for your EmailID:" + resultset.EmailId + "<br/>");
                    emailBodyContentBuilder.Append("<b> License key : " + resultset.LicenseKey + "</b>");
                    emailBodyContentBuilder.Append("<br/><br/>");
                    emailBodyContentBuilder.AppendLine();

                    string emailcontent = emailBodyContentBuilder.ToString();
                    CommonEmailBody commonEmailBody = new CommonEmailBody
                    {
                        Receipents = recipients,
                        Content = emailcontent,
                        Subject = "PowerIQ Licensekey"
                    };
                    // The success message is shown only after the send has been awaited; a failed
                    // send goes to the catch and is logged.
                    await App.CommonService.CommonSendEmail(commonEmailBody);
                    MessageBoxHelper.ShowMessageInformation("Emails sent suuccessfully,Please check your inbox/jnuk", "Information");
                }
                else
                {
                    MessageBoxHelper.ShowMessageExclamation("LicenseKey has been expired. Please contact poweriq-support@vendor.example", "Attention");
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Resend LicenseKey Button");

            }
            finally
            {
                // The finally block always restores the arrow cursor, even when the lookup or the
                // send throws.
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                recipients = null;
                emailBodyContentBuilder?.Clear();
            }
        }
    }
}
