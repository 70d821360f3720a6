using System;
using System.Net.Http;
using System.Threading.Tasks;


namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Adds PATCH to HttpClient, which has no PatchAsync on .NET Framework 4.8.
    /// </summary>
    public static class HttpClientExtensions
    {
        public static async Task<HttpResponseMessage> PatchAsync(this HttpClient client, Uri requestUri, HttpContent iContent)
        {
            var request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri)
            {
                Content = iContent
            };

            // A cancelled or timed-out send returns this empty response instead of throwing, so
            // callers get a default-status message with no content.
            HttpResponseMessage response = new HttpResponseMessage();

            try
            {
                response = await client.SendAsync(request);
            }
            catch (TaskCanceledException e)
            {

            }

            return response;
        }
    }
}
