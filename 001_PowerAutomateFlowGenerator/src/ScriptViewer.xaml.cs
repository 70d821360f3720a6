/*
 * Shows a generated script in a text box and lets the user copy it to the clipboard.
 */
using PowerAutomateFlowGenerator.Services;
using System.Windows;

namespace PowerAutomateFlowGenerator
{
    public partial class ScriptViewer : Window
    {
        public ScriptViewer(string script)
        {
            InitializeComponent();
            ScriptTextBox.Text = script;
        }
        private void CopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            string clipboardData = ScriptTextBox.Text;
            // Copies the box's current text, including any edits the user made after the window
            // opened.
            Clipboard.SetText(clipboardData);
            MessageBox.Show("Script copied to clipboard!", "Copied", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
