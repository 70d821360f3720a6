using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace DevExpress.XtraReports.Design.Communication {
    public enum LogMessageType { Standart, Info, Warning, Error, Critical }

    /// <summary>The host's side of a designer connection, handed to the launcher.</summary>
    public interface IDesignerClientBase { }

    /// <summary>The connection to a running designer tool.</summary>
    public interface IDesignerServerBase {
        Task<bool> PingAsync();
    }

    public static class RemoteExceptionHelper {
        /// <summary>The exception that a remote call's wrapping exceptions carry.</summary>
        public static Exception UnwrapRemoteException(Exception exception) {
            while((exception is AggregateException || exception is TargetInvocationException) && exception.InnerException != null)
                exception = exception.InnerException;
            return exception;
        }
    }
}

namespace DevExpress.XtraReports.Design.VSCore.Communication {
    /// <summary>A synchronous wrapper over the connection to a designer tool.</summary>
    public interface IDesignerServerWrapperBase {
        bool PingAsync();
    }

    /// <summary>A token that is cancelled when the watched process exits; with no process it is never cancelled.</summary>
    public sealed class ProcessWatcher : IDisposable {
        readonly Process process;
        readonly CancellationTokenSource source = new CancellationTokenSource();

        public ProcessWatcher(Process process) {
            this.process = process;
            if(process == null)
                return;
            process.EnableRaisingEvents = true;
            process.Exited += OnExited;
            if(process.HasExited)
                source.Cancel();
        }

        public CancellationToken Token => source.Token;

        void OnExited(object sender, EventArgs e) {
            try {
                source.Cancel();
            }
            catch(ObjectDisposedException) { }
        }

        public void Dispose() {
            if(process != null)
                process.Exited -= OnExited;
            source.Dispose();
        }
    }
}

namespace DevExpress.XtraReports.Design.VSCore.TypeInfoDiscovery {
    using DevExpress.XtraReports.Design.VSCore.Communication;

    /// <summary>Builds typed lists through the designer tool that the function returns at each call.</summary>
    public class RemoteTypedListBuilder {
        readonly Func<IDesignerServerWrapperBase> getServerWrapper;

        public RemoteTypedListBuilder(Func<IDesignerServerWrapperBase> getServerWrapper) {
            this.getServerWrapper = getServerWrapper;
        }
    }
}
