/*
 * Requests an app-only access token for Microsoft Graph with the OAuth 2.0 client credentials
 * grant. It posts TenantID, ClientID and ClientSecret as a form body, stores the returned token in
 * accessToken and also returns it. Any exception is logged and written to the console, and the
 * caller gets null.
 */
using DevExpress.Xpf.Grid;
using Microsoft.Identity.Client;
using MongoDB.Driver;
using Newtonsoft.Json;
using PowerAutomateFlowGenerator.Helpers;
using PowerAutomateFlowGenerator.Models;
using PowerAutomateFlowGenerator.Services;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TabularEditor.BestPracticeAnalyzer;
using PdfBrush = System.Drawing.Brush;
using PdfFont = System.Drawing.Font;
using PdfPoint = System.Drawing.Point;




namespace PowerAutomateFlowGenerator
{
    public partial class AlertsNotifications : Window
    {



        public static async Task<string> GetAccessTokenAsync()
        {
            try
            {
                // The tenant id is part of the v2.0 token endpoint path, so the token is issued by
                // that tenant.
                var authorityUri = $"https://login.microsoftonline.com/{TenantID}/oauth2/v2.0/token";
                // A client credentials request asks for the ".default" scope, which covers the
                // Graph application permissions already granted to the app.
                var scope = "https://graph.microsoft.com/.default";
                var grantType = "client_credentials";

                // Each value is percent-encoded so that '&', '=' or '+' in the secret cannot split
                // the form body; for example, a secret "a&b" is sent as "a%26b".
                var requestBody = $"client_id={Uri.EscapeDataString(ClientID)}" +
                                  $"&client_secret={Uri.EscapeDataString(ClientSecret)}" +
                                  $"&scope={Uri.EscapeDataString(scope)}" +
                                  $"&grant_type={Uri.EscapeDataString(grantType)}";

                using (var client = new HttpClient())
                {
                    var content = new StringContent(requestBody, Encoding.UTF8, "application/x-www-form-urlencoded");
                    // The status code is not checked. An error reply with a JSON body has no
                    // "access_token", so the cast gives null without throwing. A reply that is not
                    // JSON makes Parse throw, which ends in the catch.
                    var response = await client.PostAsync(authorityUri, content);
                    var responseString = await response.Content.ReadAsStringAsync();

                    var json = Newtonsoft.Json.Linq.JObject.Parse(responseString);
                    accessToken = (string)json["access_token"];

                    return accessToken;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "GetAccessTokenAsync1");
                Console.WriteLine("Exception during token request: " + ex.Message);
                return null;
            }
        }
    }
}
