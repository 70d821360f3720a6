/*
 * Code-behind for the privacy policy window, which only loads its XAML.
 */
using System.Windows;

namespace PowerAutomateFlowGenerator
{
    public partial class PrivacyPolicy : Window
    {
        public PrivacyPolicy()
        {
            InitializeComponent();
        }
    }
}
