using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using TorvoLix.Properties;

namespace TorvoLix.Requests
{
    /// <summary>
    /// Sends the descriptions users write to the description endpoint.
    /// </summary>
    public static class PipeDreamHelper
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Posts {"setting name": "text"}; null on success, else the error text.
        /// </summary>
        public static async Task<string> SendJson(Dictionary<string, string> description)
        {
            try
            {
                var content = new StringContent(JsonSerializer.Serialize(description), Encoding.UTF8, "application/json");
                using (var response = await client.PostAsync(Settings.Default.DescriptionUrl, content))
                    return response.IsSuccessStatusCode ? null : $"{(int)response.StatusCode} {response.ReasonPhrase}";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
