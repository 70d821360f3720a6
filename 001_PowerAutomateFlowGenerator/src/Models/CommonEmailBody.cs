/*
 * Holds the recipients, subject and body text of one email message, with no logic.
 */
using System.Collections.Generic;

namespace PowerAutomateFlowGenerator.Models
{
    public class CommonEmailBody
    {
        public List<string> Receipents { get; set; }
        public string Content { get; set; }

        public string Subject { get; set; }

    }
}
