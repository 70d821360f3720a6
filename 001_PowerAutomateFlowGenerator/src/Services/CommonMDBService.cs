/*
 * Wraps the MongoDB collections for email templates, users and configuration, and builds the app's
 * shared chores on them: HTML email sending, license-expiry text, user lookups and login counters,
 * credential file decryption and device details. Every email path runs through
 * GenerateEmailContentAsync, which loads the stored template and fills its header and content
 * placeholders. SMTP settings come from the active configuration document, except in
 * TestSendEmail, which takes them from the caller. EncryptString and DecryptString share one fixed
 * key and IV, so credential files are readable only if EncryptString wrote them. LoadCommonFields
 * fills static properties that every instance shares, and it needs LoginMain.usersDetails to be
 * set first. Most failures are caught and sent to the static logger, and the method returns a
 * fallback value instead.
 */
using MongoDB.Driver;
using System;
using System.Net;
using System.Net.Mail;
using PowerAutomateFlowGenerator.Models;
using Newtonsoft.Json;
using MongoDB.Bson;
using System.Security.Cryptography;
using System.IO;
using System.Threading.Tasks;
using System.Reflection;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Windows;
using System.Globalization;

namespace PowerAutomateFlowGenerator.Services
{
    public class CommonMDBService
    {
        /// <summary>
        /// Static, so every instance logs through the same Logs object, and each call writes
        /// through MongoDbContext.Instance.
        /// </summary>
        public static Logs logger = new Logs();
        private readonly IMongoCollection<EmailTemplates> _emailTemplates;
        private readonly IMongoCollection<Users> _loginUserDetails;
        private readonly IMongoCollection<ConfigurationDetails> _ConfigurationDetails;

        /// <summary>
        /// These three are set only by LoadCommonFields. Because they are static, they keep their
        /// values across instances and stay null until that method has run.
        /// </summary>
        public static string AppVersion { get; private set; }
        public static string LicenseExpires { get; private set; }
        public static string UserFullName { get; private set; }

        /// <summary>
        /// Only binds the three collection handles by name; no query runs until a method is called.
        /// </summary>
        public CommonMDBService(IMongoDatabase database)
        {
            _emailTemplates = database.GetCollection<EmailTemplates>("EmailTemplate");
            _loginUserDetails = database.GetCollection<Users>("Users");
            _ConfigurationDetails = database.GetCollection<ConfigurationDetails>("ConfigurationDetails");
        }

        public async Task<string> GetEmailTemplateAsync()
        {
            // Fetch the email template from the database
            var templateEntity = await _emailTemplates.Find(t => t._id == "emailTemplate").FirstOrDefaultAsync();
            // Looks for the single template document whose _id is "emailTemplate". Throwing here
            // makes every email method fail for that message rather than send an empty body.
            if (templateEntity == null)
            {
                throw new Exception("Email template not found");
            }

            return templateEntity.template;
        }

        /// <summary>
        /// Substitution is plain text replacement, so header and content are inserted as raw
        /// markup. The header is replaced first, so header text that contains the content
        /// placeholder is also filled by the second Replace.
        /// </summary>
        public async Task<string> GenerateEmailContentAsync(string header, string content)
        {
            // Load the email template
            var emailTemplate = await GetEmailTemplateAsync();

            // Replace placeholders in the template
            var emailBody = emailTemplate
                .Replace("{{header}}", header)
                .Replace("{{content}}", content);

            return emailBody;
        }

        /// <summary>
        /// Compares the user's LicenseKey_Expiry string with midnight today. An expiry parsed as
        /// three days after today gives a difference of 3 and "License expires in 3 days". A time
        /// part makes the count fractional: expiry at noon today gives 0.5 and the "expires in"
        /// text, because the "today" text needs an exact midnight match.
        /// </summary>
        public async Task<string> GetLicenseExpiryDays(string userName)
        {
            var licenseExEndDate = await _loginUserDetails.Find(t => t.EmailId == userName).FirstOrDefaultAsync();
            // TryParse uses the current culture, so the stored format must suit the machine's date
            // settings. An unparsable value returns a message string, not an exception.
            if (!DateTime.TryParse(licenseExEndDate.LicenseKey_Expiry, out DateTime endDate))
            {
                return "Invalid expiry date format.";
            }

            // Positive means still valid, zero means exactly midnight today, and negative means
            // already past.
            double difference = (endDate - DateTime.Today).TotalDays;

            if (difference > 0)
            {
                return $"License expires in {difference} days";
            }
            else if (difference == 0)
            {
                return "License expires today.";
            }
            else
            {
                return "License has expired.";
            }
        }

        /// <summary>
        /// Returns null when no user has this EmailId. With several matches, the first one returned
        /// is used, as no sort is given.
        /// </summary>
        public async Task<Users> GetUserDetails(string userEmail)
        {
            return await _loginUserDetails.Find(t => t.EmailId == userEmail).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Generic pass-through that updates at most the first document matching filter in any
        /// collection. The caller builds filter and update and can read the matched and modified
        /// counts from the result.
        /// </summary>
        public async Task<UpdateResult> UpdateDetails<TEntity>(IMongoCollection<TEntity> collection, FilterDefinition<TEntity> filter, UpdateDefinition<TEntity> update)
        {
            return await collection.UpdateOneAsync(filter, update);
        }

        /// <summary>
        /// Same as UpdateDetails, but fixed to the Users collection.
        /// </summary>
        public async Task<UpdateResult> UpdateUserDetails(FilterDefinition<Users> filter, UpdateDefinition<Users> update)
        {
            return await _loginUserDetails.UpdateOneAsync(filter, update);
        }

        public string EncryptString(string plainText)
        {
            // Returns the Base64 of the AES ciphertext. Aes.Create defaults to CBC with PKCS7
            // padding, and the UTF-8 key and IV must come to 32 and 16 bytes or their setters
            // throw.
            using (Aes aesAlg = Aes.Create())
            {
                // Set the key and IV (in practice, these should be securely stored and loaded)
                aesAlg.Key = System.Text.Encoding.UTF8.GetBytes("REPLACE_WITH_32_BYTE_SECRET_KEY!"); // 256-bit key
                aesAlg.IV = System.Text.Encoding.UTF8.GetBytes("REPLACE_16B_IV!!"); // 128-bit IV

                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, aesAlg.CreateEncryptor(), CryptoStreamMode.Write))

                    using (var swEncrypt = new StreamWriter(csEncrypt))
                    {
                        swEncrypt.Write(plainText);
                    }

                    // Runs only after the inner usings have closed, because disposing the writer
                    // and crypto stream is what flushes the final padded block into msEncrypt.
                    // ToArray still works on a closed MemoryStream.
                    return Convert.ToBase64String(msEncrypt.ToArray());
                }
            }
        }

        /// <summary>
        /// Reverses EncryptString with the same key and IV. Non-Base64 input throws
        /// FormatException, and ciphertext that is corrupted or made with another key typically
        /// throws CryptographicException on padding; none of these is caught here.
        /// </summary>
        public string DecryptString(string cipherText)
        {
            using (Aes aesAlg = Aes.Create())
            {
                // Set the key and IV (in practice, these should be securely stored and loaded)
                aesAlg.Key = System.Text.Encoding.UTF8.GetBytes("REPLACE_WITH_32_BYTE_SECRET_KEY!"); // 256-bit key
                aesAlg.IV = System.Text.Encoding.UTF8.GetBytes("REPLACE_16B_IV!!"); // 128-bit IV

                using (var msDecrypt = new MemoryStream(Convert.FromBase64String(cipherText)))
                using (var csDecrypt = new CryptoStream(msDecrypt, aesAlg.CreateDecryptor(), CryptoStreamMode.Read))
                using (var srDecrypt = new StreamReader(csDecrypt))
                {
                    return srDecrypt.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Reads the per-user credentials JSON and decrypts each field in place. With FirstName
        /// "Ab", LastName "Cd" and root R, the path is R\Credentials\Ab Cd\Ab Cd.json. Returns null
        /// when the user has no RootFolderPath or the file is absent. Every listed field must have
        /// been written by EncryptString, since DecryptString throws on any other value.
        /// </summary>
        public async Task<Credentials> GetClientCredentials(string userEmail)
        {
            var user = await GetUserDetails(userEmail);
            string trimmedfullname = user.FirstName + " " + user.LastName;
            if (user.RootFolderPath != null)
            {
                var credentialsPath = Path.Combine(user.RootFolderPath, "Credentials", trimmedfullname, trimmedfullname + ".json");
                if (File.Exists(credentialsPath))
                {
                    string json = File.ReadAllText(credentialsPath);
                    var UserLicense = JsonConvert.DeserializeObject<Credentials>(json);

                    // Each field is overwritten with its plaintext, so the returned object carries
                    // decrypted strings, including SMTPPort and GatewayThreshold.
                    UserLicense.TenantID = this.DecryptString(UserLicense.TenantID);
                    UserLicense.ClientID = this.DecryptString(UserLicense.ClientID);
                    UserLicense.ClientSecret = this.DecryptString(UserLicense.ClientSecret);
                    UserLicense.SMTPPort = this.DecryptString(UserLicense.SMTPPort);
                    UserLicense.SMTPPassword = this.DecryptString(UserLicense.SMTPPassword);
                    UserLicense.SMTPUsername = this.DecryptString(UserLicense.SMTPUsername);
                    UserLicense.SMTPHost = this.DecryptString(UserLicense.SMTPHost);
                    UserLicense.GatewayThreshold = this.DecryptString(UserLicense.GatewayThreshold);
                    return UserLicense;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the application version.
        /// </summary>
        public string GetAppVersion()
        {
            // Retrieve the version number
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            return version != null ? $"Version: {version.Major}.{version.Minor}.{version.Build}" : "Version not available";
        }

        /// <summary>
        /// Must run after login has filled LoginMain.usersDetails, since it reads that object's
        /// EmailId and names directly. It sets the three static properties for all instances.
        /// </summary>
        public async Task LoadCommonFields()
        {
            AppVersion = GetAppVersion();
            LicenseExpires = await GetLicenseExpiryDays(LoginMain.usersDetails.EmailId);
            // Joins the names as stored, with none of the casing or trimming that
            // GetUserFirstLastName applies.
            UserFullName = LoginMain.usersDetails.FirstName + ' ' + LoginMain.usersDetails.LastName;
        }

        /// <summary>
        /// Sends one message per recipient, so each address gets its own To line. A null body or an
        /// empty Receipents list sends nothing and returns quietly. Errors while loading the config
        /// or creating the client are logged by the outer handler, so callers see no exception from
        /// this method.
        /// </summary>
        public async Task CommonSendEmail(CommonEmailBody commonEmailBody)
        {
            try
            {
                if (commonEmailBody != null && commonEmailBody.Receipents.Count > 0)
                {
                    var configDetails = await LoadMDBConfigDetails();
                    using (var smtpClient = new SmtpClient(configDetails.smtpHost, configDetails.smtpPort))
                    {
                        // SSL is always enabled, so the configured host and port must accept a
                        // STARTTLS connection.
                        smtpClient.EnableSsl = true;
                        smtpClient.Credentials = new NetworkCredential(configDetails.smtpUsername, configDetails.smtpPassword);

                        // The inner try isolates recipients: a bad address or a failed send is
                        // logged, and the loop moves on to the next one.
                        foreach (var recipient in commonEmailBody.Receipents)
                        {
                            try
                            {
                                // Rebuilt for each recipient through App.CommonService. A missing
                                // template throws here and is logged once per recipient, so nobody
                                // receives that email.
                                var htmlContent = await App.CommonService.GenerateEmailContentAsync(commonEmailBody.Subject, commonEmailBody.Content);
                                using (var mailMessage = new MailMessage())
                                {
                                    mailMessage.From = new MailAddress(configDetails.smtpFromEmail);
                                    mailMessage.To.Add(recipient);
                                    mailMessage.Subject = commonEmailBody.Subject;
                                    mailMessage.IsBodyHtml = true;
                                    mailMessage.Body = htmlContent;

                                    // Sends are awaited one after another on the shared client,
                                    // because an SmtpClient allows only one send in progress at a
                                    // time.
                                    await smtpClient.SendMailAsync(mailMessage);
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.LogError(ex, "Failed to send email to " + recipient);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            { logger.LogError(ex, "CommonEmail Method"); }
        }

        /// <summary>
        /// Same flow as CommonSendEmail, plus the file at Filepath attached to each message. The
        /// file is opened per recipient and released when the MailMessage is disposed, which also
        /// disposes its attachments. A missing file fails each recipient separately in the inner
        /// catch.
        /// </summary>
        public async Task CommonSendEmailWithAttachment(CommonEmailBodyAttachment commonEmailBody)
        {
            try
            {
                if (commonEmailBody != null && commonEmailBody.Receipents.Count > 0)
                {
                    var configDetails = await LoadMDBConfigDetails();
                    using (var smtpClient = new SmtpClient(configDetails.smtpHost, configDetails.smtpPort))
                    {
                        smtpClient.EnableSsl = true;
                        smtpClient.Credentials = new NetworkCredential(configDetails.smtpUsername, configDetails.smtpPassword);

                        foreach (var recipient in commonEmailBody.Receipents)
                        {
                            try
                            {
                                var htmlContent = await App.CommonService.GenerateEmailContentAsync(commonEmailBody.Subject, commonEmailBody.Content);
                                using (var mailMessage = new MailMessage())
                                {
                                    mailMessage.From = new MailAddress(configDetails.smtpFromEmail);
                                    mailMessage.To.Add(recipient);
                                    mailMessage.Subject = commonEmailBody.Subject;
                                    mailMessage.IsBodyHtml = true;
                                    mailMessage.Body = htmlContent;
                                    mailMessage.Attachments.Add(new System.Net.Mail.Attachment(commonEmailBody.Filepath));

                                    await smtpClient.SendMailAsync(mailMessage);
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.LogError(ex, "Failed to send email to " + recipient);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            { logger.LogError(ex, "CommonEmail Method"); }
        }

        /// <summary>
        /// Returns the first configuration document with IsActive true, or null when there is none
        /// or the query fails. With several active documents, no sort decides which one is
        /// returned.
        /// </summary>
        public async Task<ConfigurationDetails> LoadMDBConfigDetails()
        {
            try
            {
                // Fetch the configuration entity from the database
                var configDetail = await _ConfigurationDetails.Find(x => x.IsActive == true).FirstOrDefaultAsync();
                return configDetail;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "LoadMDBConfigDetails");
                return null;
            }
        }

        /// <summary>
        /// Tests caller-supplied SMTP settings instead of the stored configuration. It sends one
        /// templated message to UserEmail, with SMTPUserName as the sender. Returns true only after
        /// the send completes. A null argument returns false, and so does any other failure,
        /// including template lookup or authentication; those failures are also logged.
        /// </summary>
        public async Task<bool> TestSendEmail(TestEmail testEmail)
        {
            try
            {
                if (testEmail != null)
                {
                    using (var smtpClient = new SmtpClient(testEmail.SMTPHost, testEmail.SMTPPort))
                    {
                        smtpClient.EnableSsl = true;
                        smtpClient.Credentials = new NetworkCredential(testEmail.SMTPUserName, testEmail.SMTPPassword);

                        var htmlContent = await GenerateEmailContentAsync(testEmail.Subject, testEmail.Content);
                        var mailMessage = new MailMessage
                        {
                            From = new MailAddress(testEmail.SMTPUserName),
                            Subject = testEmail.Subject,
                            Body = htmlContent,
                            IsBodyHtml = true
                        };
                        mailMessage.To.Add(testEmail.UserEmail);

                        await smtpClient.SendMailAsync(mailMessage);
                        return true;
                    }
                }
                else
                { return false; }

            }
            catch (Exception ex)
            {
                logger.LogError(ex, "TestSendEmail");
                return false;
            }
        }

        /// <summary>
        /// Collects host, network and environment details in a fixed order. The first step that
        /// throws stops the rest, so the returned object can be partly filled, with later fields
        /// left at their defaults; it is never null.
        /// </summary>
        public async Task<UserDeviceInfo> GetDeviceInfo()
        {
            var deviceInfo = new UserDeviceInfo();
            try
            {
                deviceInfo.HostName = Dns.GetHostName() ?? "Not Found";
                // Takes the first resolved address for the host name, which can be IPv4 or IPv6
                // depending on resolver order.
                deviceInfo.IPAddress = Dns.GetHostByName(deviceInfo.HostName).AddressList[0].ToString() ?? "Not Found";
                // Needs outbound internet access. On failure it returns a message string instead
                // of throwing, so this step does not abort the steps after it.
                deviceInfo.PublicIPAddress = await GetPublicIPAddressAsync();
                deviceInfo.MachineName = Environment.MachineName ?? "Not Found";
                deviceInfo.UserName = Environment.UserName ?? "Not Found";
                deviceInfo.MACAddress = GetMacAddress();
                deviceInfo.OperatingSystem = Environment.OSVersion.ToString() ?? "Not Found";
                deviceInfo.Is64BitOS = Environment.Is64BitOperatingSystem;
                deviceInfo.ProcessorCount = Environment.ProcessorCount;
            }
            catch (Exception ex)
            { logger.LogError(ex, "DeviceInfoError"); }
            return deviceInfo;
        }

        /// <summary>
        /// Returns the hardware address of the first interface, in enumeration order, that is up
        /// and not loopback, written as hyphenated hex pairs: bytes 00 1A 2B 3C 4D 5E become
        /// "00-1A-2B-3C-4D-5E". An up interface with no hardware address yields an empty string,
        /// and failures return a fixed message, so callers always get a string.
        /// </summary>
        public string GetMacAddress()
        {
            try
            {
                var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                foreach (var networkInterface in networkInterfaces)
                {
                    if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                        networkInterface.OperationalStatus == OperationalStatus.Up)
                    {
                        return BitConverter.ToString(networkInterface.GetPhysicalAddress().GetAddressBytes());
                    }
                }
                return "MAC Address not found";
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "GetMACAddress");
                Console.WriteLine($"Error fetching MAC address: {ex.Message}");
                return "Error fetching MAC Address";
            }
        }

        /// <summary>
        /// Asks a public echo service for this machine's external address as plain text. Network
        /// errors and non-success statuses are logged and come back as a message string, not as an
        /// exception.
        /// </summary>
        public async Task<string> GetPublicIPAddressAsync()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var response = await client.GetAsync("https://api.ipify.org?format=text");
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "GetPublicIPAddress");
                Console.WriteLine($"Error fetching public IP: {ex.Message}");
                return "Unable to fetch public IP";
            }
        }
        /// <summary>
        /// Builds a display name from the stored user, lower-casing each part before title-casing
        /// it, so "aBC" becomes "Abc". A blank part is dropped by the final Trim, so a lone last
        /// name "Def" gives "Def". Returns "user" when no record exists or the lookup fails.
        /// </summary>
        public async Task<string> GetUserFirstLastName(string userEmail)
        {
            try
            {
                var user = await GetUserDetails(userEmail);
                if (user == null)
                {
                    logger.LogNormalError("User details not found for email: " + userEmail);
                    return "user"; // Fallback if user is not found
                }
                string firstName = string.IsNullOrWhiteSpace(user.FirstName)
                    ? string.Empty
                    : CultureInfo.InvariantCulture.TextInfo.ToTitleCase(user.FirstName.ToLower());

                string lastName = string.IsNullOrWhiteSpace(user.LastName)
                    ? string.Empty
                    : CultureInfo.InvariantCulture.TextInfo.ToTitleCase(user.LastName.ToLower());

                return (firstName + " " + lastName).Trim();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"Error retrieving user name for email: {userEmail}");
                return "user";
            }
        }
        /// <summary>
        /// Two-step update. When the user has no LoginInfo, it is first set to zeros, so the
        /// increment on the nested LogIn field lands on an existing subdocument rather than a
        /// missing or null one: no LoginInfo becomes {0,0}, then LogIn becomes 1. An unknown email
        /// matches nothing, so neither update changes any document.
        /// </summary>
        public async Task IncrementLoginCount(string email)
        {
            try
            {
                var filter = Builders<Users>.Filter.Eq(u => u.EmailId, email);
                var user = await _loginUserDetails.Find(filter).FirstOrDefaultAsync();
                var loginInfo = user?.LoginInfo;
                if (loginInfo == null)
                {
                    var initUpdate = Builders<Users>.Update.Set(u => u.LoginInfo, new LoginInfo { LogIn = 0, LogOut = 0 });
                    await _loginUserDetails.UpdateOneAsync(filter, initUpdate);
                }

                var update = Builders<Users>.Update.Inc(u => u.LoginInfo.LogIn, 1);
                await _loginUserDetails.UpdateOneAsync(filter, update);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "IncrementLoginCount");
            }
        }
        /// <summary>
        /// Same steps as IncrementLoginCount, but for LogOut and without a try block, so database
        /// errors reach the caller.
        /// </summary>
        public async Task IncrementLogoutCount(string email)
        {
            var filter = Builders<Users>.Filter.Eq(u => u.EmailId, email);
            var user = await _loginUserDetails.Find(filter).FirstOrDefaultAsync();
            var loginInfo = user?.LoginInfo;
            if (loginInfo == null)
            {
                var initUpdate = Builders<Users>.Update.Set(u => u.LoginInfo, new LoginInfo { LogIn = 0, LogOut = 0 });
                await _loginUserDetails.UpdateOneAsync(filter, initUpdate);
            }

            var update = Builders<Users>.Update.Inc(u => u.LoginInfo.LogOut, 1);
            await _loginUserDetails.UpdateOneAsync(filter, update);
        }


        /// <summary>
        /// Builds the registration message from the active configuration: a greeting, the license
        /// key, the expiry period from LicenseExpiryDays and the resource links, all wrapped in the
        /// stored template. The user is the To address and SupportEmail is copied. Names are
        /// title-cased in the current culture without lower-casing first, so "abc" becomes "Abc"
        /// but an all-caps "ABC" stays as it is. Returns true only when the send succeeds; every
        /// failure is logged and returns false.
        /// </summary>
        public async Task<bool> SendRegistrationEmail(RegistrationFields registration)
        {
            try
            {
                var LoadMongoDetails = await LoadMDBConfigDetails();
                using (var smtpClient = new SmtpClient(LoadMongoDetails.smtpHost, LoadMongoDetails.smtpPort))
                {
                    smtpClient.EnableSsl = true;
                    smtpClient.Credentials = new NetworkCredential(LoadMongoDetails.smtpUsername, LoadMongoDetails.smtpPassword);
                    // A null Subject falls back to a fixed heading, which serves as both the
                    // template header and the mail subject.
                    string Emailhead = registration?.Subject ?? "Registration Confirmation for PowerIQ";

                    string firstName = string.IsNullOrWhiteSpace(registration.FirstName)
                        ? string.Empty
                        : CultureInfo.CurrentCulture.TextInfo.ToTitleCase(registration.FirstName);

                    string lastName = string.IsNullOrWhiteSpace(registration.LastName)
                        ? string.Empty
                        : CultureInfo.CurrentCulture.TextInfo.ToTitleCase(registration.LastName);

                    var Emailcontent = $"Hi {firstName} {lastName},"
                                        + "<br><br>Registration for PowerIQ has been successfully processed and your account is now active."
                                        + "You can access it using the provided credentials."
                                        + "<br>Additionally,your License Key for PowerIQ is included below:<br>License Key:<strong>"
                                        + (registration?.LicenseKey ?? "License Key is null") + "<strong><br>"
                                        + $"The license expires in {LoadMongoDetails.LicenseExpiryDays} days from the date of activation."
                                        + "<br><br>PowerIQ Website : <a href=\"" + LoadMongoDetails.PowerIQWebsite + "\" style=\"color: blue; text-decoration: underline;\">"
                                        + LoadMongoDetails.PowerIQWebsite + "</a><br>Prerequisite : <a href=\"" + LoadMongoDetails.Prerequisite
                                        + "\" style=\"color: blue; text-decoration: underline;\">"
                                        + LoadMongoDetails.Prerequisite + "</a><br>User Manual : <a href=\"" + LoadMongoDetails.UserGuide
                                        + "\" style=\"color: blue; text-decoration: underline;\">"
                                        + LoadMongoDetails.UserGuide + "</a><br>Azure Setup : <a href=\"" + LoadMongoDetails.AzureSetup
                                        + "\" style=\"color: blue; text-decoration: underline;\">"
                                        + LoadMongoDetails.AzureSetup + "</a>"
                                        + "<br><br>We’re here to help you get started! Our team can assist with installation and guide you " +
                                        "through the product, providing a detailed overview of its features. Please feel free to reach out to us for support "
                                        + "<a href='mailto:" + LoadMongoDetails.SupportEmail + "'>" + LoadMongoDetails.SupportEmail + "</a>";

                    var htmlContent = await App.CommonService.GenerateEmailContentAsync(Emailhead, Emailcontent);

                    using (var mailMessage = new MailMessage())
                    {
                        mailMessage.From = new MailAddress(LoadMongoDetails.smtpFromEmail);
                        mailMessage.To.Add(registration?.Email);
                        mailMessage.CC.Add(LoadMongoDetails.SupportEmail);
                        mailMessage.Subject = Emailhead ?? "";
                        mailMessage.IsBodyHtml = true;
                        mailMessage.Body = htmlContent;

                        try
                        {
                            // A synchronous send inside this async method. Its own catch logs send
                            // failures under a different source name than setup failures.
                            smtpClient.Send(mailMessage);
                            return true;
                        }
                        catch (Exception ex)
                        {
                            logger.LogError(ex, "Registration Email internal smtpClient.Send()");
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "SendRegistrationEmail");
                return false;
            }
        }

    }
}
