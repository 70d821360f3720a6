/*
 * Checks that a PATCH of a refresh schedule is reported as a non-success response, not a thrown
 * error, when the server accepts the connection but never answers and the 300 ms client timeout
 * runs out.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using PowerAutomateFlowGenerator;
using Xunit;

namespace Program.Tests
{
    /// <summary>The PATCH that saves an edited refresh schedule.</summary>
    public class ScheduleRefreshTests
    {
        [Fact]
        public async Task PatchThatTimesOutIsReportedAsAFailure()
        {
            // The server takes the connection and never answers.
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(300) })
                {
                    var uri = new Uri($"http://localhost:{((IPEndPoint)server.LocalEndpoint).Port}/refreshSchedule");
                    HttpResponseMessage response = await client.PatchAsync(uri, new StringContent("{}", Encoding.UTF8, "application/json"));

                    Assert.False(response.IsSuccessStatusCode);
                }
            }
            finally
            {
                // Stopping in finally frees the port even when the assertion fails.
                server.Stop();
            }
        }
    }
}
