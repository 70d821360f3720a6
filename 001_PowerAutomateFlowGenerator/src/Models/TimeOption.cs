namespace PowerAutomateFlowGenerator.Models
{
    public class TimeOption
    {
        /// <summary>
        /// Value is the hour number; Display is the text shown in the list.
        /// </summary>
        public int Value { get; set; } // e.g., 0, 1, 2, ..., 12 (hours)
        public string Display { get; set; } // e.g., "12:00", "01:00"

        /// <summary>
        /// The ComboBox shows ToString, so Display must be set or the item appears empty.
        /// </summary>
        public override string ToString() => Display; // Display string in ComboBox
    }
}
