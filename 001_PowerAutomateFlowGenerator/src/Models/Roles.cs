/*
 * Maps stored role documents, and user documents that carry their role and domain details, to C#
 * types.
 */
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;


namespace PowerAutomateFlowGenerator.Models
{
    public class Roles
    {



        /// <summary>
        /// _id is a string in C# but is stored as a BSON ObjectId, so any value written must be
        /// valid ObjectId text.
        /// </summary>
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }


        [BsonElement("RoleId")]
        public int RoleId { get; set; }


        [BsonElement("RoleName")]
        public string RoleName { get; set; }

    }


    public class UserRole
    {



        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }

        [BsonElement("UserName")]
        public string UserName { get; set; }

        [BsonElement("Password")]
        public string Password { get; set; }

        [BsonElement("EmailId")]
        public string EmailId { get; set; }

        [BsonElement("IsActive")]
        public bool IsActive { get; set; }

        /// <summary>
        /// RoleDetails and DomainDetails have no BsonElement, so the driver maps them by their own
        /// names; both are null until assigned.
        /// </summary>
        public IEnumerable<Roles> RoleDetails { get; set; } 

        public IEnumerable<Domains> DomainDetails { get; set; } 

    }
}
