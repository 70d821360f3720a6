/*
 * Login window that checks an email and password against a MongoDB Users collection, checks the
 * user's license and, when both pass, records who is signed in and opens the alerts window.
 * btnValidate_Click drives the flow: ValidateUser checks that both fields are filled,
 * PasswordVerification compares the password with the stored value and writes back device info,
 * the stored license key and expiry decide whether the LicenseRegister dialog is shown, and
 * ValidateUserMDB loads role and domain, sets the static session fields and swaps this window for
 * AlertsNotifications. App.CommonService must be ready before any of this, and is set up again if
 * it is missing. Other handlers resend the registration email, open registration or password
 * reset, exit the app, or show the password as plain text.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using PowerAutomateFlowGenerator.Helpers;
using PowerAutomateFlowGenerator.Models;
using PowerAutomateFlowGenerator.Services;
using BCrypt;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Reflection;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Button;
using static PowerAutomateFlowGenerator.App;

namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Interaction logic for LoginMain.xaml
    /// </summary>
    public partial class LoginMain : Window
    {
        /// <summary>
        /// Set to the most recently constructed LoginMain, so static code can reach the live
        /// window.
        /// </summary>
        public static LoginMain _uiInstance;

        public static string LoggedInUserEmailId = null;
        public string AppVersion { get; set; }
        /// <summary>
        /// Set to true only in ValidateUserMDB for an Admin role; the constructor resets it so a
        /// previous session's flag does not carry over.
        /// </summary>
        public static bool IsAdmin = false;

        public string keys = null;
        /// <summary>
        /// Lowercased email of the user whose password just verified; used as the filter when an
        /// expired license is written back.
        /// </summary>
        public static string userid = null;

        /// <summary>
        /// Holds the user's LicenseKey text, or null when none is stored; a null value sends the
        /// login through the license registration dialog.
        /// </summary>
        public static string _fullRegistryPath = null;
        /// <summary>
        /// Filled by ValidateUserMDB with the signed-in user's document; cleared in the
        /// constructor.
        /// </summary>
        public static Users usersDetails = null;
        /// <summary>
        /// Domain document matching the user's DomainId, or null if none matches.
        /// </summary>
        public static Domains dbdetails = null;
        /// <summary>
        /// Shared context taken from MongoDbContext.Instance; every collection lookup in this
        /// window goes through it.
        /// </summary>
        public MongoDbContext _dbContext;

        public static Logs logger = new Logs();

        public LoginMain()
        {
            InitializeComponent();
            _uiInstance = this;
            txtEmailId.Focus();
            // Static session state is cleared each time the login window is built, so a new login
            // starts with no user and no admin rights.
            usersDetails = null;
            IsAdmin = false;
            _dbContext = MongoDbContext.Instance;

            VersionTextBlock.Content = GetAppVersion();
        }

        public string GetAppVersion()
        {
            Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            if (version != null)
            {
                return $"Version: {version.Major}.{version.Minor}.{version.Build}";
            }
            else
            {
                return "Version not available";
            }
        }

        /// <summary>
        /// Runs the whole sign-in. The loader and wait cursor are shown at the start and always
        /// restored in finally. Any exception is logged and swallowed here, because an async void
        /// handler has no caller to pass it to.
        /// </summary>
        private async void btnValidate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Loader.Visibility = Visibility.Visible;
                this.Cursor = System.Windows.Input.Cursors.Wait;
                // The field check runs first, but its result is only acted on once the services
                // are ready.
                var inputsFilled = ValidateUser();
                // CommonService supplies config, device info and login counting; if it is missing,
                // the app's key vault setup is run again, and if it is still null the click does
                // nothing more.
                if (App.CommonService == null)
                {
                    await ((App)Application.Current).ReprocessKeyVaultAndServices();
                }
                if (App.CommonService != null)
                {
                    if (inputsFilled == true)
                    {
                        // Loaded before the user lookup so that the later messages can include the
                        // support email.
                        var ConfigDetails = await App.CommonService.LoadMDBConfigDetails();
                        var usersdb = _dbContext.GetCollection<Users>("Users");
                        // The lookup compares the stored EmailId with the lowercased input
                        // exactly, so only lowercase stored emails match here, unlike the
                        // case-insensitive lookup in ValidateUserMDB.
                        Users? usersCollectionDetails = usersdb.Find(u => u.EmailId == txtEmailId.Text.ToLower()).FirstOrDefault();
                        if (usersCollectionDetails != null)
                        {
                            if (await PasswordVerification(usersdb, usersCollectionDetails))
                            {

                                userid = txtEmailId.Text.ToLower();

                                _fullRegistryPath = usersCollectionDetails.LicenseKey?.ToString() ?? null;
                                string? Exp_date = usersCollectionDetails.LicenseKey_Expiry?.ToString();
                                // A missing or empty expiry goes straight to the registration
                                // dialog in the final else.
                                if (!string.IsNullOrEmpty(Exp_date))
                                {
                                    DateTime today = DateTime.Today;
                                    DateTime jsondate;
                                    // A missing license key also leads to the registration dialog,
                                    // even when the expiry is valid.
                                    if (_fullRegistryPath != null)
                                    { // Registry data null handling

                                        // If the expiry text does not parse, none of the branches
                                        // below run and the click ends without a message.
                                        if (DateTime.TryParse(Exp_date, out jsondate))
                                        {  // Exp Date data null handling

                                            // The expiry must be strictly later than today's
                                            // midnight: an expiry that parses to today at 00:00
                                            // counts as expired, while today at 12:00 still counts
                                            // as valid.
                                            if (jsondate > today)
                                            {
                                                // An active account is required in addition to a
                                                // valid license.
                                                if (usersCollectionDetails.IsActive == true)
                                                {
                                                    await ValidateUserMDB();
    
                                                }
                                                else
                                                {
                                                    MessageBoxHelper.ShowMessageExclamation("Account not yet activated!!! Please write an email to our support team " + ConfigDetails.SupportEmail, "Attention");
                                                }
                                            }
                                            else
                                            {
                                                // On expiry the user is deactivated and the key
                                                // replaced with the marker string before the
                                                // registration dialog is offered.
                                                var updatefilter = Builders<Users>.Filter.Eq(u => u.EmailId, userid);
                                                var updatedefinition = Builders<Users>.Update.Set(u => u.IsActive, false).Set(u => u.LicenseKey, "[=eXp!rEd=]");
                                                usersdb.UpdateOne(updatefilter, updatedefinition);
                                                MessageBoxHelper.ShowMessageExclamation("Your license key has expired.\nIf you are interested in extending the license period,\nPlease contact us at " + ConfigDetails.SupportEmail + ".", "Attention");
                                                // LicenseRegister is modal with this window as
                                                // owner; islicenseRegisterd is read after it closes
                                                // to decide whether to finish sign-in.
                                                LicenseRegister license = new LicenseRegister()
                                                {
                                                    Owner = this
                                                };
                                                license.ShowDialog();
                                                if (license.islicenseRegisterd)
                                                {
                                                    await ValidateUserMDB();

                                                }
                                                else
                                                {
                                                    MessageBoxHelper.ShowMessageError("Invalid License", "Error");
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                       
                                        LicenseRegister license = new LicenseRegister()
                                        {
                                            Owner = this
                                        };
                                        license.ShowDialog();
                                        if (license.islicenseRegisterd)
                                        {
                                            await ValidateUserMDB();
                                        }
                                        else
                                        {
                                            MessageBoxHelper.ShowMessageError("Invalid License", "Error");
                                            
                                        }
                                    }
                                }
                                else
                                {
                                    LicenseRegister license = new LicenseRegister()
                                    {
                                        Owner = this
                                    };
                                    license.ShowDialog();
                                    if (license.islicenseRegisterd)
                                    {
                                        await ValidateUserMDB();

                                    }
                                    else
                                    {
                                        MessageBoxHelper.ShowMessageError("Invalid License", "Error");
                                       
                                    }
                                }
                            }
                            else
                            {
                                // A wrong password and any exception inside PasswordVerification
                                // both end here, since that method returns false in both cases.
                                MessageBoxHelper.ShowMessageError("Invalid UserEmail and Password. Please Recheck", "Error");
                               
                            }
                        }
                        else
                        {
                            MessageBoxHelper.ShowMessageError("No such user Details were found in database.\n Please contact our support team " + ConfigDetails.SupportEmail, "Error");
                        }
                    }
                }
                return;
            }
            catch (Exception ex)
            {

                logger.LogError(ex, "Login_Btn_Clicked");
                return;
            }
            finally
            {
                Loader.Visibility = Visibility.Hidden;
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Returns true when the typed password matches the stored one. A stored value that is not
        /// a bcrypt hash is compared as plain text and, on a match, replaced with a bcrypt hash of
        /// the typed password; a stored hash is checked with BCrypt.Verify. On either success the
        /// user's device info is refreshed and the whole document is replaced. Any exception,
        /// including one from GetDeviceInfo or the write, yields false.
        /// </summary>
        private async Task<bool> PasswordVerification(IMongoCollection<Users> usersdb, Users usersCollectionDetails)
        {
            try
            {
                var ComputerInfo = await App.CommonService.GetDeviceInfo();
                if (!IsBcryptHash(usersCollectionDetails.Password) && usersCollectionDetails.Password == txtPassword.Password)
                {
                    usersCollectionDetails.Password = BCrypt.Net.BCrypt.HashPassword(txtPassword.Password);
                    usersCollectionDetails.UserDeviceInfo = ComputerInfo;
                    // The filter uses the lowercased typed email, the same key the document was
                    // found by.
                    var updateResult = usersdb.ReplaceOne(
                        Builders<Users>.Filter.Eq(u => u.EmailId, txtEmailId.Text.ToLower()),
                        usersCollectionDetails
                    );
                    return true;
                }
                else
                {
                    if (BCrypt.Net.BCrypt.Verify(txtPassword.Password, usersCollectionDetails.Password))
                    {
                        usersCollectionDetails.UserDeviceInfo = ComputerInfo;
                        var updateResult = usersdb.ReplaceOne(
                            Builders<Users>.Filter.Eq(u => u.EmailId, txtEmailId.Text.ToLower()),
                            usersCollectionDetails
                        );
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "PasswordVerification_Method");
                return false;
            }
        }

        /// <summary>
        /// Recognises the bcrypt string form: 60 characters, for example "$2b$" plus a two-digit
        /// cost, "$", then 53 characters of salt and hash (4 + 2 + 1 + 53 = 60). Null or any other
        /// length counts as not hashed.
        /// </summary>
        private static bool IsBcryptHash(string value)
        {
            return value != null && value.Length == 60 &&
                (value.StartsWith("$2a$", StringComparison.Ordinal) ||
                 value.StartsWith("$2b$", StringComparison.Ordinal) ||
                 value.StartsWith("$2x$", StringComparison.Ordinal) ||
                 value.StartsWith("$2y$", StringComparison.Ordinal));
        }
        
        
      

        /// <summary>
        /// Completes sign-in for the email in the text box: it reads the user again with a
        /// case-insensitive email match, looks up domain and role, sets usersDetails, dbdetails and
        /// IsAdmin, loads common fields, counts the login, then closes this window and shows
        /// AlertsNotifications modally. Returns true once the user is found, even if a later step
        /// throws and is logged.
        /// </summary>
        private async Task<bool> ValidateUserMDB()
        {
            bool MongoDBUser = false;
            try
            {
                var usersdb = _dbContext.GetCollection<Users>("Users");
                var rolesdb = _dbContext.GetCollection<Roles>("Roles");
                var domainDb = _dbContext.GetCollection<Domains>("Domains");
                Users? usersCollectionDetails = usersdb.Find(u => u.EmailId.ToLower() == txtEmailId.Text.ToLower()).FirstOrDefault();
                dbdetails = domainDb.Find(u => u.DomainId == usersCollectionDetails.DomainId).FirstOrDefault();
                //MongoDBUserDetails
                if (usersCollectionDetails != null)
                {
                    usersDetails = usersCollectionDetails;
                    
                    var rolesCollectionDetails = rolesdb.Find(s => s.RoleId == usersCollectionDetails.RoleId).FirstOrDefault();
                    // Only a role named Admin, in any letter case, grants admin rights; a missing
                    // role leaves IsAdmin false.
                    if ((rolesCollectionDetails != null) && (rolesCollectionDetails.RoleName.Equals("Admin", StringComparison.CurrentCultureIgnoreCase) == true))
                    {
                        IsAdmin = true;
                    }

                    MongoDBUser = true;
                    await App.CommonService.LoadCommonFields();
                    //LogofSignin
                    await App.CommonService.IncrementLoginCount(txtEmailId.Text.ToLower());

                    AlertsNotifications AlertCardobj = new AlertsNotifications();

                    // The login window closes before the modal alerts window opens; ShowDialog
                    // then blocks here until that window is closed, and Focus runs only after
                    // that.
                    this.Close();
                    AlertCardobj.ShowDialog();
                    AlertCardobj.Focus();

                }
                else
                {
                    MessageBoxHelper.ShowMessageError("Invalid user details", "Error");

                }
                return MongoDBUser;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "ValidateUserMDB");
                return MongoDBUser;
            }
        }
        /// <summary>
        /// Returns false with a prompt and focus on the first empty field, checking the email
        /// before the password; text made only of whitespace counts as empty.
        /// </summary>
        private bool ValidateUser()
        {
            try
            {
                if (txtEmailId.Text.Trim().Length == 0)
                {
                    MessageBoxHelper.ShowMessageExclamation("EmailId cannot be empty.", "Attention");
                    txtEmailId.Focus();
                    return false;
                }
                if (txtPassword.Password.Trim().Length == 0)
                {
                    MessageBoxHelper.ShowMessageExclamation("Password cannot be empty.", "Attention");
                    txtPassword.Focus();
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "ValidateUser");
                return false;
            }
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Ends the whole process with exit code 0, not just this window.
                System.Environment.Exit(0);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Login_Close_Btn_Clicked");
            }


        }
        private void loginMainWindow_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Resends the registration email, including the stored license key, to the user whose
        /// email is typed. The typed email is lowercased for both the lookup and the message.
        /// </summary>
        private async void btn_ReMail(object sender, RoutedEventArgs e)
        {
            try
            {
                Loader.Visibility = Visibility.Visible;
                // Only a truly empty box triggers the warning; text made only of whitespace goes
                // on to the lookup.
                if (String.IsNullOrEmpty(txtEmailId.Text.ToLower()))
                {
                    MessageBoxHelper.ShowMessageWarning("Please enter emailid in the loginpage.", "Warning");
                }
                else
                {
                    var task1 = _dbContext.GetCollection<Users>("Users").Find(u => u.EmailId == txtEmailId.Text.ToLower()).FirstOrDefaultAsync();
                    // Reading Result waits on the UI thread until the lookup finishes, and the
                    // null check follows.
                    if (task1.Result != null)
                    {
                        RegistrationFields fieldsobj = new RegistrationFields
                        {
                            FirstName = task1.Result.FirstName,
                            LastName = task1.Result.LastName,
                            Email = txtEmailId.Text.ToLower(),
                            LicenseKey = task1.Result.LicenseKey,
                            Subject = "Resend Registration Confirmation for PowerIQ"
                        };
                        bool isMailSent = await App.CommonService.SendRegistrationEmail(fieldsobj);
                        if (isMailSent)
                        {
                            MessageBoxHelper.ShowMessageInformation("Email has been sent.Please check your email inbox including spam folder now.", "Information");
                        }
                        else
                        {
                            MessageBoxHelper.ShowMessageInformation("It seems there was an issue while sending the email.Please try again later", "Information");
                        }
                    }
                    else
                    {
                        MessageBoxHelper.ShowMessageWarning("Couldn't find you in our Database.Please signup again using New User option.", "Warning");
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here are logged and shown, and the loader is hidden by finally.
                logger.LogError(ex, "btn_ReMail");
                MessageBoxHelper.ShowMessageError("It seems there was an issue while sending the email.Please try again later", "Error");
                return;
            }
            finally
            {
                Loader.Visibility = Visibility.Hidden;
            }
        }
        private void btn_NewUser(object sender, RoutedEventArgs e)
        {
            try
            {
                // The new window is created before this one closes; ShowDialog then blocks until
                // registration finishes.
                RegisterPage registerNewUser = new RegisterPage();
                this.Close();
                registerNewUser.ShowDialog();
                registerNewUser.Focus();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "btn_NewUser");
            }


        }
        private void btn_ForgotPassword(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same hand-off as for registration: this window closes and the reset window runs
                // modally.
                ForgotPassword resetPasswordPage = new ForgotPassword();
                this.Close();
                resetPasswordPage.ShowDialog();
                resetPasswordPage.Focus();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "btn_ForgotPassword");
            }
        }

        /// <summary>
        /// Copies the hidden password into the plain text box and swaps which control is shown;
        /// focus moves to the visible box so typing continues there.
        /// </summary>
        private void chkShowPassword_Checked(object sender, RoutedEventArgs e)
        {
            txtPasswordVisible.Text = txtPassword.Password;
            txtPasswordVisible.Visibility = Visibility.Visible;
            txtPassword.Visibility = Visibility.Hidden;
            txtPasswordVisible.Focus();
        }

        private void chkShowPassword_Unchecked(object sender, RoutedEventArgs e)
        {
            // Copies edits made while the password was shown back into the password box before
            // showing it again.
            txtPassword.Password = txtPasswordVisible.Text;
            txtPassword.Visibility = Visibility.Visible;
            txtPasswordVisible.Visibility = Visibility.Hidden;
        }

        private void PasswordVisible_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Keeps the password box in step with every edit in the visible box, so sign-in reads
            // the current text even while the checkbox is ticked.
            txtPassword.Password = txtPasswordVisible.Text;
        }
    }
}
