/*
 * Represents one refresh history entry read from JSON and supports data binding through
 * INotifyPropertyChanged. requestId, refreshType, startTime, endTime and status map from JSON; the
 * other properties have no JSON mapping. Status, IsChecked and the three rule-count properties
 * raise PropertyChanged only when the value really changes, so bound views are not told about
 * repeated writes of the same value.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PowerAutomateFlowGenerator.Models
{
    public class Datasethistory : INotifyPropertyChanged
    {
        [JsonProperty("requestId")]
        public string RequestID { get; set; }
        [JsonProperty("refreshType")]
        public string RefreshType { get; set; }
        [JsonProperty("startTime")]
        public string StartTime { get; set; }
        [JsonProperty("endTime")]
        public string EndTime { get; set; }
        public TimeSpan? RefreshTime { get; set; }
        public string AvgRefreshTime { get; set; }
        private string status;
        public string DatasetURL { get; set; }
        public string itemToRemove { get; set; }

        [JsonProperty("status")]
        public string Status
        {
            get => status;
            set
            {
                // The comparison is ordinal string equality; writing the same text again raises no
                // event.
                if (status != value)
                {
                    status = value;
                    OnPropertyChanged(nameof(Status));
                }
            }
        }
        public string DatasetOwner { get; set; }
        public string DatasetName { get; set; }
        public string DatasetId { get; internal set; }
        private bool _isChecked;

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged(nameof(IsChecked));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills the name only when a caller omits it; Status and IsChecked pass
        /// nameof explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Uses object.Equals, so writing null over null counts as no change; returns true only
        /// when the field was replaced and the event raised.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null)
        {
            if (!Equals(field, newValue))
            {
                field = newValue;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                return true;
            }
            return false;
        }
        private string _numberOfSucessRules1;
        /// <summary>
        /// CallerMemberName in SetProperty reports this property's own name, _numberOfSucessRules,
        /// not the backing field's name.
        /// </summary>
        public string _numberOfSucessRules
        {
            get => _numberOfSucessRules1;
            set => SetProperty(ref _numberOfSucessRules1, value);
        }
        private string _numberOfFailedRules1;
        public string _numberOfFailedRules
        {
            get => _numberOfFailedRules1;
            set => SetProperty(ref _numberOfFailedRules1, value);
        }
        private string _totalRules1;
        public string _totalRules
        {
            get => _totalRules1;
            set => SetProperty(ref _totalRules1, value);
        }
    }
}
