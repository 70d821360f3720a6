using System;
using MongoDB.Driver;
using PowerAutomateFlowGenerator.Services;
using Xunit;

namespace Program.Tests
{
    /// <summary>The AES routine that the credentials file and the licence key rest on.</summary>
    public class CredentialsEncryptionTests
    {
        // GetDatabase and GetCollection do not connect, so no MongoDB server is needed here.
        private readonly CommonMDBService service = new CommonMDBService(new MongoClient("mongodb://127.0.0.1:1").GetDatabase("test"));

        [Fact]
        public void EncryptedTextDecryptsToTheSameText()
        {
            string cipher = service.EncryptString("smtp.example.org:587 pässword");

            Assert.NotEqual("smtp.example.org:587 pässword", cipher);
            Assert.Equal("smtp.example.org:587 pässword", service.DecryptString(cipher));
        }

        [Fact]
        public void TextThatIsNotBase64IsRefused()
        {
            Assert.Throws<FormatException>(() => service.DecryptString("plain text, not cipher"));
        }

        [Fact]
        public void Base64ThatIsNotItsCipherTextIsRefused()
        {
            Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => service.DecryptString(Convert.ToBase64String(new byte[16])));
        }
    }
}
