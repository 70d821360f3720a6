/*
 * Holds an on/off flag and the address of an email validation API.
 */
namespace PowerAutomateFlowGenerator.Models
{
    public class EmailValidation
    {
        public bool IsActive { get; set; }

        public string ApiUrl { get; set; }
    }
}
