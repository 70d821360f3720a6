/*
 * Reads and writes a project's deps.json and runtimeconfig.json through
 * DataContractJsonSerializer. DepsJsonProviderBase parses its file once and hands out the Target
 * objects stored in that parsed tree, so SaveDepsJson writes back whatever a caller changes on
 * them. CreateRuntimeTargets leaves the tree alone: it scans a package folder on disk and returns
 * new entries for the caller to place. RuntimeconfigJsonProviderBase reads lazily, on the first
 * GetRuntimeconfig.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using DevExpress.XtraReports.Design.VSCore.DataContracts.DepsJsonModels;

namespace DevExpress.XtraReports.Design.VSCore.Helpers {
    static class JsonFile {
        /// <summary>
        /// Simple dictionary format maps a JSON object such as {"a": 1} to a dictionary keyed by
        /// property name, which is the shape of the keyed sections in these files.
        /// </summary>
        static DataContractJsonSerializer Serializer<T>() =>
            new DataContractJsonSerializer(typeof(T), new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });

        public static T Read<T>(string path) {
            using(var stream = File.OpenRead(path))
                return (T)Serializer<T>().ReadObject(stream);
        }

        public static void Write<T>(string path, T value) {
            using(var stream = File.Create(path))
                Serializer<T>().WriteObject(stream, value);
        }
    }

    public interface IDepsJsonProvider {
        /// <summary>The targets of the file's runtime target, each with its library.</summary>
        List<Target> GetRuntimeTargets();
        /// <summary>Package targets that have compile assets but no runtime, runtime-specific or native asset.</summary>
        List<Target> GetTargetsWithMissedRuntimes();
        /// <summary>The runtime assets of the target's package, as found under the first probing path that holds it.</summary>
        List<TargetRuntime> CreateRuntimeTargets(Target target, List<string> probingPaths);
        void SaveDepsJson();
    }

    public static class ProjectDepsJsonHelper {
        /// <summary>A provider over the file, or null when it is missing or not a deps.json.</summary>
        public static IDepsJsonProvider GetProvider(string depsJsonFilePath) {
            try {
                return File.Exists(depsJsonFilePath) ? new DepsJsonProviderBase(depsJsonFilePath) : null;
            }
            catch(Exception) {
                return null;
            }
        }
    }

    public class DepsJsonProviderBase : IDepsJsonProvider {
        readonly string path;
        readonly DepsJson depsJson;

        public DepsJsonProviderBase(string depsJsonFilePath) {
            path = depsJsonFilePath;
            depsJson = JsonFile.Read<DepsJson>(depsJsonFilePath);
        }

        /// <summary>The runtime target's name, e.g. ".NETCoreApp,Version=v8.0"; null when the file is missing or has none.</summary>
        public static string GetRuntimeTargetName(string depsJsonFilePath) {
            try {
                return File.Exists(depsJsonFilePath) ? JsonFile.Read<DepsJson>(depsJsonFilePath).RuntimeTarget?.Name : null;
            }
            catch(Exception) {
                return null;
            }
        }

        public List<Target> GetRuntimeTargets() {
            // Without a runtimeTarget entry, the first key the Targets dictionary yields is used.
            // With neither, or with a name not among the targets, the result is an empty list.
            string name = depsJson.RuntimeTarget?.Name ?? depsJson.Targets?.Keys.FirstOrDefault();
            if(name == null || depsJson.Targets == null || !depsJson.Targets.TryGetValue(name, out var targets))
                return new List<Target>();
            foreach(var pair in targets) {
                Library library = null;
                depsJson.Libraries?.TryGetValue(pair.Key, out library);
                if(library != null) {
                    // Keys have the form name/version, split at the first slash: "Foo.Bar/1.2.0"
                    // gives Name "Foo.Bar" and Version "1.2.0". A key with no slash becomes the
                    // Name, with a null Version.
                    int slash = pair.Key.IndexOf('/');
                    library.Name = slash < 0 ? pair.Key : pair.Key.Substring(0, slash);
                    library.Version = slash < 0 ? null : pair.Key.Substring(slash + 1);
                }
                pair.Value.FullName = pair.Key;
                // A target with no matching library entry gets an empty Library, so later code can
                // read Library.Type without a null check.
                pair.Value.Library = library ?? new Library();
            }
            return targets.Values.ToList();
        }

        public List<Target> GetTargetsWithMissedRuntimes() {
            // Compile, Runtimes, RuntimeTargets and Native are read without null checks, so each
            // must be present on every package target.
            return GetRuntimeTargets().Where(x => x.Library.Type == LibraryTypes.Package && x.Compile.Count > 0
                && x.Runtimes.Count == 0 && x.RuntimeTargets.Count == 0 && x.Native.Count == 0).ToList();
        }

        public List<TargetRuntime> CreateRuntimeTargets(Target target, List<string> probingPaths) {
            var result = new List<TargetRuntime>();
            // The framework folder of the assets the target already names, e.g. "netstandard2.0".
            string tfm = target.Runtimes.Concat(target.Compile).Select(x => x.FullPath.Split('/'))
                .Where(x => x.Length > 2).Select(x => x[1]).FirstOrDefault();
            // Library.Path is used when it is set. Otherwise name and version are joined and
            // lowercased, so Foo.Bar 1.2.0 gives foo.bar/1.2.0, the layout of a NuGet packages
            // folder.
            string packagePath = target.Library.Path ?? $"{target.Library.Name}/{target.Library.Version}".ToLowerInvariant();
            // Blank paths and paths containing a pipe are skipped. The first folder that exists
            // wins, so the order of probingPaths sets the priority.
            string packageFolder = (probingPaths ?? new List<string>()).Where(x => !string.IsNullOrWhiteSpace(x) && !x.Contains("|"))
                .Select(x => Path.Combine(x, packagePath)).FirstOrDefault(Directory.Exists);
            // tfm comes from the first asset path with at least three segments, trying Runtimes
            // before Compile. With no such path, or with no package folder, no disk scan happens
            // and the list is empty.
            if(packageFolder == null || tfm == null)
                return result;
            foreach(string file in Directory.GetFiles(packageFolder, "*.dll", SearchOption.AllDirectories)) {
                // Paths are made relative to the package folder, with forward slashes.
                // lib/netstandard2.0/Foo.dll splits into 3 parts and counts as a lib asset.
                // runtimes/win-x64/lib/netstandard2.0/Foo.dll splits into 5 and counts as a
                // runtime asset with Rid win-x64. The checks are case-sensitive, and any other
                // depth is skipped.
                string[] parts = file.Substring(packageFolder.Length).Replace('\\', '/').Trim('/').Split('/');
                bool isLib = parts.Length == 3 && parts[0] == "lib" && parts[1] == tfm;
                bool isRuntime = parts.Length == 5 && parts[0] == "runtimes" && parts[2] == "lib" && parts[3] == tfm;
                if(!isLib && !isRuntime)
                    continue;
                // AssemblyName.GetAssemblyName throws for a dll that is not a managed assembly,
                // and that exception leaves this method with no partial result.
                result.Add(new TargetRuntime {
                    FullPath = string.Join("/", parts),
                    Rid = isRuntime ? parts[1] : null,
                    AssetType = isRuntime ? "runtime" : null,
                    AssemblyVersion = AssemblyName.GetAssemblyName(file).Version.ToString(),
                    FileVersion = FileVersionInfo.GetVersionInfo(file).FileVersion
                });
            }
            return result;
        }

        public void SaveDepsJson() => JsonFile.Write(path, depsJson);
    }

    public static class RuntimeconfigJsonHelper {
        public static RuntimeconfigJsonProviderBase<Runtimeconfig> GetProvider(string runtimeconfigJsonFilePath) =>
            new RuntimeconfigJsonProviderBase<Runtimeconfig>(runtimeconfigJsonFilePath);
    }

    /// <summary>Reads a runtimeconfig.json once; SaveRuntimeconfig writes the same object, with its changes, back.</summary>
    public class RuntimeconfigJsonProviderBase<T> where T : class {
        readonly string path;
        /// <summary>
        /// This is cached after the first successful read. It stays null while the file is missing,
        /// so each GetRuntimeconfig looks again.
        /// </summary>
        T runtimeconfig;

        public RuntimeconfigJsonProviderBase(string runtimeconfigJsonFilePath) {
            path = runtimeconfigJsonFilePath;
        }

        /// <summary>Null when the file is missing.</summary>
        public T GetRuntimeconfig() {
            if(runtimeconfig == null && File.Exists(path))
                runtimeconfig = JsonFile.Read<T>(path);
            return runtimeconfig;
        }

        public void SaveRuntimeconfig() {
            // Before a successful GetRuntimeconfig this writes nothing, so a missing file is never
            // created.
            if(runtimeconfig != null)
                JsonFile.Write(path, runtimeconfig);
        }
    }
}
