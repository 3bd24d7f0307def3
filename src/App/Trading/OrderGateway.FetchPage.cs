/*
 * Sends a GET to exchangeBaseUrl plus a path and returns the body as text, turning any thrown
 * exception into a string starting with "ERR_".
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace App.Trading
{
    partial class OrderGateway
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static async Task<string> FetchPageAsync(string url)
        {
            string r;
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                using (HttpClient httpClient = new HttpClient())
                {
                    using (HttpResponseMessage response = await httpClient.GetAsync(new Uri($"{exchangeBaseUrl}{url}")))
                    {
                        // ReadAsStringAsync takes the encoding from the response's charset, unlike
                        // the JSON post, which always decodes as UTF-8.
                        string result = await response.Content.ReadAsStringAsync();
                        r = result;
                    }
                }
            }
            catch (Exception e)
            {
                // An HTTP error status still returns its body, so only thrown exceptions reach
                // this branch.
                r = $"ERR_{e.Message}";
            }
            return r;
        }
    }
}
