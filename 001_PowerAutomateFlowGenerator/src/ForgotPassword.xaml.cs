/*
 * Starts a password reset for a registered user. The handler normalises the typed email, writes a
 * new six-digit code to that user's ResetPasswordCode, mails the code, and then replaces this
 * window with VerifyForgotPasswordCode. The static ForgotpasswordEmail is how the address reaches
 * the next window, so it is set before that window opens.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Windows;
using MongoDB.Driver;
using PowerAutomateFlowGenerator.Helpers;
using PowerAutomateFlowGenerator.Models;
using PowerAutomateFlowGenerator.Services;

namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Takes the email of a registered user, stores a new reset code on that user and mails it,
    /// then opens VerifyForgotPasswordCode, which reads the email from ForgotpasswordEmail.
    /// </summary>
    public partial class ForgotPassword : Window
    {
        public static string ForgotpasswordEmail;
        public static Logs logger = new Logs();
        public MongoDbContext _dbContext;

        public ForgotPassword()
        {
            InitializeComponent();
            txtEmail.Focus();
            _dbContext = MongoDbContext.Instance;
        }

        private async void btnSendCode_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Trimmed and lower-cased before the database match, so EmailId finds the user
                // only when it is stored in lower case.
                string email = txtEmail.Text.Trim().ToLower();
                if (email.Length == 0)
                {
                    MessageBoxHelper.ShowMessageWarning("Email cannot be empty", "Warning");
                    txtEmail.Focus();
                    return;
                }
                Loader.Visibility = Visibility.Visible;
                string resetCode = NewResetCode();
                var update = Builders<Users>.Update.Set(u => u.ResetPasswordCode, resetCode);
                // The code is stored before the mail is sent. If sending throws, the new code
                // stays on the user and the error is only logged. MatchedCount of zero means no
                // user has this email.
                UpdateResult result = await _dbContext.GetCollection<Users>("Users").UpdateOneAsync(u => u.EmailId == email, update);
                if (result.MatchedCount == 0)
                {
                    MessageBoxHelper.ShowMessageError("No user is registered with this email", "Error");
                    // The return still runs the finally block, so the loader is hidden.
                    return;
                }
                ForgotpasswordEmail = email;
                await App.CommonService.CommonSendEmail(new CommonEmailBody
                {
                    Receipents = new List<string> { email },
                    Subject = "PowerIQ Password Reset Code",
                    Content = "Your password reset code is: <b>" + resetCode + "</b><br/><br/>"
                });
                MessageBoxHelper.ShowMessageInformation("A verification code has been sent to your email", "Information");
                VerifyForgotPasswordCode verifyCode = new VerifyForgotPasswordCode();
                // This window closes before ShowDialog, so the verify window opens modal with no
                // owner.
                this.Close();
                verifyCode.ShowDialog();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "btnSendCode_Click");
            }
            finally
            {
                Loader.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>A random six-digit code.</summary>
        private static string NewResetCode()
        {
            // Four bytes from the cryptographic generator become a uint, which is reduced modulo
            // 1000000 and padded to six digits. For example, 4294967295 gives "967295", and 42
            // gives "000042".
            byte[] bytes = new byte[4];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return (BitConverter.ToUInt32(bytes, 0) % 1000000).ToString("D6");
        }

        /// <summary>
        /// Opens a new login window and closes this one first.
        /// </summary>
        private void BackToLogin_Click(object sender, RoutedEventArgs e)
        {
            LoginMain login = new LoginMain();
            this.Close();
            login.ShowDialog();
        }
    }
}
