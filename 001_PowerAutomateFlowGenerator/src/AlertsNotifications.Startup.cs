/*
 * Sets up the main monitoring window, which fills the screen work area and keeps itself in static
 * fields so other code can reach the live window through Instance or UI_Instance. The constructor
 * sets grid heights, resets the shared-data lists, builds a best practice rule summary and starts
 * three timers. One is a System.Timers.Timer aligned to a computed 30-minute boundary; the gateway
 * timer and the refresh-history timer both fire at once on the thread pool. Loading the SMTP,
 * tenant, client and gateway-threshold settings waits for the Loaded event, and only that step
 * gives the gateway timer a repeating period. Size changes recompute full and half heights for the
 * data grids and switch the hamburger pane between 240 and 0 pixels.
 */
using DevExpress.Xpf.Gauges;
using PowerAutomateFlowGenerator.Models;
using PowerAutomateFlowGenerator.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using TabularEditor.BestPracticeAnalyzer;

#pragma warning disable CA1416 // Validate platform compatibility

namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Interaction logic for AlertsNotifications.xaml
    /// </summary>
    public partial class AlertsNotifications : Window
    {
        /// <summary>
        /// Set both by the Instance getter and by the constructor, so a window created with new
        /// also becomes the one Instance returns.
        /// </summary>
        private static AlertsNotifications _instance;
        //For BPA Class Variables
        public readonly MongoDbContext _dbContext;
        /// <summary>
        /// Lazy singleton with no locking, so it is meant to be called from the UI thread only. The
        /// constructor assigns _instance, so the window that is shown is the one returned here.
        /// </summary>
        public static AlertsNotifications Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new AlertsNotifications();
                return _instance;
            }
        }
        public static string resopnsetime { get; set; }
        private TabularEditor.TOMWrapper.Model TabularModel { get; set; }
        public static string EndTimeForHistory;
        public static TimeSpan? RefreshTimeForHistory;
        public static string StatusTimeForHistory;
        private bool showmessagebox;
        public static int ScheduledSelectedIndex { get; set; }
        public static string SchButtonName { get; set; }
        public string datasetowner { get; set; }
        public static string DatasetsCount;
        public static string WorkspacesCount;
        private TabControl _myBPATabControl;
        public static string rootFolderPath = string.Empty;
        /// <summary>
        /// Initial period in minutes for GatewayTimer; a period of 0 makes a System.Threading.Timer
        /// fire once only, until loadCredentials calls Change with GatewayThreshold.
        /// </summary>
        public static int timeSpan = 0;
        public static string DownloadedReportName;
        public static string selectedReportName;
        private int selectedIndex { get; set; }
        public bool isAdmin { get; set; }
        private List<DatasetsName> datasetname;
        public static string LoggedInUser;
        public static Credentials _credentials;

        List<BestPracticeRule> passedCases_Backup;
        List<RuleCategory> failedCases_Backup;

        public static SharedData sharedData;
        public static DashboardList DashboardData;
        public HttpListenerContext Context { get; private set; }
        public static AlertsNotifications UI_Instance;
        private Shareworkspace shareWorkspaceInstance;

        private System.Threading.Timer GatewayTimer;
        private static System.Threading.Timer refreshHistoryTimer;

        public DateTime startTime;
        public DateTime endTime;
        private System.Windows.Controls.ComboBox cmbRefFreq;
        public DateTime tokenGeneratedAt;
        public static string accessToken { get; set; }
        public int expiresin { get; set; }
        public string refreshToken { get; set; }
        public string WorkspaceName { get; set; }
        public static string TenantID { get; set; }
        public static string ClientID { get; set; }
        public static string ClientSecret { get; set; }
        public static string datasetID;
        public static string datasetName;
        public bool isAuthenticated { get; private set; }
        public static bool isScheduleRefreshEnabled { get; set; }
        public TimeSpan Refresh_ThresholdLimit;
        public static string smtpHost;
        public static int smtpPort;
        public static string smtpUsername;
        public static string smtpPassword;
        public bool isMorethanThreshold = false;
        public bool shareDownloadedFile = false;
        public bool file_size = false;
        public bool isConsecutiveFailed { get; set; } = false;
        public string Recipientemail;
        public string EmailBody;
        public string EmailedDatasetName;
        public static string[] SelectedDays;
        public static string SelectedMonth;
        public static string[] SelectedTimes;
        public static string Selectedlocaltimezone;

        // code from dataset details
        public List<Datasets> datasetlist = new List<Datasets>();
        public List<NonScheduledDatasets> NonScheduleddataset = new List<NonScheduledDatasets>();
        public List<Reports> reportslist = new List<Reports>();


        // code from Reports Details
        public List<Datasets> datasetList = new List<Datasets>();
        public List<Reports> reportDetails = new List<Reports>();
        public List<DashboardList> dashboardlist = new List<DashboardList>();
        public List<RefreshHistoryAttempt> RefreshHistoryAttempts = new List<RefreshHistoryAttempt>();



        //code from dashbaord details
        public List<DashboardTiles> dashboardTileslist = new List<DashboardTiles>();
        private Dictionary<string, List<string>> groupedRecipients = new Dictionary<string, List<string>>();
        private List<AlertEmailEntry> alertEmails = new List<AlertEmailEntry>();
        public string FlowDatasetID;
        public string FlowDatasetName;
        public string FlowDatasetConfiguredBy;
        public string FlowDatasetUrl;

        public string DashboardsID;
        public string DashboardsName;
        public string DashboardsWebURL;
        public string TilesID;
        public string TilesTitle;
        public string TilesSubTitle;
        public string TileReportID;
        public string TileDatasetID;

        //Code for showing gateway details

        private List<Gateway> Gatewayprop = new List<Gateway>();
        public static string selectedWorkspaceID { get; set; }
        public static string selectedWorkspaceName = "";
        public static int GatewayThreshold;
        public static string PelletoLiveLogo;
        public static string Authorization_Code = "";
        /// <summary>
        /// Its Elapsed event is raised on a thread-pool thread, not the UI thread, so any UI work
        /// in TimerElapsed has to go through the Dispatcher.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer();
        private string buttonClicked = "";
        private Gateway gateway = new Gateway();
        public static string WorkspaceName_Admin = "";
        public static string WorkspaceID_Admin = "";
        public static double DynamicHeight;
        public static double HalfDynamicHeight;
        public static double ListBoxWidth;
        public string folderPath { get; set; }
        public bool MS_login_IsAdmin { get; set; }
        public ObservableCollection<FilePath> filepathInfo { get; set; }
        public static List<string> ListofFiles { get; set; }
        private readonly ViewModel viewModel;

        public static Credentials _jsonCredentials { get; set; }
        public ScreenHelper screenHelper { get; set; }
        private int _numberOfFailedRules;
        public List<BestPracticeRule> passedCases;
        public List<BestPracticeRule> passedCases_Duplicate;
        public static List<RuleCategory> failedCases;
        public static List<RuleCategory> failedCases_Duplicate;
        public ObservableCollection<RuleCategory> FailedCases { get; set; }
        private int _numberOfSucessRules;
        private int _totalRules;
        public static string tabHeader;
        private string selectedRuleName;
        public List<FilePath> uploadedFilePaths = new List<FilePath>();
        private bool _isHamburgerMenuOpen = true;
        private Process chromeProcess;
        public static string LoggedInUserFullName;
        public static string authorizationCode;
        public static bool LoggedInUserIsAdmin;
        public static string LoggedInUserEmailId;
        public static bool exchangeSuccessStatus = false;
        /// <summary>
        /// Eight instruction strings, in display order, for saving a report as a PBIP file.
        /// </summary>
        private List<string> tourSteps = new List<string>
        {
            "Step 1: Open Power BI Desktop: Launch Power BI Desktop application on your computer.",
            "Step 2: Open Your Report: Open the report that you want to download as a PBIP file.",
            "Step 3: Save the Report: Before you can download the PBIP file, you need to save your report. Go to the 'File' menu in the top-left corner.",
            "Step 4: Click on 'Save As': From the dropdown menu, click on 'Save As'.",
            "Step 5: Choose a Location: A window will pop up prompting you to choose where to save the file.",
            "Step 6: Save as PBIP: In the 'Save as type' dropdown menu at the bottom of the window, select 'Power BI Desktop File (*.pbip)'.",
            "Step 7: Enter a File Name: Type a name for your PBIP file in the 'File name' field.",
            "Step 8: Click on 'Save': Once you've chosen the location and entered the file name, click on the 'Save' button."

        };
        private List<string> expandedItemsList = new List<string>();
        public bool IsMenuOpen = true;
        private Grid overlay;
        public static string download_link;



        public AlertsNotifications()
        {
            InitializeComponent();

            // The collection built next copies RuleService.RuleData.FailedCategories into new
            // RuleCategory and RuleDetail objects with new Rules lists, so adding or removing
            // items here leaves the service's lists alone; each FailedModels value is carried over
            // as it is.
            _myBPATabControl = this.Best_Practices; // Access the TabControl

            // For designing the passed cases UI
            FailedCases = new ObservableCollection<RuleCategory>(
                RuleService.RuleData.FailedCategories.Select(c => new RuleCategory
                {
                    CategoryName = c.CategoryName,
                    Rules = c.Rules.Select(r => new RuleDetail
                    {
                        RuleName = r.RuleName,
                        FailedModels = r.FailedModels
                    }).ToList()
                })
            );

            this.DataContext = this;

            this.DataContext = this;

            // Sizes the window to the work area minus 30 pixels; once WindowState is set to
            // Maximized further down, these bounds serve as the restore size.
            SetWindowSize();

            overlay = CreateOverlay();
            // For collecting some global variables
            filepathInfo = new ObservableCollection<FilePath>();

            screenHelper = new ScreenHelper();

            // UpdateDynamicHeights is called once for each value; both come from the parameterless
            // overload, the same one Window_SizeChanged uses when the window is taller than the
            // work area.
            DynamicHeight = screenHelper.UpdateDynamicHeights().DynamicHeight;
            HalfDynamicHeight = screenHelper.UpdateDynamicHeights().HalfDynamicHeight;
            ListBoxWidth = screenHelper.ListBoxWidth();
            ListofFiles = new List<string>();

            // The field is readonly, so this constructor is the only place the MongoDbContext
            // singleton can be stored in it.
            _dbContext = MongoDbContext.Instance;


            // RootFolderPath is copied only when dbdetails is set; otherwise rootFolderPath keeps
            // its current static value, which starts as an empty string.
            if (LoginMain.dbdetails != null)
            {
                rootFolderPath = LoginMain.usersDetails.RootFolderPath;
            }

            // From here on Instance and UI_Instance both return this window.
            UI_Instance = this;
            _instance = this;
            this.WindowState = WindowState.Maximized;
            datasetname = new List<DatasetsName>();
            datasethistories = new List<Datasethistory>();
            emailBody.Subject = "Dataset Refresh Alert";

            // SharedData is a singleton, so these assignments replace its dataset, workspace,
            // gateway and schedule lists with empty ones for every caller, and whatever they held
            // before this window was built is dropped.
            sharedData = SharedData.Instance;
            sharedData.datasetlist = new List<Datasets>();
            sharedData.WorkspaceList = new List<Workspace>();
            sharedData.GatewayList = new List<Gateway>();
            sharedData.SchList = new List<ScheduledDatasets>();
            // GatewayID starts as an empty list so later code can add IDs to it without a null
            // check.
            gateway = new Gateway();
            gateway.GatewayID = new List<string>();

            // The admin settings text and tab start hidden; nothing in this constructor shows them
            // again.
            txt_AdminSettings.Visibility = Visibility.Hidden;
            if (tab_AdminDetails.Visibility == Visibility.Visible)
            {
                tab_AdminDetails.Visibility = Visibility.Hidden;
            }

            // The counts are read from saved user settings as strings and are not recomputed here.
            DatasetsCount = Properties.Settings.Default.Total_Datasets;
            WorkspacesCount = Properties.Settings.Default.Total_Workspaces;



            // Aligns the first firing to the time CalculateNext30MinuteTime returns: if now is
            // 10:12:00 and it returns 10:30:00, Interval is 1,080,000 ms. Interval must be greater
            // than zero, so that time has to lie after now.
            DateTime now = DateTime.Now;
            DateTime next30MinuteTime = CalculateNext30MinuteTime(now);

            // Calculate the time remaining until the next 30-minute interval starts
            timer.Interval = (next30MinuteTime - now).TotalMilliseconds;

            // With AutoReset true the timer keeps firing at whatever Interval holds, so only the
            // first gap is the one up to the computed boundary.
            timer.Elapsed += TimerElapsed;
            timer.AutoReset = true;
            timer.Start();



            this.DataContext = this;

            // Set the text of the button to the first initials of first and last name
            btn_profile.Content = LoginMain.usersDetails.FirstName[0].ToString() + "" + LoginMain.usersDetails.LastName[0].ToString();
            // Content becomes the first letter of FirstName followed by the first letter of
            // LastName, upper-cased, so names starting with 'm' and 'k' give "MK"; both names must
            // be non-empty, or indexing [0] throws.
            btn_profile.Content = btn_profile.Content.ToString().ToUpper();


            // The first callback runs at once on a thread-pool thread, before Loaded fires and
            // before loadCredentials has filled in the SMTP, tenant and threshold fields.
            // loadCredentials then makes it repeat every GatewayThreshold minutes.
            GatewayTimer = new System.Threading.Timer(TimerCallback, null, TimeSpan.Zero, TimeSpan.FromMinutes(timeSpan));
            // Runs ChkRHistoryList at once and then every 2 minutes on the thread pool, whether or
            // not the configuration has loaded; the field is static, so one timer reference is
            // shared by every instance of the window.
            refreshHistoryTimer = new System.Threading.Timer(ChkRHistoryList, null, TimeSpan.Zero, TimeSpan.FromMinutes(2));
            // Configuration is loaded in the Loaded handler, once the window's visual tree exists,
            // not in this constructor.
            Loaded += AlertsNotifications_Loaded;

            PelletoLiveLogo = "https://company.example/wp-content/uploads/2022/11/Company-Logo2.png";
            viewModel = new ViewModel();
            // This last assignment makes viewModel the binding source in place of the window. The
            // three rule counters are then copied into it as plain values, so later changes to the
            // fields do not reach it.
            this.DataContext = viewModel;
            viewModel.NumberOfFailedRules = _numberOfFailedRules;
            viewModel.NumberOfSucessRules = _numberOfSucessRules;
            viewModel.TotalRules = _totalRules;
            // When no BPA file is selected, the label asks for a .pbip upload and both gauge
            // ranges run from 0 to 0, so neither gauge shows a range.
            if (cmb_BPAFilesList.SelectedItem == null || cmb_BPAFilesList.SelectedItem == string.Empty)
            {
                TotalRules_Top.Content = "Upload .pbip file.";
                rules_gaugeFailval.StartValue = new RangeValue(0);
                rules_gaugeFailval.EndValue = new RangeValue(0);

                rules_gaugePassval.StartValue = new RangeValue(0);
                rules_gaugePassval.EndValue = new RangeValue(0);
            }
        }
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Handle the size changed event here
            Console.WriteLine(e.NewSize.Height);
            // Heights taller than the work area fall back to the parameterless
            // UpdateDynamicHeights; otherwise the new window height is passed in, so the grid
            // heights follow the window.
            if (e.NewSize.Height > System.Windows.SystemParameters.WorkArea.Height)
            {
                DynamicHeight = screenHelper.UpdateDynamicHeights().DynamicHeight;
                HalfDynamicHeight = screenHelper.UpdateDynamicHeights().HalfDynamicHeight;

            }

            else
            {
                DynamicHeight = screenHelper.UpdateDynamicHeights(e.NewSize.Height).DynamicHeight;
                HalfDynamicHeight = screenHelper.UpdateDynamicHeights(e.NewSize.Height).HalfDynamicHeight;
            }


            // ReportDetails, UnUsedData and GatewayDetails take the full DynamicHeight; the other
            // six grids take HalfDynamicHeight.
            dxg_datasetDetails.Height = HalfDynamicHeight;
            dxg_ScheduleList.Height = HalfDynamicHeight;
            dxg_ReportDetails.Height = DynamicHeight;
            dxg_DashboardDetails.Height = HalfDynamicHeight;
            dxg_TileDetails.Height = HalfDynamicHeight;

            dxg_UnUsedData.Height = DynamicHeight;
            dxg_SubscriptionDetails.Height = HalfDynamicHeight;
            dxg_ReportSubscriptionDetails.Height = HalfDynamicHeight;

            dxg_GatewayDetails.Height = DynamicHeight;
        }

        private void SetWindowSize()
        {
            Rect workArea = System.Windows.SystemParameters.WorkArea;

            this.Left = workArea.Left;
            this.Top = workArea.Top;
            this.Width = workArea.Width;
            this.Height = workArea.Height - 30;
        }
        private void HamburgerMenu_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The flag starts true, so the first size change with the pane at 240 and the control
            // at least 88 wide collapses the pane to 0 and marks it closed. While it is marked
            // closed, a positive pane width reopens it to 240 and a zero width leaves it
            // collapsed.
            if (_isHamburgerMenuOpen == true && HamburgerMenu.OpenPaneWidth == 240 && HamburgerMenu.ActualWidth >= 88)
            {
                _isHamburgerMenuOpen = false;
                HamburgerMenu.OpenPaneWidth = 0;
            }
            else if (_isHamburgerMenuOpen == false && HamburgerMenu.ActualWidth >= 88 && HamburgerMenu.OpenPaneWidth > 0)
            {
                _isHamburgerMenuOpen = true;
                HamburgerMenu.OpenPaneWidth = 240;
            }
            else if (_isHamburgerMenuOpen == false && HamburgerMenu.ActualWidth >= 88 && HamburgerMenu.OpenPaneWidth == 0)
            {
                HamburgerMenu.OpenPaneWidth = 0;
            }
            else
            {
                // Reached when the control is narrower than 88, or when it is marked open but the
                // pane width is not exactly 240; the pane is set to 240 and the flag is left as it
                // was.
                HamburgerMenu.OpenPaneWidth = 240;
            }
        }
        /// <summary>
        /// No await here: loadCredentials is started and not awaited, so Loaded returns before the
        /// configuration has been read.
        /// </summary>
        public async void AlertsNotifications_Loaded(object sender, RoutedEventArgs e)
        {
            loadCredentials();
        }
        /// <summary>
        /// Called from Loaded on the UI thread; after the awaited name lookup it resumes there, so
        /// the message box and the Configuration dialog open on the UI thread.
        /// </summary>
        public async void loadCredentials()
        {

            try
            {
                LoggedInUserFullName = await App.CommonService.GetUserFirstLastName(LoginMain.usersDetails.EmailId);
                if (ConfigurationManager.Instance.LoadConfiguration())
                {
                    // int.Parse throws on a non-numeric port or threshold. The catch below logs
                    // it; fields assigned before the failing parse keep their new values, while
                    // the later fields and the gateway timer stay unchanged.
                    smtpPort = int.Parse(ConfigurationManager.Instance.SMTPPort);
                    smtpPassword = ConfigurationManager.Instance.SMTPPassword;
                    smtpUsername = ConfigurationManager.Instance.SMTPUsername;
                    smtpHost = ConfigurationManager.Instance.SMTPHost;
                    TenantID = ConfigurationManager.Instance.TenantID;
                    ClientID = ConfigurationManager.Instance.ClientID;
                    ClientSecret = ConfigurationManager.Instance.ClientSecret;
                    GatewayThreshold = int.Parse(ConfigurationManager.Instance.GatewayThreshold);
                    // Both the due time and the period become GatewayThreshold minutes, so with 15
                    // the next gateway check is 15 minutes from now and then every 15.
                    GatewayTimer?.Change(TimeSpan.FromMinutes(GatewayThreshold), TimeSpan.FromMinutes(GatewayThreshold));

                }
                else
                {
                    // Reached when LoadConfiguration returns false; the monitoring settings stay
                    // unset, while the message tells the user that BPA still works.
                    MessageBoxResult result = System.Windows.MessageBox.Show("Failed to load the configuration details.\nPlease setup Azure and SMTP details in Configuration Page to use PowerBI Datasets Monitoring feature.\nBest Practice Analyzer (BPA) works as usual", "Information", MessageBoxButton.OK, MessageBoxImage.Information);

                    if (result == MessageBoxResult.OK || result == MessageBoxResult.None)
                    {
                        // ShowDialog is modal, and this method does not reload the configuration
                        // after the dialog closes, so settings saved there are not applied by this
                        // call.
                        Configuration config = new Configuration();
                        config.ShowDialog();
                        config.Focus();
                    }
                }

            }
            catch (Exception ex)
            {
                // Catches failures from the name lookup, the configuration load and the parses;
                // without it, an exception in this async void method would be raised on the
                // dispatcher.
                logger.LogError(ex, "LoadCredentials Method Error");
            }
        }

    }
}
