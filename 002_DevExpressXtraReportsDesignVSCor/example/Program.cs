/*
 * Plays the host's role for the designer launcher. It creates a sample project output and a tool
 * folder under the temp path, builds an ExternalToolLauncherContext for them, and runs the
 * launcher once. After RunAsync it prints the shadow copy's files, whether the tool process is
 * running and whether a ping is answered. Leaving the using block disposes the launcher, and the
 * final line reports the tool process as stopped. The files are overwritten on each run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Versioning;
using DevExpress.XtraReports.Design.VSCore;
using Microsoft.VisualStudio.Threading;

namespace DesignerLauncherExample {
    /// <summary>
    /// Does the host's part: builds the context for a small project output, runs the launcher with
    /// the stand-in designer tool, shows the shadow copy and the tool's process, and disposes it.
    /// </summary>
    static class Program {
        static void Main() {
            string root = Path.Combine(Path.GetTempPath(), "designer-launcher-example");
            string output = SampleProject.CreateOutput(Path.Combine(root, "bin"));
            string toolFolder = SampleProject.CreateToolFolder(Path.Combine(root, "tool"));

            // Run blocks Main until RunAsync completes, and the JoinableTaskContext created on
            // this thread keeps that wait from deadlocking.
            var joinableTaskFactory = new JoinableTaskContext().Factory;
            // The framework name matches the runtimeTarget written into the generated deps.json,
            // and that deps.json is the only entry in the first list.
            var context = new ExternalToolLauncherContext(joinableTaskFactory, output,
                new List<string> { Path.Combine(output, "SampleApp.deps.json") }, new List<string>(),
                PlatformTarget.AnyCPU, new FrameworkName(".NETCoreApp,Version=v8.0"));

            // The "N" format gives 32 hex digits without hyphens as the designer id. The callback
            // writes each log message with its type in brackets.
            using(var launcher = new StandInDesignerToolLauncher(Guid.NewGuid().ToString("N"), context, toolFolder,
                (type, message) => Console.WriteLine($"[{type}] {message}"))) {
                joinableTaskFactory.Run(() => launcher.RunAsync());

                Console.WriteLine();
                Console.WriteLine($"Shadow copy: {launcher.CopyProjectOutput}");
                // Cutting off the shadow-copy root prints each file relative to it, starting with
                // a directory separator.
                foreach(string file in Directory.GetFiles(launcher.CopyProjectOutput, "*", SearchOption.AllDirectories))
                    Console.WriteLine("  " + file.Substring(launcher.CopyProjectOutput.Length));
                Console.WriteLine($"Tool process running: {launcher.ExternalProcessReady}");
                // The wrapper's PingAsync returns a bool after blocking, so the printed value is
                // True or False.
                Console.WriteLine($"Ping answered: {launcher.ExternalDesignerToolWrapper.PingAsync()}");
                Console.WriteLine();
            }
            Console.WriteLine("Launcher disposed: the tool process is stopped.");
        }
    }

    /// <summary>A project output of one assembly with its deps.json and runtimeconfig.json, and a designer tool folder.</summary>
    public static class SampleProject {
        /// <summary>
        /// Copies the launcher library's own assembly in as SampleApp.dll, so the output holds a
        /// real assembly. Beside it, the method writes a deps.json and a runtimeconfig.json that
        /// both name .NET 8. The true argument lets reruns overwrite earlier files.
        /// </summary>
        public static string CreateOutput(string folder) {
            Directory.CreateDirectory(folder);
            File.Copy(typeof(ExternalDesignerToolLauncher).Assembly.Location, Path.Combine(folder, "SampleApp.dll"), true);
            File.WriteAllText(Path.Combine(folder, "SampleApp.deps.json"), @"{
  ""runtimeTarget"": { ""name"": "".NETCoreApp,Version=v8.0"" },
  ""targets"": { "".NETCoreApp,Version=v8.0"": {
    ""SampleApp/1.0.0"": { ""runtime"": { ""SampleApp.dll"": {} } } } },
  ""libraries"": { ""SampleApp/1.0.0"": { ""type"": ""project"", ""serviceable"": false, ""sha512"": """" } }
}");
            File.WriteAllText(Path.Combine(folder, "SampleApp.runtimeconfig.json"),
                @"{ ""runtimeOptions"": { ""tfm"": ""net8.0"", ""framework"": { ""name"": ""Microsoft.NETCore.App"", ""version"": ""8.0.0"" } } }");
            return folder;
        }

        /// <summary>The stand-in tool, copied beside this program by the build, with a runtimeconfig.json as a .NET tool has.</summary>
        public static string CreateToolFolder(string folder) {
            Directory.CreateDirectory(folder);
            // Requires DesignerTool.AnyCPU.exe in this program's base directory; without it,
            // File.Copy throws.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DesignerTool.AnyCPU.exe"), Path.Combine(folder, "DesignerTool.AnyCPU.exe"), true);
            // The runtimeconfig lists the WindowsDesktop 6.0 framework for the copied executable.
            File.WriteAllText(Path.Combine(folder, "DesignerTool.AnyCPU.runtimeconfig.json"),
                @"{ ""runtimeOptions"": { ""tfm"": ""net6.0"", ""frameworks"": [ { ""name"": ""Microsoft.WindowsDesktop.App"", ""version"": ""6.0.0"" } ] } }");
            return folder;
        }
    }
}
