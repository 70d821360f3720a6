/*
 * Runs an interactive sign-in against a Microsoft tenant and also holds the window's navigation
 * and analyzer file-list handlers. A login click checks the stored configuration, then
 * ValidateUser calls AuthenticateUser, which opens a browser at the authorize endpoint with a
 * fresh random state and waits in StartHttpListener for the redirect to the local port. The
 * returned code is redeemed in GetLoggedinEmail, reached through IsLoggedInUserAdmin, which fills
 * the shared accessToken, refreshToken and exchangeSuccessStatus fields. The steps depend on that
 * order: the state is made before the browser opens, the code is stored before the exchange, and
 * the token is set before ValidateUser reads it. The remaining handlers switch grids from the
 * hamburger menu, blur the window behind the tour popup, and point folderPath at a chosen project
 * folder before calling LoadBPAnalyzer.
 */
using DevExpress.Xpf.WindowsUI;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PowerAutomateFlowGenerator.Helpers;
using PowerAutomateFlowGenerator.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Management;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Uri = System.Uri;
using System.Threading;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Windows.Media.Effects;

namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Interaction logic for AlertsNotifications.xaml
    /// </summary>
    public partial class AlertsNotifications : Window, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Holds the state value of the login attempt in progress; AuthenticateUser sets it before
        /// the browser opens and StartHttpListener clears it while comparing, so each value can
        /// match at most one redirect.
        /// </summary>
        private string authorizationState;

        /// <summary>
        /// Makes the OAuth state value from 32 cryptographically random bytes.
        /// BitConverter.ToString gives pairs joined by dashes, such as "3F-A0-...", and removing
        /// the dashes leaves 64 uppercase hex characters.
        /// </summary>
        private static string CreateAuthorizationState()
        {
            byte[] bytes = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        /// <summary>
        /// Runs the browser login and, only when it succeeds with a token in hand, shows the data
        /// tabs, decides on the admin tab and saves the encrypted configuration. The domainDetails
        /// argument supplies tenant and client for the authorize URL, while the saved values come
        /// from the class fields. Any exception is logged and the cursor reset, so the caller
        /// learns the outcome only through isAuthenticated.
        /// </summary>
        private async Task ValidateUser(Credentials domainDetails)
        {
            try
            {
                // Await the asynchronous method
                isAuthenticated = await AuthenticateUser(domainDetails);

                // Both checks are needed: isAuthenticated comes from exchangeSuccessStatus, while
                // accessToken is assigned separately from the token response and is null when that
                // body has no access_token.
                if (isAuthenticated  && accessToken != null)
                {
                    // Enable relevant tabs if authentication is successful
                    tab_datasetDetails.Visibility = Visibility.Visible;
                    tab_reportDetails.Visibility = Visibility.Visible;
                    tab_gatewayDetails.Visibility = Visibility.Visible;
                    tab_dashboardDetails.Visibility = Visibility.Visible;
                    btn_TriggerAlert.Visibility = Visibility.Visible;
                    cmbWorkspace.Visibility= Visibility.Visible;

                    // Get user email from access token
                    GetClientEmailFromAccessToken(accessToken);
                    // GetClientEmailFromAccessToken fills ClaimNameEmail from the token, so it
                    // must run before these two reads.
                    string name = ClaimNameEmail[1];
                    string email = ClaimNameEmail[3];

                    // Create and save user credential details
                    Credentials credential_Details = new Credentials();
                    // Every stored field goes through App.CommonService.EncryptString, so the JSON
                    // on disk holds only its output; the port and threshold are turned into
                    // strings first.
                    credential_Details.Name =  App.CommonService.EncryptString(name);
                    credential_Details.Email =  App.CommonService.EncryptString(email);
                    credential_Details.TenantID =  App.CommonService.EncryptString(TenantID);
                    credential_Details.ClientID =  App.CommonService.EncryptString(ClientID);
                    credential_Details.ClientSecret =  App.CommonService.EncryptString(ClientSecret);

                    credential_Details.SMTPHost = App.CommonService.EncryptString(smtpHost);
                    credential_Details.SMTPPassword = App.CommonService.EncryptString(smtpPassword);
                    credential_Details.SMTPUsername = App.CommonService.EncryptString(smtpUsername);
                    credential_Details.SMTPPort = App.CommonService.EncryptString(smtpPort.ToString());
                    credential_Details.GatewayThreshold = App.CommonService.EncryptString(GatewayThreshold.ToString());

                    // LoggedInUserIsAdmin was set by IsLoggedInUserAdmin during StartHttpListener,
                    // so by now it reflects the Graph role lookup, and it is false if that lookup
                    // threw.
                    MS_login_IsAdmin = LoggedInUserIsAdmin;// Set to true if the current user is an administrator                        

                    if (MS_login_IsAdmin)
                    {
                        tab_AdminDetails.Visibility = Visibility.Visible;                        
                        GetAllDatasets_Admin();
                    }
                    else
                    {
                        tab_AdminDetails.Visibility = Visibility.Collapsed;
                    }

                    string jsonData = JsonConvert.SerializeObject(credential_Details);

                    // Construct the full path to the credentials file
                    string credentialsFolderPath = Path.Combine(rootFolderPath, "Credentials");
                    string userFolderPath = Path.Combine(credentialsFolderPath, name ?? "");
                    string filePath = Path.Combine(userFolderPath, $"{name}.json");                    

                    // Ensure the directory exists
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));

                    // Write the JSON data to the file
                    File.WriteAllText(filePath, jsonData);

                    // Reached only after the file write succeeds; an exception in any step above
                    // jumps to the catch and skips it.
                    CloseBrowserWindow();

                    LoginpageAuth();
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "ValidateUser");
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Opens the authorize page in a standalone browser window and waits for the redirect. It
        /// returns false when the browser cannot start, when the wait ends without a matching
        /// redirect, or when the exchange did not succeed. The inner catch treats any failure there
        /// as a missing browser and shows a message; StartHttpListener catches its own errors and
        /// returns false.
        /// </summary>
        private async Task<bool> AuthenticateUser(Credentials domainDetails)
        {
            // The offline_access scope asks the authority for a refresh token as well as the
            // access token, and GetLoggedinEmail repeats the same scope string. The redirect_uri
            // built here, the listener prefix and the redirect_uri in the token request must be
            // the same string, or the redirect never reaches the listener or the code redemption
            // fails.
            try
            {
                // Define the desired scopes
                string scope = "https://analysis.windows.net/powerbi/api/.default offline_access";

                // A new state is made for every attempt before the URL is built, so a redirect
                // left over from an earlier attempt cannot match.
                authorizationState = CreateAuthorizationState();

                // Construct the authorization URL manually with the Power BI scope
                var authorizationUrl = $"https://login.microsoftonline.com/{domainDetails.TenantID}/oauth2/v2.0/authorize?client_id={Uri.EscapeDataString(domainDetails.ClientID)}&response_type=code&redirect_uri={Uri.EscapeDataString("http://localhost:8788/")}&response_mode=query&scope={Uri.EscapeDataString(scope)}&state={Uri.EscapeDataString(authorizationState)}&sso_reload=true";

                string folderTempPath = Path.GetTempPath();
                // A new empty profile directory under the temp folder for each login, so the
                // browser starts without a saved session from earlier sign-ins.
                string userDataDir = Path.Combine(folderTempPath, Guid.NewGuid().ToString());

                int chromeWidth = 500;
                int chromeHeight = 600;

                // Calculate screen size and set Chrome window position
                var screenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
                var screenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

                // Dividing the free space by 2.5 instead of 2 places the window left of and above
                // centre. Example: on a 1920x1080 screen, x = (1920 - 500) / 2.5 = 568 and y =
                // (1080 - 600) / 2.5 = 192.
                int chromeX = (int)((screenWidth - chromeWidth) / 2.5);
                int chromeY = (int)((screenHeight - chromeHeight) / 2.5);

                // The --app flag opens the URL in a window without tabs or address bar, and the
                // size and position flags use the values computed above.
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = "chrome.exe",
                    Arguments = $"--user-data-dir=\"{userDataDir}\" --window-size={chromeWidth},{chromeHeight} --window-position={chromeX},{chromeY} --disable-resize --disable-drag-from-maximized --app=\"{authorizationUrl}\""
                };

                try
                {
                    // EnableRaisingEvents must be true before Start for Exited to fire;
                    // StartHttpListener attaches its own Exited handler to this same process
                    // object.
                    chromeProcess = new Process { StartInfo = startInfo, EnableRaisingEvents = true };
                    chromeProcess.Exited += ChromeProcess_Exited;
                    chromeProcess.Start();
                    // The browser is started first, so the page loads while the listener is set
                    // up; the redirect comes only after the user signs in.
                    return await StartHttpListener();
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Chrome Process Start");
                    MessageBoxHelper.ShowMessageExclamation("System cannot find the chrome browser", "Attention");
                    return false;

                }

            }
            catch (System.Exception ex)
            {
                logger.LogError(ex, "AuthenticateUser");
                return false;
            }
        }

        /// <summary>
        /// Reads the user's default handler for http links: first the ProgId under the UserChoice
        /// key, then the default value of that ProgId's shell\open\command key under
        /// HKEY_CLASSES_ROOT, lowercased. It returns an empty string when a key or value is
        /// missing, or after logging any exception.
        /// </summary>
        private static string GetDefaultBrowserPath()
        {
            string browserPath = string.Empty;

            try
            {
                // Open the registry key to find the default browser path
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
                {
                    if (key != null)
                    {
                        string browserProgId = key.GetValue("ProgId")?.ToString();
                        if (!string.IsNullOrEmpty(browserProgId))
                        {
                            using (RegistryKey innerKey = Registry.ClassesRoot.OpenSubKey($"{browserProgId}\\shell\\open\\command"))
                            {
                                if (innerKey != null)
                                {
                                    // The command line is lowercased here, so the returned path is
                                    // lowercase too; the .exe checks below ignore case anyway.
                                    string browserPathWithArgs = innerKey.GetValue(null)?.ToString().ToLower();
                                    if (!string.IsNullOrEmpty(browserPathWithArgs))
                                    {
                                        // Extract the path to the executable
                                        int exeIndex = browserPathWithArgs.IndexOf("\"");
                                        // Example: for the command line "c:\apps\b.exe" --arg
                                        // "%1", the first quote is at index 0 and the next at 14,
                                        // so Substring(1, 13) gives c:\apps\b.exe. With no quote,
                                        // both indexes are -1 and the unquoted branch runs.
                                        int lastQuoteIndex = browserPathWithArgs.IndexOf("\"", exeIndex + 1);
                                        if (exeIndex >= 0 && lastQuoteIndex > exeIndex)
                                        {
                                            browserPath = browserPathWithArgs.Substring(exeIndex + 1, lastQuoteIndex - exeIndex - 1);
                                        }
                                        else
                                        {
                                            // If the path is not quoted, we assume the path ends at the first space
                                            browserPath = browserPathWithArgs.Split(new[] { ' ' })[0];
                                        }

                                        // If the executable path is still not found, split by spaces to locate the executable
                                        if (!browserPath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                                        {
                                            // Unquoted, c:\apps\b.exe %1 yields its first
                                            // space-separated token. If that token does not end in
                                            // .exe, this loop takes the first token that does, and
                                            // leaves the earlier value when none does.
                                            foreach (var part in browserPathWithArgs.Split(new[] { ' ' }))
                                            {
                                                if (part.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    browserPath = part;
                                                    break;
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "GetDefaultBrowserPath()");
                Console.WriteLine("Error retrieving default browser: " + ex.Message);
            }

            return browserPath;
        }

        private void ChromeProcess_Exited(object sender, EventArgs e)
        {
            try
            {
                Dispatcher.Invoke(() =>
                {

                });
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Polls the process every 500 ms until HasExited is true, then logs. A Process that was
        /// never started makes HasExited throw, which the catch logs.
        /// </summary>
        private async Task MonitorBrowserProcessAsync(Process browserProcess)
        {
            try
            {
                while (!browserProcess.HasExited)
                {
                    await Task.Delay(500); // Check every 500 milliseconds
                }

                logger.LogNormalError("Browser process exited.");
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "MonitorBrowserProcessAsync");
            }
        }

        /// <summary>
        /// Waits on localhost:8788 for the redirect from the authorize page, racing it against a
        /// five-minute timeout and the browser's exit. On a redirect whose state matches, it stores
        /// the code, runs IsLoggedInUserAdmin, which redeems that code, and returns
        /// exchangeSuccessStatus. Every other path returns false, and the using block disposes the
        /// listener on each return.
        /// </summary>
        private async Task<bool> StartHttpListener()
        {
            bool status = false;
            try
            {
                using (var listener = new System.Net.HttpListener())
                {
                    listener.Prefixes.Add("http://localhost:8788/");
                    listener.Start();

                    await Task.Delay(100); // Small delay to wait for prefix registration

                    // Set a timeout for receiving the context
                    TimeSpan timeout = TimeSpan.FromMinutes(5);
                    CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                    // Only the first request that reaches the prefix is taken, whatever path or
                    // query it has.
                    Task<HttpListenerContext> listenerTask = listener.GetContextAsync();
                    // The token source is passed only to this delay, so cancelling it ends the
                    // timeout task and nothing else.
                    Task timeoutTask = Task.Delay(timeout, cancellationTokenSource.Token);
                    // Adding a Task to monitor Chrome process
                    TaskCompletionSource<bool> chromeExitTask = new TaskCompletionSource<bool>();
                    // TrySetResult lets the race end on the browser closing without failing if the
                    // result was already set.
                    chromeProcess.Exited += (sender, args) => chromeExitTask.TrySetResult(true);

                    // WhenAny returns whichever task finishes first and leaves the others running,
                    // which is why each branch below kills the browser or cancels the delay
                    // itself.
                    Task completedTask = await Task.WhenAny(listenerTask, timeoutTask, chromeExitTask.Task);
                    // Check which task completed first
                    if (completedTask == chromeExitTask.Task)
                    {
                        logger.LogNormalError("Browser process exited unexpectedly.");
                        cancellationTokenSource.Cancel(); // Cancel the listener and timeout task
                        // Ensure cleanup of the Chrome process if still running
                        if (!chromeProcess.HasExited)
                        {
                            chromeProcess.Kill();
                            chromeProcess.WaitForExit();
                        }
                        MessageBoxHelper.ShowMessageInformation("Browser window was closed, Login Again!", "Information");
                        return false;
                    }
                    // On timeout the browser is killed and WaitForExit blocks until it is gone, so
                    // the message appears only after the window has closed.
                    if (completedTask == timeoutTask)

                    {
                        // Handle the case where the receive context operation timed out
                        // Kill chrome process if its alive
                        if (!chromeProcess.HasExited)
                        {
                            chromeProcess.Kill();
                            chromeProcess.WaitForExit();
                        }
                        MessageBoxHelper.ShowMessageInformation("Authorization process timed out, Login Again!", "Information");
                        return false; // Indicate failure
                    }
                    else
                    {
                        // Authorization process completed
                        Context = await listenerTask; // Retrieve the completed task's result

                        // Awaiting the already finished listener task just yields its context,
                        // stored in the shared Context field and cast back below. Listening stops
                        // as soon as one request arrives, before the state is checked.
                        listener.Stop();
                        listener.Close();

                        string returnedState = ((HttpListenerContext)Context).Request.QueryString["state"];
                        string expectedState = authorizationState;
                        // Clearing the field before comparing makes the value single-use: a second
                        // check without a new AuthenticateUser sees an empty expected state and
                        // fails.
                        authorizationState = null;

                        // An ordinal comparison treats the state as an exact token; a missing
                        // state parameter gives null and fails, as does an empty expected value.
                        if (string.IsNullOrEmpty(expectedState) || !string.Equals(returnedState, expectedState, StringComparison.Ordinal))
                        {
                            cancellationTokenSource.Cancel();
                            logger.LogNormalError("Authorization response state did not match the request.");
                            return false;
                        }

                        // The code is kept in a field because GetLoggedinEmail reads it from there
                        // during IsLoggedInUserAdmin, which must run next. A redirect without a
                        // code leaves this null, EscapeDataString then throws inside
                        // GetLoggedinEmail, and its catch logs that without setting
                        // exchangeSuccessStatus.
                        authorizationCode = ((HttpListenerContext)Context).Request.QueryString["code"];

                        // Cancel the timeout task as we got the context
                        cancellationTokenSource.Cancel();
                        await IsLoggedInUserAdmin();

                        // The result is whatever exchangeSuccessStatus holds after the exchange;
                        // GetLoggedinEmail sets it to true only after the token response has
                        // parsed with an expiry.
                        status = exchangeSuccessStatus;
                    }

                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "StartHttpListener");
                return false;
            }
            return status;
        }

        /// <summary>
        /// Gets a Graph token and exchanges the authorization code for a Power BI token, then looks
        /// up the user's group and role memberships by UPN. LoggedInUserIsAdmin is true only when a
        /// Graph call succeeds and finds the role. If anything throws, it stays false.
        /// </summary>
        public async Task IsLoggedInUserAdmin()
        {
            // The flag is cleared before any network call, so a failure leaves it false rather
            // than holding an earlier result.
            LoggedInUserIsAdmin = false;
            try
            {
                // GetAccessTokenAsync supplies the Graph token used for the role lookup.
                // GetLoggedinEmail then redeems the authorization code, stores the Power BI token
                // in the shared fields and returns that token's upn claim.
                string GraphaccessToken = await GetAccessTokenAsync();
                LoggedInUserEmailId = await GetLoggedinEmail();

                //Find The Role
                string apiUrl = $"https://graph.microsoft.com/v1.0/users/{LoggedInUserEmailId}/memberOf";

                // Any non-success status from Graph makes CallGraphApiAsync throw, which the catch
                // below logs, leaving the flag false.
                var response = await CallGraphApiAsync(apiUrl, GraphaccessToken);
                var json = JObject.Parse(response);

                // The role is found by an exact, case-sensitive match on displayName among the
                // memberOf entries.
                if (CheckUserRole(json, "Power Platform Administrator"))
                {
                    LoggedInUserIsAdmin = true;
                    Console.WriteLine("The user has Power Platform Administrator rights.");
                }
                else
                {
                    LoggedInUserIsAdmin = false;
                    Console.WriteLine("The user does not have Power Platform Administrator rights.");
                }
            }
            catch (Exception ex) 
            {
                logger.LogError(ex, "IsLoggedInUserAdmin");
            }
        }


        /// <summary>
        /// Redeems the authorization code at the tenant's token endpoint as a form POST with the
        /// client secret. It stores the access token, its lifetime, the issue time and the refresh
        /// token in shared fields, and returns the token's upn claim. It returns an empty string if
        /// anything throws.
        /// </summary>
        private async Task<string> GetLoggedinEmail()
        {
            string email = string.Empty;
            try
            {
                var tokenEndpoint = $"https://login.microsoftonline.com/{TenantID}/oauth2/v2.0/token";

                string redirectUri = "http://localhost:8788/";
                string authenticationScope = "https://analysis.windows.net/powerbi/api/.default offline_access";
                string grantType = "authorization_code";

                var postData = $"client_id={Uri.EscapeDataString(ClientID)}" +
                        $"&client_secret={Uri.EscapeDataString(ClientSecret)}" +
                        $"&redirect_uri={Uri.EscapeDataString(redirectUri)}" +
                        $"&scope={Uri.EscapeDataString(authenticationScope)}" +
                        $"&code={Uri.EscapeDataString(authorizationCode)}" +
                        $"&grant_type={Uri.EscapeDataString(grantType)}";
                using (var httpClient = new HttpClient())
                {
                    var content = new StringContent(postData, Encoding.UTF8, "application/x-www-form-urlencoded");

                    var tokenresponse = await httpClient.PostAsync(tokenEndpoint, content);
                    var responseContent = await tokenresponse.Content.ReadAsStringAsync();

                    // An error body parses as JSON too. Without expires_in, the int cast throws
                    // before exchangeSuccessStatus is set, so only a full token response marks
                    // success; accessToken is assigned first and may already be null by then.
                    var json = JObject.Parse(responseContent);
                    accessToken = (string)json["access_token"];
                    expiresin = (int)json["expires_in"];
                    // The UTC time is taken right after the response arrives, so the expiresin
                    // lifetime, in seconds, counts from this moment.
                    tokenGeneratedAt = DateTime.UtcNow;

                    refreshToken = (string)json["refresh_token"];
                    exchangeSuccessStatus = true;
                    email = GetAdminOrtenantEmail(accessToken);

                    return email;
                }
            }
            catch (Exception ex) 
            {
                logger.LogError(ex, "GetLoggedinEmail()");
            }
            return email;
        }

        /// <summary>
        /// Parses the JWT only to read its claims and returns the first upn claim. It returns null
        /// if the token has no such claim or is not a JWT, and also when decoding throws, after
        /// logging the error.
        /// </summary>
        public string GetAdminOrtenantEmail(string accessToken)
        {
            try
            {
                var handler = new JwtSecurityTokenHandler();
                var jwtToken = handler.ReadToken(accessToken) as JwtSecurityToken;
                return jwtToken?.Claims.FirstOrDefault(claim => claim.Type == "upn")?.Value;
            }
            catch (Exception ex) {
                logger.LogError(ex, "GetAdminOrtenantEmail()");
                Console.WriteLine($"Exception decoding token: {ex.Message}");
            }
            
            return null;
        }

        /// <summary>
        /// True only when the response has a value array with at least one entry whose displayName
        /// equals roleName exactly. A missing value key gives false, while a value that is not an
        /// array throws on the cast.
        /// </summary>
        bool CheckUserRole(JObject json, string roleName)
        {
            return json["value"] != null && ((JArray)json["value"]).Where(role => role["displayName"]?.ToString() == roleName).Any();
        }

        /// <summary>
        /// Sends a GET with the bearer token and returns the body on a success status. Any other
        /// status throws with the status code and reason phrase, so the caller's catch handles it.
        /// </summary>
        async Task<string> CallGraphApiAsync(string apiUrl, string accessToken)
        {
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", $"Bearer {accessToken}");

                HttpResponseMessage response = await client.GetAsync(apiUrl);

                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync();
                }
                else
                {
                    throw new Exception($"Error calling Microsoft Graph API: {response.StatusCode} - {response.ReasonPhrase}");
                }
            }
        }


        /// <summary>
        /// Kills the login browser if it is still running, waits up to five seconds for it to end,
        /// and releases the Process object. A null or already exited process is left alone, and
        /// errors only go to the console.
        /// </summary>
        private void CloseBrowserWindow()
        {
            try
            {
                if (chromeProcess != null && !chromeProcess.HasExited)
                {
                    chromeProcess.Kill(); // Terminate the process
                    bool exited = chromeProcess.WaitForExit(5000);
                    if (!exited)
                    {
                        System.Windows.MessageBox.Show("Timed out waiting for Chrome process to exit.");
                    }
                    chromeProcess.Close(); // Close the process object
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("An error occurred while closing Chrome: " + ex.Message);
            }
        }


        /// <summary>
        /// Converts the button's top-left corner to window coordinates so TourGuidePopup can place
        /// itself near it. The blur is applied before ShowDialog because that call blocks until the
        /// popup closes, and the Closed handler then removes it.
        /// </summary>
        public void btn_ShowTourGuide_Click(object sender, RoutedEventArgs e)
        {
            // Define the target control (e.g., the visual element in the main window)
            Point targetPosition = btn_ShowTourGuide.TranslatePoint(new Point(), this);
            TourGuidePopup tourPopup = new TourGuidePopup(tourSteps, targetPosition);
            // Create and add the overlay
            AddOverlay();
            tourPopup.Closed += TourPopup_Closed;
            tourPopup.ShowDialog();
        }

        private void TourPopup_Closed(object sender, EventArgs e)
        {
            // Remove the overlay when the popup closes
            RemoveOverlay();
        }

        /// <summary>
        /// Blurs the whole window content behind the modal tour without adding an overlay element;
        /// RemoveOverlay clears Effect, which removes whatever effect the window has.
        /// </summary>
        private void AddOverlay()
        {
            // Set the blur effect
            BlurEffect blurEffect = new BlurEffect();
            blurEffect.Radius = 10; // Adjust the blur level
            this.Effect = blurEffect; // Apply blur to the entire window
        }

        private void RemoveOverlay()
        {
            // Remove the blur effect
            this.Effect = null;
        }

        /// <summary>
        /// Builds a grid that dims with a black fill at alpha 128 of 255, about half opaque, and
        /// blurs its own content; IsHitTestVisible false lets clicks pass to the controls beneath
        /// it.
        /// </summary>
        private Grid CreateOverlay()
        {
            var overlay = new Grid();
            BlurEffect blurEffect = new BlurEffect
            {
                Radius = 10 // Adjust the blur level as needed (higher values create more blur)
            };

            // Apply the blur effect to the overlay
            overlay.Effect = blurEffect;

            overlay.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(128, 0, 0, 0)); // Semi-transparent black
            overlay.IsHitTestVisible = false; // Prevent overlay from blocking interactions with underlying controls
            return overlay;
        }

        /// <summary>
        /// When playback ends, the position is moved back to 1 ms, so the media stands at its start
        /// again.
        /// </summary>
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            MediaElement mediaElement = (MediaElement)sender;
            mediaElement.Position = TimeSpan.FromMilliseconds(1);
        }

        private void OnGotItButtonClick(object sender, RoutedEventArgs e)
        {
            btn_upload_popup.IsOpen = false;
        }

        /// <summary>
        /// Opens a recently used project from the clicked button's FilePath data context. It checks
        /// the folder, writes the matching project files to the console, points folderPath at that
        /// folder, runs LoadBPAnalyzer and shows the result tabs. The splash screen is shown for
        /// the whole run and hidden on both the success and the error path.
        /// </summary>
        private void Click_RecentlyUploadedfile(object sender, RoutedEventArgs e)
        {
            try
            {
                loadingscreen.IsSplashScreenShown = true;
                loadingscreen.Focusable = true;
                // Get the button that was clicked
                if (sender is Button button)
                {
                    // Get the RecentFile associated with the button
                    if (button.DataContext is PowerAutomateFlowGenerator.Models.FilePath selectedFile)
                    {
                        string selectedFileName = selectedFile.FileName;
                        string folderpath = selectedFile.FolderPath;

                        // Check if the folder path exists
                        if (!Directory.Exists(folderpath))
                        {
                            System.Windows.MessageBox.Show("File path does not exist. ");
                        }
                        else
                        {
                            // Filter files with .pbip extension
                            List<string> pbipFiles = Directory.GetFiles(folderpath)
                                                             .Where(file =>
                                                             {
                                                                 // A file counts if its extension is .pbip,
                                                                 // .pbidataset or .pbism in any letter case;
                                                                 // Directory.GetFiles searches only the folder's top
                                                                 // level.
                                                                 string extension = System.IO.Path.GetExtension(file).ToLowerInvariant();
                                                                 return extension.Equals(".pbip", StringComparison.OrdinalIgnoreCase) ||
                                                                        extension.Equals(".pbidataset", StringComparison.OrdinalIgnoreCase) ||
                                                                        extension.Equals(".pbism", StringComparison.OrdinalIgnoreCase);
                                                             })
                                                             .ToList();

                            // An empty result only shows a message; the folder is still loaded
                            // below.
                            if (pbipFiles.Count == 0)
                            {
                                System.Windows.MessageBox.Show("No files with the .pbip extension found in the selected folder.");
                            }
                            else
                            {
                                // Display the files (for demonstration purposes)
                                foreach (var file in pbipFiles)
                                {
                                    Console.WriteLine(file);
                                }
                            }

                            folderPath = folderpath;
                            // folderPath is assigned before this argument-less load call.
                            LoadBPAnalyzer();
                            PerformanceTabItem.Visibility = Visibility.Visible;
                            FormattingTabItem.Visibility = Visibility.Visible;
                            maintenanceTabItem.Visibility = Visibility.Visible;
                            DAXExpressionsTabItem.Visibility = Visibility.Visible;
                            ErrorPreventionTabItem.Visibility = Visibility.Visible;
                            NamingConventionsTabItem.Visibility = Visibility.Visible;
                        }

                    }
                }

                loadingscreen.IsSplashScreenShown = false;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error : " + ex.ToString());
                loadingscreen.IsSplashScreenShown = false;
            }
        }
        /// <summary>
        /// Walks up the visual tree from child and returns the nearest ancestor of type T, never
        /// child itself, or null once a node has no visual parent. Each level climbed is one
        /// recursive call.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(child);

            if (parent == null)
                return null;

            if (parent is T typedParent)
                return typedParent;

            return FindParent<T>(parent);
        }


        /// <summary>
        /// Chooses which of the three grids (home, analyzer upload, Power BI data) is visible from
        /// the selected item's text, trimmed and uppercased, so case and surrounding spaces do not
        /// matter. Items whose content is not a TextBlock, and text that matches none of the three
        /// labels, change nothing.
        /// </summary>
        private void HamburgerMenu_SelectedItemChanged(object sender, HamburgerMenuSelectedItemChangedEventArgs e)
        {
            HamburgerMenuNavigationButton selectedItem = ((HamburgerMenu)sender).SelectedItem as HamburgerMenuNavigationButton;
            string text = null;

            if (selectedItem != null && selectedItem.Content is TextBlock textBlock)
            {
                text = textBlock.Text.Trim().ToUpper();
            }

            if (text == "BEST PRACTICES ANALYZER")
            {
                // The null check covers the handler running before the named grids have been
                // assigned, such as while the window is loading.
                if (grd_Home != null)
                {
                    grd_Home.Visibility = Visibility.Collapsed;
                    grd_BPAUpload.Visibility = Visibility.Visible;
                    grd_MSData.Visibility = Visibility.Collapsed;
                }
            }
            else if (text == "HOME")
            {
                if (grd_Home != null)
                {
                    grd_Home.Visibility = Visibility.Visible;
                    grd_BPAUpload.Visibility = Visibility.Collapsed;
                    grd_MSData.Visibility = Visibility.Collapsed;
                }
            }
            else if (text == "POWERBI DATASETS MONITORING")
            {
                if (grd_Home != null)
                {
                    grd_Home.Visibility = Visibility.Collapsed;
                    grd_BPAUpload.Visibility = Visibility.Collapsed;
                    grd_MSData.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Selects the data navigation item instead of setting grid visibility here; the grid
        /// switch is left to the menu's selection handling.
        /// </summary>
        private void btn_MSData_Click(object sender, RoutedEventArgs e)
        {
            nav_MSData.IsSelected = true;

        }

        private void btn_bestpractices_Click(object sender, RoutedEventArgs e)
        {
            nav_BPA.IsSelected = true;
        }

        /// <summary>
        /// Opens the support chat as an owned modal dialog under a wait cursor; the finally block
        /// restores the arrow even when construction throws and the catch returns.
        /// </summary>
        private void navBtn_support_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                ChatBot chatBot = new ChatBot();
                chatBot.Owner = this;
                chatBot.ShowDialog();
            }
            catch (Exception)
            {

                return;
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Being an async void event handler, it catches every exception itself. Login needs
        /// tenant, client, secret, SMTP host, password and user name, a non-zero port and a
        /// non-zero gateway threshold; if any is missing, only a message is shown. The Credentials
        /// object carries plain values to ValidateUser, which encrypts what it saves.
        /// </summary>
        private async void btn_microsoftLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MSData = true;
                MS_login_IsAdmin = false;
                if (!string.IsNullOrEmpty(TenantID) &&
                    !string.IsNullOrEmpty(ClientID) &&
                    !string.IsNullOrEmpty(ClientSecret) &&
                    !string.IsNullOrEmpty(smtpHost) &&
                    !string.IsNullOrEmpty(smtpPassword) &&
                    smtpPort != 0 &&
                    !string.IsNullOrEmpty(smtpUsername) && 
                    GatewayThreshold != 0
                    )
                {
                    Credentials credentials = new Credentials
                    {
                        ClientID = ClientID,
                        TenantID = TenantID,
                        ClientSecret = ClientSecret,
                        SMTPHost = smtpHost,
                        SMTPPort = smtpPort.ToString(),
                        SMTPPassword = smtpPassword,
                        SMTPUsername = smtpUsername,
                        GatewayThreshold = GatewayThreshold.ToString()
                    };
                    await ValidateUser(credentials);
                    // isAuthenticated is the field ValidateUser sets, so these controls change
                    // only after a successful login; ValidateUser has already shown the data tabs
                    // by then.
                    if (isAuthenticated)
                    {
                        tab_MSData.Visibility = Visibility.Visible;
                        cmbWorkspace.Visibility = Visibility.Visible;
                        btn_TriggerAlert.Visibility = Visibility.Visible;
                        btn_microsoftLogin.Visibility = Visibility.Collapsed;
                        btn_MSlogout.Visibility = Visibility.Visible;
                        lbl_MSData.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    MessageBoxHelper.ShowMessageExclamation("To access Microsoft PowerBI data, please ensure you have configured the TenantID, ClientID and Client Secret Key in the Configuration settings along with SMTP Details", "Attention");
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "btn_microsoft_login");
            }
            
        }

        /// <summary>
        /// Clears the loaded workspaces and gateways, drops the access token and its lifetime, and
        /// then restores the signed-out set of controls.
        /// </summary>
        private void btn_MSlogout_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                uniqueWorkspaces.Clear();
                sharedData.GatewayList.Clear();

                //clear the token
                accessToken = null;
                expiresin = 0;
                MSData = true;
                tab_MSData.Visibility = Visibility.Collapsed;
                cmbWorkspace.Visibility = Visibility.Collapsed;
                btn_TriggerAlert.Visibility = Visibility.Collapsed;
                btn_microsoftLogin.Visibility = Visibility.Visible;
                btn_MSlogout.Visibility = Visibility.Collapsed;
                lbl_MSData.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "btn_MSlogout_Click");
            }

        }
        /// <summary>
        /// The button's Tag holds the displayed file name, matched against the file-name part of
        /// each filepathInfo entry, and only the first match is removed. The names are rebuilt from
        /// the remaining entries, and the first of them is selected and loaded; when none remain,
        /// every analyzer panel is hidden.
        /// </summary>
        private void BPA_File_RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var button = sender as System.Windows.Controls.Button;
                string itemToRemove = button?.Tag?.ToString(); // Get the tag (item to remove)

                if (!string.IsNullOrEmpty(itemToRemove))
                {
                    var fileToRemove = filepathInfo.FirstOrDefault(file => Path.GetFileName(file.FileName) == itemToRemove);
                    if (fileToRemove != null)
                    {
                        filepathInfo.Remove(fileToRemove);
                        // ItemsSource is cleared before the new list of names is bound, so the
                        // combo box drops the old items and selection first.
                        cmb_BPAFilesList.ItemsSource = null;
                        // File removed successfully, update UI
                        cmb_BPAFilesList.ItemsSource = filepathInfo.Select(file => Path.GetFileName(file.FileName)).ToList();
                        // Select the first item in the filtered list
                        if (filepathInfo.Count > 0)
                        {
                            var file = filepathInfo.First();
                            // Setting SelectedItem raises cmb_BPAFilesList_SelectionChanged when
                            // the selection changes, and that handler loads the same folder.
                            cmb_BPAFilesList.SelectedItem = Path.GetFileName(file.FileName);
                            folderPath = file.FolderPath;
                            LoadBPAnalyzer();
                            PerformanceTabItem.Visibility = Visibility.Visible;
                            FormattingTabItem.Visibility = Visibility.Visible;
                            maintenanceTabItem.Visibility = Visibility.Visible;
                            DAXExpressionsTabItem.Visibility = Visibility.Visible;
                            ErrorPreventionTabItem.Visibility = Visibility.Visible;
                            NamingConventionsTabItem.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            cmb_BPAFilesList.ItemsSource = null;
                            DropDown_StackPanel.Visibility = Visibility.Collapsed;
                            OverviewTabItem.Visibility = Visibility.Collapsed;
                            PerformanceTabItem.Visibility = Visibility.Collapsed;
                            FormattingTabItem.Visibility = Visibility.Collapsed;
                            maintenanceTabItem.Visibility = Visibility.Collapsed;
                            DAXExpressionsTabItem.Visibility = Visibility.Collapsed;
                            ErrorPreventionTabItem.Visibility = Visibility.Collapsed;
                            NamingConventionsTabItem.Visibility = Visibility.Collapsed;
                            Rules_Panel.Visibility = Visibility.Collapsed;
                            tab_Details.Visibility = Visibility.Collapsed;

                            // ListofFiles loses the name only in this branch, when the last file
                            // has been removed.
                            ListofFiles.Remove(itemToRemove);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "RemoveButton_Click");
            }
        }

        /// <summary>
        /// Loads the analyzer for the file name chosen in the combo box. It shows the name up to
        /// its first dot, finds the matching filepathInfo entry, checks that entry's folder for
        /// project files, then sets folderPath and runs LoadBPAnalyzer. A null selection, as when
        /// ItemsSource is cleared, only shows and hides the splash screen, and any exception is
        /// swallowed after the splash is hidden.
        /// </summary>
        private void cmb_BPAFilesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                loadingscreen.IsSplashScreenShown = true;
                if (cmb_BPAFilesList.SelectedItem != null)
                {
                    var selectedFileName = cmb_BPAFilesList.SelectedItem.ToString();
                    // Example: "Sales.Report.pbip" is shown as "Sales", since only the text before
                    // the first dot is kept.
                    BPA_FileName.Text = selectedFileName.Split('.')[0];
                    var filePath = filepathInfo.FirstOrDefault(file => Path.GetFileName(file.FileName) == selectedFileName);
                    if (filePath != null)
                    {
                        // Filter files with .pbip extension
                        List<string> pbipFiles = Directory.GetFiles(filePath.FolderPath)
                                                         .Where(file =>
                                                         {
                                                             string extension = System.IO.Path.GetExtension(file).ToLowerInvariant();
                                                             return extension.Equals(".pbip", StringComparison.OrdinalIgnoreCase) ||
                                                                    extension.Equals(".pbidataset", StringComparison.OrdinalIgnoreCase) ||
                                                                    extension.Equals(".pbism", StringComparison.OrdinalIgnoreCase);
                                                         })
                                                         .ToList();

                        if (pbipFiles.Count == 0)
                        {
                            System.Windows.MessageBox.Show("No files with the .pbip extension found in the selected folder.");
                        }
                        else
                        {
                            // Display the files (for demonstration purposes)
                            foreach (var file in pbipFiles)
                            {
                                Console.WriteLine(file);
                            }
                        }

                        folderPath = filePath.FolderPath;
                        LoadBPAnalyzer();
                    }
                }
                loadingscreen.IsSplashScreenShown = false;
            }
            catch (Exception)
            {
                loadingscreen.IsSplashScreenShown = false;
            }

        }


    }
}
