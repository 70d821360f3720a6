/*
 * Carries what the host knows about a project into a designer launcher.
 * ExternalToolLauncherContext is a read-only bundle holding a JoinableTaskFactory for background
 * work, the output folder, the deps.json and probing paths, the platform and the target framework.
 * ExternalDesignerToolLauncher sets the base launcher's client, server and wrapper types to the
 * base interfaces and passes its arguments on.
 */
using System.Collections.Generic;
using System.Runtime.Versioning;
using DevExpress.XtraReports.Design.Communication;
using DevExpress.XtraReports.Design.VSCore.Communication;
using Microsoft.VisualStudio.Threading;

namespace DevExpress.XtraReports.Design.VSCore {
    public enum PlatformTarget { AnyCPU, X86, X64, Arm64 }

    /// <summary>What the host knows of the project whose designer is launched.</summary>
    public class ExternalToolLauncherContext {
        readonly PlatformTarget platform;
        readonly FrameworkName targetFramework;

        /// <summary>
        /// Nothing is checked or copied: null arguments are kept as given, and both lists stay
        /// shared with the caller, so later edits to them show through here.
        /// </summary>
        public ExternalToolLauncherContext(JoinableTaskFactory backgroundService, string projectOutputPath, List<string> projectDepsJsonPaths,
            List<string> additionalProbingPaths, PlatformTarget platform, FrameworkName targetFramework) {
            BackgroundService = backgroundService;
            ProjectOutputPath = projectOutputPath;
            ProjectDepsJsonPaths = projectDepsJsonPaths;
            AdditionalProbingPaths = additionalProbingPaths;
            this.platform = platform;
            this.targetFramework = targetFramework;
        }

        public JoinableTaskFactory BackgroundService { get; }
        public string ProjectOutputPath { get; }
        public List<string> ProjectDepsJsonPaths { get; }
        public List<string> AdditionalProbingPaths { get; }
        public PlatformTarget GetPlatform() => platform;
        public FrameworkName GetTargetFramework() => targetFramework;
    }

    /// <summary>The launcher over the base connection types; a concrete launcher derives from it.</summary>
    public abstract class ExternalDesignerToolLauncher : ExternalDesignerToolLauncherBase<IDesignerClientBase, IDesignerServerBase, IDesignerServerWrapperBase> {
        /// <summary>
        /// All four arguments go to the base constructor unchanged.
        /// </summary>
        protected ExternalDesignerToolLauncher(string designerId, IDesignerClientBase clientImplementation, ExternalToolLauncherContext context, System.Action<LogMessageType, string> logMessage)
            : base(designerId, clientImplementation, context, logMessage) {
        }
    }
}
