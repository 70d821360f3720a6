/*
 * Starts the WPF application. The constructor ends other PowerIQ processes, claims a named mutex
 * so only one instance runs, and builds a KeyVaultManager from App.config. OnStartup shows a
 * splash window, queues the login window and, when a network is up, calls LoadSecrets, which reads
 * the database connection string from Key Vault, initializes MongoDbContext and sets the static
 * CommonService. ReprocessKeyVaultAndServices repeats that load on demand. OnExit releases and
 * disposes the mutex.
 */
using Azure.Identity;
using Azure.Security.KeyVault.Secrets;
using Azure.Core;
using Microsoft.Identity.Client;
using MongoDB.Driver;
using PowerAutomateFlowGenerator.Helper_Class;
using PowerAutomateFlowGenerator.Helpers;
using PowerAutomateFlowGenerator.Models;
using PowerAutomateFlowGenerator.Services;
using System;
using System.Diagnostics;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace PowerAutomateFlowGenerator
{
    public partial class App : Application
    {
        private const string MutexName = "##||ThisApp||##";
        private readonly Mutex _mutex;
        /// <summary>
        /// Set by the Mutex constructor. It is true only when this process created the mutex and
        /// therefore owns it, and OnExit releases it only in that case.
        /// </summary>
        bool createdNew;
        private readonly KeyVaultManager _keyVaultManager;
        public static Logs logger = new Logs();
        /// <summary>
        /// Stays null until LoadSecrets connects to the database, so code that uses it must cope
        /// with null.
        /// </summary>
        public static CommonMDBService CommonService { get; private set; }



        public App()
        {
            try
            {
                var currentPID = Process.GetCurrentProcess().Id;
                // Compares each PID with the current one so this process survives. WaitForExit
                // blocks until each killed process has ended, which lets its mutex handle close
                // before the check below.
                var processes = Process.GetProcessesByName("PowerIQ");
                if (processes.Length > 0)
                {
                    foreach (var process in processes)
                    {
                        if (process.Id != currentPID)
                        {
                            process.Kill();
                            process.WaitForExit();
                            logger.LogNormalError($"PowerIQ.exe with PID {process.Id} was running and has been terminated.");
                        }
                    }
                }
                // With initiallyOwned set to true, the calling thread owns the mutex whenever
                // createdNew comes back true.
                _mutex = new Mutex(true, MutexName, out createdNew);

                if (!createdNew)
                {
                    MessageBoxHelper.ShowMessageWarning("This program is already running", "Warning");
                    Application.Current.Shutdown();
                    // Returning here skips the Key Vault setup, so _keyVaultManager stays null.
                    return;
                }


                try
                {
                    // Construction errors are caught and logged only, which leaves
                    // _keyVaultManager null.
                    // The vault's address and sign-in come from the appSettings of App.config.
                    var settings = System.Configuration.ConfigurationManager.AppSettings;
                    _keyVaultManager = new KeyVaultManager(settings["KeyVaultUri"], settings["KeyVaultTenantId"], settings["KeyVaultClientId"], settings["KeyVaultClientSecret"]);

                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Execption while keyVaultManager is Loaded");
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Startup_File_App.xaml.cs");
            }
        }
        /// <summary>
        /// If the constructor left _keyVaultManager null, the GetSecretAsync call throws. The outer
        /// catch handles that and shuts the app down.
        /// </summary>
        private async Task LoadSecrets()
        {
            try
            {
                // A failure to read the secret shuts the app down. A failure to connect afterwards
                // is logged and shown, and CommonService stays null.
                var mongoDbConnectionString = await _keyVaultManager.GetSecretAsync("AzureCosmosDBConnectionString");
                try
                {
                    await MongoDbContext.Instance.InitializeAsync(mongoDbConnectionString);
                    CommonService = new CommonMDBService(MongoDbContext.Instance.Database);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "MongoDB Connection attempt using connection string");
                    MessageBoxHelper.ShowMessageError("PowerIQ could not connect to its database. Please try again later.", "Error");
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "MDB_ConnectionString");
                Application.Current.Shutdown();
            }
        }
        public async Task ReprocessKeyVaultAndServices()
        {
            try
            {
                // This only reports that some network interface is up, not that the internet can
                // be reached.
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    await LoadSecrets();
                }
                else
                {
                    MessageBoxHelper.ShowMessageWarning("No internet connection detected. Unable to proceed.", "Warning");
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error during reprocessing after internet was restored.");
                MessageBoxHelper.ShowMessageError("Error reinitializing services after internet was restored.", "Error");
            }
        }
        /// <summary>
        /// Declared async void, so the try is the only place that catches errors from LoadSecrets.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            try
            {
                VersionWindow splashScreen = new VersionWindow(true);
                splashScreen.Show();
                LoginMain loginpage = new LoginMain();
                // Invoke on the UI thread runs the async lambda until its first await and then
                // returns. The 5-second splash delay therefore runs alongside LoadSecrets, and the
                // login window appears after 5 seconds whether or not loading has finished.
                loginpage.Dispatcher.Invoke(async () =>
                {
                    await Task.Delay(5000);
                    splashScreen.Close();
                    loginpage.Show();
                    loginpage.Activate();
                    loginpage.Focus();
                });
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    await LoadSecrets();
                }
                else
                {
                    MessageBoxHelper.ShowMessageExclamation("No Internet connection detected. PowerIQ needs internet connection to function properly.", "Attention");
                }

            }
            catch (Exception ex)
            {
                logger.LogError(ex, "OnStartup_Override_Method");
                return;
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                // ReleaseMutex throws if the thread does not own the mutex, so it is called only
                // when this instance created it.
                if (createdNew && _mutex != null)
                {
                    _mutex.ReleaseMutex();
                }
                return;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "OnExit_Override_Method");
                return;
            }
            finally
            {
                // Runs on every path, so the handle is disposed and base.OnExit is still called
                // even if the release throws.
                _mutex?.Dispose();
                base.OnExit(e);
            }
        }
    }
}
