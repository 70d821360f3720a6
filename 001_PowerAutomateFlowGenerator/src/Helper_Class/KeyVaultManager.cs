/*
 * Reads secrets from Azure Key Vault through a SecretClient that the constructor builds once from
 * a tenant id, client id and client secret. GetSecretAsync fetches a secret by name, and any
 * non-null value it gets is also copied into the static MongoDBConnectionString. Errors are logged
 * through the shared static logger and returned as null.
 */
using Azure.Identity;
using Azure.Security.KeyVault.Secrets;
using Microsoft.Identity.Client;
using PowerAutomateFlowGenerator.Services;
using System;
using System.Threading.Tasks;

namespace PowerAutomateFlowGenerator.Helper_Class
{
    public class KeyVaultManager
    {
        public readonly SecretClient _secretClient;
        public static string MongoDBConnectionString { get; private set; }
        public KeyVaultManager(string keyVaultUri, string tenantId, string clientId, string clientSecret)
        {
            var credential = new ClientSecretCredential(tenantId, clientId, clientSecret);
            _secretClient = new SecretClient(new Uri(keyVaultUri), credential);
        }

        public async Task<string> GetSecretAsync(string secretName)
        {
            try
            {
                KeyVaultSecret secret = await _secretClient.GetSecretAsync(secretName);
                if (secret.Value != null)
                {
                    // This runs for every secret name, not only one kind, so the static property
                    // keeps the last non-null value read through any instance.
                    MongoDBConnectionString = secret.Value;
                }
                return secret.Value;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error retrieving secret");
                return null;
            }
        }
        public static Logs logger = new Logs();
    }
}
