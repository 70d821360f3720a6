/*
 * Wraps a single checked flag with no change notification.
 */
namespace PowerAutomateFlowGenerator.Models
{
    public class CheckBox
    {
        public bool IsChecked { get; set; }
    }
}
