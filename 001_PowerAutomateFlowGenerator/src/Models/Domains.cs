/*
 * Maps a MongoDB domain document; the string _id is stored as an ObjectId, and DomainId and
 * DomainName use elements of those exact names.
 */
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;
using System.Security.Policy;

namespace PowerAutomateFlowGenerator.Models
{
    public class Domains
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }

        [BsonElement("DomainId")]
        public int DomainId { get; set; }

        [BsonElement("DomainName")]
        public string DomainName { get; set; }
    }
}
