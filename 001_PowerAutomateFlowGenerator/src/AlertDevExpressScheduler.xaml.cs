/*
 * Window that sets a new MainViewModel as its data context right after loading its XAML.
 */
using System.Windows;
using PowerAutomateFlowGenerator.Models;

namespace PowerAutomateFlowGenerator
{
    public partial class AlertScheduler : Window
    {
        public AlertScheduler()
        {
            InitializeComponent();
            this.DataContext = new MainViewModel();
        }
    }
}
