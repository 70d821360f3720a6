/*
 * Maps one stored rule document to a C# object, with each property bound by BsonElement to the
 * field of the same name. Fields in the document that have no matching property are skipped on
 * read instead of making deserialization fail.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace PowerAutomateFlowGenerator.Models
{
    [BsonIgnoreExtraElements]
    public class BPAparameters
    {
        [BsonElement("ID")]
        public string ID { get; set; }

        [BsonElement("Name")]
        public string Name { get; set; }

        [BsonElement("Category")]
        public string Category { get; set; }

        [BsonElement("Description")]
        public string Description { get; set; }

        /// <summary>
        /// Severity and CompatibilityLevel are stored as integers; every other field, PerformedAt
        /// included, is a string.
        /// </summary>
        [BsonElement("Severity")]
        public int Severity { get; set; }

        [BsonElement("Scope")]
        public string Scope { get; set; }

        [BsonElement("Expression")]
        public string Expression { get; set; }

        [BsonElement("FixExpression")]
        public string FixExpression { get; set; }

        [BsonElement("CompatibilityLevel")]
        public int CompatibilityLevel { get; set; }

        [BsonElement("Analysiscomments")]
        public string Analysiscomments { get; set; }

        [BsonElement("PerformedAt")]
        public string PerformedAt { get; set; }


        [BsonElement("InDetailedAnalysis")]   
        public string InDetailedAnalysis { get; set;}
    }
}
