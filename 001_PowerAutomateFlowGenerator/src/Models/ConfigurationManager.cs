/*
 * Keeps one shared copy of the signed-in user's client, tenant and SMTP credentials and a gateway
 * threshold. The values are loaded from and saved to a per-user JSON file under
 * AlertsNotifications.rootFolderPath. Each value passes through App.CommonService.EncryptString
 * before it is written and through DecryptString after it is read. The first access to Instance
 * runs LoadConfiguration, which needs LoginMain.usersDetails to be set by then; LoadConfiguration
 * can be called again later to switch to the current user's file. Setters raise PropertyChanged so
 * bound views refresh, while SaveCredentials writes only the file and leaves the in-memory values
 * untouched.
 */
using Newtonsoft.Json;
using PowerAutomateFlowGenerator.Helpers;
using PowerAutomateFlowGenerator.Services;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;

namespace PowerAutomateFlowGenerator.Models
{
    public class ConfigurationManager : INotifyPropertyChanged
    {
        // Singleton instance with lock for thread safety
        private static ConfigurationManager _instance;
        /// <summary>
        /// Guards creation of the instance, so two threads reaching Instance together cannot each
        /// build one and read the file twice.
        /// </summary>
        private static readonly object _lock = new object();

        public static ConfigurationManager Instance
        {
            get
            {
                // The lock is taken on every read of Instance, not only the first, so all callers
                // pass through it one at a time.
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        // The constructor loads at once; if usersDetails is still null here, the
                        // load catches the resulting exception, logs it and leaves every value
                        // unset.
                        _instance = new ConfigurationManager();

                    }
                    return _instance;
                }
            }
        }

        private string _tenantID;
        private string _clientID;
        private string _clientSecret;
        private string _smtpHost;
        private string _smtpUsername;
        private string _smtpPassword;
        /// <summary>
        /// The port is held as a string, in the same form it is read from and written to the file.
        /// </summary>
        private string _smtpPort;

        /// <summary>
        /// A null here means no threshold was loaded; the GatewayThreshold getter then reports
        /// "30".
        /// </summary>
        private string _gatewayThreshold;

        // Store logger
        public static Logs logger = new Logs();

        /// <summary>
        /// The signed-in user's name, read on every load, so a later login under another name uses
        /// that user's file. LoginMain.usersDetails must be set when it is read, or this throws.
        /// </summary>
        private string strClientName => LoginMain.usersDetails.FirstName + " " + LoginMain.usersDetails.LastName;

        // Private constructor to enforce singleton
        private ConfigurationManager()
        {
            LoadConfiguration();
        }

        // Properties with non-nullable returns
        public string TenantID
        {
            // The getters turn null into an empty string, so readers never get null, but an
            // unloaded value and an empty one look the same.
            get => _tenantID ?? string.Empty;
            // The setters assign and notify even when the value is unchanged, so each load from an
            // existing file raises eight PropertyChanged events.
            set
            {
                _tenantID = value;
                OnPropertyChanged(nameof(TenantID));
            }
        }

        public string ClientID
        {
            get => _clientID ?? string.Empty;
            set
            {
                _clientID = value;
                OnPropertyChanged(nameof(ClientID));
            }
        }

        public string ClientSecret
        {
            get => _clientSecret ?? string.Empty;
            set
            {
                _clientSecret = value;
                OnPropertyChanged(nameof(ClientSecret));
            }
        }

        public string SMTPHost
        {
            get => _smtpHost ?? string.Empty;
            set
            {
                _smtpHost = value;
                OnPropertyChanged(nameof(SMTPHost));
            }
        }

        public string SMTPUsername
        {
            get => _smtpUsername ?? string.Empty;
            set
            {
                _smtpUsername = value;
                OnPropertyChanged(nameof(SMTPUsername));
            }
        }

        public string SMTPPassword
        {
            get => _smtpPassword ?? string.Empty;
            set
            {
                _smtpPassword = value;
                OnPropertyChanged(nameof(SMTPPassword));
            }
        }

        public string SMTPPort
        {
            get => _smtpPort ?? string.Empty;
            set
            {
                _smtpPort = value;
                OnPropertyChanged(nameof(SMTPPort));
            }
        }


        public string GatewayThreshold
        {
            // Unlike the other getters, a null threshold reads as "30" instead of empty, so after
            // a failed or fileless load GatewayThreshold is "30" while the rest are empty.
            get => _gatewayThreshold ?? "30";
            set
            {
                _gatewayThreshold = value;
                OnPropertyChanged(nameof(GatewayThreshold));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName only when no argument is passed; the setters here
        /// pass nameof explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns true only when the file exists and all eight decrypted values are non-empty. A
        /// missing file returns false without any message, and any exception is logged and also
        /// returns false.
        /// </summary>
        public bool LoadConfiguration()
        {
            Boolean isSaved = false;

            try
            {
                // With FirstName "A" and LastName "B", the folder is <root>/Credentials/A B and
                // the file is <root>/Credentials/A B/A B.json. The name is read afresh at this
                // point on each call.
                string folderpath = Path.Combine(AlertsNotifications.rootFolderPath, "Credentials", strClientName);
                string filePath = Path.Combine(folderpath, strClientName + ".json");

                // An earlier user's values are not kept for a user who has no file yet.
                _tenantID = _clientID = _clientSecret = _smtpHost = _smtpUsername = _smtpPassword = _smtpPort = _gatewayThreshold = null;
                if (File.Exists(filePath))
                {
                    // The file may hold only JSON null, which gives a null credential; the ?. and
                    // ?? below then pass an empty string, or "30" for the threshold, to
                    // DecryptString instead of throwing.
                    var credential = JsonConvert.DeserializeObject<Credentials>(File.ReadAllText(filePath));

                    // Assigning through the properties rather than the fields is what raises
                    // PropertyChanged for each loaded value.
                    ClientID = 
                        App.CommonService.DecryptString(credential?.ClientID ?? string.Empty);
                    TenantID = 
                        App.CommonService.DecryptString(credential?.TenantID ?? string.Empty);
                    ClientSecret = 
                        App.CommonService.DecryptString(credential?.ClientSecret ?? string.Empty);
                    SMTPHost = 
                        App.CommonService.DecryptString(credential?.SMTPHost ?? string.Empty);
                    SMTPPassword =
                        App.CommonService.DecryptString(credential?.SMTPPassword ?? string.Empty);
                    SMTPPort = 
                        App.CommonService.DecryptString(credential?.SMTPPort ?? string.Empty);
                    SMTPUsername = 
                        App.CommonService.DecryptString(credential?.SMTPUsername ?? string.Empty);

                    GatewayThreshold = 
                        App.CommonService.DecryptString(credential?.GatewayThreshold ?? "30");

                    // The test reads through the getters, so a null from DecryptString counts as
                    // empty for seven values, but GatewayThreshold reads as "30" and so passes.
                    if (
                        !string.IsNullOrEmpty(ClientID) &&
                        !string.IsNullOrEmpty(TenantID) &&
                        !string.IsNullOrEmpty(ClientSecret) &&
                        !string.IsNullOrEmpty(SMTPHost) &&
                        !string.IsNullOrEmpty(SMTPPassword) &&
                        !string.IsNullOrEmpty(SMTPPort) &&
                        !string.IsNullOrEmpty(SMTPUsername) &&
                        !string.IsNullOrEmpty(GatewayThreshold)
                        )
                    {
                        isSaved = true;

                    }
                    else
                    {
                        // Shown only when the file exists but a value is missing.
                        MessageBoxHelper.ShowMessageWarning("Make sure all configuration details are filled","Warning");

                    }
                }
                

                // Even when false is returned, whatever values were decrypted stay in the
                // properties.
                return isSaved;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Load Credentials json Method");
                // isSaved is still false here, because it is set only after every value has been
                // read and checked.
                return isSaved;
            }


        }

        // Save the current configuration to a file


        public Boolean SaveCredentials(string tenantID, string clientID, string clientSecret, string smtpHost, string smtpUsername, 
            string smtpPassword, string smtpPort, string gatewayThreshold)
        {
            // Returns true only when all eight arguments are non-empty and the file was written.
            // Any empty argument returns false with nothing written and no message shown.
            Boolean isSaved = false;

            try
            {
                // Store the data in a json file
                string strClientName = LoginMain.usersDetails.FirstName + " " + LoginMain.usersDetails.LastName;

                string credentialFolder = Path.Combine(AlertsNotifications.rootFolderPath, "Credentials");
                // The folder and file name are built the same way strClientName builds them for
                // loading, so a save is found by the next load for the same user.
                string folderpath = Path.Combine(credentialFolder, strClientName);

                string filePath = Path.Combine(folderpath, strClientName + ".json");

                // Both folders are created when missing, so the first save for a new user builds
                // the whole path.
                if (!Directory.Exists(credentialFolder))
                {
                    Directory.CreateDirectory(credentialFolder);
                }

                if (!Directory.Exists(folderpath))
                {
                    Directory.CreateDirectory(folderpath);
                }

                // Create json file
                if (Directory.Exists(folderpath))
                {
                    // Proceed to create json file when values are not null

                    if (!string.IsNullOrEmpty(clientID) && !string.IsNullOrEmpty(tenantID) &&
                        !string.IsNullOrEmpty(clientSecret) && !string.IsNullOrEmpty(smtpHost) && !string.IsNullOrEmpty(smtpPassword)
                        && !string.IsNullOrEmpty(smtpUsername) && !string.IsNullOrEmpty(smtpPort) && !string.IsNullOrEmpty(gatewayThreshold))
                    {
                        // Create the JSON object

                        Credentials credentials = new Credentials
                        {
                            //Set the "encrypted or mask" values to json 

                            TenantID = App.CommonService.EncryptString(tenantID),
                            ClientID = App.CommonService.EncryptString(clientID),
                            ClientSecret = App.CommonService.EncryptString(clientSecret),
                            SMTPHost = App.CommonService.EncryptString(smtpHost),
                            SMTPPassword = App.CommonService.EncryptString(smtpPassword),
                            SMTPUsername = App.CommonService.EncryptString(smtpUsername),
                            SMTPPort = App.CommonService.EncryptString(smtpPort),
                            GatewayThreshold = App.CommonService.EncryptString(gatewayThreshold)
                        };


                        // Serialize the object to a JSON string
                        if (!File.Exists(filePath))
                        {
                            // A new file gets the eight encrypted values, indented.
                            string jsonContent = JsonConvert.SerializeObject(credentials, Formatting.Indented);
                            File.WriteAllText(filePath, jsonContent);
                            isSaved = true;
                        }
                        else
                        {
                            // An existing file is read back and only the eight values below are
                            // replaced, so any other properties Credentials has keep their stored
                            // values. If the file holds only JSON null, fileContent is null, the
                            // next line throws, and the catch logs it and returns false.
                            var fileContent = JsonConvert.DeserializeObject<Credentials>(File.ReadAllText(filePath));

                            fileContent.TenantID = credentials.TenantID;
                            fileContent.ClientID = credentials.ClientID;
                            fileContent.ClientSecret = credentials.ClientSecret;
                            fileContent.SMTPHost = credentials.SMTPHost;
                            fileContent.SMTPPassword = credentials.SMTPPassword;
                            fileContent.SMTPUsername = credentials.SMTPUsername;
                            fileContent.SMTPPort = credentials.SMTPPort;
                            fileContent.GatewayThreshold = credentials.GatewayThreshold;

                            string jsonContent = JsonConvert.SerializeObject(fileContent, Formatting.Indented);
                            // WriteAllText replaces the whole file with the merged content.
                            File.WriteAllText(filePath, jsonContent);
                            isSaved = true;
                        }



                    }

                }


                // return created or not

                return isSaved;



            }
            catch (Exception ex)
            {
                // Errors on save are logged and reported as false, as on load.
                logger.LogError(ex, "Save Credentials json Method");
                return false;
            }
        }


    }
}
