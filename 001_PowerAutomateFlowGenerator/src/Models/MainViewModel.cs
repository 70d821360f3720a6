/*
 * Builds a view model whose two observable collections are filled with fixed entries during
 * construction: one alert schedule and four dataset resources. Each fill step catches its own
 * exceptions, logs them and shows the message in a WPF message box, so a failure is reported
 * without stopping construction.
 */
using PowerAutomateFlowGenerator.Services;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace PowerAutomateFlowGenerator.Models
{
    public class MainViewModel
    {
        public Logs logger = new Logs();
        public virtual ObservableCollection<AlertScheduler> AlertSchedulers { get; set; }

        public MainViewModel()
        {
            // CreateAlertSchedulers assigns a new collection on the next line, so only that
            // method's instance is kept.
            this.AlertSchedulers = new ObservableCollection<AlertScheduler>();
            this.CreateAlertSchedulers();
            this.CreateDatasetResources();
        }

        private void CreateDatasetResources()
        {
            try
            {
                DatasetResources = new ObservableCollection<DatasetResource>();
                DatasetResources.Add(DatasetResource.Create("Bank Analyzer", "e90ddf70-6f79-43d1-96f6-dcb1b2518371"));
                DatasetResources.Add(DatasetResource.Create("FDIC FAILED", "e90ddf70-65-4-64-984-99-849-849-4837"));
                DatasetResources.Add(DatasetResource.Create("Crime Data", "e90ddf70-6f79-43d1-96f6-dcb1b2518371"));
                DatasetResources.Add(DatasetResource.Create("TCI Dashboard", "e90ddf70-66565--84-98-98-889-849-4837"));

            }
            catch (Exception datasetResourceException)
            {
                logger.LogError(datasetResourceException, "CreateDatasetResources");
                MessageBox.Show(datasetResourceException.Message);
            }
        }

        private void CreateAlertSchedulers()
        {
            try
            {
                this.AlertSchedulers = new ObservableCollection<AlertScheduler>();
                // The schedule covers today from 10:00 to 11:00 local time: DateTime.Now.Date is
                // midnight, plus 10 and 11 hours.
                this.AlertSchedulers.Add(AlertScheduler.Create("Scheduled", "e90ddf70-6f79-43d1-96f6-dcb1b2518371", DateTime.Now.Date.AddHours(10.0), DateTime.Now.Date.AddHours(11.0))); 
            }
            catch (Exception alertException)
            {
                logger.LogError(alertException, "CreateAlertSchedulers");
                MessageBox.Show(alertException.Message);
            }
        }
        /// <summary>
        /// Assigned only inside CreateDatasetResources; it stays null if that method throws before
        /// its first line completes.
        /// </summary>
        public virtual ObservableCollection<DatasetResource> DatasetResources { get; set; }
    }
}
