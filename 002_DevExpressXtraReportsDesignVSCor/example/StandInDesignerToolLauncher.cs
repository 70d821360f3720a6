/*
 * Supplies the tool-specific overrides that ExternalDesignerToolLauncher needs: the folder and
 * file names for copying the tool, and how to reach it. The connection reads a port number from
 * designer.port in the designer's log folder and connects over loopback TCP, retrying until it
 * succeeds, times out or is cancelled. ToolConnection sends "ping" and expects "pong" back.
 * ToolConnectionWrapper, produced by GetExternalDesignerToolWrapperFunc, exposes that check as a
 * blocking bool.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.XtraReports.Design.Communication;
using DevExpress.XtraReports.Design.VSCore;
using DevExpress.XtraReports.Design.VSCore.Communication;

namespace DesignerLauncherExample {
    /// <summary>
    /// The launcher's part that a concrete designer supplies: where the tool is, and the connection to
    /// it. The tool (stubs/DesignerTool) writes its loopback port beside its log file.
    /// </summary>
    public class StandInDesignerToolLauncher : ExternalDesignerToolLauncher {
        readonly string toolFolder;

        public StandInDesignerToolLauncher(string designerId, ExternalToolLauncherContext context, string toolFolder, Action<LogMessageType, string> logMessage)
            : base(designerId, null, context, logMessage) {
            this.toolFolder = toolFolder;
            // The wrapper is built from ExternalDesignerTool each time the func is called, so it
            // uses whatever connection the base holds at that moment, possibly null.
            GetExternalDesignerToolWrapperFunc = () => new ToolConnectionWrapper(ExternalDesignerTool);
        }

        protected override string TempToolFolderName => "XtraReportsDesignerExample";
        /// <summary>
        /// The name ends in a dot; the copied tool is DesignerTool.AnyCPU.exe.
        /// </summary>
        protected override string ToolFileName => "DesignerTool.";
        protected override string DesignerToolFolderName => "designer";
        protected override string ComponentDesignerName => "Report Designer";
        protected override string OriginalToolFolder => toolFolder;

        /// <summary>
        /// designer.port sits in the same directory as this DesignerId's log file.
        /// </summary>
        string PortFile => Path.Combine(Path.GetDirectoryName(VSDesignerLogFile(DesignerId)), "designer.port");

        /// <summary>Connects to the port the tool has written, trying again until the timeout or the tool's exit.</summary>
        protected override async Task<IDesignerServerBase> GetExternalDesignerToolCoreAsync(CancellationToken c) {
            // A missing port file raises an IOException, an empty or partly written file raises a
            // FormatException, and a closed port raises a SocketException. Each of these waits 50
            // ms and tries again. Once cancellation is requested or the deadline passes, the
            // method returns null.
            DateTime deadline = DateTime.Now.AddMilliseconds(OpenConnectionTimeout);
            while(true) {
                try {
                    var client = new TcpClient();
                    await client.ConnectAsync(IPAddress.Loopback, int.Parse(File.ReadAllText(PortFile)));
                    return new ToolConnection(client);
                }
                catch(Exception ex) when(ex is IOException || ex is SocketException || ex is FormatException) {
                    if(c.IsCancellationRequested || DateTime.Now > deadline)
                        return null;
                    await Task.Delay(50);
                }
            }
        }

        /// <summary>
        /// Blocks the caller on the async version, so both paths share the same retry rules.
        /// </summary>
        protected override IDesignerServerBase GetExternalDesignerToolCore(CancellationToken c) =>
            GetExternalDesignerToolCoreAsync(c).GetAwaiter().GetResult();
    }

    /// <summary>One line "ping" out, "pong" back.</summary>
    public class ToolConnection : IDesignerServerBase {
        readonly StreamReader reader;
        readonly StreamWriter writer;

        public ToolConnection(TcpClient client) {
            // The reader and writer share the client's stream. AutoFlush sends each line at once,
            // so the reply can arrive before the read.
            reader = new StreamReader(client.GetStream());
            writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
        }

        public async Task<bool> PingAsync() {
            await writer.WriteLineAsync("ping");
            // Any other reply, or null at the end of the stream, gives false.
            return await reader.ReadLineAsync() == "pong";
        }
    }

    public class ToolConnectionWrapper : IDesignerServerWrapperBase {
        readonly IDesignerServerBase server;

        public ToolConnectionWrapper(IDesignerServerBase server) {
            this.server = server;
        }

        /// <summary>
        /// A null server, as after a failed connection, gives false without sending anything.
        /// Otherwise the call blocks until the pong check completes.
        /// </summary>
        public bool PingAsync() => server != null && server.PingAsync().GetAwaiter().GetResult();
    }
}
