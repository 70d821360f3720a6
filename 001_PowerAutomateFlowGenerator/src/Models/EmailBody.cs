/*
 * Builds an outgoing email; the constructor and initializer start Recipients and RefreshDetails
 * empty and Body as an empty string, so none is null until a caller sets it.
 */
using System.Collections.Generic;

namespace PowerAutomateFlowGenerator.Models
{
    public class EmailBody
    {
        public string Subject { get; set; }
        public List<string> Recipients { get; set; }
        public string Body { get; set; } = "";
        public List<string> RefreshDetails { get; set; }

        public EmailBody()
        {
            Recipients = new List<string>();
            RefreshDetails = new List<string>();
        }
    }
}
