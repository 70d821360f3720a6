/*
 * Maps a stored email template document: a string id and the template text stored under
 * "template".
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace PowerAutomateFlowGenerator.Models
{
    public class EmailTemplates
    {
        [BsonId]
        public string _id { get; set; }

        [BsonElement("template")]
        public string template { get; set; }


    }



}
