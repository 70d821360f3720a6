/*
 * A WPF settings window that edits the Azure app credentials, the SMTP settings, a gateway
 * threshold and a refresh threshold per dataset. The constructor loads stored values through
 * ConfigurationManager and selects the first workspace. That selection checks the user's access
 * right in the workspace through the REST API, lists its datasets with the length of their latest
 * refresh, and reads saved thresholds from a JSON file in the client folder to fill the grid rows.
 * Spin edits in the grid queue changes in dataCollection, and clear buttons queue rows in
 * clearRefreshThreshold. Save merges both queues into the JSON file and stores the credentials,
 * and closing the window stores the credentials again.
 */
using DevExpress.Xpf.Editors;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PowerAutomateFlowGenerator.Helpers;
using PowerAutomateFlowGenerator.Models;
using PowerAutomateFlowGenerator.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;


namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Interaction logic for Configuration.xaml
    /// </summary>
    public partial class Configuration : Window
    {
        #region Variables
        /// <summary>
        /// Set by the constructor so the static GetAllRefreshThresholds can reach the grid; the
        /// window constructed last is the one it points to.
        /// </summary>
        public static Configuration UI_Instance;
        /// <summary>
        /// Datasets of the selected workspace, cleared on each workspace change and added to one at
        /// a time; its Count keeps the missing-data messages to the first dataset.
        /// </summary>
        public static List<Datasets> configDatasetList_data = new List<Datasets>();
        /// <summary>
        /// The grid's rows; this same list instance is assigned as the grid's ItemsSource once a
        /// workspace has loaded.
        /// </summary>
        public static List<TryThresholdBinding> thresholdBindings = new List<TryThresholdBinding>();
        /// <summary>
        /// Options for the threshold combo boxes; replaced by each constructor and handed out by
        /// cmbThreshold_Initialized.
        /// </summary>
        public static List<string> ThresholdTimeList = new List<string>();
        public static AlertsNotifications _alertsNotifications;
        private int _gatewayThreshold;
        /// <summary>
        /// Set from the shared MongoDbContext instance in the constructor.
        /// </summary>
        public PowerAutomateFlowGenerator.Services.MongoDbContext _dbContextdata;
        private int _refreshHours;
        private int _refreshMinutes;
        public static string selectedValue;
        public static string selectedValuedatalist;
        public static string RefreshThreshold_Time;
        public static string parameter1;
        public static string parameter2;
        public static decimal parameter3;
        /// <summary>
        /// Output of GetAllRefreshThresholds: the hours and minutes it found, read straight after
        /// the await to fill the new grid row.
        /// </summary>
        public static decimal spinEditHours_values { get; set; }
        public static decimal spinEditMinutes_values { get; set; }
        public string strclient { get; set; }
        /// <summary>
        /// One logger shared by every instance and by the static methods.
        /// </summary>
        public static PowerAutomateFlowGenerator.Services.Logs logger = new PowerAutomateFlowGenerator.Services.Logs();
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name; does nothing when there is no subscriber.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Pending threshold edits, one entry per dataset keyed by dataset ID (Name) and name
        /// (DisplayName); filled by the spin-edit handler and merged into the file by
        /// SaveRefreshThreshold.
        /// </summary>
        private List<RefreshThreshold> dataCollection = new List<RefreshThreshold>();
        /// <summary>
        /// Rows whose thresholds were cleared; their entries are removed from the file on the next
        /// save.
        /// </summary>
        private List<TryThresholdBinding> clearRefreshThreshold = new List<TryThresholdBinding>();


        /// <summary>
        /// Shown through DataContext = this; raises the change notice on every set, even when the
        /// value is the same.
        /// </summary>
        public int GatewayThreshold
        {
            get { return _gatewayThreshold; }
            set
            {
                _gatewayThreshold = value;
                OnPropertyChanged(nameof(GatewayThreshold));
            }
        }
        /// <summary>
        /// Unlike GatewayThreshold, raises the change notice only when the value differs.
        /// </summary>
        public int RefreshHourss
        {
            get { return _refreshHours; }
            set
            {
                if (_refreshHours != value)
                {
                    _refreshHours = value;
                    OnPropertyChanged(nameof(RefreshHourss));
                }
            }
        }
        public int RefreshMinutess
        {
            get { return _refreshMinutes; }
            set
            {
                if (_refreshMinutes != value)
                {
                    _refreshMinutes = value;
                    OnPropertyChanged(nameof(RefreshMinutess));
                }
            }
        }
        #endregion
        #region Constructor  
        /// <summary>
        /// Needs LoginMain.usersDetails to be filled before the window is built, since the client
        /// name comes from it.
        /// </summary>
        public Configuration()
        {
            // Must run first: every control used below is created here.
            InitializeComponent();
            // Because Closing also saves, the credentials are stored on every close, after a Save
            // as well.
            this.Closing += Configuration_Closing;
            UI_Instance = this;
            // Rebuilt here so the combo boxes created later by the grid pick up this list.
            ThresholdTimeList = new List<string>() { "1 second", "5 minute", "10 minute", "15 minute", "20 minute", "25 minute", "30 minute", "35 minute", "40 minute", "45 minute", "50 minute", "55 minute", "60 minute" };
            _dbContextdata = MongoDbContext.Instance;
            strclient = LoginMain.usersDetails.FirstName + " " + LoginMain.usersDetails.LastName;
            // The gateway combo holds TimeOption items; the save code reads SelectedItem back as a
            // TimeOption and stores its Value.
            var gatewayThresholdOptions = new List<TimeOption>
            {
                new TimeOption { Value = 15, Display = "15 minutes" },
                new TimeOption { Value = 30, Display = "30 minutes" },
                 new TimeOption { Value = 45, Display = "45 minutes" },
                new TimeOption { Value = 60, Display = "60 minutes" }
            };
            cmb_gatewayThreshold.ItemsSource = gatewayThresholdOptions;
                // The configuration has to be loaded before any of its properties are read; the ??
                // keeps null values out of the text boxes.
                ConfigurationManager.Instance.LoadConfiguration();
                txt_ClientID.Text = ConfigurationManager.Instance.ClientID ?? string.Empty;
                txt_TenantID.Text = ConfigurationManager.Instance.TenantID ?? string.Empty;
                txt_SecretID.Text = ConfigurationManager.Instance.ClientSecret ?? string.Empty;
                txt_smtpHost.Text = ConfigurationManager.Instance.SMTPHost ?? string.Empty;
                txt_smtpPassword.Text = ConfigurationManager.Instance.SMTPPassword ?? string.Empty;
                txt_smtpPort.Text = ConfigurationManager.Instance.SMTPPort ?? string.Empty;
                txt_smtpUsername.Text = ConfigurationManager.Instance.SMTPUsername ?? string.Empty;
                // A stored "45" gives 45; a missing or non-numeric value such as "abc" falls back
                // to 30.
                GatewayThreshold = int.TryParse(ConfigurationManager.Instance.GatewayThreshold, out int thresholdValue)? thresholdValue: 30;

            // Set after the fields are filled, so the bindings read the loaded values when they
            // attach.
            this.DataContext = this;
            // The items are workspace names, the values of a dictionary keyed by workspace ID.
            // When the list has items, selecting index 0 raises
            // conf_cmbWorkspace_SelectionChanged, which loads the first workspace's datasets as
            // the window opens.
            conf_cmbWorkspace.ItemsSource = AlertsNotifications.uniqueWorkspaces.Values;
            conf_cmbWorkspace.SelectedIndex = 0;

        }
        #endregion
        #region Methods
        /// <summary>
        /// Stores the current fields on close. With no gateway option selected, selectedOption is
        /// null and the call throws inside the try, so the error is logged and nothing is stored.
        /// </summary>
        private void Configuration_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                TimeOption selectedOption = cmb_gatewayThreshold.SelectedItem as TimeOption;
                ConfigurationManager.Instance.SaveCredentials(txt_TenantID.Text, txt_ClientID.Text, txt_SecretID.Text, txt_smtpHost.Text, txt_smtpUsername.Text, txt_smtpPassword.Text, txt_smtpPort.Text, selectedOption.Value.ToString());
            }
            catch (Exception ex)
            {

                logger.LogError(ex, "User Azure,SMTP details are not saved ");
            }
            

        }
        /// <summary>
        /// Save handler: writes the threshold file first, then the credentials. It reloads the
        /// credentials in AlertsNotifications only after the success message is confirmed. When
        /// either step fails it lists the empty fields instead.
        /// </summary>
        private async void btnYes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor is put back by the finally block on every path, exceptions
                // included.
                Cursor = System.Windows.Input.Cursors.Wait;
                TimeOption selectedOption = cmb_gatewayThreshold.SelectedItem as TimeOption;
                    logger.LogInformation($"Save Button clicked in configuration page");
                    // Runs even if the credentials fail later; on success it also empties the
                    // pending edit and clear lists.
                    bool isJsonData =   SaveRefreshThreshold();
                    bool issaveCredential = ConfigurationManager.Instance.SaveCredentials(txt_TenantID.Text, txt_ClientID.Text, txt_SecretID.Text, txt_smtpHost.Text, txt_smtpUsername.Text, txt_smtpPassword.Text, txt_smtpPort.Text, selectedOption.Value.ToString());
                    if (isJsonData && issaveCredential != false)
                    {
                        MessageBoxResult result = System.Windows.MessageBox.Show("Data Saved Successfully", "Information", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                        if (result == MessageBoxResult.OK || result == System.Windows.MessageBoxResult.OK)
                        {
                            AlertsNotifications.Instance.loadCredentials();
                        }

                    }
                    else
                    {
                        // Collects the labels of the blank fields, for example "Client ID, SMTP
                        // Port" when those two are empty.
                        List<string> EmptyValues = new List<string>();
                        if (String.IsNullOrEmpty(txt_ClientID.Text))
                            EmptyValues.Add("Client ID");
                        if (String.IsNullOrEmpty(txt_TenantID.Text))
                            EmptyValues.Add("Tenant ID");
                        if (String.IsNullOrEmpty(txt_SecretID.Text))
                            EmptyValues.Add("Secret ID");
                        if (String.IsNullOrEmpty(txt_smtpHost.Text))
                            EmptyValues.Add("SMTP Host");
                        if (String.IsNullOrEmpty(txt_smtpPassword.Text))
                            EmptyValues.Add("SMTP Password");
                        if (String.IsNullOrEmpty(txt_smtpPort.Text))
                            EmptyValues.Add("SMTP Port");
                        if (String.IsNullOrEmpty(txt_smtpUsername.Text))
                            EmptyValues.Add("SMTP Username");
                        if (String.IsNullOrEmpty(cmb_gatewayThreshold.SelectedValue.ToString()))
                            EmptyValues.Add("gatewayThreshold");
                        if (EmptyValues.Count > 0)
                        {
                           MessageBoxResult result1 = System.Windows.MessageBox.Show("The following fields are empty" + Environment.NewLine + string.Join(", ", EmptyValues), "Warning", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        }
                        else
                        {
                        // Both flags are the same as in the first check, so this branch is reached
                        // only through the logging else below.
                        if (isJsonData && issaveCredential != false)
                        {
                            MessageBoxResult result = System.Windows.MessageBox.Show("Data Saved Successfully", "Information", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                            if (result == MessageBoxResult.OK || result == System.Windows.MessageBoxResult.OK)
                            {
                                AlertsNotifications.Instance.loadCredentials();
                            }
                        }
                        else
                        {
                            // Reached when saving failed although every listed field has text.
                            logger.LogNormalError("Unknown error while Saving Data in Configuration screen");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "btnYes_Click_Configuration_Page");
            }
            finally
            {
                Cursor = Cursors.Arrow;


            }



        }
        /// <summary>
        /// Reads Refresh_Threshold_Details.json from the client folder and looks up each dataset in
        /// configDatasetList_data by ID. A stored "H:M" string is split into hours and minutes:
        /// "2:30" gives 2 and 30, and a string without exactly one colon, or a dataset with no
        /// entry, gives 0 and 0. It loads a fresh copy of the "Refresh Threshold" column's cell
        /// template and uses that copy's two spin edits to hold the values. The loop leaves the
        /// last dataset's values in spinEditHours_values and spinEditMinutes_values. The method
        /// contains no await, so it finishes before returning. On the early returns the two static
        /// values keep what they held before.
        /// </summary>
        public async static Task GetAllRefreshThresholds()
        {
            string clientName = AlertsNotifications.GetClientName();
            // The client folder is named by AlertsNotifications.GetClientName under the shared
            // root folder.
            string filePath = Path.Combine(AlertsNotifications.rootFolderPath, clientName);
            if (!Directory.Exists(filePath))
            {
                // Called once per dataset, so the message is shown for the first dataset only.
                if (configDatasetList_data.Count <= 1)
                    System.Windows.MessageBox.Show(" sorry We couldn't find any alerts for your account.   ");
                return;
            }

            GridViewColumn thresholdColumn = null;
            SpinEdit hoursSpinEdit = null;
            SpinEdit minuteSpinEdit = null;
            string filePath_json = Path.Combine(filePath, "Refresh_Threshold_Details.json");
            if (System.IO.File.Exists(filePath_json))
            {
                string existingJson = System.IO.File.ReadAllText(filePath_json);
                JObject jsonData = JsonConvert.DeserializeObject<JObject>(existingJson);

                if (jsonData.ContainsKey("dataCollection"))
                {
                    // Entries carry "Name" (the dataset ID), "DisplayName" and
                    // "RefreshThreshold_Time", as written by SaveRefreshThreshold.
                    JArray dataCollection_getjson = (JArray)jsonData["dataCollection"];

                    // The column is found by its header text, so renaming that header in XAML
                    // stops the lookup and leaves the static values unchanged.
                    GridView view2 = UI_Instance.dataGrid.View as GridView;
                    if (view2 != null)
                    {
                        foreach (GridViewColumn column in view2.Columns)
                        {
                            // Check if this is the column you want to modify based on the header text or another property
                            if (column.Header is string headerText && headerText == "Refresh Threshold")
                            {
                                thresholdColumn = column;
                                break; // Found the column, exit the loop
                            }
                        }
                    }
                    if (thresholdColumn != null)
                    {
                        // LoadContent builds a new element tree from the template, so the spin
                        // edits found here are not the cells shown in the grid.
                        StackPanel thresholdPanel = (thresholdColumn.CellTemplate.LoadContent() as FrameworkElement)
                            ?.FindName("Threshold_panel") as StackPanel;

                        if (thresholdPanel != null)
                        {
                            // Find existing child elements within thresholdPanel
                            hoursSpinEdit = FindVisualChild<SpinEdit>(thresholdPanel, "Spin_Hours");
                            minuteSpinEdit = FindVisualChild<SpinEdit>(thresholdPanel, "Spin_Minutes");
                            if (hoursSpinEdit != null && minuteSpinEdit != null)
                            {
                                foreach (var dataset in configDatasetList_data)
                                {
                                    // Name holds the dataset ID, matching Datasets.Name as set by
                                    // the workspace loader.
                                    JToken existingData = dataCollection_getjson.FirstOrDefault(data =>
                                 data["Name"].ToString() == dataset.Name
                                 );
                                    if (existingData != null)
                                    {
                                        var splitstring = existingData["RefreshThreshold_Time"].ToString().Split(':');
                                        if (splitstring.Length == 2)
                                        {
                                            // Convert.ToDecimal uses the current culture to read
                                            // each part.
                                            hoursSpinEdit.Value = Convert.ToDecimal(splitstring[0]);
                                            minuteSpinEdit.Value = Convert.ToDecimal(splitstring[1]);
                                        }
                                        else
                                        {
                                            hoursSpinEdit.Value = 0;
                                            minuteSpinEdit.Value = 0;
                                        }
                                    }
                                    else
                                    {
                                        hoursSpinEdit.Value = 0;
                                        minuteSpinEdit.Value = 0;
                                    }

                                    // Overwritten on each pass, so after the loop they hold the
                                    // values of the last dataset in the list.
                                    spinEditHours_values = hoursSpinEdit.Value;
                                    spinEditMinutes_values = minuteSpinEdit.Value;
                                }

                            }

                        }
                    }
                }
                else if (configDatasetList_data.Count <= 1) { System.Windows.MessageBox.Show(" Sorry we couldn't find any alerts for your account.   "); }
            }
        }
        /// <summary>
        /// Depth-first search: each child is tested before its own descendants. It returns the
        /// first T whose Name equals childName, or the first T at all when childName is empty, and
        /// null when nothing matches.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject parent, string childName = "") where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (child is T childElement)
                {
                    // An element that is not a FrameworkElement has no Name here, so it matches
                    // only when childName is empty.
                    if (string.IsNullOrEmpty(childName) || (child as FrameworkElement)?.Name == childName)
                    {
                        return childElement;
                    }
                }

                T childOfChild = FindVisualChild<T>(child, childName);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }
            return null;
        }

        public async void cmb_Threshold_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Each threshold combo box gets the shared static list when it is created.
        /// </summary>
        private void cmbThreshold_Initialized(object sender, EventArgs e)
        {
            (sender as System.Windows.Controls.ComboBox).ItemsSource = ThresholdTimeList;
        }

        /// <summary>
        /// Loads the grid for the chosen workspace, but only when AlertsNotifications.MSData is
        /// set. It first checks through the users endpoint that the logged-in user is a Member,
        /// Admin or Contributor. It then lists the datasets and, one request after another, reads
        /// each dataset's refresh history to build its row.
        /// </summary>
        private async void conf_cmbWorkspace_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {

                if (AlertsNotifications.MSData)
                {
                    // Clearing all three lists drops pending edits and cleared rows from the
                    // previous workspace without saving them.
                    configDatasetList_data.Clear();
                    thresholdBindings.Clear();
                    clearRefreshThreshold.Clear();
                    string APIcall = null;
                    string selectedWorkspaceName = (string)conf_cmbWorkspace.SelectedItem;
                    // With two workspaces of the same name the first match wins; with no match the
                    // default pair gives a null ID.
                    string selectedWorkspaceID = AlertsNotifications.uniqueWorkspaces.FirstOrDefault(x => x.Value == selectedWorkspaceName).Key;


                    UI_Instance.Config_loadingscreen.IsSplashScreenShown = true;
                    // The old rows disappear while the splash screen shows; the grid stays empty
                    // until every dataset has been processed.
                    dataGrid.ItemsSource = null;

                    // Each request gets a new HttpClient with the token as a Bearer header.
                    string accesstoken = AlertsNotifications.accessToken.ToString();
                    string apiurl = $"https://api.powerbi.com/v1.0/myorg/groups/" + selectedWorkspaceID + "/users";
                    var httpClient = new HttpClient
                    {
                        DefaultRequestHeaders = { { "Authorization", "Bearer " + accesstoken } }
                    };

                    var response = await httpClient.GetAsync(apiurl);
                    // A failed users request only hides the splash screen, with no message.
                    if (response.IsSuccessStatusCode)
                    {

                        var responseContent = await response.Content.ReadAsStringAsync();
                        var responseObj = JObject.Parse(responseContent);
                        var users = new List<UserData>();

                        foreach (JObject user in (JArray)responseObj["value"])
                        {
                            var clientEmail = (string)user["emailAddress"];
                            var groupUserAccessRight = (string)user["groupUserAccessRight"];

                            // Create a new instance of the User class
                            var UserData = new UserData
                            {
                                ClientEmail = clientEmail,
                                GroupUserAccessRight = groupUserAccessRight
                            };
                            // Add the user to the list
                            users.Add(UserData);
                        }

                        // Check if the specified GroupUserAccessRight exists
                        var matchingUsers = users.Where(u => u.ClientEmail == LoginMain.usersDetails.EmailId &&
                                (u.GroupUserAccessRight == "Member" || u.GroupUserAccessRight == "Admin" || u.GroupUserAccessRight == "Contributor")).ToList();

                        if (matchingUsers.Count == 0)
                        {
                            System.Windows.MessageBox.Show(" You don't have access for this " + selectedWorkspaceName + " Workspace ");
                            UI_Instance.Config_loadingscreen.IsSplashScreenShown = false;
                            return;
                        }
                        // With no workspace ID the plain datasets endpoint is called instead of
                        // the workspace-scoped one.
                        if (selectedWorkspaceID == null || selectedWorkspaceID == String.Empty)
                        {
                            APIcall = $"https://api.powerbi.com/v1.0/myorg/datasets";
                        }
                        else
                        {
                            APIcall = $"https://api.powerbi.com/v1.0/myorg/groups/" + selectedWorkspaceID + "/datasets";
                        }

                        var datasetsHttpClient = new HttpClient
                        {
                            DefaultRequestHeaders = { { "Authorization", "Bearer " + accesstoken } }
                        };
                        var response1 = await datasetsHttpClient.GetAsync(APIcall);
                        if (response1.IsSuccessStatusCode)
                        {
                            var responseContent1 = await response1.Content.ReadAsStringAsync();
                            var responseObj1 = JObject.Parse(responseContent1);
                            var datasetarraylist = (JArray)responseObj1["value"];


                            // Datasets are handled in order, each awaiting its own refresh-history
                            // request before the next starts.
                            foreach (JObject jsonObj in datasetarraylist)
                            {
                                string DatasetID = (string)jsonObj["id"];
                                string DatasetName = (string)jsonObj["name"];
                                TimeSpan RefreshTime = new TimeSpan(00, 00, 0);
                                string APIcall1 = $"https://api.powerbi.com/v1.0/myorg/datasets/" + DatasetID + "/refreshes";
                                var httpClient1 = new HttpClient
                                {
                                    DefaultRequestHeaders = { { "Authorization", "Bearer " + AlertsNotifications.accessToken } }
                                };
                                var response2 = await httpClient1.GetAsync(APIcall1);
                                // A dataset whose history request fails is skipped and gets no
                                // row.
                                if (response2.IsSuccessStatusCode)
                                {
                                    // The service's times are month-first, so they are read with the
                                    // invariant culture whatever the user's culture is.
                                    var culture = CultureInfo.InvariantCulture;
                                    var responseContent2 = await response2.Content.ReadAsStringAsync();
                                    var responseObj2 = JObject.Parse(responseContent2);
                                    var refreshlist = (JArray)responseObj2["value"];

                                    // Only the first entry of the refresh list is used.
                                    if (refreshlist.Count > 0)
                                    {
                                        var responseObj3 = (JObject)refreshlist[0];
                                        string StartTime = (string)responseObj3["startTime"];
                                        string EndTime = (string)responseObj3["endTime"];

                                        // Attempt to parse the datetime string
                                        if (DateTime.TryParse(StartTime, culture, DateTimeStyles.None, out DateTime parsedStartTime) &&
                                            DateTime.TryParse(EndTime, culture, DateTimeStyles.None, out DateTime parsedEndTime))
                                        {
                                            // For example, start 10:00:00 and end 10:12:30 give
                                            // 00:12:30.
                                            RefreshTime = parsedEndTime - parsedStartTime;
                                        }
                                        // A refresh still running has no end time and keeps a zero
                                        // duration.
                                        else if (EndTime != null)
                                        {
                                            // Parsing failed, use InvariantCulture instead
                                            parsedStartTime = DateTime.ParseExact(StartTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                            parsedEndTime = DateTime.ParseExact(EndTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                            RefreshTime = parsedEndTime - parsedStartTime;
                                        }
                                    }
                                    else
                                    {
                                        // The string is fixed to "No Data", so convertedTime stays
                                        // null and an empty history gives a zero duration.
                                        TimeSpan? convertedTime = null;

                                        string timespan = "No Data";
                                        if (timespan != "No Data")
                                            convertedTime = TimeSpan.Parse(timespan);


                                        TimeSpan? refreshTime = convertedTime;
                                   
                                        RefreshTime = refreshTime.HasValue ? refreshTime.GetValueOrDefault() : TimeSpan.Zero;
                                    }
                                    // Name holds the dataset ID and DisplayName the dataset name;
                                    // the JSON file matches entries on these.
                                    Datasets ds = new Datasets
                                    {
                                        Name = DatasetID,
                                        DisplayName = DatasetName,
                                        RefreshTime = RefreshTime
                                    };
                                    // The add must come before the await. GetAllRefreshThresholds
                                    // reads its values from the last entry of
                                    // configDatasetList_data.
                                    configDatasetList_data.Add(ds);
                                    await GetAllRefreshThresholds();
                                    // Hours and minutes come from the static values just set by
                                    // GetAllRefreshThresholds.
                                    var thresholdRow = new TryThresholdBinding
                                    {
                                        DatasetName = DatasetName,
                                        DatasetID = DatasetID,
                                        RefreshTime = RefreshTime,
                                        RefreshHours = spinEditHours_values,
                                        RefreshMinutes = spinEditMinutes_values

                                    };
                                    thresholdBindings.Add(thresholdRow);
                                }
                            }
                            // The spinner is hidden on this path and in the branches below.
                            UI_Instance.dataGrid.ItemsSource = thresholdBindings;
                            UI_Instance.Config_loadingscreen.IsSplashScreenShown = false;
                            return;
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Failed to fetch datasets. Status code: " + response1.StatusCode);
                            UI_Instance.Config_loadingscreen.IsSplashScreenShown = false;
                        }
                    }
                    else
                    {
                        UI_Instance.Config_loadingscreen.IsSplashScreenShown = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Rows already built are not shown, because ItemsSource was set to null before
                // loading and is only reassigned on success.
                logger.LogError(ex, "conf_cmbWorkspace_SelectionChanged");
                System.Windows.MessageBox.Show("Error:" + ex.Message);
                UI_Instance.Config_loadingscreen.IsSplashScreenShown = false;
            }

        }
        /// <summary>
        /// Merges the pending edits into Refresh_Threshold_Details.json and returns true only when
        /// the file was written. For an existing file it updates matching entries by ID and name,
        /// appends new ones, then removes cleared ones. Removal runs last, so a dataset that is
        /// both edited and cleared ends up removed. Without an existing file it writes a new one
        /// holding the user's name, email and the pending edits.
        /// </summary>
        private bool SaveRefreshThreshold()
        {
            bool checkDeleteFile = false;

            try
            {
                // Used only as UserName in a new file; the folder name comes from GetClientName.
                string clientName = LoginMain.usersDetails.FirstName + " " + LoginMain.usersDetails.LastName;
                string filePath = Path.Combine(AlertsNotifications.rootFolderPath, AlertsNotifications.GetClientName());
                // Creates the client folder so a first save can write the file.
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }

                string filePath_json = Path.Combine(filePath, "Refresh_Threshold_Details.json");
                if (System.IO.File.Exists(filePath_json))
                {
                    string existingJson = System.IO.File.ReadAllText(filePath_json);
                    JObject jsonData = JObject.Parse(existingJson);

                    if (jsonData.ContainsKey("dataCollection"))
                    {

                        JArray dataCollection_getjson = (JArray)jsonData["dataCollection"];
                        foreach (JObject existingData in dataCollection_getjson)
                        {
                            var existingName = existingData["Name"].ToString();
                            var existingDisplayName = existingData["DisplayName"].ToString();

                            // Find the corresponding data in newDataCollection
                            var newData = dataCollection.FirstOrDefault(item => item.Name == existingName && item.DisplayName == existingDisplayName);

                            if (newData != null)
                            {
                                // Update the existing item with the updated values
                                existingData["RefreshThreshold_Time"] = newData.RefreshThreshold_Time ?? "";
                            }
                        }
                        
                        // Add the new items that are not in the file yet
                            foreach (RefreshThreshold newData in dataCollection)
                            {
                                // Runs after the update loop, so entries already matched there
                                // count as duplicates and are not added again.
                                bool isDuplicate = dataCollection_getjson.Any(item => item["Name"].ToString() == newData.Name && item["DisplayName"].ToString() == newData.DisplayName);

                                if (!isDuplicate)
                                {
                                    dataCollection_getjson.Add(JObject.FromObject(newData));
                                }
                            }
                            // Walks a copy from ToList because entries are removed from the JArray
                            // during the loop.
                            if (clearRefreshThreshold != null)
                            {
                            // Iterate through the existing dataCollection_getjson
                            foreach (JObject existingObject in dataCollection_getjson.ToList())
                            {
                                // Check if there is an item in the cleared list that matches
                                if (clearRefreshThreshold.Any(item => item.DatasetID.ToString() == existingObject["Name"].ToString() &&
                                                        item.DatasetName.ToString() == existingObject["DisplayName"].ToString()))
                                {
                                    // Remove the item from dataCollection_getjson
                                    dataCollection_getjson.Remove(existingObject);
                                }
                            }
                        }

                        string thresholdJson = JsonConvert.SerializeObject(jsonData, Newtonsoft.Json.Formatting.Indented);
                        System.IO.File.WriteAllText(filePath_json, thresholdJson);
                        

                        checkDeleteFile = true;
                    }
                }
                else
                {
                    // Create a new object to encapsulate your data collection
                    var jsonDataObject = new
                    {
                        UserName = clientName,
                        UserID = LoginMain.usersDetails.EmailId,
                        dataCollection = dataCollection
                    };
                    // Serialize the object to JSON
                    string json = JsonConvert.SerializeObject(jsonDataObject, Newtonsoft.Json.Formatting.Indented);
                    System.IO.File.WriteAllText(filePath_json, json);
                    checkDeleteFile= true;
                }
                // Also reached when the existing file has no "dataCollection" key; the pending
                // lists are emptied and false is returned. After an exception they are kept.
                dataCollection.Clear();
                clearRefreshThreshold.Clear();
                return checkDeleteFile;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"Refresh Threshold Json Method");
            }

            return checkDeleteFile;
        }
  
        #endregion

        #region Event
       

        /// <summary>
        /// Clear button of a grid row: sets the row's hours and minutes to 0 and queues it for
        /// removal from the file on the next save. Refreshing the default view makes the grid read
        /// the zeroed values again.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string senderName = ((System.Windows.Controls.Button)sender).Name;
            TryThresholdBinding thresholdBinding = (TryThresholdBinding)((System.Windows.Controls.Button)sender).DataContext;
            thresholdBinding.RefreshHours = 0;
            thresholdBinding.RefreshMinutes = 0;
            clearRefreshThreshold.Add(thresholdBinding);
            CollectionViewSource.GetDefaultView(UI_Instance.dataGrid.ItemsSource).Refresh();
        }
        /// <summary>
        /// Shared by both spin edits: a sender named "Spin_Hours" sets the hours, and any other
        /// name sets the minutes. The handler then stores "hours:minutes" for the row's dataset in
        /// dataCollection. For example, with hours at 2, a change of minutes to 15 stores "2:15".
        /// </summary>
        private void Spin_Hours_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            var senderName = ((FrameworkElement)sender).Name;
            decimal EditValue = (decimal)e.NewValue;
            if (((FrameworkElement)sender).DataContext is TryThresholdBinding thresholdBinding)
            {
                if (thresholdBinding != null)
                {
                    // These static fields keep the ID and name of the dataset edited last.
                    parameter1 = thresholdBinding.DatasetID;
                    parameter2 = thresholdBinding.DatasetName;
                    
                    if (senderName == "Spin_Hours")
                    {
                        thresholdBinding.RefreshHours = EditValue;
                    }
                    else
                    {
                        thresholdBinding.RefreshMinutes = EditValue;
                    }
                    // Check if an item with the same Name and DisplayName already exists in the collection
                    var existingItem = dataCollection.FirstOrDefault(item => item.Name == parameter1 && item.DisplayName == parameter2);
                    if (existingItem != null)
                    {
                        // Update the existing item with the updated values
                        existingItem.RefreshThreshold_Time = $"{thresholdBinding.RefreshHours}:{thresholdBinding.RefreshMinutes}";
                        // Records the time string of the entry just updated.
                        selectedValuedatalist = existingItem.RefreshThreshold_Time;
                        return;
                    }
                        // Item does not exist, add a new one to the collection
                        var newItem = new RefreshThreshold
                        {
                            Name = parameter1,
                            DisplayName = parameter2,
                            RefreshThreshold_Time = $"{thresholdBinding.RefreshHours}:{thresholdBinding.RefreshMinutes}"
                        };

                        // The first edit of a dataset adds its entry, and later edits update that
                        // entry.
                        dataCollection.Add(newItem);
                   
                }

            }


        }

        /// <summary>
        /// Closing still runs Configuration_Closing, so the credentials are stored even on this
        /// button.
        /// </summary>
        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"btnNo_Click");
            }
        }

        /// <summary>
        /// Sends a test email with the entered SMTP settings to LoginMain.userid through
        /// App.CommonService.TestSendEmail. All four fields must be filled, and a true result is
        /// reported as valid credentials.
        /// </summary>
        private async void btnSMTP_Check(object sender, RoutedEventArgs e)
        {
            try
            {
                 this.Cursor = Cursors.Wait;
                
                if (txt_smtpPassword.Text == string.Empty || txt_smtpHost.Text == string.Empty || txt_smtpPort.Text == string.Empty || txt_smtpUsername.Text == string.Empty)
                {
                    MessageBoxHelper.ShowMessageExclamation("Please check your entries.", "Attention");
                    return;
                }
               
                TestEmail testEmail = new TestEmail();
                // int.Parse throws on a non-numeric port; the catch logs it without a message to
                // the user.
                testEmail.SMTPPort = int.Parse(txt_smtpPort.Text);
                testEmail.SMTPHost = txt_smtpHost.Text;
                testEmail.SMTPPassword = txt_smtpPassword.Text;
                testEmail.SMTPUserName = txt_smtpUsername.Text;
                testEmail.Subject = "Test Email";
                testEmail.Content = "Mail has been triggered to test the SMTP details and it was successful";
                testEmail.UserEmail = LoginMain.userid;
                if (await App.CommonService.TestSendEmail(testEmail))
                {
                    MessageBoxHelper.ShowMessageInformation("SMTP credentials are valid, and the test email was sent to logged in user successfully!", "Information");
                    return;
                }

                MessageBoxHelper.ShowMessageExclamation("Invalid SMTP credentials. Please check your entries.", "Attention");
                return;

            }
            catch (Exception ex)
            {
                logger.LogError(ex, "btnAzure_Check");
                return;
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }
        /// <summary>
        /// Checks the Azure app fields by requesting an app-only token. A token means the
        /// credentials are valid, and the token itself is not used. MSAL service and client errors
        /// show the invalid-credentials message, and any other error shows a general one.
        /// </summary>
        private async void btnAzure_Check(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;
                if (txt_ClientID.Text == string.Empty || txt_SecretID.Text == string.Empty || txt_TenantID.Text == string.Empty) 
                {
                    MessageBoxHelper.ShowMessageExclamation("Please check your entries", "Attention");
                    return;
                }
                // The authority is built from the tenant ID, and WithAuthority's second argument
                // turns on authority validation.
                string authority = $"https://login.microsoftonline.com/{txt_TenantID.Text}";

                var app = ConfidentialClientApplicationBuilder.Create(txt_ClientID.Text)
               .WithClientSecret(txt_SecretID.Text)
               .WithAuthority(authority, true)
                .Build();


                // The token is requested for the app's own identifier, built from the client ID
                // with the .default scope.
                string scope = $"api://{txt_ClientID.Text}/.default";
                var result = await app.AcquireTokenForClient(new[] { scope }).ExecuteAsync();

                MessageBoxHelper.ShowMessageInformation("Azure App credentials are valid", "Information");
                return;
               
            }
           catch(MsalServiceException ex)
            {
                logger.LogError(ex, "Azure credentials validation failed");
                
                MessageBoxHelper.ShowMessageExclamation("Invalid Azure credentials. Please check your entries.", "Attention");
                return;
            }
            catch (MsalClientException ex)
            {
                logger.LogError(ex, "Azure client error");
                MessageBoxHelper.ShowMessageExclamation("Invalid Azure credentials. Please check your entries.", "Attention");
                return;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Unexpected error");
                MessageBoxHelper.ShowMessageExclamation("An unexpected error occurred. Please check your entries.", "Attention");
                return;
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }
        #endregion

    }
}
