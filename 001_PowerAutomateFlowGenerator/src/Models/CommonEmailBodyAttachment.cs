/*
 * Holds the recipients, subject, body text and a file path of one email message, with no logic.
 */
using System.Collections.Generic;

namespace PowerAutomateFlowGenerator.Models
{
    public class CommonEmailBodyAttachment
    {
        public List<string> Receipents { get; set; }
        public string Content { get; set; }

        public string Subject { get;set; }  

        public string Filepath { get; set; }
    }

}
