/*
 * Shows a list of dataset refresh statuses. Setting DataContext to the window itself lets the
 * markup bind to RefreshAllEntries, which this class never assigns.
 */
using DevExpress.Xpf.Grid;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PowerAutomateFlowGenerator.Models;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Interaction logic for RefreshAll.xaml
    /// </summary>
    public partial class RefreshAll : Window
    {
        public List<DatasetRefreshStatus> RefreshAllEntries { get; set; } 
        public RefreshAll()
        {
            InitializeComponent();
            this.DataContext = this;
        }
    }
}
