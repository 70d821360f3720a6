/*
 * MongoDB document shape for a chatbot support category: a name, a list of possible issues, and
 * solutions that pair with issues by list position.
 */
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace PowerAutomateFlowGenerator
{
    public class Category
    {
        /// <summary>
        /// Stored as an ObjectId in the database but exposed as a string.
        /// </summary>
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        [BsonElement("categorys")]
        public string Categorys { get; set; }

        [BsonElement("possibleIssues")]
        public List<string> PossibleIssues { get; set; }

        [BsonElement("solutions")]
        public List<string> Solutions { get; set; }
    }
}
