/*
 * Tracks checked datasets in two static lists of ids and names that every caller in the process
 * shares. HandleCheckBoxChecked adds on check and removes on uncheck; UncheckDataset removes in
 * every case.
 */
using System.Collections.Generic;

namespace PowerAutomateFlowGenerator.Models
{
    public static class CheckBoxData
    {
        public static void HandleCheckBoxChecked(bool isChecked, string datasetId, string datasetName)
        {
            if (isChecked)
            {
                // Checkbox is checked
                CheckedDatasetIds.Add(datasetId);
                CheckedDatasetNames.Add(datasetName);
            }
            else
            {
                // Checkbox is unchecked
                CheckedDatasetIds.Remove(datasetId);
                CheckedDatasetNames.Remove(datasetName);
            }
        }

        public static void UncheckDataset(bool isChecked, string datasetId, string datasetName)
        {
            CheckedDatasetIds.Remove(datasetId);
            CheckedDatasetNames.Remove(datasetName);
        }

        public static List<string> CheckedDatasetIds { get; } = new List<string>();
        public static List<string> CheckedDatasetNames { get; } = new List<string>();
    }
}
