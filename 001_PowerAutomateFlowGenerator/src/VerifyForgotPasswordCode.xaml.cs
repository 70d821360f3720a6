/*
 * Second step of password recovery: checks a typed code against the ResetPasswordCode stored on
 * the user's document. It unlocks the Reset Password button only on a match. The email comes from
 * ForgotPassword.ForgotpasswordEmail at construction and is used exactly as stored, without
 * lowercasing. A successful verify enables btnResetPassword, and its handler swaps this window for
 * ResetPassword. Close exits the process, and the back link reopens LoginMain.
 */
using System;
using System.Windows;
using System.Windows.Input;
using PowerAutomateFlowGenerator.Services;
using PowerAutomateFlowGenerator.Helpers;
using MongoDB.Bson.IO;
using MongoDB.Driver;
using PowerAutomateFlowGenerator.Models;
using System.Linq;

namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Interaction logic for VerifyForgotPasswordCode.xaml
    /// </summary>
    public partial class VerifyForgotPasswordCode : Window
    {
        public static VerifyForgotPasswordCode _uiInstance; public string forgottenUserEmailId;public PowerAutomateFlowGenerator.Services.MongoDbContext _dbContext;
        public VerifyForgotPasswordCode()
        {
            InitializeComponent();
            _uiInstance = this;
            txtCode.Focus();
            // Each click re-reads the user document, so a code regenerated elsewhere is picked up
            // without reopening the window.
            forgottenUserEmailId = ForgotPassword.ForgotpasswordEmail;_dbContext = PowerAutomateFlowGenerator.Services.MongoDbContext.Instance;
        }
        private void btnVerify_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Loader.Visibility = System.Windows.Visibility.Visible;
                if (!ValidateUser())
                {
                    Loader.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }
                var collection = _dbContext.GetCollection<PowerAutomateFlowGenerator.Models.Users>("Users");
                // If no user matches this email, neither message appears and the reset button
                // keeps its current state.
                var resultset = collection.Find(u => u.EmailId == forgottenUserEmailId).FirstOrDefault();
                if (resultset != null)
                {
                    // Exact, case-sensitive comparison with the untrimmed text, so stray spaces
                    // around the typed code cause a mismatch.
                    if (resultset.ResetPasswordCode == txtCode.Text)
                    {
                        MessageBoxHelper.ShowMessageInformation("Verification success, click 'Reset Password' link to reset your password", "Information");
                        btnResetPassword.IsEnabled = true;
                    }
                    else
                    {
                        MessageBoxHelper.ShowMessageError("Verification failed", "Error");
                        // Any failed attempt disables the button again, even if an earlier attempt
                        // had enabled it.
                        btnResetPassword.IsEnabled = false;
                    }
                }

                Loader.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private bool ValidateUser()
        {
            try
            {
                // The empty check trims spaces, but btnVerify_Click compares the untrimmed text.
                if (txtCode.Text.Trim().Length == 0)
                {
                    MessageBoxHelper.ShowMessageWarning("Verification Code cannot be empty", "Warning");
                    txtCode.Focus();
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
            System.Environment.Exit(0);
        }
        private void VerifyForgotPasswordCodeWindow_Closed(object sender, EventArgs e)
        {
        }
        private void BackToLogin_Click(object sender, RoutedEventArgs e)
        {
            LoginMain login = new LoginMain();
            this.Close();
            login.ShowDialog();
            login.Focus();
        }
        private void btnResetPassword_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ResetPassword ResetPasswordView = new ResetPassword();
                // The current window closes before the new one opens, and ShowDialog blocks until
                // ResetPassword is dismissed. Any exception here is swallowed silently.
                this.Close();
                ResetPasswordView.ShowDialog();
                ResetPasswordView.Focus();
            }
            catch (Exception)
            {
                
            }
        }
    }
}
