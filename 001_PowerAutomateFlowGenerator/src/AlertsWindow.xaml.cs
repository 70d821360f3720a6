/*
 * Stores the alerts object handed to its constructor in a private field and has no other members.
 */
using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Controls;

namespace PowerAutomateFlowGenerator
{
    class AlertsWindow
    {
        object filteredAlerts;

        public AlertsWindow(object filteredAlerts)
        {
            this.filteredAlerts = filteredAlerts;
        }
    }
}
