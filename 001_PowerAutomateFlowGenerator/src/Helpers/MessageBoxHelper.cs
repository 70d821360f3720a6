/*
 * Static wrappers that show a modal Windows Forms message box with a single OK button, each
 * pairing a fixed icon with a default title that callers may override.
 */
using System.Windows.Forms;

namespace PowerAutomateFlowGenerator.Helpers
{
    public static class MessageBoxHelper
    {
        public static void ShowMessageInformation(string message, string title = "Information")
        {
            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void ShowMessageError(string message, string title = "Error")
        {
            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ShowMessageWarning(string message, string title = "Warning")
        {
            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Unlike the other methods, this default title is not the name of its icon.
        /// </summary>
        public static void ShowMessageExclamation(string message, string title = "Attention")
        {
            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
    }
}
