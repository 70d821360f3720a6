using System;
using PowerAutomateFlowGenerator.Services;
using Xunit;

namespace Program.Tests
{
    /// <summary>The error log that every window writes to, used before the database is reached.</summary>
    public class StartupLoggingTests
    {
        [Fact]
        public void ErrorsLoggedBeforeTheDatabaseIsConnectedDoNotThrow()
        {
            var logger = new Logs();

            logger.LogError(new InvalidOperationException("Connection string is empty."), "MongoDB Connection attempt using connection string");
            logger.LogNormalError("Browser process exited.");
        }
    }
}
