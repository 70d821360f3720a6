/*
 * Window hosting a button-driven support chatbot whose categories, possible issues and solutions
 * come from the MongoDB collection "ChatBotFeed". The constructor starts an async load of SMTP
 * settings and loads the categories synchronously. The greeting, and with it the first button,
 * appears only when the SMTP settings are complete. The user moves from greeting to category,
 * issue, solution and a resolved prompt; answering No offers a ticket, which emails the transcript
 * to the user and a support address. Each shown message and button label joins the conversation
 * list, and each new message disables all earlier buttons.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PowerAutomateFlowGenerator.Services;
using System.Runtime.InteropServices;
using PowerAutomateFlowGenerator.Models;
using PowerAutomateFlowGenerator.Helpers;
using System.Windows.Documents;
using MongoDB.Driver;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace PowerAutomateFlowGenerator
{
    public partial class ChatBot : Window
    {
        /// <summary>
        /// Transcript in display order: bot lines, user echoes prefixed with Initials, and the
        /// labels of offered buttons. SendEmail turns it into the ticket body.
        /// </summary>
        private List<string> conversation = new List<string>();
        private bool awaitingUserResponse = false;
        private List<Category> categories;
        /// <summary>
        /// Static SMTP settings and user identity, shared across ChatBot instances and read by
        /// SendEmail and DisplayButton.
        /// </summary>
        public static string smtpHost;
        public static  int smtpPort;
        public static string smtpUsername;
        public static string smtpPassword;
        public static string UserEmail;
        public static string Initials;
        /// <summary>
        /// Every button ever shown. The list only grows, and DisablePreviousButtons walks all of
        /// it.
        /// </summary>
        private List<Button> displayedButtons = new List<Button>();
        public static Logs logger = new Logs();
        public MongoDbContext _dbContext;
        public ChatBot()
        {
            InitializeComponent();
            _dbContext =  MongoDbContext.Instance;

            // Being async void, this call is not awaited. It runs up to its first await, then
            // LoadCategoriesFromJson runs, and the rest, including the greeting, continues when
            // that await completes.
            InitializeChatBotAsync();
            LoadCategoriesFromJson();
        }
        private async void InitializeChatBotAsync()
        {
            bool isFilled = await LoadCredentials();
            if (isFilled)
            {
                var chatBotCollectionprops = _dbContext.GetCollection<BsonDocument>("ChatBotFeed");
                // The SMTP values read from AlertsNotifications here replace the ones
                // LoadCredentials just stored in the same static fields.
                string _smtpHost = AlertsNotifications.smtpHost;
                int _smtpPort = AlertsNotifications.smtpPort;
                string _smtpUsername = AlertsNotifications.smtpUsername;
                string _smtpPassword = AlertsNotifications.smtpPassword;
                string _UserEmail = LoginMain.usersDetails.EmailId;
                // The first character of the signed-in email becomes the speaker prefix for the
                // user's button choices. An empty email would throw here.
                string _Initials = _UserEmail[0].ToString();
                smtpHost = _smtpHost;
                smtpPort = _smtpPort;
                smtpUsername = _smtpUsername;
                smtpPassword = _smtpPassword;
                UserEmail = _UserEmail;
                Initials = _Initials;
                ShowGreeting();
            }
            else
            {
                // Without complete SMTP settings, no greeting or button is drawn, so the
                // conversation cannot start.
                MessageBoxHelper.ShowMessageWarning("Please fill out details related to SMTP in Configuration Page.", "Warning");
            }
        }
        private async Task<bool> LoadCredentials()
        {
            bool isDataAvailable = false;
            try
            {
                Credentials clientDetails = await App.CommonService.GetClientCredentials(LoginMain.usersDetails.EmailId);
                // All four settings must be non-empty. A non-numeric port makes int.Parse throw
                // after smtpHost is already set, and a null result throws on member access; both
                // end in the catch, which returns false.
                if (!string.IsNullOrEmpty(clientDetails.SMTPUsername) && !string.IsNullOrEmpty(clientDetails.SMTPPassword) && !string.IsNullOrEmpty(clientDetails.SMTPHost) && !string.IsNullOrEmpty(clientDetails.SMTPPort))
                {
                    smtpHost = clientDetails.SMTPHost;
                    smtpPort = int.Parse(clientDetails.SMTPPort);
                    smtpUsername = clientDetails.SMTPUsername;
                    smtpPassword = clientDetails.SMTPPassword;
                    isDataAvailable = true;
                }
                return isDataAvailable;
            }
            catch(Exception ex)
            {
                logger.LogError(ex, "LoadCredentials in ChatBOT.xaml.cs");
                return isDataAvailable;
            }
        }
        private void ShowGreeting()
        {
            // The "Need support?" button leads into ShowCategories.
            DisplayMessage($"Bot: Hello {UserEmail}! Hope you like this Product.", true);
            DisplayButton("Need support?", ShowCategories);
        }

        private void LoadCategoriesFromJson()
        {
            try
            {
                var collection = _dbContext.GetCollection<BsonDocument>("ChatBotFeed");
                // With an empty filter, every document in the collection becomes a category.
                var filter = Builders<BsonDocument>.Filter.Empty;

                var categoriesBson = collection.Find(filter).ToList();

                List<Category> categoriesList = new List<Category>();
                foreach (var bsonCategory in categoriesBson)
                {
                    // BsonSerializer maps fields by the BsonElement names declared on Category.
                    var category = BsonSerializer.Deserialize<Category>(bsonCategory);
                    categoriesList.Add(category);
                }
                // Create an anonymous type list with only the desired properties
                var formattedCategoriesList = new List<object>();
                foreach (var category in categoriesList)
                {
                    // Round trip: the anonymous objects are serialized with lower-case keys and
                    // read back as Category. Json.NET matches property names case-insensitively by
                    // default, so categorys fills Categorys, while Id stays null because it is
                    // left out.
                    formattedCategoriesList.Add(new
                    {
                        categorys = category.Categorys,
                        possibleIssues = category.PossibleIssues,
                        solutions = category.Solutions
                    });
                }
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(formattedCategoriesList);
                categories = JsonConvert.DeserializeObject<List<Category>>(json);
            }
            catch (Exception ex)
            {
                // Any failure, such as an unreachable database, leaves an empty list, so
                // ShowCategories shows its prompt with no buttons.
                categories = new List<Category>();
            }
        }
        private void ShowCategories()
        {
            DisplayMessage("Bot: Please select a category:", true);
            foreach (var category in categories)
            {
                // Each lambda gets its own category, because the foreach variable is scoped to
                // each iteration.
                DisplayButton(category.Categorys, () => ShowIssues(category));
            }
            awaitingUserResponse = true;
        }

        private void ShowIssues(Category category)
        {
            DisplayMessage($"Bot: Possible issues in {category.Categorys}:", true);
            foreach (var issue in category.PossibleIssues)
            {
                DisplayButton(issue, () => ShowSolution(category, issue));
            }
            awaitingUserResponse = true;
        }

        private void ShowSolution(Category category, string issue)
        {
            // Solutions pair with issues by list position. IndexOf returns the first match, so
            // duplicate issue texts share the first one's solution. An issue at index 2 with only
            // two solutions gets the "No solution found" line.
            int issueIndex = category.PossibleIssues.IndexOf(issue);
            if (issueIndex != -1 && issueIndex < category.Solutions.Count)
            {
                string solution = category.Solutions[issueIndex];
                DisplayMessage($"Bot: Solution for '{issue}': {solution}", true);
                DisplayMessage("Bot: Is your issue resolved?", true);
                DisplayButton("Yes", () => HandleIssueResolved(true));
                DisplayButton("No", () => HandleIssueResolved(false));
                awaitingUserResponse = true;
            }
            else
            {
                // No buttons follow, and DisplayMessage has just disabled all earlier ones, so the
                // conversation stops here.
                DisplayMessage($"Bot: No solution found for '{issue}'", true);
            }
        }

        /// <summary>
        /// Yes ends with a thank-you line. No offers a ticket through the RaiseTicket and NoTicket
        /// buttons.
        /// </summary>
        private void HandleIssueResolved(bool resolved)
        {
            if (resolved)
            {
                DisplayMessage("Bot: Great! Looking forward to help you.", true);
            }
            else
            {
                DisplayMessage("Bot: Do you want to raise a ticket with support@helpdesk.example", true);
                DisplayButton("Yes", RaiseTicket);
                DisplayButton("No", NoTicket);
                awaitingUserResponse = true;
            }
            awaitingUserResponse = false;
        }

        private async void RaiseTicket()
        {
            // The number is generated before sending, so the failure message can quote it too.
            string ticketNumber = GenerateTicketNumber();
            // The transcript passed in already ends with the user's "Yes" echo.
            bool mailSent =  await SendEmail(conversation, ticketNumber);
            if (mailSent)
            {
                DisplayMessage($"Bot: Raised a ticket with ticket number: {ticketNumber}. We'll get back to you.", true);
            }
            else
            {
                DisplayMessage($"Bot: error while send mail: {ticketNumber}. Retry with YES prompt again", false);
            }
        }

        private void NoTicket()
        {
            DisplayMessage("Bot: Great,let us know if you need any further assistance.", true);
        }

        /// <summary>
        /// The send itself is caught in its own try, so a failed SMTP send is logged there and then
        /// returns false, like a setup failure.
        /// </summary>
        private async Task<bool> SendEmail(List<string> conversation, string ticketNumber)
        {
            try
            {
                // Loaded for the support address that is added as the second recipient.
                ConfigurationDetails configDetails = await App.CommonService.LoadMDBConfigDetails();
                // Connects with SSL and explicit credentials taken from the static settings.
                SmtpClient client = new SmtpClient(smtpHost, smtpPort)
                {
                    EnableSsl = true,
                    UseDefaultCredentials = false,
                    Credentials = new NetworkCredential(smtpUsername, smtpPassword)
                };

                StringBuilder conversationHtml = new StringBuilder();
                conversationHtml.Append("<div style='font-family: Arial, sans-serif; font-size: 14px;'>");
                conversationHtml.Append($"<strong>Ticket Number: {ticketNumber}</strong><br><br>");
                conversationHtml.Append("<h3>Conversation:</h3>");

                foreach (var entry in conversation)
                {
                    // Lines are styled by prefix: "Bot:" lines bold, lines starting "n:" indented
                    // in blue, and everything else, button labels included, as plain paragraphs.
                    // User echoes begin with Initials and a colon, so only a lower-case n initial
                    // gets the blue style.
                    if (entry.StartsWith("Bot:"))
                    {
                        conversationHtml.Append($"<p><strong>{entry}</strong></p>");
                    }
                    else if (entry.StartsWith("n:"))
                    {
                        conversationHtml.Append($"<p style='margin-left: 20px; color: blue;'>{entry}</p>");
                    }
                    else
                    {
                        conversationHtml.Append($"<p>{entry}</p>");
                    }
                }

                conversationHtml.Append("</div>");

                string subject = $"Ticket: {ticketNumber}";
                string body = conversationHtml.ToString();
                // The ticket subject and the built HTML go to GenerateEmailContentAsync, and its
                // result becomes the mail body.
                string finalEmailContent = await App.CommonService.GenerateEmailContentAsync($"Ticket:{ticketNumber}", body);

                MailMessage mail = new MailMessage()
                {
                    From = new MailAddress(smtpUsername),
                    Subject = subject,
                    Body = finalEmailContent,
                    IsBodyHtml = true
                };

                // Recipients are the signed-in user and the configured support address. An empty
                // or malformed address makes To.Add throw into the outer catch, so nothing is
                // sent.
                List<string> emailAdds = new List<string> { UserEmail, configDetails.SupportEmail };
                foreach (var item in emailAdds)
                {
                    mail.To.Add(item);
                }
                try
                {
                    await client.SendMailAsync(mail);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex,"ChatBot Send Inner Email MEhtod");
                    throw;
                }
                
                // On success, both this popup and the bot message in RaiseTicket confirm the send.
                MessageBoxHelper.ShowMessageInformation("Email sent successfully", "Information");
                return true;
            }
            catch (Exception ex)
            {
                logger.LogError(ex,"ChatBot unknown error");
                MessageBoxHelper.ShowMessageError("Email Failed to Send", "Error");
                return false;
            }
        }

        private string GenerateTicketNumber()
        {
            Random rand = new Random();
            // The upper bound of Random.Next is exclusive, so the suffix runs from 1000 to 9998.
            // The result is "PowerBot: ", the eight-digit local date, an underscore and that
            // number.
            int randomNumber = rand.Next(1000, 9999);
            string currentDate = DateTime.Now.ToString("yyyyMMdd");
            return $"PowerBot: {currentDate}_{randomNumber}";
        }

        /// <summary>
        /// Bot lines sit on the left with a 500-unit width cap, user lines on the right with the
        /// 300-unit cap set above. The text then joins the transcript and every earlier button is
        /// disabled, so only buttons drawn after this message stay clickable.
        /// </summary>
        private void DisplayMessage(string message, bool isBotMessage)
        {
            TextBlock textBlock = new TextBlock
            {
                Text = message,
                TextWrapping = TextWrapping.Wrap,
                Padding = new Thickness(10),
                Margin = new Thickness(5),
                MaxWidth = 300
            };

            if (isBotMessage)
            {

                textBlock.FontSize = 14;
                textBlock.MaxWidth = 500;
                textBlock.FontWeight = FontWeights.SemiBold;
                textBlock.Foreground = Brushes.White;
                textBlock.Background = Brushes.Transparent;
                textBlock.HorizontalAlignment = HorizontalAlignment.Left;
            }
            else
            {
                textBlock.FontSize = 14;
                textBlock.FontWeight = FontWeights.SemiBold;

                textBlock.Foreground = Brushes.White;
                textBlock.Background = Brushes.Transparent;
                textBlock.HorizontalAlignment = HorizontalAlignment.Right;
            }
            MessageContainer.Children.Add(textBlock);
            conversation.Add(message);
            DisablePreviousButtons();
            MessageContainerScrollViewer.ScrollToEnd();
        }

        /// <summary>
        /// The label joins the transcript when the button is shown. A click echoes the label as a
        /// user message, which disables all buttons including this one, and then runs the action
        /// that draws the next step.
        /// </summary>
        private void DisplayButton(string buttonText, Action onClick)
        {
            Button button = new Button
            {
                Content = buttonText,
                 HorizontalAlignment = HorizontalAlignment.Left,
              HorizontalContentAlignment = HorizontalAlignment.Center
            };

            // Apply the style dynamically

            Style style = new Style(typeof(Button));
            SolidColorBrush bg1Brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFE1EEEE"));
            style.Setters.Add(new Setter(Button.BackgroundProperty, bg1Brush));
            SolidColorBrush fg1Brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF279E9E"));
            style.Setters.Add(new Setter(Button.ForegroundProperty, fg1Brush));
            style.Setters.Add(new Setter(Button.BorderThicknessProperty, new Thickness(1)));
            style.Setters.Add(new Setter(Button.BorderBrushProperty, Brushes.Gray));
            style.Setters.Add(new Setter(Button.MarginProperty, new Thickness(15, 0, 0, 0)));
            style.Setters.Add(new Setter(Button.TemplateProperty, GetControlTemplate()));

           // Assign the style to the button
            button.Style = style;
            // Labels of up to 40 characters get a 230-wide button, longer ones 250.
            if (buttonText.Length <= 40)
            {
                button.Width = 230;
            }
            else
            {
                button.Width = 250;
            }
            // A local value outranks a style setter in WPF, so this uniform 5-unit margin replaces
            // the style's 15-unit left margin.
            button.Margin = new Thickness(5);
            button.Click += (sender, e) =>
            {
                DisplayMessage($"{Initials}: {buttonText}", false);
                onClick?.Invoke();
            };
            MessageContainer.Children.Add(button);
            conversation.Add(buttonText);
            displayedButtons.Add(button);
            MessageContainerScrollViewer.ScrollToEnd();
        }
        /// <summary>
        /// Replaces the default button look with a border that has 5-unit rounded corners, a white
        /// fill and a white 2-unit edge around a content presenter.
        /// </summary>
        private ControlTemplate GetControlTemplate()
        {
            ControlTemplate template = new ControlTemplate(typeof(Button));
            var factory = new FrameworkElementFactory(typeof(Border));
            factory.SetValue(Border.CornerRadiusProperty, new CornerRadius(5));
            factory.SetValue(Border.BackgroundProperty, Brushes.White);
            factory.SetValue(Border.BorderBrushProperty, Brushes.White);
            factory.SetValue(Border.BorderThicknessProperty, new Thickness(2));
            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            factory.AppendChild(presenter);
            template.VisualTree = factory;
            return template;
        }

        /// <summary>
        /// Disables every button shown so far, not just the latest set.
        /// </summary>
        private void DisablePreviousButtons()
        {
            foreach (Button button in displayedButtons)
            {
                button.IsEnabled = false;
            }
        }

    }
}
