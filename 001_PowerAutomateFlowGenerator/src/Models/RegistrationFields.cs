/*
 * Carries a first and last name, email, license key and subject line, with no logic.
 */
namespace PowerAutomateFlowGenerator.Models
{
    public class RegistrationFields
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string LicenseKey { get; set; }

        public string Subject { get; set; }

    }
}
