/*
 * Holds compile-time constants shared across the program: database and collection names, mail
 * relay settings, license rules, Key Vault connection values, encryption key material and a local
 * root path.
 */
using NodaTime;

namespace PowerAutomateFlowGenerator.Helpers
{
    public class CommonConstants
    {
        public const string DatabaseName = "poweriq";
        public const string PelletoLiveLogo = "https://vendor.example/images/logo.png";
        /// <summary>
        /// Const values are copied into each assembly that uses them at build time, so a change
        /// here only takes effect after those callers are rebuilt.
        /// </summary>
        public const string RedirectUri = "http://localhost:8788/";

        public const string PELLETODomainName = "garverex";

        /// <summary>
        /// The port and host are plain values here; Credentials carries the same mail settings as
        /// strings, which callers must parse.
        /// </summary>
        public const string smtpHost = "smtp-relay.brevo.com";
        public const string smtpPassword = "<smtp-password>";
        public const int smtpPort = 587;
        public const string smtpUsername = "notify@vendor.example";

        /// <summary>
        /// DomainRegistrationLimit and LicenseExpiryDays are plain counts of domains and days, 2
        /// and 15.
        /// </summary>
        public const string LicenseExpiredText = "[=eXp!rEd=]";
        public const bool LicenseInactivate = false;
        public const int DomainRegistrationLimit = 2;
        public const int LicenseExpiryDays = 15;
        public const string SupportTeamEmail = "support@vendor.example";

        /// <summary>
        /// These MongoDB name strings are used together with DatabaseName; renaming one points code
        /// at a different collection.
        /// </summary>
        public const string MongoDBUsers = "Users";
        public const string MongoDBRoles = "Roles";
        public const string MongoDBDomains = "Domains";
        public const string AdminRoleString = "Admin";
        public const string MongoDBEmailTemplate = "EmailTemplate";
        public const string MongoDBConfigurationDetails = "ConfigurationDetails";

        /// <summary>
        /// These four values line up with the KeyVaultManager constructor parameters: vault URI,
        /// tenant id, client id and client secret.
        /// </summary>
        public const string KeyVaultUri = "https://keyvault.example/";
        public const string KeyVaultClientId = "<key-vault-client-id>";
        public const string KeyVaultTenantId = "<key-vault-tenant-id>";
        public const string KeyVaultClientSecret = "<key-vault-client-secret>";

        //Encryption Key and IV
        public const string AESKey = "<aes-key>";
        public const string AESIV = "<aes-iv>";

        /// <summary>
        /// The verbatim string keeps the backslash literal.
        /// </summary>
        public const string RootFolderPath = @"C:\ProgramData\PowerIQ";
        public const int GatewayThreshold = 60;

    }
}
