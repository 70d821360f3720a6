/*
 * Maps one settings document holding client and tenant identifiers, SMTP mail settings, a folder
 * path, thresholds and limits, help texts, domain values, a restricted-domain list and an email
 * validation block. Each property is bound by BsonElement to a field name. The names match the
 * properties except emailValidation, which is stored under EmailValidation. This class has no
 * BsonIgnoreExtraElements, so a stored field without a matching property makes deserialization
 * throw.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using PowerAutomateFlowGenerator.Helpers;
using System.Collections.Generic;

namespace PowerAutomateFlowGenerator.Models
{
    public class ConfigurationDetails
    {
        /// <summary>
        /// _id is a string in C# but is stored as a BSON ObjectId, so any value written must be
        /// valid ObjectId text.
        /// </summary>
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }



        [BsonElement("ClientID")]
        public string ClientID { get; set; }

        [BsonElement("TenantID")]
        public string TenantID { get; set; }

        [BsonElement("ClientSecret")]
        public string ClientSecret { get; set; }

        [BsonElement("smtpHost")]
        public string smtpHost { get; set; }

        [BsonElement("smtpPassword")]
        public string smtpPassword { get; set; }

        /// <summary>
        /// The port is an int here, while ConfigurationManager keeps its SMTP port as a string.
        /// </summary>
        [BsonElement("smtpPort")]
        public int smtpPort { get; set; }

        [BsonElement("smtpUsername")]
        public string smtpUsername { get; set; }

        [BsonElement("defaultfolderPath")]
        public string defaultfolderPath { get; set; }

        [BsonElement("GatewayThreshold")]
        public int GatewayThreshold { get; set; }

        [BsonElement("IsActive")]
        public bool IsActive { get; set; }

        [BsonElement("SupportEmail")]
        public string SupportEmail { get; set; }

        [BsonElement("UserGuide")]
        public string UserGuide { get; set; }

        [BsonElement("Prerequisite")]
        public string Prerequisite { get; set; }

        [BsonElement("AzureSetup")]
        public string AzureSetup { get; set; }

        [BsonElement("smtpFromEmail")]
        public string smtpFromEmail { get; set; }

        [BsonElement("DomainRegistrationLimit")]
        public int DomainRegistrationLimit { get; set; }

        [BsonElement("PELLETODomainName")]
        public string PELLETODomainName { get; set; }

        [BsonElement("LicenseExpiryDays")]
        public int LicenseExpiryDays { get; set; }

        [BsonElement("GmailDomainName")]
        public string GmailDomainName { get; set; }

        [BsonElement("PowerIQWebsite")]
        public string PowerIQWebsite { get; set; }

        /// <summary>
        /// RestrictedDomains has no initializer, so it stays null when the stored document lacks
        /// the field.
        /// </summary>
        [BsonElement("RestrictedDomains")]
        public List<string> RestrictedDomains { get; set; }

        [BsonElement("EmailValidation")]

        public EmailValidation emailValidation { get; set; }


    }

}
