using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DevExpress.XtraReports.Design.Communication;
using Microsoft.VisualStudio.Threading;

namespace DevExpress.XtraReports.Design.VSCore.Services {
    /// <summary>Logging, collected exceptions and blocking waits shared by the designer services.</summary>
    public abstract class BaseDesignerService {
        readonly JoinableTaskFactory backgroundService;
        readonly Action<LogMessageType, string> logMessage;

        protected BaseDesignerService(JoinableTaskFactory backgroundService, Action<LogMessageType, string> logMessage) {
            this.backgroundService = backgroundService;
            this.logMessage = logMessage;
        }

        /// <summary>Exceptions that were caught and not rethrown, for diagnostics.</summary>
        public List<Exception> Exceptions { get; } = new List<Exception>();

        protected void LogMessage(LogMessageType messageType, string message) => logMessage?.Invoke(messageType, message);

        /// <summary>Blocks until the task ends, without deadlocking the host's main thread.</summary>
        protected void WaitTask(Task task) => backgroundService.Run(() => task);
    }
}
