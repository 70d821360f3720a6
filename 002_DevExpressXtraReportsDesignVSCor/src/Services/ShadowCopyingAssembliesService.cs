/*
 * Copies a project's build output into a shared target folder and prepares an external designer
 * executable to run from a subfolder of it. PrepareExternalDesignToolAsync drives the work: it
 * copies files by extension, gathers probing paths, patches the copied deps.json, lays library
 * files out in a name/version tree, picks a designer folder, moves a few designer libraries aside
 * and rewrites the designer's runtimeconfig.json. Two lock files in the target folder coordinate
 * instances: a folder lock kept for the service's lifetime and a copying-stage lock held only
 * while copying. An instance that cannot take the folder lock waits for the copy to finish, reuses
 * the designer folder, and retries the folder lock on a timer until Terminate or Dispose releases
 * everything. Most helpers log failures and add them to Exceptions instead of throwing, so one bad
 * file does not stop preparation.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Xml;
using DevExpress.XtraReports.Design.Communication;
using DevExpress.XtraReports.Design.VSCore.DataContracts.DepsJsonModels;
using DevExpress.XtraReports.Design.VSCore.Helpers;
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Timers;
using Timer = System.Timers.Timer;

namespace DevExpress.XtraReports.Design.VSCore.Services {
    /// <summary>
    /// The folder lock taken by PrepareExternalDesignToolAsync, directly or through the retry
    /// timer, stays held until Terminate or Dispose closes it.
    /// </summary>
    public class ShadowCopyingAssembliesService : BaseDesignerService, IDisposable {
        /// <summary>
        /// Holds only file names, because every lookup combines them with TargetDirectory after the
        /// copy; the first name that exists there wins, in the order the context listed them.
        /// </summary>
        private List<string> projectDepsJsonFileNames;
        private const string windowsDesktopTarget = @"Microsoft.WindowsDesktop.App";
        private const string aspnetCoreTarget = @"Microsoft.AspNetCore.App";
        /// <summary>
        /// Unanchored, so any tfm containing net5 to net8 matches: "net6.0" and "net8.0-windows"
        /// do, while "netcoreapp3.1" and "netstandard2.0" do not.
        /// </summary>
        private static readonly Regex RegexTargetFrameworkMoniker = new Regex("net[5678]");
        /// <summary>
        /// Captures major.minor from a runtime target name, for example ".NETCoreApp,Version=v6.0"
        /// gives "6.0"; majors outside 5 to 8 do not match.
        /// </summary>
        private static readonly Regex RegexRuntimeTarget = new Regex(@"\.NETCoreApp,Version=v(?<version>[5678]\.[0-9]+)", RegexOptions.IgnoreCase);
        /// <summary>
        /// Static, so TryLockFile calls from every instance in the process, including timer
        /// threads, run one at a time.
        /// </summary>
        private static object lockObject = new object();
        /// <summary>
        /// Called on every read of SourceExternalDesignToolPath, so the path is not fixed at
        /// construction.
        /// </summary>
        private readonly Func<string> getOriginalExternalToolPath;
        private readonly ExternalToolLauncherContext context;
        /// <summary>
        /// Created only when this instance had to wait for the folder lock; Terminate disables it
        /// and drops the reference.
        /// </summary>
        private Timer lockFileContinuouslyTimer;
        /// <summary>
        /// Set by Terminate and read by the timer handler, which then stops itself and releases any
        /// lock it has just taken.
        /// </summary>
        private bool disposing;

        protected string DesignToolFolderName { get; }

        public string SourceExternalDesignToolPath => getOriginalExternalToolPath();
        /// <summary>
        /// Stays null until PrepareExternalDesignToolAsync picks a designer folder, on either the
        /// copying path or the waiting path.
        /// </summary>
        public string TargetExternalDesignToolPath { get; private set; }
        public string SourceDirectory { get; }
        public string TargetDirectory { get; }

        /// <summary>
        /// Used only as a fallback when neither the runtimeconfig files nor a nuget.config yield
        /// any probing path.
        /// </summary>
        List<string> AdditionalProbingPaths => context.AdditionalProbingPaths;

        /// <summary>
        /// Opened with FileShare.None, so while one instance holds it, other instances' attempts
        /// fail with IOException; the file itself is never deleted.
        /// </summary>
        private string LockTargetDirectoryFileName => Path.Combine(TargetDirectory, "_lockFolderFile.dx");
        /// <summary>
        /// Held for the duration of the copy, so a waiting instance can tell copying is done once
        /// this lock can be opened.
        /// </summary>
        private string LockTargetDirectoryCopyingStageFileName => Path.Combine(TargetDirectory, "_lockFolderFile.dx.copyLocalInProgress");
        /// <summary>
        /// Maps a lock file path to the open stream that holds it; closing the stream releases the
        /// lock.
        /// </summary>
        private ConcurrentDictionary<string, Stream> lockFiles = new ConcurrentDictionary<string, Stream>();

        public ShadowCopyingAssembliesService(ExternalToolLauncherContext context, string targetDirectory,
            Func<string> getOriginalExternalDesignToolPath, string designerToolFolderName,
            Action<LogMessageType, string> logMessage)
            : base(context.BackgroundService, logMessage) {
            LogInfoShort($"sourceDirectory: '{context.ProjectOutputPath}'");
            LogInfoShort($"targetDirectory: '{targetDirectory}'");
            LogInfoShort($"projectDepsJsonPaths: '{(context.ProjectDepsJsonPaths != null ? string.Join(", ", context.ProjectDepsJsonPaths) : null)}'");

            this.getOriginalExternalToolPath = getOriginalExternalDesignToolPath;
            this.context = context;
            this.DesignToolFolderName = designerToolFolderName;
            // Appends a trailing backslash so both directories end the same way, for example
            // "C:\out" becomes "C:\out\"; an empty string makes Last() throw here.
            this.SourceDirectory = context.ProjectOutputPath.Last() != '\\' ? context.ProjectOutputPath + "\\" : context.ProjectOutputPath;
            this.TargetDirectory = targetDirectory.Last() != '\\' ? targetDirectory + "\\" : targetDirectory;
            this.projectDepsJsonFileNames = context.ProjectDepsJsonPaths.Select(x => System.IO.Path.GetFileName(x)).ToList();
        }

        /// <summary>
        /// Reads the deps.json from TargetDirectory and, for each Reference or Project library,
        /// passes every asset listed under RuntimeTargets, Runtimes and Native to ProvideTarget.
        /// That rebuilds a name/version/path tree inside TargetDirectory. Passing an assembly file
        /// name limits the work to the targets whose runtime assembly has that name.
        /// </summary>
        void MimicryNugetFolderStructure(string assemblyFileName = null) {
            Stopwatch sw = Stopwatch.StartNew();
            try {
                string projectDepsJsonFilePath = GetDepsJsonFilePath();
                if(string.IsNullOrWhiteSpace(projectDepsJsonFilePath))
                    return;
                IDepsJsonProvider pr = ProjectDepsJsonHelper.GetProvider(projectDepsJsonFilePath);
                if(pr == null)
                    return;
                List<Target> targets = pr.GetRuntimeTargets()
                    .Where(x => x.Library.Type == LibraryTypes.Reference ||
                        x.Library.Type == LibraryTypes.Project).ToList();
                if(!string.IsNullOrWhiteSpace(assemblyFileName)) {
                    // Case-insensitive, so "Foo.dll" matches "foo.DLL".
                    targets = targets.Where(x => string.Equals(x.Runtime.AssemblyFileName,
                        assemblyFileName, StringComparison.InvariantCultureIgnoreCase)).ToList();
                }
                foreach(Target target in targets) {
                    // Only a Runtimepack library would keep an existing file in the tree; the
                    // Reference and Project types kept by the filter above all overwrite.
                    bool overwriteLibFiles = target.Library.Type != LibraryTypes.Runtimepack;
                    foreach (TargetRuntime runtimeTarget in target.RuntimeTargets) {
                        ProvideTarget(target.Library, runtimeTarget, overwriteLibFiles);
                    }
                    foreach(TargetRuntime item in target.Runtimes) {
                        ProvideTarget(target.Library, item, overwriteLibFiles);
                    }
                    foreach(TargetRuntime item in target.Native) {
                        ProvideTarget(target.Library, item, overwriteLibFiles);
                    }
                }
            }
            catch (Exception ex) {
                // Recorded and logged rather than thrown, so PrepareExternalDesignToolAsync goes
                // on to copy the remaining files.
                Exceptions.Add(ex);
                LogError($"ERROR: {ex}");
            }
            LogInfo($"Elapsed: {sw.Elapsed}");
        }
        /// <summary>
        /// Create nuget target if need
        /// </summary>
        void ProvideTarget(Library library, TargetRuntime target, bool overwrite = true) {
            // The source is looked up first as a flat file in SourceDirectory and then at the
            // asset's relative path. The destination is TargetDirectory\name\version\assetPath;
            // for example library "Foo" version "1.2.0" with asset "lib/net6.0/Foo.dll" becomes
            // TargetDirectory\Foo\1.2.0\lib/net6.0/Foo.dll. Nothing is written when the source is
            // missing or the library name or version is blank.
            try {
                if (string.IsNullOrEmpty(target.AssemblyFileName))
                    return;
                string sourcePath = Path.Combine(SourceDirectory, target.AssemblyFileName);
                if (!File.Exists(sourcePath)) {
                    sourcePath = Path.Combine(SourceDirectory, target.FullPath);
                }
                string targetLibPath = Path.Combine(TargetDirectory, library.Name, library.Version, target.FullPath);
                string targetLibFolder = Path.GetDirectoryName(targetLibPath);
                if (File.Exists(sourcePath) && !string.IsNullOrWhiteSpace(library.Name) && !string.IsNullOrWhiteSpace(library.Version)) {
                    if (!Directory.Exists(targetLibFolder)) {
                        Directory.CreateDirectory(targetLibFolder);
                    }
                    if (overwrite || !File.Exists(targetLibPath)) {
                        string targetAssemblyPath = Path.Combine(TargetDirectory, target.FullPath);
                        // Prefers a hard link to the copy already at TargetDirectory\assetPath and
                        // copies from the source when that file is absent or linking fails.
                        // CreateHardLink fails when the destination exists, so an overwrite of an
                        // existing file always falls through to the copy.
                        if (!File.Exists(targetAssemblyPath) || !LinkNearFile(targetAssemblyPath, targetLibPath)) {
                            try {
                                File.Copy(sourcePath, targetLibPath, true);
                            }
                            catch (IOException e) {
                                LogWarn($"File.Copy({sourcePath}, {targetLibPath}, true) rise error: {e}");
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                Exceptions.Add(ex);
                LogError($"ERROR: {ex}");
            }
        }

        [System.Runtime.InteropServices.DllImport("Kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        static extern bool CreateHardLink(
           string lpFileName,
           string lpExistingFileName,
           IntPtr lpSecurityAttributes
        );
        /// <summary>
        /// CreateHardLink takes the new link first and the existing file second, which is why the
        /// arguments are swapped here. It returns false on failure, and where Kernel32 is missing
        /// (Mono off Windows), so that the caller copies the file instead.
        /// </summary>
        bool LinkNearFile(string src, string dst) {
            try {
                return CreateHardLink(dst, src, System.IntPtr.Zero);
            }
            catch(Exception ex) when(ex is DllNotFoundException || ex is EntryPointNotFoundException) {
                return false;
            }
        }

        /// <summary>
        /// Looks in TargetDirectory, not SourceDirectory, so it finds nothing until the .json files
        /// have been copied. It returns the full path of the first listed deps.json that exists, or
        /// null when none is found or the lookup throws.
        /// </summary>
        public string GetDepsJsonFilePath() {
            try {
                string depsJsonFile = projectDepsJsonFileNames.FirstOrDefault(x => File.Exists(Path.Combine(TargetDirectory, x)));
                if (string.IsNullOrWhiteSpace(depsJsonFile)) {
                    LogWarn($"*.deps.json files not found in '{TargetDirectory}'");
                    return null;
                }
                return System.IO.Path.Combine(TargetDirectory, depsJsonFile);
            }
            catch (Exception ex) {
                LogError("ERROR: " + ex);
            }
            return null;
        }

        /// <summary>
        /// Uses the same lookup and strips the suffix, so "MyApp.deps.json" gives "MyApp";
        /// GetOutputRuntimeConfig uses this to pick the matching runtimeconfig.json.
        /// </summary>
        private string GetOutputName() {
            try {
                string depsJsonFile = projectDepsJsonFileNames.FirstOrDefault(x => File.Exists(Path.Combine(TargetDirectory, x)));
                if(string.IsNullOrWhiteSpace(depsJsonFile)) {
                    LogWarn($"*.deps.json files not found in '{TargetDirectory}'");
                    return null;
                }
                return depsJsonFile.Substring(0, depsJsonFile.Length - ".deps.json".Length);
            }
            catch(Exception ex) {
                LogError("ERROR: " + ex);
            }
            return null;
        }

        public async System.Threading.Tasks.Task PrepareExternalDesignToolAsync() {
            Stopwatch sw = Stopwatch.StartNew();
            LogInfoShort($"originalExternalDesignToolPath: '{SourceExternalDesignToolPath}'");
            try {
                // Whichever instance first opens the folder lock does the copying; any other
                // instance takes the waiting branch and copies nothing.
                if(!TryLockFile(LockTargetDirectoryFileName)) {
                    LogInfo("Folder is locked - wait while other designer instanse finished with coping");
                    try {
                        Stopwatch swWaiting = Stopwatch.StartNew();
                        // Polls every 20 ms for up to 7.5 seconds. Success means the copying
                        // instance has released its stage lock, and this instance now holds it. On
                        // timeout the code goes on anyway with whatever is on disk.
                        while(swWaiting.ElapsedMilliseconds < 7500
                            && !TryLockFile(LockTargetDirectoryCopyingStageFileName)) {
                            await System.Threading.Tasks.Task.Delay(20);
                        }
                        // GetTargetDesignTool returns the first designer folder that already holds
                        // the executable, so the waiting instance runs the copy the other instance
                        // prepared.
                        TargetExternalDesignToolPath = GetTargetDesignTool(TargetDirectory, SourceExternalDesignToolPath);
                    }
                    finally {
                        // Releases the stage lock taken by the polling loop; UnlockFile does
                        // nothing when the lock was never obtained.
                        UnlockFile(LockTargetDirectoryCopyingStageFileName);
                    }
                    // The other instance still holds the folder lock, so a timer retries it and
                    // this instance takes it over once the other releases it.
                    TryLockFileContinuously(LockTargetDirectoryFileName);
                    return;
                }
                // The result is ignored; the stage lock is released in the finally block whether
                // preparation succeeds or throws.
                TryLockFile(LockTargetDirectoryCopyingStageFileName);

                LogInfoShort("Copying project's output files (*.dll)");
                // The .json group is copied first because GetDepsJsonFilePath below reads the
                // deps.json from TargetDirectory; a failure here fails the whole call, unlike the
                // .dll and .exe groups, which are only logged.
                DirectoryHelper.Copy(SourceDirectory, TargetDirectory, true, new List<string> { "\\.json$" });
                try {
                    DirectoryHelper.Copy(SourceDirectory, TargetDirectory, true, new List<string> { "\\.dll$" });
                }
                catch(Exception ex) {
                    LogError("( DirectoryHelper.Copy(.dll) ) ERROR: " + ex);
                }
                // Read after the copy because it looks for runtimeconfig files in TargetDirectory.
                List<string> userAdditionalProbingPaths = GetAdditionalProbingPaths(SourceDirectory, TargetDirectory);
                string depsJsonFilePath = this.GetDepsJsonFilePath();
                // When the deps.json yields no runtime target name, the project's target framework
                // name is used instead.
                string runtimeTargetName = DepsJsonProviderBase.GetRuntimeTargetName(depsJsonFilePath);
                if (string.IsNullOrWhiteSpace(runtimeTargetName)) {
                    LogInfo("DepsJsonProviderBase.GetRuntimeTargetName return NULL. Trying to get 'RuntimeTargetName' from GetTargetFramework(Project)");
                    runtimeTargetName = context.GetTargetFramework()?.FullName;
                }
                LogInfo($"runtimeTargetName='{runtimeTargetName}'");
                // Must run before MimicryNugetFolderStructure, which reads the saved deps.json and
                // so also lays out the runtime assets the patch added.
                PatchDepsJsonFile(userAdditionalProbingPaths, runtimeTargetName);
                MimicryNugetFolderStructure();

                try {
                    DirectoryHelper.Copy(SourceDirectory, TargetDirectory, true, new List<string> { "\\.exe$" });
                }
                catch(Exception ex) {
                    LogError("( DirectoryHelper.Copy(.exe) ) ERROR: " + ex);
                }

                DirectoryHelper.Copy(SourceDirectory, TargetDirectory, true, new List<string> { "\\.xml$" });
                DirectoryHelper.Copy(SourceDirectory, TargetDirectory, true, new List<string> { "\\.md$" });
                // A null result means the inputs were blank or all 51 candidate folders exist
                // without the executable.
                TargetExternalDesignToolPath = GetTargetDesignTool(TargetDirectory, SourceExternalDesignToolPath);
                if(TargetExternalDesignToolPath == null)
                    throw new InvalidOperationException($"{nameof(TargetExternalDesignToolPath)} is NULL");
                // A newly created designer folder is empty, so the whole source designer directory
                // is copied into it.
                if(!File.Exists(TargetExternalDesignToolPath)) {
                    DirectoryHelper.Copy(Path.GetDirectoryName(SourceExternalDesignToolPath),
                        Path.GetDirectoryName(TargetExternalDesignToolPath), true, null, null);
                }
                // When any designer library was moved, the dxDesignLibs folder becomes a probing
                // path so the designer can still load it from there.
                string designerSharedDir = AvoidExternalDesignerLibraryIncompatible(TargetExternalDesignToolPath);
                if(!string.IsNullOrWhiteSpace(designerSharedDir))
                    userAdditionalProbingPaths.Add(designerSharedDir);

                Runtimeconfig curPrRuntimeCfg = GetOutputRuntimeConfig(TargetDirectory);
                PatchToolRuntimeconfig(TargetExternalDesignToolPath, curPrRuntimeCfg, userAdditionalProbingPaths, runtimeTargetName);
                // hostpolicy.dll is copied next to the designer only when the project's tfm is
                // net5 to net8 and the file came along with the project output.
                if(IsRuntimeConfigPatchNeeded(curPrRuntimeCfg) && File.Exists(Path.Combine(TargetDirectory, "hostpolicy.dll"))) {
                    File.Copy(Path.Combine(TargetDirectory, "hostpolicy.dll"),
                        Path.Combine(Path.GetDirectoryName(TargetExternalDesignToolPath), "hostpolicy.dll"), true);
                }
            }
            catch (Exception ex) {
                // Releases the folder lock so another instance can take over the copy; the stage
                // lock is released in finally and the exception is rethrown.
                UnlockFile(LockTargetDirectoryFileName);
                Exceptions.Add(ex);
                LogError($"ERROR: {ex}");
                throw;
            }
            finally {
                UnlockFile(LockTargetDirectoryCopyingStageFileName);
                LogInfo($"Elapsed: {sw.Elapsed}");
            }
        }

        /// <summary>
        /// If User Reference in reports and system dll and this same dll and used in Designer - we get a dll incompatible load exception.
        /// For avoid this we move designer reference in designLibs folder in Designer folder.
        /// </summary>
        private string AvoidExternalDesignerLibraryIncompatible(string targetExternalDesignToolFullPath) {
            // For each listed library, finds its entry in the designer's own deps.json by a
            // pattern such as "Newtonsoft.Json/13.0.1". It copies the designer's copy to
            // dxDesignLibs\name\version\runtimePath and deletes the original, so only a probing
            // lookup can find it. It returns dxDesignLibs when at least one library was handled,
            // and null otherwise or on error.
            Stopwatch sw = Stopwatch.StartNew();
            try {
                string toolFileName = Path.GetFileNameWithoutExtension(targetExternalDesignToolFullPath);
                string designToolDirectory = Path.GetDirectoryName(targetExternalDesignToolFullPath);

                // The presence of this file in the designer folder switches the whole step off.
                if(File.Exists(Path.Combine(designToolDirectory, "DEBUG_disableToolLibFix")))
                    return null;

                string designToolLibsDirectory = Path.Combine(designToolDirectory, "dxDesignLibs");
                // Each pair is a file name in the designer folder and a pattern matched
                // case-insensitively against a target's FullName.
                List<Tuple<string, string>> dlls = new List<Tuple<string, string>>() {
                    new Tuple<string, string>("Newtonsoft.Json.dll", @"Newtonsoft.Json/\d+"),
                    new Tuple<string, string>("log4net.dll", @"log4net/\d+"),
                    new Tuple<string, string>("System.ServiceModel.Primitives.dll", @"System.ServiceModel.Primitives/\d+"),
                    new Tuple<string, string>("System.Private.ServiceModel.dll", @"System.Private.ServiceModel/\d+")
                };
                string designToolDepsJsonFile = Path.Combine(designToolDirectory, toolFileName + ".deps.json");
                if(string.IsNullOrWhiteSpace(designToolDepsJsonFile) || !File.Exists(designToolDepsJsonFile))
                    return null;
                IDepsJsonProvider pr = ProjectDepsJsonHelper.GetProvider(designToolDepsJsonFile);
                if(pr == null)
                    return null;
                List<Target> runtimeTargets = pr.GetRuntimeTargets();
                bool success = false;
                foreach(Tuple<string,string> dll in dlls) {
                    try { 
                        Target target = runtimeTargets != null
                            ? runtimeTargets.FirstOrDefault(x => Regex.IsMatch(x.FullName, dll.Item2, RegexOptions.IgnoreCase))
                            : null;
                        if(target != null && target.Library != null && target.Runtime != null) {
                            string designToolLibPath = Path.Combine(designToolDirectory, dll.Item1);
                            string designToolLibsPath = Path.Combine(designToolLibsDirectory, target.Library.Name, target.Library.Version, target.Runtime.FullPath);
                            // The copy runs only once. On a later run the original is already
                            // deleted and the copy exists, so nothing is copied and success is
                            // still set.
                            if(!File.Exists(designToolLibsPath)) {
                                string designToolLibsFolder = Path.GetDirectoryName(designToolLibsPath);
                                if(!Directory.Exists(designToolLibsFolder)) {
                                    Directory.CreateDirectory(designToolLibsFolder);
                                }
                                // When neither the moved copy nor the original exists, this
                                // throws; the catch logs it and moves on to the next library.
                                File.Copy(designToolLibPath, designToolLibsPath, true);
                            }
                            if(File.Exists(designToolLibPath)) {
                                File.Delete(designToolLibPath);
                            }
                            success = true;
                        }
                    }
                    catch (Exception ex) {
                        LogError($"Processing {dll.Item1} - ERROR: {ex}");
                        continue;
                    }
                }
                return success ? designToolLibsDirectory : null;
            }
            catch (Exception ex) {
                LogError($"ERROR: {ex}");
            }
            finally {
                LogInfo($"Elapsed: {sw.Elapsed}");
            }
            return null;
        }

        /// <summary>
        /// Loads the deps.json in TargetDirectory, adds runtime assets for libraries that lack
        /// them, sets every runtime pack library's path to ".", adjusts known packages for
        /// netstandard targets, then saves. Errors are logged but, unlike
        /// MimicryNugetFolderStructure, not added to Exceptions.
        /// </summary>
        private void PatchDepsJsonFile(List<string> userAdditionalProbingPaths, string targetName) {
            Stopwatch sw = Stopwatch.StartNew();
            try {
                string depsJsonFilePath = this.GetDepsJsonFilePath();
                if(string.IsNullOrWhiteSpace(depsJsonFilePath))
                    return;
                IDepsJsonProvider pr = ProjectDepsJsonHelper.GetProvider(depsJsonFilePath);
                if(pr == null)
                    return;
                List<Target> targetsWithFiles = pr.GetTargetsWithMissedRuntimes();
                foreach(Target libWithoutTarget in targetsWithFiles) {
                    // New assets are built against the probing paths, so a library with no runtime
                    // entry can be resolved from a package folder.
                    List<TargetRuntime> runtimeTargets = pr.CreateRuntimeTargets(libWithoutTarget, userAdditionalProbingPaths);
                    libWithoutTarget.AddTargetRuntimes(runtimeTargets);
                }
                List<Target> runtimepackTargets = pr.GetRuntimeTargets().Where(x => x.Library.Type == LibraryTypes.Runtimepack).ToList();
                foreach(Target runtimepackTarget in runtimepackTargets) {
                    runtimepackTarget.Library.Path = ".";
                }
                // Case-insensitive check on the runtime target name, for example
                // ".NETStandard,Version=v2.0" qualifies.
                if(!string.IsNullOrWhiteSpace(targetName) && targetName.ToLower().Contains("netstandard")) {
                    AvoidNetstandardForKnownPackages(pr, userAdditionalProbingPaths);
                }
                pr.SaveDepsJson();
            }
            catch (Exception ex) {
                LogError($"ERROR: {ex}");
            }
            finally {
                LogInfo($"Elapsed: {sw.Elapsed}");
            }
        }

        /// <summary>
        /// For each listed package, takes the first runtime target whose name starts with it and
        /// asks the provider for candidate assets. It keeps those whose path contains the target's
        /// current runtime path, compared case-insensitively. Kept assets are marked "runtime",
        /// given the existing assembly and file versions, and added to the target.
        /// </summary>
        internal void AvoidNetstandardForKnownPackages(IDepsJsonProvider pr, List<string> userAdditionalProbingPaths) {
            try {
                // We can avoid this for all packages (but must be shure - not corrupt logic). Now we known packages - databaseDrivers - we will ignore.
                List<string> avoidNetstandardConditionPackages = new List<string>() { "System.Data.SqlClient" };  
                foreach(string packageName in avoidNetstandardConditionPackages) {
                    Target target = pr.GetRuntimeTargets().Where(x => x.FullName.StartsWith(packageName)).FirstOrDefault();
                    List<TargetRuntime> assets = new List<TargetRuntime>();
                    if(target != null) {
                        foreach(TargetRuntime runtimeTarget in pr.CreateRuntimeTargets(target, userAdditionalProbingPaths)) {
                            if(runtimeTarget.FullPath.ToLower().Contains(target.Runtime.FullPath.ToLower())) {
                                runtimeTarget.AssetType = "runtime";
                                runtimeTarget.AssemblyVersion = target.Runtime.AssemblyVersion;
                                runtimeTarget.FileVersion = target.Runtime.FileVersion;
                                assets.Add(runtimeTarget);
                            }
                        }
                        target.AddTargetRuntimes(assets);
                    }
                }
            }
            catch (Exception ex) {
                LogError($"ERROR: {ex}");
            }
        }

        /// <summary>
        /// Edits the designer's runtimeconfig.json next to its executable, for example
        /// Designer\Tool.exe uses Designer\Tool.runtimeconfig.json. A project tfm of net5 to net8
        /// is copied over with its frameworks. A missing project config makes the tfm come from the
        /// runtime target name or installed runtimes. Any other project tfm leaves the frameworks
        /// alone. Probing paths are merged in every case.
        /// </summary>
        private void PatchToolRuntimeconfig(string targetExternalDesignToolPath,
            Runtimeconfig projectRuntimeConfig, List<string> userAdditionalProbingPaths, string runtimeTargetName) {
            string toolRuntimeconfigJsonFilePath = Path.Combine(Path.GetDirectoryName(targetExternalDesignToolPath),
                $"{Path.GetFileNameWithoutExtension(targetExternalDesignToolPath)}.runtimeconfig.json");
            RuntimeconfigJsonProviderBase<Runtimeconfig> pr = RuntimeconfigJsonHelper.GetProvider(toolRuntimeconfigJsonFilePath);
            foreach(string userProbingPath in userAdditionalProbingPaths)
                LogInfo($"userAdditionalProbingPath: '{userProbingPath}'");
            if(userAdditionalProbingPaths.Count == 0)
                LogWarn("userAdditionalProbingPaths is EMPTY");
            var toolRuntimeconfig = pr.GetRuntimeconfig();
            // Without a readable designer config nothing is saved, so neither frameworks nor
            // probing paths change.
            if(toolRuntimeconfig == null) {
                LogWarn("Desiger tool Runtimeconfig(.runtimeconfig.json) is NULL");
                return;
            }
            if(IsRuntimeConfigPatchNeeded(projectRuntimeConfig)) {
                toolRuntimeconfig.runtimeOptions.tfm = projectRuntimeConfig.runtimeOptions.tfm;
                UpdateFrameworks(toolRuntimeconfig.runtimeOptions.frameworks, projectRuntimeConfig.runtimeOptions);
            }
            else if (projectRuntimeConfig == null) {
                PatchRuntimeConfig(toolRuntimeconfig, runtimeTargetName);
            }
            if(toolRuntimeconfig.runtimeOptions == null) {
                toolRuntimeconfig.runtimeOptions = new RuntimeOptions();
            }
            if(toolRuntimeconfig.runtimeOptions.additionalProbingPaths == null) {
                toolRuntimeconfig.runtimeOptions.additionalProbingPaths = userAdditionalProbingPaths;
            }
            else {
                // Appends the new paths and removes exact duplicates, so running preparation again
                // does not grow the list.
                toolRuntimeconfig.runtimeOptions.additionalProbingPaths.AddRange(userAdditionalProbingPaths);
                toolRuntimeconfig.runtimeOptions.additionalProbingPaths =
                    toolRuntimeconfig.runtimeOptions.additionalProbingPaths.Distinct().ToList();
            }
            pr.SaveRuntimeconfig();
        }

        /// <summary>
        /// Takes the version from the single framework first, then from the first item of the
        /// frameworks list, and then from the first included framework. When none of these is
        /// present the designer's frameworks stay as they are.
        /// </summary>
        private static void UpdateFrameworks(List<Framework> toolFrameworks, RuntimeOptions projectOptions) {
            if(projectOptions.framework != null) {
                UpdateFrameworks(toolFrameworks, projectOptions.framework.version, new[] { projectOptions.framework });
            }
            else if(projectOptions.frameworks.Count > 0) {
                UpdateFrameworks(toolFrameworks, projectOptions.frameworks.First().version, projectOptions.frameworks);
            }
            else if(projectOptions.includedFrameworks != null && projectOptions.includedFrameworks.Count > 0) {
                UpdateFrameworks(toolFrameworks, projectOptions.includedFrameworks.First().version, projectOptions.includedFrameworks);
            }
        }

        /// <summary>
        /// Every designer framework is set to the project's version, then project frameworks whose
        /// names the designer lacks are added. For example, designer WindowsDesktop 6.0.0 with
        /// project NETCore.App 8.0.1 gives WindowsDesktop 8.0.1 plus NETCore.App 8.0.1. The Where
        /// runs lazily during AddRange, so a project name repeated in the list is added once.
        /// </summary>
        private static void UpdateFrameworks(List<Framework> toolFrameworks, string frameworkVersion, IEnumerable<Framework> projectFrameworks) {
            foreach(var toolFramework in toolFrameworks) {
                toolFramework.version = frameworkVersion;
            }
            var excessFrameworks = projectFrameworks
                .Where(projectFramework => toolFrameworks.All(f => f.name != projectFramework.name));
            toolFrameworks.AddRange(excessFrameworks);
        }

        /// <summary>
        /// Looks for "&lt;name&gt;.runtimeconfig.json" using the deps.json base name, for example
        /// MyApp.runtimeconfig.json. Without a deps.json the "*" pattern takes whichever
        /// runtimeconfig.json GetFiles returns first. It returns null when no file is found.
        /// </summary>
        private Runtimeconfig GetOutputRuntimeConfig(string projectOutput) {
            string outputName = this.GetOutputName() ?? "*";
            DirectoryInfo curProjectOutput = new DirectoryInfo(projectOutput);
            string runtimeconfigJsonFile = curProjectOutput.GetFiles($"{outputName}.runtimeconfig.json")
                .FirstOrDefault()?.FullName;
            if(runtimeconfigJsonFile != null && File.Exists(runtimeconfigJsonFile)) {
               return RuntimeconfigJsonHelper.GetProvider(runtimeconfigJsonFile).GetRuntimeconfig();
            }
            LogInfo("Project's runtimeconfig(*.runtimeconfig.json) not found.");
            return null;
        }

        /// <summary>
        /// Takes probing paths from the first *.runtimeconfig.json and *.runtimeconfig.dev.json in
        /// the output folder, plus globalPackagesFolder from the nearest nuget.config above the
        /// source folder. Only when these give nothing does it add the context's paths, an offline
        /// packages folder, a user-profile store path, system NuGet fallback folders and the SDK
        /// fallback folder. Duplicates are removed with an exact string comparison.
        /// </summary>
        private List<string> GetAdditionalProbingPaths(string sourceProjectPath, string projectOutput) {
            List<string> userAdditionalProbingPaths = new List<string>();

            DirectoryInfo curProjectOutput = new DirectoryInfo(projectOutput);
            string runtimeconfigJsonFile = curProjectOutput.GetFiles("*.runtimeconfig.json").FirstOrDefault()?.FullName;
            string runtimeconfigDevJsonFile = curProjectOutput.GetFiles("*.runtimeconfig.dev.json").FirstOrDefault()?.FullName;

            foreach(string configFile in new[] { runtimeconfigJsonFile, runtimeconfigDevJsonFile}) {
                if(configFile != null && File.Exists(configFile)) {
                    Runtimeconfig prRuntimeconfig = RuntimeconfigJsonHelper.GetProvider(configFile).GetRuntimeconfig();
                    if(prRuntimeconfig != null) {
                        if(prRuntimeconfig.runtimeOptions?.additionalProbingPaths != null) {
                            userAdditionalProbingPaths.AddRange(prRuntimeconfig.runtimeOptions.additionalProbingPaths);
                        }
                    }
                }
            }

            string nugetConfigPath = GetUserNuGetConfigPath(sourceProjectPath);
            if(nugetConfigPath != null && File.Exists(nugetConfigPath)) {
                string globalPackagesFolder = GetGlobalPackagesFolderFromConfig(nugetConfigPath);
                if(globalPackagesFolder != null) {
                    userAdditionalProbingPaths.Add(globalPackagesFolder);
                }
            }

            if(userAdditionalProbingPaths.Count == 0) {
                LogInfo("Not found userAdditionalProbingPaths in *.runtimeconfig*.json");
                if (this.AdditionalProbingPaths != null && this.AdditionalProbingPaths.Count > 0) 
                    userAdditionalProbingPaths.AddRange(this.AdditionalProbingPaths);
                string devExpressOfflinePackagesDirectory = SystemHelper.GetDevExpressOfflinePackagesDirectory();
                if(!string.IsNullOrEmpty(devExpressOfflinePackagesDirectory) && Directory.Exists(devExpressOfflinePackagesDirectory)) {
                    userAdditionalProbingPaths.Add(devExpressOfflinePackagesDirectory);
                }
                // Written with literal |arch| and |tfm| tokens, for example
                // C:\Users\name\|arch|\|tfm|, which the .NET host expands when probing.
                userAdditionalProbingPaths.Add($@"{Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile)}{Path.DirectorySeparatorChar}|arch|{Path.DirectorySeparatorChar}|tfm|");

                // Add fallback folders (system wide fallback folder)
                string programFilesX86 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86);
                string systemNugetConfigDirectory = Path.Combine(programFilesX86, "NuGet", "Config");
                if(Directory.Exists(systemNugetConfigDirectory)) {
                    foreach(FileInfo fileInfo in (new DirectoryInfo(systemNugetConfigDirectory)).GetFiles("*.config")) {
                        List<string> fallbackFolders = GetFallbackPackageFoldersFromConfig(fileInfo.FullName);
                        if(fallbackFolders != null && fallbackFolders.Count > 0) {
                            userAdditionalProbingPaths.AddRange(fallbackFolders);
                        }
                    }
                }
                // ProgramW6432 is unset on 32-bit Windows; the blank entry is skipped, and a
                // folder reached through both entries is removed as a duplicate at the end.
                var programFilePaths = new string[]{
                        Environment.GetEnvironmentVariable("ProgramW6432"),          // Windows 64-bit
                        Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles)      // Windows 32-bit
                    };
                foreach(string programFilePath in programFilePaths.Where(x => !string.IsNullOrEmpty(x))) {
                    string nugetFallbackDirectory = Path.Combine(programFilePath, "dotnet", "sdk", "NuGetFallbackFolder");
                    if(Directory.Exists(nugetFallbackDirectory)) {
                        userAdditionalProbingPaths.Add(nugetFallbackDirectory);
                    }
                }
            }
            return userAdditionalProbingPaths.Distinct().ToList();
        }

        /// <summary>
        /// Walks up from the given folder until a nuget.config is found, for example bin\Debug,
        /// then bin, then the project folder, and so on to the drive root. It returns null when no
        /// folder up to the root has one.
        /// </summary>
        private string GetUserNuGetConfigPath(string path) {
            DirectoryInfo curDirectoryInfo = new DirectoryInfo(path);
            string nugetConfigFile = curDirectoryInfo.GetFiles("nuget.config").FirstOrDefault()?.FullName;
            if(nugetConfigFile == null) {
                DirectoryInfo parentDirectoryInfo = curDirectoryInfo.Parent;
                return parentDirectoryInfo == null ? null : GetUserNuGetConfigPath(parentDirectoryInfo.FullName);
            }
            return nugetConfigFile;
        }

        /// <summary>
        /// A null config, a missing tfm or a tfm such as "netcoreapp3.1" gives false; "net6.0"
        /// gives true.
        /// </summary>
        static bool IsRuntimeConfigPatchNeeded(Runtimeconfig projectRuntimeConfig) {
            string tfm = projectRuntimeConfig?.runtimeOptions?.tfm;
            return !string.IsNullOrWhiteSpace(tfm) && RegexTargetFrameworkMoniker.IsMatch(tfm);
        }

        /// <summary>
        /// The version comes from the runtime target name when it matches, for example
        /// ".NETCoreApp,Version=v7.0" gives "7.0". Otherwise it is the lowest version installed for
        /// both desktop and ASP.NET Core. When neither yields a version the config is left as it
        /// is.
        /// </summary>
        private void PatchRuntimeConfig(Runtimeconfig toolRuntimeconfig, string runtimeTargetName) {
            if(toolRuntimeconfig.runtimeOptions == null)
                toolRuntimeconfig.runtimeOptions = new RuntimeOptions();
            Match matchRuntimeTarget = RegexRuntimeTarget.Match(runtimeTargetName ?? "");
            string runtimeVersion = null;
            if(matchRuntimeTarget.Success) {
                runtimeVersion = matchRuntimeTarget.Groups["version"].Value;
            }
            else {
                runtimeVersion = GetInstalledRuntimeVersion();
            }
            if(!string.IsNullOrWhiteSpace(runtimeVersion)) {
                UpdateRuntimeTargets(toolRuntimeconfig, runtimeVersion);
            }
        }

        /// <summary>
        /// Sets the tfm, for example "net6.0". It drops any single framework and replaces the list
        /// with the Windows Desktop and ASP.NET Core runtimes at their newest installed patch. A
        /// runtime that is not installed is just left out, so the list can end up empty.
        /// </summary>
        private void UpdateRuntimeTargets(Runtimeconfig toolRuntimeconfig, string version) {
            toolRuntimeconfig.runtimeOptions.tfm = $"net{version}";
            toolRuntimeconfig.runtimeOptions.framework = null;
            toolRuntimeconfig.runtimeOptions.frameworks.Clear();
            this.AddRuntimeTarget(toolRuntimeconfig, windowsDesktopTarget, version);
            this.AddRuntimeTarget(toolRuntimeconfig, aspnetCoreTarget, version);
        }

        private void AddRuntimeTarget(Runtimeconfig toolRuntimeConfig, string targetName, string targetVersion) {
            // A framework is added only when a matching runtime directory exists; otherwise the
            // config has no entry for that target.
            if(this.TryGetLatestDotnetVersion(targetName, targetVersion, out string latestVersion)) {
                toolRuntimeConfig.runtimeOptions.frameworks.Add(new Framework() {
                    name = targetName,
                    version = latestVersion
                });
            }
        }

        /// <summary>
        /// Returns the lowest major.minor, from major 4 up, for which both the Windows Desktop and
        /// the ASP.NET Core shared runtimes are installed.
        /// </summary>
        private string GetInstalledRuntimeVersion() {
            // Both lists come from the version directory names under dotnet\shared for each
            // runtime, in the program files folders chosen by platform.
            var versions = GetDotnetVersions(windowsDesktopTarget).Select(x => x.Item2).ToList();
            var aspNetCoreVersions = GetDotnetVersions(aspnetCoreTarget).Select(x => x.Item2).ToList();
            // We need to find version both for .NET Windows Desktop and .NET Core Runtime
            // Both versions must match. Here's a few examples:
            // WindowsDsktop = 5.0.0 AspNetCore = 5.0.3 - Ok
            // WindowsDsktop = 5.0.0 AspNetCore = 3.1 - Not valid, no 3.1 version for .NET WindowsDesktop
            // WindowsDesktop = 5.0.3 AspNetCore = 5.0.99 - Ok, report will be run for .NET 5.0
            Version lowestVersion = versions.Where(x => x.Major > 3 && 
                aspNetCoreVersions.Any(y => y.Major == x.Major && y.Minor == x.Minor))
                .OrderBy(x => x.Major).FirstOrDefault();
            if(lowestVersion == null) {
                LogWarn("No Required framework has been installed. Required \"Microsoft.WindowsDesktop.App\" and \"Microsoft.AspNetCore.App\" version 3.1 or higher.");
                return null;
            }
            // Only major.minor is returned, for example a 6.0.25 directory gives "6.0".
            return $"{lowestVersion.Major}.{lowestVersion.Minor}";
        }

        /// <summary>
        /// Scans dotnet\shared\&lt;target&gt; in each program files folder for subdirectories whose
        /// names contain the version filter; an empty filter matches all. It parses the first x.y.z
        /// in each name, so "8.0.0-rc.2" parses as 8.0.0, and skips names without one. Each pair
        /// keeps the directory name together with its parsed version.
        /// </summary>
        List<Tuple<string,Version>> GetDotnetVersions(string target, string version = "") {
            Regex verRegex = new Regex(@"(?<version>[0-9]+\.[0-9]+\.[0-9]+)", RegexOptions.IgnoreCase);
            List<Tuple<string, Version>> availableVersions = new List<Tuple<string, Version>>();
            foreach(string path in GetProgramFilePaths().Where(x => !string.IsNullOrEmpty(x))) {
                string directoryPath = Path.Combine(path, "dotnet", "shared", target);
                if(!Directory.Exists(directoryPath))
                    continue;
                string[] directories = Directory.GetDirectories(directoryPath, $"*{version}*");
                foreach(string directory in directories) {
                    string name = new DirectoryInfo(directory).Name;
                    Match match = verRegex.Match(name);
                    if(Version.TryParse(match.Groups["version"].Value, out var curVersion)) {
                        availableVersions.Add(Tuple.Create(name, curVersion));
                    }
                }
            }
            return availableVersions;
        }

        /// <summary>
        /// Picks the directory with the highest parsed version and returns its full name, for
        /// example "6.0.25", which may include a suffix such as "-rc.2".
        /// </summary>
        private bool TryGetLatestDotnetVersion(string target, string version, out string latestVersion) {
            var availableVersions = this.GetDotnetVersions(target, version);
            latestVersion = availableVersions.OrderByDescending(x => x.Item2).FirstOrDefault()?.Item1;
            return !String.IsNullOrEmpty(latestVersion);
        }

        /// <summary>
        /// An x86 project looks only in the 32-bit program files folder. Any other platform uses
        /// ProgramW6432, which may be null and is then skipped by the callers.
        /// </summary>
        private string[] GetProgramFilePaths() {
            var platformTarget = context.GetPlatform();
            if(platformTarget == PlatformTarget.X86) {
                return new[]
                   {
                        Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86)  // Windows 32-bit
                    };
            }
            else {
                return new[]
                    {
                        System.Environment.GetEnvironmentVariable("ProgramW6432")                      // Windows 64-bit
                    };
            }
        }

        /// <summary>
        /// Reads the value attribute of each child of a top-level fallbackPackageFolders element.
        /// Nodes without attributes, such as comments, are skipped through the null check. A file
        /// that fails to parse is logged, and whatever was collected before the failure is
        /// returned.
        /// </summary>
        private List<string> GetFallbackPackageFoldersFromConfig(string configPath) {
            List<string> result = new List<string>();
            try {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(File.ReadAllText(configPath));
                foreach(XmlNode element in doc.DocumentElement.ChildNodes) {
                    if(element.Name == "fallbackPackageFolders") {
                        foreach(XmlNode node in element.ChildNodes) {
                            XmlAttribute valueAttribute = node.Attributes?["value"];
                            if(valueAttribute != null)
                                result.Add(valueAttribute.Value);
                        }
                    }
                }
            }
            catch(Exception ex) {
                LogError("ERROR: " + ex);
            }
            return result;
        }

        /// <summary>
        /// Returns the value of the first add element keyed globalPackagesFolder anywhere in the
        /// file, as written, or null when it is absent or the file cannot be read.
        /// </summary>
        private string GetGlobalPackagesFolderFromConfig(string configPath) {
            string result = null;
            try {
                var xdoc = System.Xml.Linq.XDocument.Load(configPath);
                var globalPackagesFolderElement = xdoc.Descendants("add")
                    .FirstOrDefault(x => x.Attribute("key")?.Value == "globalPackagesFolder");
                result = globalPackagesFolderElement?.Attribute("value")?.Value;
            }
            catch(Exception ex) {
                LogError("ERROR: " + ex);
            }
            return result;
        }


        /// <summary>
        /// Tries the folder name alone and then with suffixes 0 to 49. The first missing folder is
        /// created and the executable path inside it is returned even though the file is not there
        /// yet, and the first existing folder that has the executable is reused. For example, if
        /// "Designer" exists without the executable and "Designer0" does not exist, Designer0 is
        /// created.
        /// </summary>
        private string GetTargetDesignTool(string targetDirectory, string sourceExternalDesignToolPath) {
            if(string.IsNullOrWhiteSpace(targetDirectory) || string.IsNullOrWhiteSpace(sourceExternalDesignToolPath))
                return null;
            string designerExeName = Path.GetFileName(sourceExternalDesignToolPath);
            for(int i = -1; i < 50; i++) {
                string folderName = DesignToolFolderName + (i == -1 ? "" : i.ToString());
                if(!Directory.Exists(Path.Combine(targetDirectory, folderName))) {
                    Directory.CreateDirectory(Path.Combine(targetDirectory, folderName));
                    return Path.Combine(targetDirectory, folderName, designerExeName);
                }
                if(File.Exists(Path.Combine(targetDirectory, folderName, designerExeName)))
                    return Path.Combine(targetDirectory, folderName, designerExeName);
            }
            return null;
        }

        public void Dispose() {
            this.Terminate();
        }

        /// <summary>
        /// The flag is set before the timer is disabled, so a handler already running releases any
        /// lock it takes. Both locks are then closed, and closing one this instance does not hold
        /// does nothing.
        /// </summary>
        public void Terminate() {
            this.LogInfoShort("Terminating...");
            this.disposing = true;
            if(lockFileContinuouslyTimer != null) {
                lockFileContinuouslyTimer.Enabled = false;
            }
            lockFileContinuouslyTimer = null;
            this.UnlockFile(this.LockTargetDirectoryFileName);
            this.UnlockFile(this.LockTargetDirectoryCopyingStageFileName);
            this.LogInfoShort("Terminated");
        }


        /// <summary>
        /// Runs every 3 seconds on a thread-pool thread until the lock is taken, which stops the
        /// timer. If Terminate ran meanwhile, the handler stops the timer and closes the lock it
        /// may just have opened, so the lock does not stay held.
        /// </summary>
        private void TryLockFileContinuously(string lockFileName) {
            lockFileContinuouslyTimer = new Timer();
            lockFileContinuouslyTimer.Interval = 3000;
            lockFileContinuouslyTimer.Elapsed += (sender, e) => {
                bool locked = TryLockFile(lockFileName);
                if(locked) {
                    LogInfoShort("TryLockFileContinuously(timer): file locked on timer");
                    if(lockFileContinuouslyTimer != null) {
                        lockFileContinuouslyTimer.Enabled = false;
                    }
                }
                if(this.disposing) {
                    if(lockFileContinuouslyTimer != null) {
                        lockFileContinuouslyTimer.Enabled = false;
                    }
                    UnlockFile(lockFileName);
                }
            };
            lockFileContinuouslyTimer.AutoReset = true;
            lockFileContinuouslyTimer.Enabled = true;
        }

        /// <summary>
        /// When this instance already holds a writable stream, a zero-byte write confirms it and
        /// returns true. Otherwise it opens the file with FileShare.None, creating it if needed. An
        /// IOException, as when another instance or process holds the file, gives false. Other
        /// failures are recorded and also give false.
        /// </summary>
        private bool TryLockFile(string lockFileName) {
            lock(lockObject) {
                try {
                    Stream fs = null;
                    if(lockFiles.TryGetValue(lockFileName, out fs) && fs != null && fs.CanWrite) {
                        fs.Write(new byte[1], 0, 0);
                        return true;
                    }
                    FileStream fileStream = new FileStream(lockFileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
                    // Replaces an entry whose stream is null or no longer writable, so the map
                    // always points at the stream that currently holds the lock.
                    if(lockFiles.ContainsKey(lockFileName)) {
                        lockFiles[lockFileName] = fileStream;
                    }
                    else {
                        lockFiles.GetOrAdd(lockFileName, fileStream);
                    }
                    return true;
                }
                catch(IOException) {
                    return false;
                }
                catch(Exception ex) {
                    Exceptions.Add(ex);
                    this.LogError($"ERROR: {ex}");
                }
            }
            return false;
        }

        /// <summary>
        /// Closes the stream and drops it from the map; a name that is not held is ignored, and the
        /// lock file stays on disk.
        /// </summary>
        private void UnlockFile(string lockFileName) {
            try {
                Stream fs = null;
                if (lockFiles.TryGetValue(lockFileName, out fs) && fs != null) {
                    fs.Close();
                    lockFiles.TryRemove(lockFileName, out fs);
                }
            }
            catch (IOException) { }
            catch(Exception ex) {
                Exceptions.Add(ex);
                this.LogError($"ERROR: {ex}");
            }
        }

        /// <summary>
        /// Passes a null method name, so the message carries only the class name prefix.
        /// </summary>
        private void LogInfoShort(string message) {
            this.LogInfo(message, null);
        }

        private void LogErrorShort(string message) {
            this.LogError(message, null);
        }

        private void LogWarnShort(string message) {
            this.LogWarn(message, null);
        }

        /// <summary>
        /// CallerMemberName fills in the calling method, so a call from
        /// PrepareExternalDesignToolAsync is logged as
        /// "ShadowCopyingAssembliesService.PrepareExternalDesignToolAsync: ...".
        /// </summary>
        private void LogInfo(string message, [CallerMemberName] string methodName = null) {
            this.Log(LogMessageType.Info, message, methodName);
        }

        private void LogError(string message, [CallerMemberName] string methodName = null) {
            this.Log(LogMessageType.Error, message, methodName);
        }

        private void LogWarn(string message, [CallerMemberName] string methodName = null) {
            this.Log(LogMessageType.Warning, message, methodName);
        }

        private void Log(LogMessageType messageType, string message, string methodName) {
            // An empty or null method name leaves out the dot, giving
            // "ShadowCopyingAssembliesService: message".
            methodName = string.IsNullOrEmpty(methodName) ? "" : "." + methodName;
            this.LogMessage(messageType, $"{nameof(ShadowCopyingAssembliesService)}{methodName}: {message}");
        }
    }
}
