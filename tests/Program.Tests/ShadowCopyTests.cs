/*
 * Runs ShadowCopyingAssembliesService over a hand-built project output: a deps.json with a
 * project, a reference, a package found only through a probing path, and a runtime pack, plus
 * runtimeconfig and runtimeconfig.dev files. The first test prepares the shadow copy. It then
 * reads back the patched deps.json and the tool's runtimeconfig through the helper providers. The
 * second test calls AvoidNetstandardForKnownPackages directly on a SqlClient deps.json. Every
 * assembly file is a copy of the xUnit assembly, so assembly versions expected in the checks come
 * from that file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using DesignerLauncherExample;
using DevExpress.XtraReports.Design.VSCore;
using DevExpress.XtraReports.Design.VSCore.DataContracts.DepsJsonModels;
using DevExpress.XtraReports.Design.VSCore.Helpers;
using DevExpress.XtraReports.Design.VSCore.Services;
using Microsoft.VisualStudio.Threading;
using Xunit;

namespace Program.Tests
{
    /// <summary>The shadow copy of a project's output that the designer tool runs over.</summary>
    public class ShadowCopyTests
    {
        /// <summary>
        /// PkgLib has only a compile asset and a package path, so the patched file must gain a
        /// runtime entry for it. Empty sha512 and signature values must be written back as empty
        /// strings, not dropped or written as null.
        /// </summary>
        private const string DepsJson = @"{
  ""runtimeTarget"": { ""name"": "".NETCoreApp,Version=v8.0"", ""signature"": """" },
  ""compilationOptions"": { ""defines"": [ ""TRACE"" ] },
  ""targets"": { "".NETCoreApp,Version=v8.0"": {
    ""SampleApp/1.0.0"": { ""dependencies"": { ""RefLib"": ""2.0.0"", ""PkgLib"": ""3.0.0"" }, ""runtime"": { ""SampleApp.dll"": {} } },
    ""RefLib/2.0.0"": { ""runtime"": { ""RefLib.dll"": { ""assemblyVersion"": ""2.0.0.0"" } } },
    ""PkgLib/3.0.0"": { ""compile"": { ""lib/netstandard2.0/PkgLib.dll"": {} } },
    ""runtimepack.Microsoft.NETCore.App.Runtime.win-x64/8.0.5"": { ""runtime"": { ""System.Runtime.dll"": {} } } } },
  ""libraries"": {
    ""SampleApp/1.0.0"": { ""type"": ""project"", ""serviceable"": false, ""sha512"": """" },
    ""RefLib/2.0.0"": { ""type"": ""reference"", ""serviceable"": false, ""sha512"": """" },
    ""PkgLib/3.0.0"": { ""type"": ""package"", ""serviceable"": true, ""sha512"": ""sha512-abc"", ""path"": ""pkglib/3.0.0"" },
    ""runtimepack.Microsoft.NETCore.App.Runtime.win-x64/8.0.5"": { ""type"": ""runtimepack"", ""serviceable"": false, ""sha512"": """" } }
}";

        /// <summary>
        /// Any real assembly works here; this one gives a readable version to compare against.
        /// </summary>
        private static readonly string AnyAssembly = typeof(Assert).Assembly.Location;

        /// <summary>
        /// Each call makes its own random parent folder, so runs never share files.
        /// </summary>
        private static string NewFolder(string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), "shadow-copy-tests", Path.GetRandomFileName(), name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Overwriting is allowed, and the folder is created first, so nested package paths need no
        /// setup.
        /// </summary>
        private static void CopyAssembly(string folder, string name)
        {
            Directory.CreateDirectory(folder);
            File.Copy(AnyAssembly, Path.Combine(folder, name), true);
        }

        [Fact]
        public void OutputLandsInTheNameVersionLayoutAndDepsAndRuntimeconfigArePatched()
        {
            string output = NewFolder("bin");
            string probe = NewFolder("packages");
            string target = NewFolder("shadow");
            CopyAssembly(output, "SampleApp.dll");
            CopyAssembly(output, "RefLib.dll");
            // The path is the probing folder, then the library path pkglib/3.0.0, then the compile
            // asset path, so PkgLib.dll can be found only through the probing path.
            CopyAssembly(Path.Combine(probe, "pkglib", "3.0.0", "lib", "netstandard2.0"), "PkgLib.dll");
            File.WriteAllText(Path.Combine(output, "SampleApp.deps.json"), DepsJson);
            File.WriteAllText(Path.Combine(output, "SampleApp.runtimeconfig.json"),
                @"{ ""runtimeOptions"": { ""tfm"": ""net8.0"", ""framework"": { ""name"": ""Microsoft.NETCore.App"", ""version"": ""8.0.5"" } } }");
            // Backslashes are doubled so a Windows path stays a valid JSON string.
            File.WriteAllText(Path.Combine(output, "SampleApp.runtimeconfig.dev.json"),
                @"{ ""runtimeOptions"": { ""additionalProbingPaths"": [ """ + probe.Replace("\\", "\\\\") + @""" ] } }");
            string tool = Path.Combine(SampleProject.CreateToolFolder(NewFolder("tool")), "DesignerTool.AnyCPU.exe");

            var context = new ExternalToolLauncherContext(new JoinableTaskContext().Factory, output,
                new List<string> { Path.Combine(output, "SampleApp.deps.json") }, null, PlatformTarget.X64, new FrameworkName(".NETCoreApp,Version=v8.0"));
            using (var service = new ShadowCopyingAssembliesService(context, target, () => tool, "designer", null))
            {
                // The async preparation is waited on synchronously.
                service.PrepareExternalDesignToolAsync().GetAwaiter().GetResult();

                // Project and reference assemblies are laid out as name/version folders under the
                // target.
                Assert.True(File.Exists(Path.Combine(target, "SampleApp", "1.0.0", "SampleApp.dll")));
                Assert.True(File.Exists(Path.Combine(target, "RefLib", "2.0.0", "RefLib.dll")));
                Assert.Equal(Path.Combine(target, "designer", "DesignerTool.AnyCPU.exe"), service.TargetExternalDesignToolPath.Replace('\\', '/'));
                Assert.True(File.Exists(service.TargetExternalDesignToolPath));
            }

            string depsJsonPath = Path.Combine(target, "SampleApp.deps.json");
            // The deps.json read here is the patched copy in the target folder, not the one in the
            // output.
            List<Target> targets = ProjectDepsJsonHelper.GetProvider(depsJsonPath).GetRuntimeTargets();
            // The compile asset becomes PkgLib's single runtime entry. It keeps the same relative
            // path and takes the assembly version read from the copied file.
            TargetRuntime added = Assert.Single(targets.Single(t => t.FullName == "PkgLib/3.0.0").Runtimes);
            Assert.Equal("lib/netstandard2.0/PkgLib.dll", added.FullPath);
            Assert.Equal(typeof(Assert).Assembly.GetName().Version.ToString(), added.AssemblyVersion);
            // The runtime pack's library path is written as ".".
            Assert.Equal(".", targets.Single(t => t.Library.Type == LibraryTypes.Runtimepack).Library.Path);
            string depsText = File.ReadAllText(depsJsonPath);
            Assert.Contains("sha512-abc", depsText);
            Assert.Contains("\"sha512\":\"\"", depsText);
            Assert.Contains("\"signature\":\"\"", depsText);
            Assert.Contains("TRACE", depsText);
            // The package hash and the compile defines survive the rewrite, and no value is
            // serialized as null.
            Assert.DoesNotContain("null", depsText);

            // The tool's runtimeconfig is written next to the copied tool.
            Runtimeconfig toolConfig = RuntimeconfigJsonHelper.GetProvider(Path.Combine(target, "designer", "DesignerTool.AnyCPU.runtimeconfig.json")).GetRuntimeconfig();
            Assert.Equal("net8.0", toolConfig.runtimeOptions.tfm);
            // WindowsDesktop comes first and NETCore second, both at the project's framework
            // version 8.0.5, and the tfm is copied over.
            Assert.Equal(new[] { "Microsoft.WindowsDesktop.App 8.0.5", "Microsoft.NETCore.App 8.0.5" },
                toolConfig.runtimeOptions.frameworks.Select(f => f.name + " " + f.version));
            // The probing path from runtimeconfig.dev.json is carried into the tool's
            // configuration.
            Assert.Contains(probe, toolConfig.runtimeOptions.additionalProbingPaths);
        }

        [Fact]
        public void SqlClientGetsItsRuntimeSpecificAssetsInsteadOfNetstandard()
        {
            string folder = NewFolder("avoid");
            string probe = Path.Combine(folder, "packages");
            // Runtime assets exist for win and unix under netstandard2.0, plus a win net461 asset,
            // while the deps.json lists only the plain lib/netstandard2.0 runtime file.
            CopyAssembly(Path.Combine(probe, "system.data.sqlclient", "4.8.6", "runtimes", "win", "lib", "netstandard2.0"), "System.Data.SqlClient.dll");
            CopyAssembly(Path.Combine(probe, "system.data.sqlclient", "4.8.6", "runtimes", "unix", "lib", "netstandard2.0"), "System.Data.SqlClient.dll");
            CopyAssembly(Path.Combine(probe, "system.data.sqlclient", "4.8.6", "runtimes", "win", "lib", "net461"), "System.Data.SqlClient.dll");
            string depsJsonPath = Path.Combine(folder, "Lib.deps.json");
            File.WriteAllText(depsJsonPath, @"{
  ""runtimeTarget"": { ""name"": "".NETStandard,Version=v2.0/"" },
  ""targets"": { "".NETStandard,Version=v2.0/"": {
    ""System.Data.SqlClient/4.8.6"": { ""runtime"": { ""lib/netstandard2.0/System.Data.SqlClient.dll"": { ""assemblyVersion"": ""4.6.1.6"", ""fileVersion"": ""4.700.23.52603"" } } } } },
  ""libraries"": { ""System.Data.SqlClient/4.8.6"": { ""type"": ""package"", ""path"": ""system.data.sqlclient/4.8.6"" } }
}");
            var context = new ExternalToolLauncherContext(null, folder, new List<string> { depsJsonPath }, null, PlatformTarget.X64, null);
            var provider = ProjectDepsJsonHelper.GetProvider(depsJsonPath);

            // The tool path delegate returns null, and PrepareExternalDesignToolAsync is never
            // called; only the patching method is run on the provider.
            new ShadowCopyingAssembliesService(context, folder, () => null, "designer", null)
                .AvoidNetstandardForKnownPackages(provider, new List<string> { probe });

            Target sqlClient = Assert.Single(provider.GetRuntimeTargets());
            // Exactly the win and unix runtime targets are added, so the net461 folder is not
            // picked.
            Assert.Equal(new[] { "unix", "win" }, sqlClient.RuntimeTargets.Select(r => r.Rid).OrderBy(r => r));
            Assert.All(sqlClient.RuntimeTargets, r =>
            {
                Assert.Equal("runtime", r.AssetType);
                // The assembly and file versions are copied from the netstandard runtime entry the
                // deps.json already had.
                Assert.Equal("4.6.1.6", r.AssemblyVersion);
                Assert.Equal("4.700.23.52603", r.FileVersion);
                Assert.EndsWith("/lib/netstandard2.0/System.Data.SqlClient.dll", r.FullPath);
            });
        }
    }
}
