/*
 * Maps a stored user document: name, login and reset fields, dates, role and domain ids, region,
 * folder path, license key and expiry, and nested device, company and login details. Each property
 * is bound by BsonElement to the field of the same name.
 */
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;
using System;

namespace PowerAutomateFlowGenerator.Models
{
    public class Users
    {
        /// <summary>
        /// _id is a string in C# but is stored as a BSON ObjectId, so any value written must be
        /// valid ObjectId text.
        /// </summary>
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }

        [BsonElement("FirstName")]
        public string FirstName { get; set; }

        [BsonElement("LastName")]
        public string LastName { get; set; }

        [BsonElement("Password")]
        public string Password { get; set; }

        [BsonElement("EmailId")]
        public string EmailId { get; set; }

        /// <summary>
        /// The DateTime fields are stored as BSON dates, which the driver writes and reads back as
        /// UTC by default.
        /// </summary>
        [BsonElement("RegisteredDate")]
        public DateTime RegisteredDate { get; set; }

        [BsonElement("IsActive")]
        public bool IsActive { get; set; }

        [BsonElement("CreatedBy")]
        public string CreatedBy { get; set; }

        [BsonElement("CreatedOn")]
        public DateTime CreatedOn { get; set; }

        [BsonElement("ModifiedBy")]
        public string ModifiedBy { get; set; }

        [BsonElement("ModifiedOn")]
        public DateTime ModifiedOn { get; set; }

        [BsonElement("RoleId")]
        public int RoleId { get; set; }

        [BsonElement("DomainId")]
        public int DomainId { get; set; }

        [BsonElement("Region")]
        public string Region { get; set; }

        [BsonElement("ResetPasswordCode")]
        public string ResetPasswordCode { get; set; }

        [BsonElement("RootFolderPath")]
        public string RootFolderPath { get; set; }

        [BsonElement("LicenseKey")]
        public string LicenseKey { get; set; }

        /// <summary>
        /// The expiry is a string, unlike the DateTime fields above, so it is stored as text.
        /// </summary>
        [BsonElement("LicenseKey_Expiry")]
        public string LicenseKey_Expiry { get; set; }


        /// <summary>
        /// The nested objects are stored as subdocuments and are null when their field is absent.
        /// </summary>
        [BsonElement("UserDeviceInfo")]
        public UserDeviceInfo UserDeviceInfo { get; set; }

        [BsonElement("CompanyInfo")]
        public CompanyInfo CompanyInfo { get; set; }

        [BsonElement("LoginInfo")]
        public LoginInfo LoginInfo { get; set; }

    }
}
