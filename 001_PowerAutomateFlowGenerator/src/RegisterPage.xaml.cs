/*
 * Drives a self-registration window that validates the form on the UI thread, checks the address
 * against MongoDB and an optional external validation API, and stores a new user document with a
 * hashed password. The register click handler is the single path through: it runs the field checks
 * in order, loads configuration, resolves role and domain ids with the lookup helpers (which also
 * set the DomainName, DomainId and RoleId properties), enforces a per-domain user limit, picks a
 * license key, inserts the user and sends the confirmation mail. The password and visible-text
 * boxes are kept in step by two change handlers sharing the _isSyncing flag. Configuration loads
 * asynchronously on Loaded, and the email check reads its restricted-domain list from that loaded
 * copy.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PowerAutomateFlowGenerator.Helpers;
using PowerAutomateFlowGenerator.Models;
using PowerAutomateFlowGenerator.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PowerAutomateFlowGenerator
{
    public partial class RegisterPage : Window
    {
        /// <summary>
        /// Set in the constructor, so it always refers to the most recently created registration
        /// window.
        /// </summary>
        public static RegisterPage _uiInstance;
        /// <summary>
        /// Static, so every registration window writes through the same logger instance.
        /// </summary>
        public static Logs logger = new Logs();
        private Process chromeProcess;
        private static List<string> RestrictedDomains = new List<string>();
        public static string UserName { get; private set; }
        public static string Password { get; private set; }
        public static string Email { get; private set; }
        public static string Domain { get; private set; }
        public bool isUserAvailable { get; set; } = false;
        /// <summary>
        /// Taken from the MongoDbContext singleton in the constructor; all collection reads and
        /// writes in this class go through it.
        /// </summary>
        public readonly MongoDbContext _dbContext;
        public HttpListenerContext Context { get; private set; }
        public string DomainName { get; private set; }
        /// <summary>
        /// DomainId and RoleId are written as side effects of GetDomainId and GetRoleId, and keep
        /// their last value between calls.
        /// </summary>
        public int DomainId { get; private set; } = 0;
        public int RoleId { get; private set; } = 0;
        public string PelletoLive_Logo = "https://logo-host.example/images/company-logo.png";
        /// <summary>
        /// Compared case-sensitively and exactly against the user's typed text when Register is
        /// clicked.
        /// </summary>
        private string _currentCaptcha; // To store the generated CAPTCHA
        /// <summary>
        /// True while one password handler is copying text into its twin control, so the twin's
        /// change handler returns at once instead of copying back.
        /// </summary>
        private bool _isSyncing = false;
        /// <summary>
        /// Starts as an empty instance and is replaced once LoadConfigDetails finishes; the email
        /// check reads its restricted domains from here.
        /// </summary>
        private ConfigurationDetails configDetails = new ConfigurationDetails();
        public RegisterPage()
        {
            // Must run first, because the following lines and GenerateCaptcha write to controls
            // that exist only after the XAML is loaded.
            InitializeComponent();
            _uiInstance = this;
            txtFirstName.Focus();
            // Config loading is deferred to the Loaded event because a constructor cannot await;
            // the captcha is drawn immediately so the form is usable before config arrives.
            _dbContext = MongoDbContext.Instance;
            VersionTextBlock.Content = GetAppVersion();
            Loaded += RegisterPage_Loaded;
            GenerateCaptcha();
        }

        /// <summary>
        /// Builds a six-character code in which each character first picks one of three classes,
        /// then a character from that class; Random.Next's upper bound is exclusive, so 58, 91 and
        /// 123 are the last code of each range plus one.
        /// </summary>
        private void GenerateCaptcha()
        {
            Random random = new Random();
            StringBuilder captcha = new StringBuilder();
            for (int i = 0; i < 6; i++)
            {
                int type = random.Next(3); // 0 = digit, 1 = uppercase, 2 = lowercase
                if (type == 0)
                    captcha.Append((char)random.Next(48, 58)); // Digits: 0-9
                else if (type == 1)
                    captcha.Append((char)random.Next(65, 91)); // Uppercase: A-Z
                else
                    captcha.Append((char)random.Next(97, 123)); // Lowercase: a-z
            }

            _currentCaptcha = captcha.ToString();
            CaptchaTextBlock.Text = _currentCaptcha;
            // FindResource throws if the window has no resource with this key, so the XAML must
            // keep "TickAnimation" defined.
            var storyboard = (Storyboard)this.FindResource("TickAnimation");
            storyboard.Begin();
        }

        /// <summary>
        /// Each refresh replaces _currentCaptcha, so any previously typed answer stops matching;
        /// the input and the old message are cleared to match.
        /// </summary>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            GenerateCaptcha(); // Generate a new CAPTCHA
            CaptchaInputTextBox.Clear(); // Clear the input box
            ResultMessageTextBlock.Text = string.Empty; // Clear the result message
        }

        /// <summary>
        /// async void is needed for an event handler; exceptions are already caught inside
        /// LoadConfigDetails.
        /// </summary>
        private async void RegisterPage_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadConfigDetails();
        }

        /// <summary>
        /// On failure the error is logged and configDetails keeps its previous value, so the form
        /// keeps working with whatever configuration was there before.
        /// </summary>
        private async Task LoadConfigDetails()
        {
            try
            {
                configDetails = await App.CommonService.LoadMDBConfigDetails();

            }
            catch (Exception ex) { logger.LogError(ex, "LoadConfigDetails_Registration_Page"); }
        }

        public string GetAppVersion()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;

            if (version != null)
            {
                return $"Version: {version.Major}.{version.Minor}.{version.Build}";
            }

            return "Version not available";
        }

        /// <summary>
        /// Posts the token and secret form-encoded to the verification endpoint and reads the
        /// "success" field of the JSON reply; a network or parse failure propagates to the caller.
        /// </summary>
        public async Task<bool> VerifyCaptchaAsync(string responseToken)
        {
            string captchaSecretKey = "YOUR_RECAPTCHA_SECRET_KEY";
            string verificationUrl = "https://www.google.com/recaptcha/api/siteverify";

            using (HttpClient client = new HttpClient())
            {
                var requestContent = new FormUrlEncodedContent(new[]
                {
                new KeyValuePair<string, string>("secret", captchaSecretKey),
                new KeyValuePair<string, string>("response", responseToken)
            });

                var response = await client.PostAsync(verificationUrl, requestContent);
                var responseString = await response.Content.ReadAsStringAsync();

                // The reply is read through dynamic, so a missing "success" field surfaces only at
                // run time when it is compared.
                dynamic jsonResponse = JsonConvert.DeserializeObject(responseString);
                return jsonResponse.success == "true"; // True if CAPTCHA verification is successful
            }
        }

        /// <summary>
        /// Each check below returns on its first failure; the finally block always hides the loader
        /// and restores the cursor, including after those early returns.
        /// </summary>
        private async void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Loader.Visibility = Visibility.Visible;
                Cursor = Cursors.Wait;
                // Checks run in the same top-to-bottom order as the form, and each failure moves
                // focus to the offending field.
                if (txtFirstName.Text.Trim().Length == 0)
                {
                    MessageBoxHelper.ShowMessageExclamation("First Name cannot be empty.", "Attention");
                    txtFirstName.Focus();
                    return;
                }
                if (txtLastName.Text.Trim().Length == 0)
                {
                    MessageBoxHelper.ShowMessageExclamation("Last Name cannot be empty.", "Attention");
                    txtLastName.Focus();
                    return;
                }
                // Validating first turns the border red for a malformed or restricted address.
                txtEmail_TextChanged();
                // The border colour is the result of the validation call just above: red means the
                // address failed the pattern or is on the restricted list.
                var emailBorderBrush = emailBorder.BorderBrush as SolidColorBrush;

                // An empty address is rejected here too, since the pattern check alone would
                // already turn the border red for it.
                if ((emailBorderBrush != null && emailBorderBrush.Color == Colors.Red) || txtEmail.Text.Trim().Length == 0)
                {
                    var result = txtEmail_TextChanged();
                    // Item1 true with Item2 true means the pattern matched but the domain is
                    // restricted, so the public-domain message is shown; every other failure gets
                    // the generic message.
                    if (result.Item1 == true && result.Item2 == true)
                    {
                        var parts = txtEmail.Text.Split('@')[1].ToLower();
                        bool isRestricted = RestrictedDomains.Contains(parts);
                        if (isRestricted == true)
                        {
                            MessageBoxHelper.ShowMessageExclamation("Public domains are not allowed. Please use your business email." +
                                $"For further support reach out to {this.configDetails.SupportEmail}", "Attention");
                            txtEmail.Focus();
                        }
                        else
                        {
                            MessageBoxHelper.ShowMessageExclamation("EmailId is not valid.", "Attention");
                            txtEmail.Focus();
                        }
                    }
                    else
                    {
                        MessageBoxHelper.ShowMessageExclamation("EmailId is not valid.", "Attention");
                    }

                    return;
                }
                // Depends on ValidatePassword writing exactly this success text into the label;
                // changing either string alone would block every registration.
                if (txtPasswordValidation.Text != "Password is valid and matches.")
                {
                    MessageBoxHelper.ShowMessageExclamation("Password hasn't matched.", "Attention");
                    txtPassword.Focus();
                    return;
                }
                if (txtCompanyName.Text.Trim().Length == 0)
                {
                    MessageBoxHelper.ShowMessageExclamation("Company Name cannot be empty.", "Attention");
                    txtCompanyName.Focus();
                    return;
                }
                if (txtCountry.Text.Trim().Length == 0)
                {
                    MessageBoxHelper.ShowMessageExclamation("Country cannot be empty.", "Attention");
                    txtCountry.Focus();
                    return;
                }
                if (txtPhone.Text.Trim().Length == 0)
                {
                    MessageBoxHelper.ShowMessageExclamation("Phone cannot be empty.", "Attention");
                    txtPhone.Focus();
                    return;
                }
                // Ordinal, case-sensitive comparison with no trimming, so a stray space fails; a
                // failure also issues a fresh code.
                if (CaptchaInputTextBox.Text != _currentCaptcha)
                {
                    MessageBoxHelper.ShowMessageExclamation("Captcha verification failed.", "Attention");
                    GenerateCaptcha(); // Generate a new CAPTCHA
                    return;
                }
                // IsChecked is a nullable bool, so only an explicit false is rejected here.
                if (chkAgreedTerms.IsChecked == false)
                {
                    MessageBoxHelper.ShowMessageExclamation("Please agree to the terms and conditions to continue.", "Attention");
                    chkAgreedTerms.Focus();
                    return;
                }



                // When services are not set up, they are rebuilt and the click ends without
                // registering; the user has to press Register again.
                if (App.CommonService == null)
                {
                    await ((App)App.Current).ReprocessKeyVaultAndServices(); // Dynamic Reinitialize new connections
                    return;
                }

                // This local copy is loaded fresh for this click and shadows the field of the same
                // name for the rest of the method.
                var configDetails = await App.CommonService.LoadMDBConfigDetails();

                var usercollection = _dbContext.GetCollection<Users>("Users");

                var existingUser = usercollection.Find(u => u.EmailId == txtEmail.Text.Trim().ToLower()).FirstOrDefault();

                if (existingUser != null)
                {
                    MessageBoxHelper.ShowMessageExclamation("User email already exists. Please try with another Email", "Attention");
                    return;
                }
                else if (configDetails.emailValidation.IsActive)
                {
                    // Runs only when no user with this address exists and the configured
                    // validation service is switched on.
                    var email = txtEmail.Text.Trim().ToLower();
                    var apiUrl = configDetails.emailValidation.ApiUrl;
                    // The configured URL is expected to contain "email="; the escaped address is
                    // inserted right after it, e.g. "...?email=" becomes
                    // "...?email=jo%40corp.example.com".
                    apiUrl = apiUrl.Replace($"email=", $"email={Uri.EscapeDataString(email)}");

                    using (var httpClient = new HttpClient())
                    {
                        try
                        {

                            // Call the API
                            var response = await httpClient.GetAsync(apiUrl);

                            // Any non-success HTTP status stops registration with the status code
                            // shown to the user.
                            if (response.IsSuccessStatusCode)
                            {
                                var content = await response.Content.ReadAsStringAsync();

                                // Access the "data" object
                                var data = JObject.Parse(content)["data"];

                                // If the reply has no "data" object, data is null and the next
                                // indexing throws; the catch below logs it and ends the click
                                // without a message.
                                string status = data["status"]?.ToString();
                                string result = data["result"]?.ToString();

                                // Only "invalid" with "undeliverable" gets the invalid-address
                                // warning; any result other than "deliverable" gets the generic
                                // warning, so only "deliverable" lets registration continue.
                                if (status == "invalid" && result == "undeliverable")
                                {
                                    MessageBoxHelper.ShowMessageWarning("The email is invalid or undeliverable. Please use a valid email address.", "Warning");
                                    return;
                                }
                                else if (result != "deliverable")
                                {
                                    MessageBoxHelper.ShowMessageWarning("Unexpected response from email validation API.", "Warning");
                                    return;
                                }
                            }
                            else
                            {
                                MessageBoxHelper.ShowMessageWarning($"Failed to validate email. API returned status code: {response.StatusCode}", "Warning");
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Network or parse errors end registration silently apart from the log
                            // entry.
                            logger.LogError(ex, "An error occurred while validating the email");
                            return;
                        }
                    }
                }

                // Returns 0 when no "User" role exists and the property was never set, or on
                // error.
                int roleId = GetRoleId();
                // Creates a Domains entry for a new domain even if the limit check below then
                // rejects the registration.
                int domainId = GetDomainId(txtEmail.Text);
                // Either lookup returns null when the configured name has no Domains entry, which
                // disables the exclusion or the domain-specific message below.
                int? domainId_PELLETO = GetDomainId_PELLETO(configDetails.PELLETODomainName);
                int? GmailDomainId = GetDomainId_PELLETO(configDetails.GmailDomainName);



                // Counts existing users on the same domain id; when that id equals
                // domainId_PELLETO the filter matches nobody, so that domain never reaches the
                // limit. Example: limit 5 with 5 users on domain 7 blocks a sixth.
                var userCount = (await usercollection
                 .Find(u => u.DomainId == domainId && (domainId_PELLETO == null || u.DomainId != domainId_PELLETO))
                 .ToListAsync()).Count;


                // Reaching the limit exactly blocks registration, because the comparison is
                // greater-or-equal.
                if (userCount >= configDetails.DomainRegistrationLimit)
                {
                    // Only the message differs between the two branches; both end the click.
                    if (domainId == GmailDomainId)
                    {
                        MessageBoxHelper.ShowMessageInformation("Registration limit has exceeded." +
                        $"Please use your work domain Email.\nPlease Contact us at {configDetails.SupportEmail} for more details.", "Information");

                        return;
                    }
                    else
                    {
                        MessageBoxHelper.ShowMessageInformation("Registration limit for your organization has exceeded." +
                 $"\nPlease Contact us at {configDetails.SupportEmail}", "Information");

                        return;
                    }
                }

                // Device details are nested under the user as a subdocument rather than stored in
                // a separate collection.
                var strUserInfo = await App.CommonService.GetDeviceInfo();
                var userDeviceInfo = new BsonDocument
                    {
                        { "HostName", strUserInfo.HostName },
                        { "IPAddress", strUserInfo.IPAddress },
                        { "MachineName", strUserInfo.MachineName },
                        { "UserName", strUserInfo.UserName },
                        { "OperatingSystem", strUserInfo.OperatingSystem },
                        { "Is64BitOS", strUserInfo.Is64BitOS },
                        { "ProcessorCount", strUserInfo.ProcessorCount }

                    };

                // An empty designation is stored as a fixed placeholder text so the field is never
                // blank.
                var companyInfo = new BsonDocument
                    {
                        { "CompanyName", txtCompanyName.Text },
                        { "Designation",string.IsNullOrWhiteSpace(txtDesignation.Text) ? "No input from user" : txtDesignation.Text },
                        { "Country", txtCountry.Text },
                        { "Phone", txtPhone.Text }
                    };

                var loginInfo = new BsonDocument
                    {
                        { "LogIn",0 },
                        { "LogOut",0 },
                    };

                // Returns an empty string if no key could be picked, and registration then
                // continues with that empty key.
                string emaillicense = GetLicense();

                isUserAvailable = false; // Reset the flag   
                // Only the BCrypt hash of the password is stored; the raw password is not written
                // to the document.
                var userDocument = new BsonDocument
                    {
                        { "FirstName", txtFirstName.Text },
                        { "LastName", txtLastName.Text },
                        { "Password", BCrypt.Net.BCrypt.HashPassword(txtPassword.Password) },
                        { "EmailId", txtEmail.Text.ToLower() },
                        { "RegisteredDate", DateTime.UtcNow },
                        { "IsActive", true },
                        { "DomainId", domainId },
                        { "RoleId", roleId},// Default RoleId for new users
                        { "CreatedOn", DateTime.Now },
                        { "CreatedBy" , txtEmail.Text },
                        { "ModifiedOn" , DateTime.Now },
                        { "ModifiedBy" , txtEmail.Text.ToLower() },
                        { "RootFolderPath" , @"C:\ProgramData\PowerIQ" },
                        { "LicenseKey",  emaillicense},
                        { "UserDeviceInfo", userDeviceInfo },
                        { "CompanyInfo", companyInfo },
                        { "LoginInfo", loginInfo },
                    };

                // Inserted as a raw BsonDocument through a second typed handle on the same "Users"
                // collection that the typed Users lookups above read.
                var UserList = _dbContext.GetCollection<BsonDocument>("Users");
                UserList.InsertOne(userDocument);


                // Names and address are lower-cased here, so the mail service receives lower-case
                // values.
                RegistrationFields registrationFields = new RegistrationFields
                {
                    FirstName = txtFirstName.Text.ToLower(),
                    LastName = txtLastName.Text.ToLower(),
                    Email = txtEmail.Text.ToLower(),
                    LicenseKey = emaillicense,
                    Subject = "Registration Confirmation for PowerIQ"
                };

                // Either outcome leaves the user stored and active; the only difference is the
                // message shown before the login window opens.
                if (await App.CommonService.SendRegistrationEmail(registrationFields)) // reg email
                {
                    var result = MessageBox.Show("Thank you for registering with us!\r\n" +
       "\r\n" +
       "Your registration for PowerIQ has been successfully completed. " +
       "An email containing your License Key has been sent to your registered email address. " +
       "Please check your inbox, including the spam/junk folder, to find your License Key."
       , "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                    if (result == MessageBoxResult.OK)
                    {
                        // The login window is created before this window closes, then shown
                        // modally.
                        var loginMain = new LoginMain();
                        Close();
                        loginMain.ShowDialog();
                        loginMain.Focus();
                    }
                }
                else
                {
                    // Tells the user the account works even though the key mail failed, and that
                    // the key can be sent again later.
                    var result = MessageBox.Show("It seems there was an issue while sending the email.\r\n" +
       "\r\n" +
       $"Login credentials are now active, and the license key can be resent from the license registration screen." +
       $"Please contact us if you find any difficulty {configDetails.SupportEmail}.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    if (result == MessageBoxResult.OK)
                    {
                        var loginMain = new LoginMain();
                        Close();
                        loginMain.ShowDialog();
                        loginMain.Focus();
                    }
                }
            }
            catch (Exception ex) { logger.LogError(ex, "btnRegister_Click"); }
            finally
            {
                // Runs after every path, including validation failures and caught exceptions.
                Cursor = Cursors.Arrow;
                Loader.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sends the key mail over SMTP with SSL, using host, port and credentials from a freshly
        /// loaded configuration; all failures are logged and swallowed, so the caller cannot tell
        /// whether mail went out.
        /// </summary>
        public async Task SendRegistrationEmail(string email, string licenseid)
        {
            try
            {
                ConfigurationDetails LoadMongoDetails = await App.CommonService.LoadMDBConfigDetails();
                // The using block disposes the SMTP client after the single send.
                using (SmtpClient smtpClient = new SmtpClient(LoadMongoDetails.smtpHost, LoadMongoDetails.smtpPort))
                {
                    smtpClient.EnableSsl = true;
                    smtpClient.Credentials = new NetworkCredential(LoadMongoDetails.smtpUsername, LoadMongoDetails.smtpPassword);
                    string Emailhead = "Successful Registration Confirmation for PowerIQ";

                    // The email argument is the recipient, while the greeting names still come
                    // from the form fields.
                    if (txtEmail.Text != null)
                    {
                        // Lower-cases and then title-cases each name, e.g. "mARY ann" becomes
                        // "Mary Ann"; a blank field gives an empty string.
                        string firstName = string.IsNullOrWhiteSpace(txtFirstName.Text)
                ? string.Empty
                : CultureInfo.CurrentCulture.TextInfo.ToTitleCase(txtFirstName.Text.Trim().ToLower());

                        string lastName = string.IsNullOrWhiteSpace(txtLastName.Text)
                            ? string.Empty
                            : CultureInfo.CurrentCulture.TextInfo.ToTitleCase(txtLastName.Text.Trim().ToLower());
                        string Body = $"Hi {firstName} {lastName}," + "<br><br>" +
                          $"Registration for PowerIQ has been successfully processed and your account is now active.You can access it using the provided credentials.<br>" +
                          $"Additionally,your License Key for PowerIQ is included below:<br>License Key:<strong>{licenseid}</strong><br>" +
                          $"The license expires in {LoadMongoDetails.LicenseExpiryDays} days from the date of activation.<br>"
                          + $"PowerIQ Website : <a href=\"{LoadMongoDetails.PowerIQWebsite}\" style=\"color: blue; text-decoration: underline;\">{LoadMongoDetails.PowerIQWebsite}</a>"
                          + $"<br>Prerequisite : <a href=\"{LoadMongoDetails.Prerequisite}\" style=\"color: blue; text-decoration: underline;\">{LoadMongoDetails.Prerequisite}</a>"
                          + $"<br>User Manual : <a href=\"{LoadMongoDetails.UserGuide}\" style=\"color: blue; text-decoration: underline;\">{LoadMongoDetails.UserGuide}</a>"
                          + $"<br>Azure Setup : <a href=\"{LoadMongoDetails.AzureSetup}\" style=\"color: blue; text-decoration: underline;\">{LoadMongoDetails.AzureSetup}</a>"
                          + $"<br><br>We’re here to help you get started! Our team can assist with installation and guide you through the product," +
                          $" providing a detailed overview of its features. Please feel free to reach out to us for support <a href='mailto:{LoadMongoDetails.SupportEmail}'>{LoadMongoDetails.SupportEmail}</a>"; // Email body

                        // The plain HTML body is wrapped into the final mail layout by the shared
                        // service, together with the heading.
                        var emailBody = await App.CommonService.GenerateEmailContentAsync(Emailhead, Body);

                        using (MailMessage mail = new MailMessage())
                        {
                            mail.From = new MailAddress(LoadMongoDetails.smtpFromEmail);
                            mail.To.Add(email); // Send email to the registered email ID
                            // The support address receives a copy of every key mail.
                            mail.CC.Add(LoadMongoDetails.SupportEmail);
                            mail.Subject = Emailhead ?? "";
                            mail.IsBodyHtml = true;
                            mail.Body = emailBody;

                            try
                            {
                                // Send is synchronous, so the calling thread waits for the SMTP
                                // exchange; a send error is logged separately from setup errors.
                                smtpClient.Send(mail);
                            }
                            catch (Exception ex)
                            {
                                logger.LogError(ex, "Registration Email internal smtpClient.Send()");
                            }



                        }
                    }
                }
            }
            catch (Exception ex) { logger.LogError(ex, "SendRegistrationEmail"); }
        }
        /// <summary>
        /// Picks a random document from "LicenseKey", then a random entry from that document's
        /// "key" array.
        /// </summary>
        public string GetLicense()
        {
            try
            {
                var collection = _dbContext.GetCollection<BsonDocument>("LicenseKey");

                // The whole collection is loaded into memory to choose one document.
                var documents = collection.Find(Builders<BsonDocument>.Filter.Empty).ToList();

                var random = new Random();
                // With an empty collection, Next(0) returns 0 and indexing the empty list throws;
                // the catch then returns an empty string. An empty "key" array ends the same way.
                var randomDocument = documents[random.Next(documents.Count)];


                // AsBsonArray and AsString throw if "key" is missing or holds the wrong type,
                // which also leads to the empty-string result.
                var keyArray = randomDocument.GetValue("key").AsBsonArray;
                var randomIndex = random.Next(keyArray.Count);
                return keyArray[randomIndex].AsString;

            }
            catch (Exception ex)
            {
                // An empty string signals that no key could be picked.
                logger.LogError(ex, "GetLicense");
                return string.Empty;
            }
        }

        /// <summary>
        /// Maps an address to a numeric domain id, creating a Domains entry on first sight; returns
        /// 0 on any error, including an address without '@'.
        /// </summary>
        public int GetDomainId(string email)
        {
            try
            {
                var parts = email?.Trim().Split('@')[1].Split('.');
                DomainName = string.Join(".", parts.Take(parts.Length - 1));

                var DomainCollection = _dbContext.GetCollection<BsonDocument>("Domains");
                var filter = Builders<BsonDocument>.Filter.Eq("DomainName", DomainName);

                // The first document with this name is used if duplicates exist.
                var document = DomainCollection.Find(filter).FirstOrDefault();

                if (document != null)
                {
                    DomainId = document["DomainId"].AsInt32;

                }
                else
                {
                    // New ids come from the current maximum plus one, so a new domain after ids 1
                    // to 7 gets 8.
                    DomainId = GetNextDomainId();

                    var domain = new BsonDocument
                    {
                        { "DomainId", DomainId },
                        { "DomainName", DomainName }
                    };

                    DomainCollection.InsertOne(domain);
                }

                return DomainId;
            }
            catch (Exception ex) { logger.LogError(ex, "GetDomainId"); return 0; }
        }

        /// <summary>
        /// Returns 1 for an empty collection and 0 on error; the caller stores whatever it returns.
        /// </summary>
        private int GetNextDomainId()
        {
            try
            {
                var DomainCollection = _dbContext.GetCollection<BsonDocument>("Domains");
                // Ensures an ascending index on DomainId before the sort; repeating this call with
                // the same key spec does not add a second index.
                DomainCollection.Indexes.CreateOne(Builders<BsonDocument>.IndexKeys.Ascending("DomainId"), new CreateIndexOptions { Background = true });


                var sort = Builders<BsonDocument>.Sort.Descending("DomainId");
                // Descending sort plus FirstOrDefault reads the document with the largest
                // DomainId.
                var lastDomainDocument = DomainCollection.Find(new BsonDocument()).Sort(sort).FirstOrDefault();

                if (lastDomainDocument != null)
                {
                    // AsInt32 throws if the stored id is not a 32-bit integer, which leads to the
                    // 0 returned by the catch.
                    return lastDomainDocument["DomainId"].AsInt32 + 1;
                }
                else
                {
                    return 1;
                }
            }
            catch (Exception ex) { logger.LogError(ex, "GetNextDomainId"); return 0; }
        }

        /// <summary>
        /// Looks up the role named "User" and returns its numeric id.
        /// </summary>
        private int GetRoleId()
        {
            try
            {
                var collection = _dbContext.GetCollection<BsonDocument>("Roles");
                var filter = Builders<BsonDocument>.Filter.Eq("RoleName", "User");

                var document = collection.Find(filter).FirstOrDefault();

                // When no such role exists, RoleId keeps its earlier value, 0 on a fresh window.
                if (document != null)
                {
                    RoleId = document["RoleId"].AsInt32;

                }

                return RoleId;
            }
            catch (Exception ex) { logger.LogError(ex, "GetRoleId"); return 0; }
        }

        /// <summary>
        /// Returns the DomainId stored for an exact domain name, or null when the name is absent,
        /// the field is missing or the lookup fails.
        /// </summary>
        public int? GetDomainId_PELLETO(string domainname)
        {
            int? domainId = null;
            try
            {
                var collection = _dbContext.GetCollection<BsonDocument>("Domains");
                var filter = Builders<BsonDocument>.Filter.Eq("DomainName", domainname);

                var document = collection.Find(filter).FirstOrDefault();

                // If document is found, retrieve the DomainId. Otherwise, return null.
                if (document != null && document.Contains("DomainId"))
                {
                    // Throws into the catch if the stored value is not a 32-bit integer, leaving
                    // the result null.
                    domainId = document["DomainId"].AsInt32;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "GetDomainName");
            }

            return domainId;
        }

        /// <summary>
        /// Exits the whole process, not just this window.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Environment.Exit(0);
        }

        private void registerWindow_Closed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Copies both passwords into the plain text boxes before swapping visibility, and puts the
        /// caret at the end so typing continues where it left off.
        /// </summary>
        private void chkShowPassword_Checked(object sender, RoutedEventArgs e)
        {
            // Sync text and show TextBox for password fields
            txtPasswordVisible.Text = txtPassword.Password;
            // These assignments raise the text boxes' change handlers, which set _isSyncing and
            // copy the same value back into the password boxes.
            txtPasswordVisible.Visibility = Visibility.Visible;
            txtPassword.Visibility = Visibility.Collapsed;
            txtPasswordVisible.CaretIndex = txtPasswordVisible.Text.Length;
            txtPasswordVisible.Focus();

            txtConfirmPasswordVisible.Text = txtConfirmPassword.Password;
            txtConfirmPasswordVisible.Visibility = Visibility.Visible;
            txtConfirmPassword.Visibility = Visibility.Collapsed;
            txtConfirmPasswordVisible.CaretIndex = txtConfirmPasswordVisible.Text.Length;
        }

        /// <summary>
        /// Each pair is switched back only if its text box is the one currently shown, so a second
        /// uncheck does nothing.
        /// </summary>
        private void chkShowPassword_Unchecked(object sender, RoutedEventArgs e)
        {
            // Hide TextBox and show PasswordBox for both fields
            if (txtPasswordVisible.Visibility == Visibility.Visible)
            {
                // Copies edits made while visible back into the PasswordBox, which
                // ValidatePassword and registration read from.
                txtPassword.Password = txtPasswordVisible.Text;
                txtPassword.Visibility = Visibility.Visible;
                txtPasswordVisible.Visibility = Visibility.Collapsed;
                txtPassword.Focus();
            }

            if (txtConfirmPasswordVisible.Visibility == Visibility.Visible)
            {
                txtConfirmPassword.Password = txtConfirmPasswordVisible.Text;
                txtConfirmPassword.Visibility = Visibility.Visible;
                txtConfirmPasswordVisible.Visibility = Visibility.Collapsed;
                txtConfirmPassword.Focus();
            }
        }
        /// <summary>
        /// Shared handler for both password boxes: mirrors the typed value into the matching text
        /// box, then revalidates.
        /// </summary>
        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Returns when this change was itself caused by the mirror handler copying text
            // across.
            if (_isSyncing) return;

            try
            {
                _isSyncing = true;

                if (sender is PasswordBox passwordBox)
                {
                    if (passwordBox == txtPassword)
                    {
                        txtPasswordVisible.Text = passwordBox.Password;
                    }
                    else if (passwordBox == txtConfirmPassword)
                    {
                        txtConfirmPasswordVisible.Text = passwordBox.Password;
                    }
                }
            }
            finally
            {
                _isSyncing = false;
            }

            // Called after the flag is cleared, so validation runs once per user edit whichever
            // box was typed in.
            ValidatePassword();
        }
        /// <summary>
        /// Counterpart of PasswordChanged for the visible text boxes; it mirrors into the password
        /// boxes under the same flag.
        /// </summary>
        private void PasswordVisible_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Returns when the PasswordBox handler is the one writing this text.
            if (_isSyncing) return;

            try
            {
                _isSyncing = true;

                if (sender is TextBox textBox)
                {
                    if (textBox == txtPasswordVisible)
                    {
                        txtPassword.Password = textBox.Text;
                    }
                    else if (textBox == txtConfirmPasswordVisible)
                    {
                        txtConfirmPassword.Password = textBox.Text;
                    }
                }
            }
            finally
            {
                _isSyncing = false;
            }

            ValidatePassword(); // Call validation after text change
        }
        /// <summary>
        /// Sets the status label to one of three messages; registration later checks the exact
        /// success text.
        /// </summary>
        private void ValidatePassword()
        {
            string password = txtPassword.Password; // Get password from PasswordBox
            string confirmPassword = txtConfirmPassword.Password; // Get confirm password from PasswordBox

            // Regex: At least one lowercase, one uppercase, one digit, one special character, no consecutive repeating letters or digits, and 8+ characters long
            string passwordPattern = @"^(?!.*([A-Za-z0-9])\1)(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[@$!%*?&#])[A-Za-z\d@$!%*?&#]{8,}$";

            // Validate password
            bool isValidPassword = Regex.IsMatch(password, passwordPattern);

            // Validation checks for messages
            if (!isValidPassword)
            {
                // Examples: "Abcdef1!" passes; "Abccef1!" fails on the doubled "c"; "Abcdef1^"
                // fails because "^" is not in the allowed set; "Abc1!" is too short.
                txtPasswordValidation.Text = "Password must be at least 8 characters long, with at least one uppercase, one lowercase, one number, one special character, and no consecutive repeating letters or digits.";
                txtPasswordValidation.Foreground = new SolidColorBrush(Colors.Red);
            }
            else if (password != confirmPassword)
            {
                // Reached only when the password itself is valid, so a weak password never shows
                // the mismatch message.
                txtPasswordValidation.Text = "Confirm Password doesn't match.";
                txtPasswordValidation.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                txtPasswordValidation.Text = "Password is valid and matches.";
                txtPasswordValidation.Foreground = new SolidColorBrush(Colors.Green);
            }

            // Sync visibility fields
            if (chkShowPassword.IsChecked == true)
            {
                // Keeps the visible boxes current while they are shown, since they are only filled
                // on check.
                txtPasswordVisible.Text = txtPassword.Password;
                txtConfirmPasswordVisible.Text = txtConfirmPassword.Password;
            }
        }
        /// <summary>
        /// Returns (border turned red, address matched the pattern with a restricted list present);
        /// the register handler reads both to choose its message.
        /// </summary>
        private (bool, bool) txtEmail_TextChanged()
        {
            var regularExpression = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
            try
            {
                // Fills the shared static list from configuration once; if configuration supplies
                // null, every later call reports the address as not valid.
                if (RestrictedDomains.Count == 0)
                {
                    RestrictedDomains = configDetails.RestrictedDomains;
                }
                // The restricted check runs only on a well-formed address, because splitting on
                // '@' needs exactly one.
                if ((Regex.IsMatch(txtEmail.Text, regularExpression)) && RestrictedDomains != null)
                {
                    // Matched against whole host names, so "sub.mail.example.com" does not match
                    // an entry "mail.example.com".
                    var parts = txtEmail.Text.Split('@')[1].ToLower();
                    bool isRestricted = RestrictedDomains.Contains(parts);
                    if (isRestricted == true)
                    {
                        emailBorder.BorderBrush = new SolidColorBrush(Colors.Red);
                    }
                    else
                    {
                        emailBorder.BorderBrush = new SolidColorBrush(Colors.Gray);
                    }
                    var emailBorderBrush = emailBorder.BorderBrush as SolidColorBrush;
                    return (emailBorderBrush != null && emailBorderBrush.Color == Colors.Red, true);

                }
                else
                {
                    // A malformed address always ends here, returning (true, false).
                    emailBorder.BorderBrush = new SolidColorBrush(Colors.Red);
                    var emailBorderBrush = emailBorder.BorderBrush as SolidColorBrush;
                    return (emailBorderBrush != null && emailBorderBrush.Color == Colors.Red, false);

                }
            }
            catch (Exception ex)
            {
                // Errors mark the field red but return (false, false), which the register handler
                // treats as not valid.
                emailBorder.BorderBrush = new SolidColorBrush(Colors.Red);
                logger.LogError(ex, "txt_Registration_EmailChaned");
                Console.WriteLine(ex.Message);
                return (false, false);
            }
        }
        /// <summary>
        /// Rejects any typed text chunk containing a non-digit, so spaces, "+" and "-" cannot be
        /// entered.
        /// </summary>
        private void txtPhone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Allow only numbers (basic validation)
            e.Handled = !e.Text.All(char.IsDigit);
        }

        /// <summary>
        /// Creates the login window, closes this one, then shows login modally; the same sequence
        /// ends a successful registration.
        /// </summary>
        private void BackToLogin_Click(object sender, RoutedEventArgs e)
        {
            var loginMain = new LoginMain();
            Close();
            loginMain.ShowDialog();
            loginMain.Focus();
        }
    }
}
