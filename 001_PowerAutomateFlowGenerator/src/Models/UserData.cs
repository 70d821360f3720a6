/*
 * Holds a user's name, email, license expiry as text, client and tenant ids, and a group access
 * right text.
 */
namespace PowerAutomateFlowGenerator.Models
{
    public class UserData
    {
        public string Name { get; set; }
        public string ClientEmail { get; set; }
        public string LicenseKeyExpires { get; set; }
        public string ClientID { get; set; }
        public string TenantID { get; set; }
        public string GroupUserAccessRight { get; set; }
    }
}
