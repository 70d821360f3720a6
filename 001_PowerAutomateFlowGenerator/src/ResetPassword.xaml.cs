/*
 * Sets a new password for the account whose address was entered on the ForgotPassword screen. It
 * then returns the user to the login window. The target email is read from
 * ForgotPassword.ForgotpasswordEmail when the window is built, so that static must already be set.
 * After the two password boxes pass ValidateUser, the user's document is fetched and its password
 * replaced with a BCrypt hash. The whole document is then written back. The close button exits the
 * whole process, while the back link reopens LoginMain.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MongoDB.Bson.IO;
using NodaTime;
using PowerAutomateFlowGenerator.Helpers;
using MongoDB.Driver;
using PowerAutomateFlowGenerator.Services;
using PowerAutomateFlowGenerator.Models;

namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Interaction logic for ResetPassword.xaml
    /// </summary>
    public partial class ResetPassword : Window
    {
        /// <summary>
        /// _uiInstance points to the most recently built window; logger is static, so all instances
        /// share it.
        /// </summary>
        public static ResetPassword _uiInstance; public static PowerAutomateFlowGenerator.Services.Logs logger = new PowerAutomateFlowGenerator.Services.Logs();
        public string forgottenUserEmailId;public PowerAutomateFlowGenerator.Services.MongoDbContext _dbContext;
        public ResetPassword()
        {
            InitializeComponent();
            _uiInstance = this;
            txtNewPassword.Focus();
            // Lowercases the stored address before any query, so lookups assume emails are saved
            // in lowercase. A null address would throw here, inside the constructor.
            forgottenUserEmailId = ForgotPassword.ForgotpasswordEmail.ToLower();_dbContext = PowerAutomateFlowGenerator.Services.MongoDbContext.Instance;
        }
        private void btnGetResetPasswordLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Loader.Visibility = System.Windows.Visibility.Visible;
                if (ValidateUser())
                {
                    var collection = _dbContext.GetCollection<PowerAutomateFlowGenerator.Models.Users>("Users");
                    // If no user matches, nothing is written and the loader just hides, with no
                    // message shown.
                    PowerAutomateFlowGenerator.Models.Users resultset = collection.Find(u => u.EmailId == forgottenUserEmailId).FirstOrDefault();
                    if (resultset != null)
                    {
                        // Hashing the confirm box is equivalent to hashing the new box, because
                        // ValidateUser has already required the two to be equal.
                        resultset.Password = BCrypt.Net.BCrypt.HashPassword(txtConfirmPassword.Password);
                        // ReplaceOne writes back the entire fetched document with only the
                        // password changed.
                        collection.ReplaceOne(b => b.EmailId == forgottenUserEmailId, resultset);
                        MessageBoxHelper.ShowMessageInformation("Your password has been reset successfully.", "Information");
                        LoginMain ss = new LoginMain();
                        // This window closes first; ShowDialog then blocks until the login window
                        // is dismissed.
                        Close();
                        ss.ShowDialog();
                        ss.Focus();
                    }
                }
                Loader.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Loader.Visibility = System.Windows.Visibility.Collapsed;
                logger.LogError(ex, "btnGetResetPasswordLink_Click");
                MessageBoxHelper.ShowMessageInformation("Password update failed. Please try again", "Information");
            }
        }
        private bool ValidateUser()
        {
            try
            {
                // Trim is applied only to the empty checks, so whitespace-only input is rejected.
                // The equality check and the hash use the untrimmed text.
                if (txtNewPassword.Password.Trim().Length == 0)
                {
                    MessageBoxHelper.ShowMessageError("New Password cannot be empty.", "Error");
                    txtNewPassword.Focus();
                    return false;
                }
                else if (txtConfirmPassword.Password.Trim().Length == 0)
                {
                    MessageBoxHelper.ShowMessageError("Confirm Password cannot be empty.", "Error");
                    txtNewPassword.Focus();
                    return false;
                }
                else if (txtNewPassword.Password != txtConfirmPassword.Password)
                {
                    MessageBoxHelper.ShowMessageError("New Password and Confirm Password should match.", "Error");
                    txtNewPassword.Focus();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    MessageBox.Show(ex.Message);
                }
                else
                {
                    MessageBox.Show("Invalid Details");
                }
                this.Cursor = Cursors.Arrow;
                return false;
            }
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole application, not just this window.
            System.Environment.Exit(0);
        }
        private void ResetPasswordWindow_Closed(object sender, EventArgs e)
        {
        }
        private void BackToLogin_Click(object sender, RoutedEventArgs e)
        {
            LoginMain login = new LoginMain();
            this.Close();
            login.ShowDialog();
            login.Focus();
        }
    }
}
