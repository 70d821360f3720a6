/*
 * Starts, watches and stops one external designer tool process for a single designer id, and keeps
 * a cached connection to the server object it exposes. The constructor logs the project state and
 * builds a shadow-copy service. RunAsync or Run then has that service prepare the tool copy,
 * starts the process with probing and log arguments, optionally starts a heartbeat, and reconnects
 * to the server and its wrapper with force set. The public properties create the server and
 * wrapper lazily and cache them in fields. Build notifications, the heartbeat and Dispose all stop
 * the process through TerminateExternalTool, and the disposing flag makes later starts and
 * connects return early.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.VisualStudio.Threading;
using DevExpress.XtraReports.Design.Communication;
using DevExpress.XtraReports.Design.VSCore.Communication;
using DevExpress.XtraReports.Design.VSCore.Helpers;
using DevExpress.XtraReports.Design.VSCore.Services;
using DevExpress.XtraReports.Design.VSCore.TypeInfoDiscovery;

namespace DevExpress.XtraReports.Design.VSCore {
    /// <summary>
    /// TClient is the local side handed to the constructor, TServer is the remote object reached
    /// through the abstract connect methods, and TServerWrapper is built by the
    /// GetExternalDesignerToolWrapperFunc delegate.
    /// </summary>
    public abstract class ExternalDesignerToolLauncherBase<TClient, TServer, TServerWrapper> : BaseDesignerService, IDisposable
        where TClient : class, IDesignerClientBase
        where TServer : class, IDesignerServerBase
        where TServerWrapper : class, IDesignerServerWrapperBase
    {
        /// <summary>
        /// Milliseconds, shared by every launcher because it is static. StartExternalProcess raises
        /// it to 12000 when host tracing is switched on, and nothing resets it afterwards. This
        /// class only writes it.
        /// </summary>
        public static int OpenConnectionTimeout = 3000;
        /// <summary>
        /// Set only by Dispose and never cleared; Run, RunAsync, the build handlers and both
        /// connect methods check it and return early once it is true.
        /// </summary>
        protected bool disposing = false;

        const string externalProcessLogFileName = "external_trace.log";
        const string designerProcessLogFileName = "designer_trace.log";

        readonly ExternalToolLauncherContext context;
        readonly string logFileDirectory;

        /// <summary>
        /// The current tool process, or null before the first start and after
        /// TerminateExternalTool; each start replaces it with a new instance.
        /// </summary>
        System.Diagnostics.Process Process;
        /// <summary>
        /// Created by StartHeartbeat and only disabled, never disposed, by TerminateExternalTool,
        /// so a restart inside its own handler can enable it again.
        /// </summary>
        System.Timers.Timer heartbeat;

        /// <summary>
        /// Counts failed pings for the diagnostic log only; nothing reads it to make a decision.
        /// </summary>
        int pingFailCount = 0;
        /// <summary>
        /// Counts restarts that threw inside the heartbeat; at 20 the timer is left disabled for
        /// good.
        /// </summary>
        int heartbeatRerunFailCount = 0;

        /// <summary>
        /// Cached connection, refreshed with force after every start and cleared by Dispose; null
        /// until a connect succeeds.
        /// </summary>
        TServer externalDesignerTool;
        TServerWrapper externalDesignerToolWrapper;

        ShadowCopyingAssembliesService shadowCopyingAssembliesService;


        #region Abstracts
        protected abstract string TempToolFolderName { get; }
        protected abstract string ToolFileName { get; }
        protected abstract string DesignerToolFolderName { get; }

        protected abstract string ComponentDesignerName { get; }
        protected abstract string OriginalToolFolder { get; }

        /// <summary>
        /// Both connect methods get a token from a ProcessWatcher built over the current Process,
        /// so the wait for the server is tied to that process.
        /// </summary>
        protected abstract Task<TServer> GetExternalDesignerToolCoreAsync(CancellationToken c);
        protected abstract TServer GetExternalDesignerToolCore(CancellationToken c);
        #endregion

        public string DesignerId { get; }
        /// <summary>
        /// Reading this connects synchronously when nothing is cached, but it still returns null if
        /// no process is running or the launcher is disposing.
        /// </summary>
        public TServer ExternalDesignerTool
        {
            get
            {
                if (externalDesignerTool is null)
                    GetExternalDesignerTool();
                return externalDesignerTool;
            }
        }
        /// <summary>
        /// Reading this first makes sure the server is connected, then builds the wrapper through
        /// the delegate; it stays null while that delegate is the default one.
        /// </summary>
        public TServerWrapper ExternalDesignerToolWrapper
        {
            get
            {
                if (externalDesignerToolWrapper is null)
                    externalDesignerToolWrapper = GetExternalDesignerToolWrapper();
                return externalDesignerToolWrapper;
            }
        }
        public PlatformTarget Platform => context.GetPlatform();
        /// <summary>
        /// Each read recomputes the temporary folder path and creates the folder if it is missing.
        /// </summary>
        public string CopyProjectOutput => GetExternalToolTempFolder();
        private string ProjectAdditionalDepsJsonPath => shadowCopyingAssembliesService.GetDepsJsonFilePath();

        /// <summary>
        /// Refresh discards the process information cached by the Process object before HasExited
        /// is read; a null Process counts as not ready.
        /// </summary>
        public bool ExternalProcessReady
        {
            get
            {
                if (Process == null)
                    return false;
                Process.Refresh();
                return !Process.HasExited;
            }
        }
        public List<string> ProjectDepsJsonPaths => context.ProjectDepsJsonPaths;
        /// <summary>
        /// True when no usable deps.json file or no non-empty output folder exists, using the same
        /// two checks the constructor logs as errors.
        /// </summary>
        public bool ProjectBuildRequired
        {
            get { return IsProjectDepsJsonFilesAbsent() || IsProjectOutputAbsent(); }
        }

        #region Client
        protected TClient ClientImplementation { get; }
        #endregion


        public RemoteTypedListBuilder GetRemoteTypedListBuilder()
        {
            // Passes a delegate rather than the current wrapper, so each call of it reads the
            // property and gets whatever wrapper exists at that moment, including one rebuilt
            // after a restart.
            return new RemoteTypedListBuilder(() => ExternalDesignerToolWrapper);
        }

        /// <summary>
        /// The default returns null, so the wrapper stays null until a caller sets a real factory;
        /// Dispose puts this default back.
        /// </summary>
        public Func<TServerWrapper> GetExternalDesignerToolWrapperFunc { get; set; } = () => default(TServerWrapper);

        /// <summary>
        /// Only logs and sets up state; no process is started here. CopyProjectOutput is read when
        /// the shadow-copy service is built, so the temporary folder is created now, while the tool
        /// path is passed as a delegate, so the abstract folder and file name properties are read,
        /// and may throw, only when the service asks for it.
        /// </summary>
        public ExternalDesignerToolLauncherBase(string designerId, TClient clientImplementation, ExternalToolLauncherContext context, Action<LogMessageType, string> logMessage)
            : base(context.BackgroundService, logMessage)
        {
            LogMessage(LogMessageType.Standart, $"{nameof(ExternalDesignerToolLauncher)}: designerId: '{designerId}'");
            LogMessage(LogMessageType.Standart, $"{nameof(ExternalDesignerToolLauncher)}: projectOutput: '{context.ProjectOutputPath}'");
            LogMessage(LogMessageType.Standart, $"{nameof(ExternalDesignerToolLauncher)}: projectDepsJsons: '{(context.ProjectDepsJsonPaths != null ? string.Join(", ", context.ProjectDepsJsonPaths) : null)}'");

            this.DesignerId = designerId;
            this.ClientImplementation = clientImplementation;
            this.context = context;
            // GetLogFileDirectory creates the per-designer log folder if it does not exist yet.
            this.logFileDirectory = GetLogFileDirectory(DesignerId.ToString());

            LogMessage(LogMessageType.Standart, $"{nameof(ExternalDesignerToolLauncher)}: logFileDirectory: '{logFileDirectory}'");

            if (IsProjectDepsJsonFilesAbsent())
                LogMessage(LogMessageType.Error, $"{nameof(ExternalDesignerToolLauncher)}: Files projectDepsJsons not found!");

            if (IsProjectOutputAbsent())
                LogMessage(LogMessageType.Error, $"{nameof(ExternalDesignerToolLauncher)}: Project output directory not found or empty!");


            // GetOriginalToolPath throws when the folder or the executable is missing, and with
            // this delegate that happens wherever the service calls it, not in the constructor.
            Func<string> getOriginalToolPath = () => GetOriginalToolPath();
            this.shadowCopyingAssembliesService = new ShadowCopyingAssembliesService(context, CopyProjectOutput,
                getOriginalToolPath, this.DesignerToolFolderName, logMessage);
        }

        /// <summary>
        /// Unlike the synchronous version, it does not check Process for null before connecting;
        /// force replaces the cached server even when one exists.
        /// </summary>
        async Task<TServer> GetExternalDesignerToolAsync(bool force = false)
        {
            if (disposing)
                return default(TServer);
            if (externalDesignerTool is null || force)
            {
                LogMessage(LogMessageType.Standart, $"{nameof(GetExternalDesignerToolCoreAsync)}: Start CommunicationManager.GetServerAsync");
                // The watcher is disposed as soon as the connect call returns, so its token only
                // covers this one attempt.
                using (var watcher = new ProcessWatcher(Process))
                    externalDesignerTool = await GetExternalDesignerToolCoreAsync(watcher.Token);
                LogMessage(LogMessageType.Standart, $"{nameof(GetExternalDesignerToolCoreAsync)}: Started CommunicationManager.GetServerAsync");
            }
            return externalDesignerTool;
        }
        private TServer GetExternalDesignerTool(bool force = false)
        {
            if (disposing)
                return default(TServer);
            // With no process running nothing is connected and null is returned without a log
            // line.
            if (Process == null)
                return default(TServer);
            if (externalDesignerTool is null || force)
            {
                LogMessage(LogMessageType.Standart, $"{nameof(GetExternalDesignerTool)}: Start CommunicationManager.GetServer");
                using (var watcher = new ProcessWatcher(Process))
                    externalDesignerTool = GetExternalDesignerToolCore(watcher.Token);
                LogMessage(LogMessageType.Standart, $"{nameof(GetExternalDesignerTool)}: Started CommunicationManager.GetServer");
            }
            return externalDesignerTool;
        }
        /// <summary>
        /// Connects the server first, so the wrapper factory runs only after an attempt to reach
        /// the current process; force makes it build a new wrapper from the delegate.
        /// </summary>
        private TServerWrapper GetExternalDesignerToolWrapper(bool force = false)
        {
            GetExternalDesignerTool();
            if (externalDesignerToolWrapper is null || force)
                externalDesignerToolWrapper = GetExternalDesignerToolWrapperFunc();
            return externalDesignerToolWrapper;
        }

        /// <summary>
        /// Order matters: the process must be running before the forced reconnect, and the wrapper
        /// is rebuilt only after the new server is cached.
        /// </summary>
        public async Task<bool> RunAsync(bool startHeartbeat = true)
        {
            if (disposing)
                return false;
            // Moves the rest of the method onto a thread-pool thread, so the copying and the waits
            // below do not run on the caller's thread.
            await TaskScheduler.Default;
            await RunCore(startHeartbeat);
            await GetExternalDesignerToolAsync(true);
            GetExternalDesignerToolWrapper(true);
            return true;
        }
        /// <summary>
        /// Synchronous twin of RunAsync used by OnBuildDone and the heartbeat; it waits for RunCore
        /// through WaitTask and then reconnects with force.
        /// </summary>
        private bool Run(bool startHeartbeat = true)
        {
            if (disposing)
                return false;
            WaitTask(RunCore(startHeartbeat));
            GetExternalDesignerTool(true);
            GetExternalDesignerToolWrapper(true);
            return true;
        }

        /// <summary>
        /// The tool stays stopped for the whole build; OnBuildDone starts it again.
        /// </summary>
        public void OnBuildBegin()
        {
            if (disposing)
                return;
            LogMessage(LogMessageType.Standart, $"OnBuildBegin");
            TerminateExternalTool();
        }
        /// <summary>
        /// Stops the old process before Run starts a new one from a fresh copy; Run's default also
        /// replaces the heartbeat timer with a new one.
        /// </summary>
        public void OnBuildDone()
        {
            if (disposing)
                return;
            LogMessage(LogMessageType.Standart, $"OnBuildDone");
            TerminateExternalTool();
            Run();
        }

        /// <summary>
        /// The heartbeat passes false here because its own timer is already running and is only
        /// paused during the restart.
        /// </summary>
        async Task RunCore(bool startHeartbeat = true)
        {
            LogMessage(LogMessageType.Standart, $"{nameof(ExternalDesignerToolLauncher)}: platform: '{Platform}'");

            // The copy must be ready before the process starts, because
            // TargetExternalDesignToolPath is the file that gets launched.
            await shadowCopyingAssembliesService.PrepareExternalDesignToolAsync();

            StartExternalProcess(Path.Combine(logFileDirectory, externalProcessLogFileName), shadowCopyingAssembliesService.TargetExternalDesignToolPath);
            if (startHeartbeat)
                StartHeartbeat();
        }

        /// <summary>
        /// For a tool path like C:\t\Tool.exe the file name is rebuilt as C:\t\Tool.exe and the
        /// working directory becomes C:\t; the arguments pass the copy folder as an extra probing
        /// path, the designer id after -p and the external log file after -l.
        /// </summary>
        void StartExternalProcess(string externalLogFile, string designerToolPath)
        {
            LogMessage(LogMessageType.Standart, $"designerToolPath='{designerToolPath}'");
            string fileName = Path.GetFileName(designerToolPath);
            string folder = Path.GetDirectoryName(designerToolPath);
            this.Process = new Process();
            Process.StartInfo.FileName = Path.Combine(folder, fileName);
            Process.StartInfo.WorkingDirectory = folder;
            Process.StartInfo.Arguments = $"--additionalprobingpath \"{CopyProjectOutput}\" -p {DesignerId} -l \"{externalLogFile}\"";
            // Must stay false: EnvironmentVariables on ProcessStartInfo only take effect when the
            // shell is not used to start the process.
            Process.StartInfo.UseShellExecute = false;
            
            LogMessage(LogMessageType.Standart, $"FileName={Process.StartInfo.FileName}");
            LogMessage(LogMessageType.Standart, $"WorkingDirectory={Process.StartInfo.WorkingDirectory}");
            LogMessage(LogMessageType.Standart, $"Arguments={Process.StartInfo.Arguments}");

            // A file or folder named DEBUG_COREHOST_TRACE next to the launched tool switches on
            // .NET host tracing into corehost_trace.log beside the external log, and also raises
            // the shared connection timeout.
            if (File.Exists(Path.Combine(folder, "DEBUG_COREHOST_TRACE")) || Directory.Exists(Path.Combine(folder, "DEBUG_COREHOST_TRACE")))
            {
                LogMessage(LogMessageType.Error, $"COREHOST_TRACE ENBALED!");
                OpenConnectionTimeout = 12000;
                Process.StartInfo.EnvironmentVariables["COREHOST_TRACE"] = "1";
                Process.StartInfo.EnvironmentVariables["COREHOST_TRACEFILE"] = Path.Combine(Path.GetDirectoryName(externalLogFile), "corehost_trace.log");
                Process.StartInfo.EnvironmentVariables["COREHOST_TRACE_VERBOSITY"] = "4";
            }

            // DOTNET_ADDITIONAL_DEPS is set only when the service reports a path and that file
            // exists; otherwise the process starts without it.
            if (!string.IsNullOrWhiteSpace(ProjectAdditionalDepsJsonPath) && File.Exists(ProjectAdditionalDepsJsonPath))
            {
                Process.StartInfo.EnvironmentVariables["DOTNET_ADDITIONAL_DEPS"] = ProjectAdditionalDepsJsonPath;
                LogMessage(LogMessageType.Standart, $"DOTNET_ADDITIONAL_DEPS={ProjectAdditionalDepsJsonPath}");
            }

            Process.Start();
        }

        /// <summary>
        /// Only writes to the log: process state, connection state, a ping through the wrapper,
        /// exceptions collected here and by the shadow-copy service, counters and a matching event
        /// log entry. The outer catch keeps any failure here from reaching the caller.
        /// </summary>
        public void CollectDiagnosticInfo()
        {
            try
            {
                LogMessage(LogMessageType.Standart, "\n---------- CollectDiagnosticInfo ------------");
                if (Process == null)
                    LogMessage(LogMessageType.Standart, $"{nameof(Process)} == null");
                else
                {
                    Process.Refresh();
                    LogMessage(LogMessageType.Standart, $"Process.HasExited: {Process.HasExited}");
                }

                if (externalDesignerTool == null)
                    LogMessage(LogMessageType.Standart, $"{nameof(externalDesignerTool)} == null");
                else
                {
                    if (externalDesignerToolWrapper == null)
                        LogMessage(LogMessageType.Standart, $"{nameof(externalDesignerToolWrapper)} == null");
                    var result = false;
                    try
                    {
                        // Any exception from the ping is unwrapped with RemoteExceptionHelper and
                        // logged, and the rest of the report still runs.
                        result = externalDesignerToolWrapper.PingAsync();
                        LogMessage(LogMessageType.Standart, $"{nameof(externalDesignerToolWrapper.PingAsync)} return: {result}");
                    }
                    catch (Exception ex)
                    {
                        var inner = RemoteExceptionHelper.UnwrapRemoteException(ex);
                        LogMessage(LogMessageType.Standart, $"{nameof(externalDesignerToolWrapper.PingAsync)} failed witn exception: {inner}");
                    }
                }

                if (Exceptions.Count > 0)
                    Exceptions.ForEach(e => LogMessage(LogMessageType.Standart, $"{nameof(ExternalDesignerToolLauncher)} Collected exception: {e}"));
                
                if (shadowCopyingAssembliesService == null)
                    LogMessage(LogMessageType.Standart, $"{nameof(shadowCopyingAssembliesService)} == null");
                else if (shadowCopyingAssembliesService.Exceptions.Count > 0)
                    shadowCopyingAssembliesService.Exceptions.ForEach(e => LogMessage(LogMessageType.Standart, $"{nameof(ShadowCopyingAssembliesService)} Collected exception: {e}"));

                LogMessage(LogMessageType.Standart, $"{nameof(pingFailCount)} == {pingFailCount}");
                LogMessage(LogMessageType.Standart, $"{nameof(ProjectBuildRequired)} == {ProjectBuildRequired}");
                LogMessage(LogMessageType.Standart, $"Event Error {GetLastErrorEventRecord()}");
                LogMessage(LogMessageType.Standart, "---------- CollectDiagnosticInfo ------------\n");
            }
            catch(Exception ex)
            {
                LogMessage(LogMessageType.Critical, $"CollectDiagnosticInfo failed {ex}");
            }
        }

        /// <summary>
        /// Reads the Windows Application event log and looks at its last ten entries, newest first,
        /// for an Error from the .NET Runtime source whose message contains the tool's file name.
        /// Returns null when the service or source path is missing, and an empty string when no
        /// entry matches or reading fails.
        /// </summary>
        string GetLastErrorEventRecord()
        {
            var sw = Stopwatch.StartNew();
            try
            {
                if (shadowCopyingAssembliesService == null)
                {
                    LogMessage(LogMessageType.Standart, "GetLastErrorEventRecord: shadowCopyingAssembliesService is NULL");
                    return null;
                }

                if (string.IsNullOrWhiteSpace(shadowCopyingAssembliesService.SourceExternalDesignToolPath))
                {
                    LogMessage(LogMessageType.Standart, "GetLastErrorEventRecord: shadowCopyingAssembliesService.SourceExternalDesignToolPath is NULL");
                    return null;
                }

                var toolApplication = Path.GetFileName(shadowCopyingAssembliesService.SourceExternalDesignToolPath);

                var errorEventLog = EventLog.GetEventLogs().Where(x => x.Log == "Application").FirstOrDefault();
                if (errorEventLog == null)
                    return string.Empty;
                for (int i = 0; i < 10; i++)
                {
                    var lastEventLog = errorEventLog.Entries[errorEventLog.Entries.Count - 1 - i];
                    if (lastEventLog.Source == ".NET Runtime" && lastEventLog.EntryType == EventLogEntryType.Error &&
                        lastEventLog.Message.Contains(toolApplication))
                    {
                        return $"{lastEventLog.TimeGenerated}: {lastEventLog.Message}";
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessage(LogMessageType.Standart, $"GetLastErrorEventRecord: ERROR={ex}");
            }
            finally
            {
                // Runs on every exit, including the early null returns, so the elapsed time is
                // always logged.
                LogMessage(LogMessageType.Standart, $"GetLastErrorEventRecord: Elapsed={sw.Elapsed}");
            }
            return string.Empty;
        }

        /// <summary>
        /// The file name is the tool name followed by the platform text, so a tool name of Tool
        /// with a platform printing as x64 gives Toolx64.exe inside OriginalToolFolder.
        /// </summary>
        public string GetOriginalToolPath()
        {
            string toolFolder = OriginalToolFolder;
            if (!Directory.Exists(toolFolder))
                throw new Exception(
                    $"Couldn't find {ComponentDesignerName} external tool folder by path: '{toolFolder}'. Try to re-install Fabrikam components.");

            string toolName = $"{ToolFileName}{Platform}.exe";

            string path = Path.Combine(toolFolder, toolName);

            if (!File.Exists(path))
                throw new Exception($"Couldn't find {ComponentDesignerName} external tool by path: '{path}'. Try to re-install Fabrikam components.");

            return path;
        }


        /// <summary>
        /// Any earlier timer is stopped and disposed first so that only one heartbeat is ever
        /// firing.
        /// </summary>
        void StartHeartbeat()
        {
            if (heartbeat != null)
            {
                heartbeat.Stop();
                heartbeat.Dispose();
            }
            // Fires every 5000 ms. While no server is connected the handler neither pings nor
            // restarts.
            heartbeat = new System.Timers.Timer(5000);
            heartbeat.Elapsed += async (sender, e) =>
            {
                var res = false;
                if (externalDesignerTool != null)
                {
                    try
                    {
                        res = await externalDesignerTool.PingAsync();
                    }
                    catch (Exception ex)
                    {
                        //just collect exception and try restart tool
                        Exceptions.Add(ex);
                    }
                    // A false result and a thrown exception are treated the same way: the ping
                    // counter goes up and the process is killed and started again.
                    if (!res)
                    {
                        // AutoReset keeps the timer firing, so it is disabled here to stop new
                        // ticks from starting another restart while this one runs.
                        heartbeat.Enabled = false;
                        pingFailCount++;
                        LogMessage(LogMessageType.Standart, $"Heartbeat: RESTART - {nameof(pingFailCount)}={pingFailCount}");
                        TerminateExternalTool();
                        try
                        {
                            // Passing false keeps this timer; Run also checks disposing, so no
                            // restart happens after Dispose has begun.
                            Run(false);
                        }
                        catch (Exception ex)
                        {
                            heartbeatRerunFailCount++;
                            LogMessage(LogMessageType.Standart, $"Heartbeat: RESTART failed count={heartbeatRerunFailCount}.");
                            LogMessage(LogMessageType.Critical, $"Heartbeat: RESTART failed with exception: {ex}.");
                        }
                        // Up to 19 failed restarts the timer is enabled again; from the 20th on it
                        // stays off and only the critical message is logged.
                        if (heartbeatRerunFailCount < 20)
                            heartbeat.Enabled = true;
                        else
                            LogMessage(LogMessageType.Critical, $"{ComponentDesignerName} heartbeat stopped with reason: many failed detected. Restart Visual Studio and {ComponentDesignerName}.");
                    }
                }
            };
            heartbeat.AutoReset = true;
            heartbeat.Enabled = true;
        }


        /// <summary>
        /// Disables the heartbeat first so it cannot restart the process while it is being killed.
        /// A kill that fails, for example because the process has just exited, is collected in
        /// Exceptions and does not stop the cleanup below.
        /// </summary>
        public void TerminateExternalTool()
        {
            if (heartbeat != null)
            {
                heartbeat.Enabled = false;
            }

            LogMessage(LogMessageType.Standart, $"ExternalDesignerToolLauncher.TerminateExternalTool()");
            if (Process != null)
            {
                try
                {
                    if (!Process.HasExited)
                    {
                        Process.Kill();
                        Thread.Sleep(20);
                    }
                }
                catch (Exception ex)
                {
                    Exceptions.Add(ex);
                }
                // Clearing the reference makes ExternalProcessReady false and stops the
                // synchronous connect until Run starts a new process. The handle is released now.
                Process.Dispose();
                Process = null;
            }
        }

        /// <summary>
        /// The flag is set before terminating so a heartbeat tick that is still running will not
        /// call Run. Clearing the cached objects and the factory means later property reads return
        /// null.
        /// </summary>
        public void Dispose()
        {
            disposing = true;
            LogMessage(LogMessageType.Standart, $"ExternalDesignerToolLauncher.Dispose()");
            TerminateExternalTool();

            externalDesignerTool = default(TServer);
            externalDesignerToolWrapper = default(TServerWrapper);
            GetExternalDesignerToolWrapperFunc = () => default(TServerWrapper);

            // The null check makes a second Dispose skip both the service disposal and the temp
            // folder cleanup.
            if (shadowCopyingAssembliesService != null)
            {
                shadowCopyingAssembliesService.Dispose();
                shadowCopyingAssembliesService = null;
                CleanupTempFolder();
            }
        }

        #region Service
        /// <summary>
        /// An empty list also counts as absent, because All is true for an empty sequence; one
        /// existing, non-blank path is enough to count as present.
        /// </summary>
        bool IsProjectDepsJsonFilesAbsent()
        {
            return context.ProjectDepsJsonPaths is null ||
                context.ProjectDepsJsonPaths.All(x => string.IsNullOrWhiteSpace(x)) ||
                context.ProjectDepsJsonPaths.All(x => !File.Exists(x));
        }

        /// <summary>
        /// A folder that exists but has no files or subfolders counts as absent.
        /// </summary>
        bool IsProjectOutputAbsent()
        {
            return string.IsNullOrWhiteSpace(context.ProjectOutputPath) ||
                    !Directory.Exists(context.ProjectOutputPath) ||
                    !Directory.EnumerateFileSystemEntries(context.ProjectOutputPath).Any();
        }
        /// <summary>
        /// Builds TEMP, then TempToolFolderName, then the host process id, then the hex hash of the
        /// output path, with the text nan used when the path is null. The same path gives the same
        /// folder within one host process, while separate host processes never share one because of
        /// the process id level.
        /// </summary>
        string GetExternalToolTempFolder()
        {
            string pid = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
            string root = Path.Combine(Path.GetTempPath() , TempToolFolderName, pid, (context.ProjectOutputPath ?? "nan").GetHashCode().ToString("x"));
            if (!Directory.Exists(root))
                Directory.CreateDirectory(root);
            return root;
        }
        /// <summary>
        /// Runs through the folders of other host processes under the temp root. A folder is kept
        /// if its name is the current process id, or if a process with that id is found and has
        /// exited or is named devenv. It is deleted if the name is not a number, no such process
        /// exists, or a process by another name is running. Errors for one folder are ignored and
        /// the loop continues.
        /// </summary>
        void CleanupTempFolder()
        {
            string currentPID = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
            string root = Path.Combine(Path.GetTempPath(), TempToolFolderName);
            DirectoryInfo di = new DirectoryInfo(root);
            foreach (DirectoryInfo dir in di.GetDirectories())
            {
                try
                {
                    if (dir.Name == currentPID)
                        continue;
                    int pid = -1;
                    System.Diagnostics.Process process = null;
                    try
                    {
                        if (int.TryParse(dir.Name, out pid))
                            process = System.Diagnostics.Process.GetProcessById(pid);
                    }
                    catch (System.ArgumentException)
                    {
                        //just skip - if proccess not runing
                    }
                    if (process != null)
                    {
                        //Skipping if proccess: exited or VisualStudio
                        if (process.HasExited || string.Equals(process.ProcessName, "devenv", System.StringComparison.InvariantCultureIgnoreCase))
                            continue;
                    }

                    CleanupFolder(dir.FullName);
                }
                catch { }
            }
        }
        /// <summary>
        /// Deletes on a new thread so Dispose does not wait for the retries, and any failure is
        /// swallowed.
        /// </summary>
        void CleanupFolder(string dir)
        {
            System.Threading.Thread thread = new System.Threading.Thread(delegate ()
            {
                try
                {
                    DirectoryHelper.DeleteWithRetry(dir);
                }
                catch { }
            });
            thread.Start();
        }

        /// <summary>
        /// Deletes per-designer log folders created more than two days ago; a folder that cannot be
        /// deleted is skipped, and a missing root does nothing.
        /// </summary>
        public static void CleanupLogFolder()
        {
            var days = -2;
            try
            {
                string root = ExternalDesignerToolHelper.GetLogRootDirectory();
                if (!Directory.Exists(root))
                    return;
                foreach (var directory in Directory.GetDirectories(root))
                {
                    try
                    {
                        var dirInfo = new DirectoryInfo(directory);
                        if (dirInfo.CreationTime < DateTime.Now.AddDays(days))
                        {
                            DirectoryHelper.Delete(directory);
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }
        /// <summary>
        /// Gives the designer-side log file inside the same per-designer folder the external tool
        /// logs into, creating that folder if needed.
        /// </summary>
        public static string VSDesignerLogFile(string guid)
        {
            return Path.Combine(GetLogFileDirectory(guid), designerProcessLogFileName);
        }
        static string GetLogFileDirectory(string guid)
        {
            var logRoot = Path.Combine(ExternalDesignerToolHelper.GetLogRootDirectory(), guid);
            if (!Directory.Exists(logRoot))
                Directory.CreateDirectory(logRoot);
            return logRoot;
        }
        #endregion
    }
}
