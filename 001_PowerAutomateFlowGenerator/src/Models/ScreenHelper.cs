/*
 * Works out window heights from the usable screen area and publishes them as bindable properties.
 * The full height is 80% of the given height, reduced by 5%. The half height is that full height
 * reduced by 17.5% and then halved. Both UpdateDynamicHeights overloads set the properties and
 * also return the pair, and the setters raise PropertyChanged only when a value actually changes.
 * The constructor runs the parameterless overload once.
 */
using System.ComponentModel;
using System.Windows;

namespace PowerAutomateFlowGenerator.Models
{
    public class ScreenHelper : INotifyPropertyChanged
    {
        private const double MaxHeightFactor = 0.8; // 80% of usable screen height
        private const double ReductionPercentage = 0.05; // Reduce by 5%

        /// <summary>
        /// Worked example with a work area 1000 high: 1000 × 0.8 = 800, × 0.95 = 760 for
        /// MaxDynamicHeight, then 760 × 0.825 / 2 = 313.5 for HalfDynamicHeight.
        /// </summary>
        private const double HalfReductionPercentage = 0.175;
        private double _maxDynamicHeight;
        private double _halfDynamicHeight;
        private double _fullDynamicSize;

        public double MaxDynamicHeight
        {
            get => _maxDynamicHeight;
            private set
            {
                // Recalculating with the same screen size gives equal values, and this test then
                // skips the event.
                if (_maxDynamicHeight != value)
                {
                    _maxDynamicHeight = value;
                    OnPropertyChanged(nameof(MaxDynamicHeight));
                }
            }
        }

        public double HalfDynamicHeight
        {
            get => _halfDynamicHeight;
            private set
            {
                if (_halfDynamicHeight != value)
                {
                    _halfDynamicHeight = value;
                    OnPropertyChanged(nameof(HalfDynamicHeight));
                }
            }
        }

        public double FullDynamicSize
        {
            get => _fullDynamicSize;
            private set
            {
                if (_fullDynamicSize != value)
                {
                    _fullDynamicSize = value;
                    OnPropertyChanged(nameof(FullDynamicSize));
                }
            }
        }

        public ScreenHelper()
        {
            UpdateDynamicHeights(); // Initial calculation
        }

        public (double DynamicHeight, double HalfDynamicHeight) UpdateDynamicHeights()
        {
            // Use WorkArea to get usable screen space
            double screenHeight = SystemParameters.WorkArea.Height * MaxHeightFactor;

            // Apply 5% reduction to the full size
            MaxDynamicHeight = screenHeight * (1 - ReductionPercentage);

            // Calculate half size based on the reduced full size
            HalfDynamicHeight = (MaxDynamicHeight * (1 - HalfReductionPercentage) ) / 2;

            return (MaxDynamicHeight, HalfDynamicHeight);
        }

        public double ListBoxWidth()
        {
            // Recomputed on each call as a third of the work area width; it sets no property and
            // raises no event.
            double screenWidth = SystemParameters.WorkArea.Width * 0.3333;

            return screenWidth;
        }
        public (double DynamicHeight, double HalfDynamicHeight) UpdateDynamicHeights(double screenChangedValue)
        {
            // This overload takes a height from the caller instead of the work area and applies
            // the same factors, so 1000 again gives 760 and 313.5.
            double screenHeight = screenChangedValue * MaxHeightFactor;

            // Apply 5% reduction to the full size
            MaxDynamicHeight = screenHeight * (1 - ReductionPercentage);

            HalfDynamicHeight = (MaxDynamicHeight * (1 - HalfReductionPercentage)) / 2;

            return (MaxDynamicHeight, HalfDynamicHeight);
        }

        // Implementing INotifyPropertyChanged interface
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        { 
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
