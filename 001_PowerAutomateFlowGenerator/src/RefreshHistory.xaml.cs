/*
 * Shows a dataset's refresh history, saves it to a per-client JSON file and mails that file to
 * recipients the user picks. The window is built with the history list as its DataContext. Saving
 * merges that list into a file under the client's RefreshHistory folder and stores the file path
 * in the static pathToSaveJson. Sending then attaches whatever that path names, so a save must run
 * before a send. Sending opens RecipientEmails, mails each address separately and appends one log
 * entry per mail to the client's AlertDetails.json. The remaining handlers colour the Status
 * column by its value.
 */
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using PowerAutomateFlowGenerator.Models;
using PowerAutomateFlowGenerator.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net;
using System.Windows;
using System.Windows.Media;
using DevExpress.Xpf.Grid;
using System.Windows.Controls;
using System.Windows.Documents;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Interaction logic for RefreshHistory.xaml
    /// </summary>
    public partial class RefreshHistory : Window
    {

        /// <summary>
        /// Static, so it keeps the path of the latest save across all windows; the send handler
        /// attaches that file.
        /// </summary>
        public static string pathToSaveJson;
        private string buttonClicked = "";
        /// <summary>
        /// Reassigned by every constructor run, so it refers to the most recently created window.
        /// </summary>
        public static RefreshHistory UI_RefreshHistory;

        public static int rowcounter { get; set; }
        public PowerAutomateFlowGenerator.Services.Logs logger = new PowerAutomateFlowGenerator.Services.Logs();

        public RefreshHistory()
        {
            InitializeComponent();
            UI_RefreshHistory = this;
        }

        /// <summary>
        /// Chains to the parameterless constructor so that InitializeComponent and
        /// UI_RefreshHistory run first. The list becomes DataContext, which the save handler later
        /// casts back.
        /// </summary>
        public RefreshHistory(List<RefreshHistoryModel> refreshHistoryList) : this()
        {
           
            this.DataContext = refreshHistoryList;
        }

        private void btnSaveData_Click(object sender, RoutedEventArgs e)
        {
            // The cast relies on DataContext being the list given to the list constructor. The
            // merged list returned by the call is not used here.
            List<RefreshHistoryModel> refreshHistoryList = (List<RefreshHistoryModel>)this.DataContext;
            UpdateExistingRefreshHistory(refreshHistoryList);

        }
        
        public event RowCellCustomDrawEventHandler CustomDrawCell;
        
        public List<RefreshHistoryModel> UpdateExistingRefreshHistory(List<RefreshHistoryModel> refreshHistoryList)
        {
            // The list is serialized once. It is parsed as an array for merging and again to take
            // its first record for the file name.
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(refreshHistoryList);

            JArray refreshHistoryArray = JArray.Parse(json);

            JToken jArray = JToken.Parse(json).FirstOrDefault();

            // The file name is the fourth property value of the first record, in the order
            // RefreshHistoryModel serializes its members. With an empty list this is null and the
            // name becomes just ".json".
            var jArrayWorkSpaceName = jArray?.Values().ElementAtOrDefault(3);

            string filename = jArrayWorkSpaceName?.ToString() + ".json";

            string clientFolderName = AlertsNotifications.GetClientName();
            string clientFolderPath = Path.Combine(AlertsNotifications.rootFolderPath, clientFolderName);
            string historyFolderName = "RefreshHistory";
            string historyFolderPath = Path.Combine(clientFolderPath, historyFolderName);

            if (!Directory.Exists(historyFolderPath))
            {
                // CreateDirectory also creates the client folder if that is missing.
                Directory.CreateDirectory(historyFolderPath);
            }
            pathToSaveJson = Path.Combine(historyFolderPath, filename);

            // If the file exists, new records are merged into its contents; otherwise the passed
            // list is written as it is.
            if (File.Exists(pathToSaveJson))
            {
                JArray existingData = JArray.Parse(File.ReadAllText(pathToSaveJson));

                foreach (JToken jToken in refreshHistoryArray)
                {
                    // During a merge, records whose StartTime is "No Data" are not added; only the
                    // fresh-file write keeps them.
                    if (jToken["StartTime"] != null && jToken["StartTime"].ToString() == "No Data")
                    {
                        DateTime startTime = DateTime.MinValue;
                    }
                    else
                    {
                        // Start times are month-first, so they are read with the invariant culture.
                        DateTime startTime = DateTime.Parse(jToken["StartTime"].ToString(), System.Globalization.CultureInfo.InvariantCulture);

                        // A record counts as already stored when an existing object has the same
                        // RequestId and a StartTime that parses to the same instant. For example,
                        // with three incoming records of which one matches, two are appended.
                        var matchingPreviousRecord = existingData.FirstOrDefault(token =>
                        token is JObject obj
                        && obj["RequestId"] != null
                        && obj["StartTime"] != null
                        && obj["RequestId"].ToString() == jToken["RequestId"].ToString()
                        && DateTime.Equals(DateTime.Parse(obj["StartTime"].ToString(), System.Globalization.CultureInfo.InvariantCulture), startTime)
                        );

                        if (matchingPreviousRecord == null)
                        {
                            existingData.Add(jToken);
                        }
                    }
                }

                // The whole merged array is written back indented, replacing the file's earlier
                // contents.
                string updatedJson = JsonConvert.SerializeObject(existingData, Formatting.Indented);
                File.WriteAllText(pathToSaveJson, updatedJson);
            }
            else
            {
                string json1 = Newtonsoft.Json.JsonConvert.SerializeObject(refreshHistoryList, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(pathToSaveJson, json1);
            }

            // Reading the file back returns every stored record, old and new, not only the list
            // that was passed in.
            List<RefreshHistoryModel> refreshHistory = JsonConvert.DeserializeObject<List<RefreshHistoryModel>>(File.ReadAllText(pathToSaveJson));
            return refreshHistory;

        }
        /// <summary>
        /// Needs a RefreshHistory to have been constructed, because it writes through
        /// UI_RefreshHistory. It puts the static rowcounter, which this class never assigns, into
        /// that window's rowcount label.
        /// </summary>
        public static void Refreshhistorycount()
        {
            UI_RefreshHistory.rowcount.Content = rowcounter.ToString();
        }

        /// <summary>
        /// The handler is async void because it is an event handler. The await on the email content
        /// resumes on the UI thread, so later UI and file work stays there.
        /// </summary>
        public async void btnSendEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                {
                    // Read before the dialog opens; this is the dataset name written to each log
                    // entry.
                    string refresh_datasetname = AlertsNotifications.datasetName;

                    RecipientEmails recipientEmails = new RecipientEmails();
                    recipientEmails.Owner = this;
                    // ShowDialog blocks until the dialog closes. Only a true result, which needs
                    // at least one submitted address, leads to sending.
                    recipientEmails.ShowDialog();

                    if (recipientEmails.DialogResult.HasValue)
                    {
                        if (recipientEmails.DialogResult.Value)
                        {
                            // One SMTP client and one MailMessage serve every recipient, and both
                            // are disposed when their using blocks end.
                            using (SmtpClient smtpClient = new SmtpClient(AlertsNotifications.smtpHost, AlertsNotifications.smtpPort))
                            {
                                smtpClient.EnableSsl = true;
                                smtpClient.Credentials = new NetworkCredential(AlertsNotifications.smtpUsername, AlertsNotifications.smtpPassword);

                                using (MailMessage mailMessage = new MailMessage())
                                {
                                    RecipientEmails.FileName = pathToSaveJson;

                                    foreach (string recipient in recipientEmails.EmailID)
                                    {
                                        // The text before '@' is used as the name in the greeting.
                                        string firstpartofemail = recipient.Split('@')[0];
                                        mailMessage.From = new MailAddress(AlertsNotifications.smtpUsername);
                                        // To is cleared on each pass, so every recipient gets a
                                        // separate mail addressed to them alone.
                                        mailMessage.To.Clear();
                                        mailMessage.To.Add(recipient);
                                        mailMessage.Subject = "Dataset Refresh History Share";
                                        mailMessage.IsBodyHtml = true;
                                        // Each pass opens a fresh attachment on the saved file. It
                                        // is removed and disposed after sending, so each mail
                                        // carries exactly one copy.
                                        Attachment attachment = new Attachment(pathToSaveJson);
                                        mailMessage.Attachments.Add(attachment);
                                        // Body is emptied after every send, so each recipient
                                        // after the first always takes this branch. The branch
                                        // replaces the subject and builds the body from the
                                        // greeting and the generated content.
                                        if (string.IsNullOrEmpty(AlertsNotifications.emailBody.Body))
                                        {
                                            mailMessage.Subject = "Update - Dataset Refresh History Share";
                                            AlertsNotifications.emailBody.Body = AlertsNotifications.emailBodyContentBuilder.ToString();
                                            string generatemail = "Hi " + firstpartofemail + ",<br><br><strong>Information:</strong><br><br>Please find the attached " + AlertsNotifications.datasetName + " file regarding Dataset Refresh History.<br><br>";

                                            mailMessage.Body = await App.CommonService.GenerateEmailContentAsync(mailMessage.Subject, generatemail);

                                        }
                                        // Send is synchronous and holds the UI thread until the
                                        // server answers. A failure ends the loop in the catch, so
                                        // the remaining recipients get no mail.
                                        smtpClient.Send(mailMessage);

                                        mailMessage.Attachments.Clear();
                                        // Clear does not close the file, so the attachment is
                                        // disposed here; its name is still read below.
                                        attachment.Dispose();

                                        AlertsNotifications.emailBody.Body = "";

                                        buttonClicked = "btnSendEmail_Click";

                                        bool SendEmailAdhoc = buttonClicked == "btnSendEmail_Click";

                                        var specificFieldsList = new List<object>();
                                        // The attachment name up to its first dot becomes
                                        // reportname, so "Sales.json" gives "Sales". The send time
                                        // is stored day-first.
                                        specificFieldsList.Add(new
                                        {
                                            reportname = attachment.Name.Split('.')[0],
                                            datasetname = refresh_datasetname,
                                            AccessUserEmail = recipient,
                                            AlertCategory = "Dataset Refresh History Share alert",
                                            EmailSendTime = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"),
                                            alerttype = "AdocAlert"
                                        });

                                        List<object> datasetRefreshHistoryShareAlertKeyElements = specificFieldsList;

                                        string clientFolderPath;

                                        string clientFolderName = AlertsNotifications.GetClientName();
                                        clientFolderPath = Path.Combine(AlertsNotifications.rootFolderPath, clientFolderName);

                                        // The client folder is created on first use so the log
                                        // file can be written.
                                        if (!Directory.Exists(clientFolderPath))
                                        {
                                            Directory.CreateDirectory(clientFolderPath);
                                        }

                                        string filePath = Path.Combine(clientFolderPath, "AlertDetails.json");

                                        // If the log file exists, the entry is appended to its
                                        // DatasetRefreshHistoryShareAlert array, and that array is
                                        // created when the key is missing. Otherwise a new file is
                                        // written holding the client name, the user's email and an
                                        // array of this one entry.
                                        if (File.Exists(filePath))
                                        {
                                            JObject json1 = JObject.Parse(File.ReadAllText(filePath));

                                            if (json1.ContainsKey("DatasetRefreshHistoryShareAlert"))
                                            {
                                                JArray datasetRefreshHistoryShareAlertKeyArray = (JArray)json1["DatasetRefreshHistoryShareAlert"];

                                                datasetRefreshHistoryShareAlertKeyArray.Add(JObject.FromObject(datasetRefreshHistoryShareAlertKeyElements[0]));
                                            }
                                            else
                                            {
                                                JArray clientArray1 = new JArray();
                                                clientArray1.Add(JObject.FromObject( datasetRefreshHistoryShareAlertKeyElements[0]));

                                                json1["DatasetRefreshHistoryShareAlert"] = clientArray1;
                                            }

                                            // The whole file is rewritten after each recipient, so
                                            // it gains exactly one entry per mail sent.
                                            string jsoncontent1 = JsonConvert.SerializeObject(json1, Formatting.Indented);
                                            File.WriteAllText(filePath, jsoncontent1);
                                        }
                                        else
                                        {
                                            var emailAlertContent = new
                                            {
                                                clientname = AlertsNotifications.GetClientName(),
                                                userEmail = LoginMain.usersDetails.EmailId,
                                                DatasetRefreshHistoryShareAlert = datasetRefreshHistoryShareAlertKeyElements
                                            };

                                            string newjsonContent = JsonConvert.SerializeObject(emailAlertContent, Formatting.Indented);
                                            File.WriteAllText(filePath, newjsonContent);
                                        }
                                    }                                    
                                }                                
                            }
                            // Shown once, after every recipient has been mailed.
                            MessageBox.Show("Mails have been sent. Please check your inbox for more information.", "Email Sent", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                logger.LogError(ex, "btnSendEmail_Click");
                MessageBox.Show("Error: " + ex.Message);
            }
            finally
            {
                // Runs whether the mails were sent, cancelled or failed. Clearing the shared
                // builder keeps its content out of the next send.
                AlertsNotifications.emailBodyContentBuilder.Clear();
            }


        }
        /// <summary>
        /// In the Status column, "Success" paints the cell background green and "Failed" paints it
        /// red; other values keep the default appearance.
        /// </summary>
        public void GridControl_CustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
        {
            if (e.Column.FieldName == "Status")
            {
                string cellValue = e.CellValue.ToString();

                if (cellValue == "Success")
                {
                    e.Appearance.BackColor = System.Drawing.Color.Green;
                }
                else if (cellValue == "Failed")
                {
                    e.Appearance.BackColor = System.Drawing.Color.Red;
                }
            }
        }
        public void GetColumnCellValues(string columnName)
        {
            // Walks every visible row and builds a style for it: green text for "Completed", red
            // for "Failed", and an empty style otherwise.
            for (int rowIndex = 0; rowIndex < dxg_datasethistory.VisibleRowCount; rowIndex++)
            {
                string value = dxg_datasethistory.GetCellValue(rowIndex, columnName)?.ToString();
                TableView tableView = dxg_datasethistory.View as TableView;

                Style columnContentStyle = new Style();

                if (value == "Completed")
                {
                    columnContentStyle.Setters.Add(new Setter(TextElement.ForegroundProperty, Brushes.Green));
                }
                else if (value == "Failed")
                {
                    columnContentStyle.Setters.Add(new Setter(TextElement.ForegroundProperty, Brushes.Red));
                }

                // The style is set on the whole column on each pass, so the value in the last
                // visible row decides it. With no visible rows the column is left unchanged.
                tableView.Grid.Columns[columnName].CellStyle = columnContentStyle;
            }           

        }

        /// <summary>
        /// Matches "Completed" rather than "Success". A null cell value falls through without a
        /// colour.
        /// </summary>
        public void Dxg_datasethistory_CustomRowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            if (e.Column.FieldName == "Status")
            {
                string value = e.CellValue?.ToString();

                if (value == "Completed")
                {
                    e.Appearance.BackColor = System.Drawing.Color.Green;
                }
                else if (value == "Failed")
                {
                    e.Appearance.BackColor = System.Drawing.Color.Red;
                }
            }
        }
    }
}
