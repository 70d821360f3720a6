/*
 * Bundles SMTP login, host and port with a subject, body and user email address for one test
 * message.
 */
namespace PowerAutomateFlowGenerator.Models
{
    public class TestEmail
    {

        public string SMTPPassword { get; set; }
        public string SMTPUserName { get; set; }
        public string SMTPHost { get; set; }

        public int SMTPPort { get; set; }

        public string Subject { get; set; }

        public string Content { get; set; }
        public string UserEmail { get; set; }

    }
}
