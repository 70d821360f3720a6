/*
 * Checks that the static CheckBoxData keeps the IDs and names of checked datasets in two lists
 * kept in step, and that unchecking removes them. It also checks that Datasethistory reads the
 * service's camelCase refresh-history fields and raises PropertyChanged only when a value actually
 * changes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using PowerAutomateFlowGenerator.Models;
using Xunit;

namespace Program.Tests
{
    /// <summary>The dataset rows that the refresh and alert jobs of the main window work on.</summary>
    public class DatasetSelectionTests
    {
        [Fact]
        public void CheckedDatasetsAreKeptUntilUnchecked()
        {
            // CheckBoxData is static, so its lists outlive this test; the test ends with both
            // lists empty.
            CheckBoxData.HandleCheckBoxChecked(true, "id-1", "Sales");
            CheckBoxData.HandleCheckBoxChecked(true, "id-2", "Stock");
            // Entries stay in the order they were checked, with the ID at each index matching the
            // name at the same index.
            Assert.Equal(new[] { "id-1", "id-2" }, CheckBoxData.CheckedDatasetIds);
            Assert.Equal(new[] { "Sales", "Stock" }, CheckBoxData.CheckedDatasetNames);

            CheckBoxData.HandleCheckBoxChecked(false, "id-1", "Sales");
            // The Unchecked handler passes the box's new state; the entry goes whatever it says.
            CheckBoxData.UncheckDataset(true, "id-2", "Stock");

            Assert.Empty(CheckBoxData.CheckedDatasetIds);
            Assert.Empty(CheckBoxData.CheckedDatasetNames);
        }

        [Fact]
        public void RefreshHistoryReadsTheServiceFieldsAndReportsStatusChanges()
        {
            const string json = @"[{""requestId"":""r1"",""refreshType"":""Scheduled"",""startTime"":""2026-12-01T10:00:00Z"",""endTime"":""2026-12-01T10:05:00Z"",""status"":""Failed""}]";
            Datasethistory refresh = JsonConvert.DeserializeObject<List<Datasethistory>>(json)[0];

            Assert.Equal("r1", refresh.RequestID);
            Assert.Equal("Scheduled", refresh.RefreshType);
            Assert.Equal("2026-12-01T10:05:00Z", refresh.EndTime);
            Assert.Equal("Failed", refresh.Status);

            var changed = new List<string>();
            refresh.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Setting Status to the value it already holds raises nothing, so only the change to
            // Completed and the IsChecked change are recorded.
            refresh.Status = "Failed";
            refresh.Status = "Completed";
            refresh.IsChecked = true;
            Assert.Equal(new[] { "Status", "IsChecked" }, changed);
        }
    }
}
