using System;
using System.Net;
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

            // A cancelled or timed-out send returns a Request Timeout response instead of throwing,
            // so callers see a failed status.
            HttpResponseMessage response = new HttpResponseMessage();

            try
            {
                response = await client.SendAsync(request);
            }
            catch (TaskCanceledException e)
            {
                response = new HttpResponseMessage(HttpStatusCode.RequestTimeout) { RequestMessage = request };
            }

            return response;
        }
    }
}
