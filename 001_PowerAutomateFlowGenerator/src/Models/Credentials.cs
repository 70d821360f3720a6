/*
 * Groups tenant and app registration values with mail relay settings and a gateway threshold;
 * every field, port and threshold included, is a string, so callers must parse numeric ones.
 */
namespace PowerAutomateFlowGenerator.Models
{
    public class Credentials
    {
        public string TenantID { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
        public string SMTPHost { get; set; }
        public string SMTPPort { get; set; }
        public string SMTPPassword { get; set; }
        public string SMTPUsername { get; set; }
        public string GatewayThreshold { get; set; }
    }
}
