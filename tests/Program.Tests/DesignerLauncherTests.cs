using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using System.Threading;
using DesignerLauncherExample;
using DevExpress.XtraReports.Design.VSCore;
using Microsoft.VisualStudio.Threading;
using Xunit;

namespace Program.Tests
{
    /// <summary>The launcher as a host runs it, with the stand-in designer tool.</summary>
    public class DesignerLauncherTests
    {
        /// <summary>The process id that the tool last logged for this designer.</summary>
        private static int ToolProcessId(string designerId)
        {
            // The last "pid N" match is taken, so after a restart the newest process is returned.
            // Last throws when the log has no match yet, and Eventually absorbs that.
            string log = Path.Combine(Path.GetDirectoryName(StandInDesignerToolLauncher.VSDesignerLogFile(designerId)), "external_trace.log");
            return int.Parse(Regex.Matches(File.ReadAllText(log), @"pid (\d+)").Cast<Match>().Last().Groups[1].Value);
        }

        private static bool HasExited(int pid)
        {
            try
            {
                // GetProcessById throws ArgumentException when no process has that ID, which
                // counts as exited.
                return Process.GetProcessById(pid).HasExited;
            }
            catch (ArgumentException)
            {
                return true;
            }
        }

        /// <summary>
        /// Polls every 200 ms for up to 30 s and returns false on timeout, so a restart that never
        /// happens fails the assertion instead of hanging the test.
        /// </summary>
        private static bool Eventually(Func<bool> condition)
        {
            var waited = Stopwatch.StartNew();
            while (waited.Elapsed < TimeSpan.FromSeconds(30))
            {
                try
                {
                    if (condition())
                        return true;
                }
                catch (Exception)
                {
                    // The old connection fails until the restart has replaced it.
                }
                Thread.Sleep(200);
            }
            return false;
        }

        [Fact]
        public void ToolIsStartedRestartedAfterItDiesAndStoppedOnDispose()
        {
            string root = Path.Combine(Path.GetTempPath(), "launcher-tests", Path.GetRandomFileName());
            string output = SampleProject.CreateOutput(Path.Combine(root, "bin"));
            string toolFolder = SampleProject.CreateToolFolder(Path.Combine(root, "tool"));
            var joinableTaskFactory = new JoinableTaskContext().Factory;
            // The project's deps.json is the only dependency file. The platform is AnyCPU, which
            // matches the DesignerTool.AnyCPU.exe checked below.
            var context = new ExternalToolLauncherContext(joinableTaskFactory, output, new List<string> { Path.Combine(output, "SampleApp.deps.json") },
                new List<string>(), PlatformTarget.AnyCPU, new FrameworkName(".NETCoreApp,Version=v8.0"));
            string designerId = Guid.NewGuid().ToString("N");
            int firstPid, secondPid;

            using (var launcher = new StandInDesignerToolLauncher(designerId, context, toolFolder, null))
            {
                // RunAsync is driven to completion synchronously on the joinable task factory, and
                // it must report true.
                Assert.True(joinableTaskFactory.Run(() => launcher.RunAsync()));
                Assert.True(launcher.ExternalProcessReady);
                Assert.True(launcher.ExternalDesignerToolWrapper.PingAsync());
                // The tool is copied into the designer subfolder of the copied project output.
                Assert.True(File.Exists(Path.Combine(launcher.CopyProjectOutput, "designer", "DesignerTool.AnyCPU.exe")));
                firstPid = ToolProcessId(designerId);

                Process.GetProcessById(firstPid).Kill();
                // The heartbeat pings every 5 s; a failed ping starts the tool again and reconnects.
                Assert.True(Eventually(() => ToolProcessId(designerId) != firstPid && launcher.ExternalDesignerToolWrapper.PingAsync()));
                secondPid = ToolProcessId(designerId);
                Assert.True(launcher.ExternalProcessReady);
            }

            // This check runs right after Dispose, with no waiting.
            Assert.True(HasExited(secondPid));
        }
    }
}
