using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace DevExpress.XtraReports.Design.VSCore.DataContracts.DepsJsonModels {
    /// <summary>
    /// A *.deps.json file. Members that no contract names are kept as extension data, so a file
    /// read and saved again keeps them.
    /// </summary>
    [DataContract]
    public class DepsJson : IExtensibleDataObject {
        [DataMember(Name = "runtimeTarget", EmitDefaultValue = false)]
        public RuntimeTarget RuntimeTarget { get; set; }
        /// <summary>Per target framework (and runtime), the targets keyed "Name/Version".</summary>
        [DataMember(Name = "targets", EmitDefaultValue = false)]
        public Dictionary<string, Dictionary<string, Target>> Targets { get; set; }
        [DataMember(Name = "libraries", EmitDefaultValue = false)]
        public Dictionary<string, Library> Libraries { get; set; }
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract]
    public class RuntimeTarget : IExtensibleDataObject {
        [DataMember(Name = "name", EmitDefaultValue = false)]
        public string Name { get; set; }
        /// <summary>Named so that an empty string is written back as one (as extension data it would become {}).</summary>
        [DataMember(Name = "signature", EmitDefaultValue = false)]
        public string Signature { get; set; }
        public ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>The values of a library's "type".</summary>
    public static class LibraryTypes {
        public const string Project = "project";
        public const string Package = "package";
        public const string Reference = "reference";
        public const string Runtimepack = "runtimepack";
    }

    [DataContract]
    public class Library : IExtensibleDataObject {
        [DataMember(Name = "type", EmitDefaultValue = false)]
        public string Type { get; set; }
        /// <summary>The package's folder under a probing path, e.g. "newtonsoft.json/13.0.1".</summary>
        [DataMember(Name = "path", EmitDefaultValue = false)]
        public string Path { get; set; }
        /// <summary>Named so that an empty string is written back as one (as extension data it would become {}).</summary>
        [DataMember(Name = "sha512", EmitDefaultValue = false)]
        public string Sha512 { get; set; }
        [IgnoreDataMember]
        public string Name { get; internal set; }
        [IgnoreDataMember]
        public string Version { get; internal set; }
        public ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>One asset of a target; FullPath is its path relative to the package or output folder.</summary>
    [DataContract]
    public class TargetRuntime : IExtensibleDataObject {
        [DataMember(Name = "rid", EmitDefaultValue = false)]
        public string Rid { get; set; }
        [DataMember(Name = "assetType", EmitDefaultValue = false)]
        public string AssetType { get; set; }
        [DataMember(Name = "assemblyVersion", EmitDefaultValue = false)]
        public string AssemblyVersion { get; set; }
        [DataMember(Name = "fileVersion", EmitDefaultValue = false)]
        public string FileVersion { get; set; }
        [IgnoreDataMember]
        public string FullPath { get; set; }
        public string AssemblyFileName => System.IO.Path.GetFileName(FullPath);
        public ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>A library as one target framework uses it: its compile, runtime and native assets.</summary>
    [DataContract]
    public class Target : IExtensibleDataObject {
        [DataMember(Name = "compile", EmitDefaultValue = false)]
        public Dictionary<string, TargetRuntime> CompileAssets { get; set; }
        [DataMember(Name = "runtime", EmitDefaultValue = false)]
        public Dictionary<string, TargetRuntime> RuntimeAssets { get; set; }
        [DataMember(Name = "runtimeTargets", EmitDefaultValue = false)]
        public Dictionary<string, TargetRuntime> RuntimeTargetAssets { get; set; }
        [DataMember(Name = "native", EmitDefaultValue = false)]
        public Dictionary<string, TargetRuntime> NativeAssets { get; set; }
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>"Name/Version".</summary>
        [IgnoreDataMember]
        public string FullName { get; internal set; }
        [IgnoreDataMember]
        public Library Library { get; internal set; }

        public List<TargetRuntime> Compile => Assets(CompileAssets);
        public List<TargetRuntime> Runtimes => Assets(RuntimeAssets);
        public List<TargetRuntime> RuntimeTargets => Assets(RuntimeTargetAssets);
        public List<TargetRuntime> Native => Assets(NativeAssets);
        public TargetRuntime Runtime => Runtimes.FirstOrDefault();

        /// <summary>Adds assets: those of a runtime identifier to "runtimeTargets", the others to "runtime".</summary>
        public void AddTargetRuntimes(List<TargetRuntime> runtimes) {
            foreach(TargetRuntime runtime in runtimes) {
                if(runtime.Rid != null)
                    (RuntimeTargetAssets ?? (RuntimeTargetAssets = new Dictionary<string, TargetRuntime>()))[runtime.FullPath] = runtime;
                else
                    (RuntimeAssets ?? (RuntimeAssets = new Dictionary<string, TargetRuntime>()))[runtime.FullPath] = runtime;
            }
        }

        static List<TargetRuntime> Assets(Dictionary<string, TargetRuntime> assets) {
            if(assets == null)
                return new List<TargetRuntime>();
            foreach(var asset in assets)
                asset.Value.FullPath = asset.Key;
            return assets.Values.ToList();
        }
    }

    /// <summary>A *.runtimeconfig.json file.</summary>
    [DataContract]
    public class Runtimeconfig : IExtensibleDataObject {
        [DataMember(Name = "runtimeOptions", EmitDefaultValue = false)]
        public RuntimeOptions runtimeOptions { get; set; }
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract]
    public class RuntimeOptions : IExtensibleDataObject {
        List<Framework> frameworkList;

        [DataMember(Name = "tfm", EmitDefaultValue = false)]
        public string tfm { get; set; }
        [DataMember(Name = "framework", EmitDefaultValue = false)]
        public Framework framework { get; set; }
        /// <summary>Never null; an empty list is left out on write.</summary>
        public List<Framework> frameworks {
            get => frameworkList ?? (frameworkList = new List<Framework>());
            set => frameworkList = value;
        }
        [DataMember(Name = "frameworks", EmitDefaultValue = false)]
        List<Framework> FrameworksOnWrite {
            get => frameworkList?.Count > 0 ? frameworkList : null;
            set => frameworkList = value;
        }
        [DataMember(Name = "includedFrameworks", EmitDefaultValue = false)]
        public List<Framework> includedFrameworks { get; set; }
        [DataMember(Name = "additionalProbingPaths", EmitDefaultValue = false)]
        public List<string> additionalProbingPaths { get; set; }
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract]
    public class Framework : IExtensibleDataObject {
        [DataMember(Name = "name", EmitDefaultValue = false)]
        public string name { get; set; }
        [DataMember(Name = "version", EmitDefaultValue = false)]
        public string version { get; set; }
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
