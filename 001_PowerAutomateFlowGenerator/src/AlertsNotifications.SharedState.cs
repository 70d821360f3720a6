/*
 * Holds process-wide state for the AlertsNotifications window as static fields, so every window
 * instance and the type's other partial parts share the same collections, flags and string
 * builders. Each field is initialized once, when the type is first used: lists and dictionaries
 * start empty and flags start false. Nothing here resets them, so their contents outlive any
 * single window until other code replaces or clears them. The two nested classes are plain data
 * holders with no behavior.
 */
using MongoDB.Driver;
using PowerAutomateFlowGenerator.Models;
using PowerAutomateFlowGenerator.Services;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TabularEditor.TOMWrapper;
using Workspace = PowerAutomateFlowGenerator.Models.Workspace;
using TabularEditor.BestPracticeAnalyzer;
using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;
using D = System.Diagnostics;

namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Interaction logic for AlertsNotifications.xaml
    /// </summary>
    public partial class AlertsNotifications : Window
    {
        /// <summary>
        /// Static flags are not tied to a window instance; each keeps the last value assigned to it
        /// for the life of the process.
        /// </summary>
        public static bool MSData = false;
        public static List<Datasethistory> FailedDatasets = new List<Datasethistory>();
        public static bool isexecutedToday = false;
        /// <summary>
        /// Unlike the neighbouring fields this is an auto-property, but it is still static, and its
        /// false initializer runs only once.
        /// </summary>
        public static bool isBackground_Details { get; set; } = false;
        public static List<ScheduledMonthly> monthlyList = new List<ScheduledMonthly>();
        public static List<Datasets> Scheduleddatasetlist = new List<Datasets>();
        /// <summary>
        /// A List&lt;string&gt; accepts duplicates, so the same ID can appear more than once unless
        /// callers check with Contains first.
        /// </summary>
        public static List<string> isConsecutiveFailedID = new List<string>();
        public static List<CompleteDatasets> ListofDatasets = new List<CompleteDatasets>();
        public static List<Datasethistory> datasethistories = new List<Datasethistory>();
        public static List<Datasethistory> refreshedDatasetHistories = new List<Datasethistory>();
        public static List<string> specificClaims = new List<string>();
        public static List<Workspaceusers> Workspaceuser = new List<Workspaceusers>();
        public static List<Datasethistory> taken_overdata = new List<Datasethistory>();
        public static List<ScheduledDatasets> Schlist = new List<ScheduledDatasets>();
        public static List<TriggerAlert> TriggerList = new List<TriggerAlert>();

        //Data Model Health Alert expander code begin

        public class ViewModel
        {
            /// <summary>
            /// The three counts are independent, and the class does not enforce that TotalRules
            /// equals NumberOfFailedRules plus NumberOfSucessRules.
            /// </summary>
            public int NumberOfFailedRules { get; set; }
            public int NumberOfSucessRules { get; set; }
            public int TotalRules { get; set; }
        }
        /// <summary>
        /// Four string properties, each null until assigned.
        /// </summary>
        public class ObjectDetails
        {
            public string Object_Name { get; set; }
            public string Object_Type { get; set; }
            public string Rule_ID { get; set; }
            public string Rule_Name { get; set; }
        }

        /// <summary>
        /// The two lists hold different element types: passed entries are TabularEditor
        /// BestPracticeRule objects, while failed entries are the application's own
        /// Models.RuleCategory.
        /// </summary>
        public static List<BestPracticeRule> passedCasesListForExpander = new List<BestPracticeRule>();
        public static List<Models.RuleCategory> failedCasesListForExpander = new List<Models.RuleCategory>();
        //DataModel Alert expander  code end

        public static StringBuilder bulkResponseMessage = new StringBuilder();

        /// <summary>
        /// One shared EmailBody serves the whole type.
        /// </summary>
        public static EmailBody emailBody = new EmailBody();
        /// <summary>
        /// Because these builders are static, appended text accumulates across runs and window
        /// instances until something calls Clear().
        /// </summary>
        public static StringBuilder emailBodyContentBuilder = new StringBuilder();
        public static StringBuilder emailBodyContentBuilder_Alerts = new StringBuilder();
        public static StringBuilder emailBodyContentBuilder_SelectedRefresh = new StringBuilder();
        public static StringBuilder emailBodyContentBuilder_BulkRefresh = new StringBuilder();
        public static StringBuilder emailBodyContentBuilder_BackgroundDetails = new StringBuilder();
        
        /// <summary>
        /// A single Logs instance is shared by every user of the type.
        /// </summary>
        public static Logs logger = new Logs();

        public static List<string> WorkspacesList = new List<string>();
        /// <summary>
        /// Keys are compared ordinally and must be unique: Add with an existing key throws
        /// ArgumentException, while indexer assignment overwrites the earlier value.
        /// </summary>
        public static Dictionary<string, string> uniqueWorkspaces = new Dictionary<string, string>();
        public static Dictionary<string, string> dashboardDetails = new Dictionary<string, string>();
        
        /// <summary>
        /// These collections follow the same rule as the rest: created empty once and shared for
        /// the process lifetime.
        /// </summary>
        public static List<string> AllWorkspaces_Admin = new List<string>();
        public static List<string> AllDashboardSub_Admin = new List<string>();
        public static List<UnUsedDataDetails_Admin> UnUsedDataList = new List<UnUsedDataDetails_Admin>();
        public static List<DashboardSubscription_Admin> DashboardSubscriptionList = new List<DashboardSubscription_Admin>();
        public static List<ReportSubscription> ReportSubscriptionList = new List<ReportSubscription>();
        public static Dictionary<string, string> WorkspaceDetails_Admin = new Dictionary<string, string>();
        public static Dictionary<string, string> AllDatasetsList_Admin = new Dictionary<string, string>();
        public static Dictionary<string, string> AllDashboardList_Admin = new Dictionary<string, string>();
        public static Dictionary<string, string> AllReportsList_Admin = new Dictionary<string, string>();
        public static List<ListExtract> dataList = new List<ListExtract>();
        public static List<string> ClaimNameEmail = new List<string>();

    }
}
